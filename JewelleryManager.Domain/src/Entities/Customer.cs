/*
 * Describes a customer record; code, name and mobile default to empty strings rather than null,
 * while the other contact fields may be null.
 */
namespace JewelleryManager.Domain.Entities;

public class Customer : BaseEntity
{
    public string CustomerCode { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Mobile { get; set; } = string.Empty;
    public string? AlternateMobile { get; set; }
    public string? Address { get; set; }
    public string? City { get; set; }
    public string? Email { get; set; }
    public bool IsActive { get; set; } = true;
    public string? Notes { get; set; }
}
