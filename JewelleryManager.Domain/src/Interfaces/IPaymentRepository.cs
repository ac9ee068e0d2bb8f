/*
 * Declares asynchronous payment storage. Creating a payment returns a long id. Queries select
 * payments by a reference type-and-id pair, by customer, or by date range.
 */
using JewelleryManager.Domain.Entities;

namespace JewelleryManager.Domain.Interfaces;

public interface IPaymentRepository
{
    Task<long> CreateAsync(Payment payment);
    Task<IEnumerable<Payment>> GetByReferenceAsync(string referenceType, long referenceId);
    /// <summary>
    /// Both date bounds are optional and default to null when omitted.
    /// </summary>
    Task<IEnumerable<Payment>> GetByCustomerIdAsync(long customerId, DateTime? from = null, DateTime? to = null);
    Task<IEnumerable<Payment>> GetByDateRangeAsync(DateTime from, DateTime to, string? transactionRefType = null);
    /// <summary>
    /// The prefix defaults to "REC" when the caller passes none.
    /// </summary>
    Task<string> GetNextVoucherNumberAsync(string prefix = "REC");
    Task<decimal> GetTotalCustomerPaymentsAsync(long customerId);
}
