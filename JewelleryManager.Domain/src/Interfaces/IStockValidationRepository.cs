/*
 * Declares asynchronous stock-validation storage. Records are created, listed by date and checked
 * for completion per date.
 */
using JewelleryManager.Domain.Entities;

namespace JewelleryManager.Domain.Interfaces;

public interface IStockValidationRepository
{
    Task<long> CreateAsync(StockValidation validation);
    Task<IEnumerable<StockValidation>> GetByDateAsync(DateTime date);
    Task<bool> IsValidationCompletedAsync(DateTime date);
}
