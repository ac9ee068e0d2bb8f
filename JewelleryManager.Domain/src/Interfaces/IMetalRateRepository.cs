/*
 * Declares storage operations for metal rates keyed by metal and purity, covering single, dated,
 * latest and recent-history lookups plus create, update and delete.
 */
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;

namespace JewelleryManager.Domain.Interfaces;

public interface IMetalRateRepository
{
    Task<MetalRate?> GetByIdAsync(long id);
    Task<IEnumerable<MetalRate>> GetByDateAsync(DateTime date);
    Task<MetalRate?> GetLatestRateAsync(Metal metal, MetalPurity purity);
    Task<IEnumerable<MetalRate>> GetRateHistoryAsync(Metal metal, MetalPurity purity, int days = 30);
    /// <summary>
    /// The returned long has the same type as the id taken by GetByIdAsync and DeleteAsync.
    /// </summary>
    Task<long> CreateAsync(MetalRate rate);
    Task UpdateAsync(MetalRate rate);
    Task DeleteAsync(long id);
}
