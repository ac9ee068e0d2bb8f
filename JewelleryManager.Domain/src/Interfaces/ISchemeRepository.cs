/*
 * Declares asynchronous storage for schemes and their installments. Schemes are listed all,
 * active, maturing or per customer, and installments are created, updated and read per scheme id.
 */
using JewelleryManager.Domain.Entities;

namespace JewelleryManager.Domain.Interfaces;

public interface ISchemeRepository
{
    Task<Scheme?> GetByIdAsync(long id);
    Task<IEnumerable<Scheme>> GetAllAsync();
    Task<IEnumerable<Scheme>> GetActiveAsync();
    /// <summary>
    /// withinDays defaults to 30 when omitted.
    /// </summary>
    Task<IEnumerable<Scheme>> GetMaturingAsync(int withinDays = 30);
    Task<IEnumerable<Scheme>> GetByCustomerAsync(long customerId);
    Task<long> CreateAsync(Scheme scheme);
    Task UpdateAsync(Scheme scheme);
    Task<string> GetNextSchemeNumberAsync();

    Task<IEnumerable<SchemeInstallment>> GetInstallmentsAsync(long schemeId);
    Task<long> CreateInstallmentAsync(SchemeInstallment installment);
    Task UpdateInstallmentAsync(SchemeInstallment installment);
    Task<int> GetOverdueInstallmentCountAsync();
    Task<int> GetDueInstallmentCountAsync();
}
