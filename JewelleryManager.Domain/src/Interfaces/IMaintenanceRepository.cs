/*
 * Maintenance job storage contract: jobs are read by id, MaintenanceStatus, date range or
 * customer; creation returns a long id; GetNextMaintenanceNumberAsync supplies numbers; and counts
 * cover today's jobs and ready ones.
 */
namespace JewelleryManager.Domain.Interfaces;

using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;

public interface IMaintenanceRepository
{
    Task<Maintenance?> GetByIdAsync(long id);
    Task<IEnumerable<Maintenance>> GetByStatusAsync(MaintenanceStatus status);
    Task<IEnumerable<Maintenance>> GetByDateRangeAsync(DateTime from, DateTime to);
    /// <summary>
    /// Both date bounds are optional and default to null.
    /// </summary>
    Task<IEnumerable<Maintenance>> GetByCustomerIdAsync(
        long customerId,
        DateTime? from = null,
        DateTime? to = null);
    Task<long> CreateAsync(Maintenance maintenance);
    Task UpdateAsync(Maintenance maintenance);
    Task<string> GetNextMaintenanceNumberAsync();
    Task<int> GetTodayCountAsync();
    Task<int> GetReadyForDeliveryCountAsync();
}
