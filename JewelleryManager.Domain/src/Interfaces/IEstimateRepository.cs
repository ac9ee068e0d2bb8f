/*
 * Estimate storage contract: an estimate and its EstimateItem lines are passed together to
 * CreateAsync and UpdateAsync, and GetItemsAsync reads those lines back by the long id that
 * CreateAsync returns.
 */
namespace JewelleryManager.Domain.Interfaces;

using JewelleryManager.Domain.Entities;

public interface IEstimateRepository
{
    Task<Estimate?> GetByIdAsync(long id);
    Task<Estimate?> GetByNumberAsync(string estimateNumber);
    Task<IEnumerable<Estimate>> GetByDateRangeAsync(DateTime from, DateTime to);
    Task<IEnumerable<Estimate>> SearchAsync(string searchTerm);
    /// <summary>
    /// The header and its lines arrive as one call, so callers never save them separately.
    /// </summary>
    Task<long> CreateAsync(Estimate estimate, IEnumerable<EstimateItem> items);
    Task UpdateAsync(Estimate estimate, IEnumerable<EstimateItem> items);
    Task<IEnumerable<EstimateItem>> GetItemsAsync(long estimateId);
    Task<string> GetNextEstimateNumberAsync();
    Task<int> GetTodayCountAsync();
    Task<decimal> GetTodayTotalAsync();
}
