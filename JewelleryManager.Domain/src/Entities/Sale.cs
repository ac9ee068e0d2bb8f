/*
 * Holds a sale's header: its totals, the deductions for old metal and scheme redemption, the
 * payment received and the balance. Every amount is stored, not computed here, and EstimateId can
 * link the estimate the sale came from.
 */
using JewelleryManager.Domain.Enums;

namespace JewelleryManager.Domain.Entities;

public class Sale : BaseEntity
{
    public string SaleNumber { get; set; } = string.Empty;
    public DateTime Date { get; set; }
    public long? CustomerId { get; set; }
    public string? CustomerName { get; set; }
    public long? EstimateId { get; set; }
    public string? Notes { get; set; }

    public decimal TotalAmount { get; set; }
    public decimal OldMetalAdjustment { get; set; }
    public decimal SchemeRedemption { get; set; }
    public decimal PaymentReceived { get; set; }
    public decimal Balance { get; set; }
    public decimal GrandTotal { get; set; }

    public TransactionStatus Status { get; set; } = TransactionStatus.Active;
}
