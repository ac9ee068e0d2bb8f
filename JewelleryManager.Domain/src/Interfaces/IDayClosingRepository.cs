/*
 * Day-closing storage keyed by date; GetByDateAsync may yield null, and CreateAsync returns the
 * new long id.
 */
namespace JewelleryManager.Domain.Interfaces;

using JewelleryManager.Domain.Entities;

public interface IDayClosingRepository
{
    Task<DayClosing?> GetByDateAsync(DateTime date);
    Task<long> CreateAsync(DayClosing closing);
    Task UpdateAsync(DayClosing closing);
    Task<bool> IsDayClosedAsync(DateTime date);
}
