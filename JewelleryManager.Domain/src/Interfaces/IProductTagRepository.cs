/*
 * Declares asynchronous storage for product tags. Lookups by id, tag number or barcode may return
 * null, and lists filter by optional status and metal.
 */
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;

namespace JewelleryManager.Domain.Interfaces;

public interface IProductTagRepository
{
    Task<ProductTag?> GetByIdAsync(long id);
    Task<ProductTag?> GetByTagNumberAsync(string tagNumber);
    Task<ProductTag?> GetByBarcodeAsync(string barcode);
    Task<IEnumerable<ProductTag>> GetAllAsync(ProductTagStatus? status = null);
    Task<IEnumerable<ProductTag>> SearchAsync(string query, ProductTagStatus? status = null, Metal? metal = null);
    Task<long> CreateAsync(ProductTag tag);
    /// <summary>
    /// Returns an int, whereas single creation returns a long id.
    /// </summary>
    Task<int> CreateBatchAsync(IEnumerable<ProductTag> tags);
    Task UpdateAsync(ProductTag tag);
    Task DeleteAsync(long id);
    Task MarkAsSoldAsync(long tagId, long saleId);
    Task<string> GetNextTagNumberAsync();
    /// <summary>
    /// Returns a named tuple of Count and TotalWeight for the given metal.
    /// </summary>
    Task<(int Count, decimal TotalWeight)> GetInStockSummaryAsync(Metal metal);
}
