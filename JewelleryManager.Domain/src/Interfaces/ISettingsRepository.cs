/*
 * Declares asynchronous key-value settings grouped by category. A read may yield null, and a write
 * also names the category.
 */
using JewelleryManager.Domain.Entities;

namespace JewelleryManager.Domain.Interfaces;

public interface ISettingsRepository
{
    Task<string?> GetValueAsync(string key);
    Task SetValueAsync(string key, string value, string category);
    Task<IEnumerable<AppSetting>> GetByCategoryAsync(string category);
    Task<IEnumerable<AppSetting>> GetAllAsync();
}
