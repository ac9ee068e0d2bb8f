/*
 * Stores one setting as a string key and value, grouped by category.
 */
namespace JewelleryManager.Domain.Entities;

public class AppSetting : BaseEntity
{
    public string Key { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
}
