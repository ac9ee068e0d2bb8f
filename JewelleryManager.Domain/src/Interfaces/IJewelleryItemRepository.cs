namespace JewelleryManager.Domain.Interfaces;

using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;

/// <summary>
/// Jewellery item catalogue contract: id lookup may yield null, listing takes an includeInactive
/// flag defaulting to false, filtering uses the Metal enum, and creation returns a long id.
/// </summary>
public interface IJewelleryItemRepository
{
    Task<JewelleryItem?> GetByIdAsync(long id);
    Task<IEnumerable<JewelleryItem>> GetAllAsync(bool includeInactive = false);
    Task<IEnumerable<JewelleryItem>> GetByMetalAsync(Metal metal);
    Task<long> CreateAsync(JewelleryItem item);
    Task UpdateAsync(JewelleryItem item);
}
