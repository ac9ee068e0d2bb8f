/*
 * Declares storage operations for old-metal purchases: lookups by id, date range, customer or
 * metal, create and update, issuing the next purchase number as a string, and per-metal count and
 * decimal total for today.
 */
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;

namespace JewelleryManager.Domain.Interfaces;

public interface IOldMetalPurchaseRepository
{
    Task<OldMetalPurchase?> GetByIdAsync(long id);
    Task<IEnumerable<OldMetalPurchase>> GetByDateRangeAsync(DateTime from, DateTime to);
    /// <summary>
    /// Both date bounds are optional, so a caller may filter a customer's purchases by either end,
    /// both or neither.
    /// </summary>
    Task<IEnumerable<OldMetalPurchase>> GetByCustomerIdAsync(long customerId, DateTime? from = null, DateTime? to = null);
    Task<IEnumerable<OldMetalPurchase>> GetByMetalAsync(Metal metal, DateTime from, DateTime to);
    Task<long> CreateAsync(OldMetalPurchase purchase);
    Task UpdateAsync(OldMetalPurchase purchase);
    Task<string> GetNextPurchaseNumberAsync();
    Task<int> GetTodayCountAsync(Metal metal);
    Task<decimal> GetTodayTotalAsync(Metal metal);
}
