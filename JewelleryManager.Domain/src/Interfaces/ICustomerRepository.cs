/*
 * Customer storage contract: id lookup may yield null, listing takes an includeInactive flag
 * defaulting to false, and creation returns the new long id.
 */
namespace JewelleryManager.Domain.Interfaces;

using JewelleryManager.Domain.Entities;

public interface ICustomerRepository
{
    Task<Customer?> GetByIdAsync(long id);
    Task<IEnumerable<Customer>> GetAllAsync(bool includeInactive = false);
    Task<IEnumerable<Customer>> SearchAsync(string searchTerm);
    Task<long> CreateAsync(Customer customer);
    Task UpdateAsync(Customer customer);
    Task<string> GetNextCustomerCodeAsync();
}
