/*
 * Declares an asynchronous stock ledger. Entries are appended and then read by date range or
 * reference pair, and current stock is returned per metal and purity.
 */
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;

namespace JewelleryManager.Domain.Interfaces;

public interface IStockLedgerRepository
{
    Task<long> CreateAsync(StockLedger entry);
    Task<IEnumerable<StockLedger>> GetByDateRangeAsync(DateTime from, DateTime to);
    Task<decimal> GetCurrentStockAsync(Metal metal, MetalPurity purity);
    Task<decimal> GetCurrentFineStockAsync(Metal metal);
    Task<IEnumerable<StockLedger>> GetByReferenceAsync(string referenceType, long referenceId);
}
