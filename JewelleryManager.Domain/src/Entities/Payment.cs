/*
 * Records one money movement tied to another record through TransactionRefType and ReferenceId,
 * with its mode, amount and date; the reference type is free text rather than an enum.
 */
using JewelleryManager.Domain.Enums;

namespace JewelleryManager.Domain.Entities;

public class Payment : BaseEntity
{
    public string TransactionRefType { get; set; } = string.Empty;
    public long ReferenceId { get; set; }
    public long? CustomerId { get; set; }
    public string? VoucherNumber { get; set; }
    public string? ReceivedFromOrPaidTo { get; set; }
    public PaymentMode PaymentMode { get; set; }
    public decimal Amount { get; set; }
    public string? Notes { get; set; }
    public DateTime PaymentDate { get; set; }
}
