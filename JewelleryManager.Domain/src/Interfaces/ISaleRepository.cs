/*
 * Declares asynchronous sale storage. A sale is created together with its items in one call that
 * returns a long id, and the items are read back separately by sale id.
 */
using JewelleryManager.Domain.Entities;

namespace JewelleryManager.Domain.Interfaces;

public interface ISaleRepository
{
    Task<Sale?> GetByIdAsync(long id);
    Task<IEnumerable<Sale>> GetByDateRangeAsync(DateTime from, DateTime to);
    Task<IEnumerable<Sale>> GetByCustomerIdAsync(long customerId, DateTime? from = null, DateTime? to = null);
    Task<IEnumerable<SaleItem>> GetItemsAsync(long saleId);
    Task<long> CreateAsync(Sale sale, IEnumerable<SaleItem> items);
    Task UpdateAsync(Sale sale);
    Task<string> GetNextSaleNumberAsync();
    Task<int> GetTodayCountAsync();
    Task<decimal> GetTodayTotalAsync();
}
