/*
 * Describes one purchase row in a statement: weights, value, and how that value was paid out in
 * cash, by bank or by adjustment against a sale.
 */
using JewelleryManager.Domain.Enums;

namespace JewelleryManager.Domain.Models;

public class OwnPurchaseStatementEntry
{
    public DateTime Date { get; set; }
    public string PurchaseNumber { get; set; } = string.Empty;
    public long? CustomerId { get; set; }
    /// <summary>
    /// The party name defaults to Walk-in.
    /// </summary>
    public string PartyName { get; set; } = "Walk-in";
    public Metal Metal { get; set; }
    public MetalPurity Purity { get; set; }
    public string? ItemDescription { get; set; }
    public decimal GrossWeight { get; set; }
    public decimal StoneWeight { get; set; }
    public decimal NetWeight { get; set; }
    public decimal FineWeight { get; set; }
    public decimal MetalRate { get; set; }
    public decimal GrossValue { get; set; }
    public decimal DeductionAmount { get; set; }
    public decimal NetPurchaseValue { get; set; }
    public decimal CashPayout { get; set; }
    public decimal BankPayout { get; set; }
    public decimal SaleAdjustment { get; set; }
    public decimal TotalDisbursed => CashPayout + BankPayout + SaleAdjustment;
    /// <summary>
    /// Never negative: net value 10,000 with cash 6,000, bank 2,000 and adjustment 1,000 gives
    /// 9,000 disbursed and 1,000 pending; paying more than the value gives 0.
    /// </summary>
    public decimal PendingPayable => Math.Max(0, NetPurchaseValue - TotalDisbursed);
    public string? AdjustedSaleNumber { get; set; }
    public TransactionStatus Status { get; set; } = TransactionStatus.Active;
    public string? Notes { get; set; }
}
