/*
 * Records a purchase of old metal from a linked customer or a named seller: weights, purity factor
 * and fine weight, rate, deduction, the resulting values and the payment. Each derived figure,
 * such as NetWeight, FineWeight, GrossValue and FinalValue, is stored as set; nothing is
 * calculated here.
 */
using JewelleryManager.Domain.Enums;

namespace JewelleryManager.Domain.Entities;

public class OldMetalPurchase : BaseEntity
{
    public string PurchaseNumber { get; set; } = string.Empty;
    public DateTime Date { get; set; }
    public long? CustomerId { get; set; }
    public string? CustomerName { get; set; }
    public Metal Metal { get; set; }
    public string? ItemDescription { get; set; }

    public decimal GrossWeight { get; set; }
    public decimal StoneWeight { get; set; }
    public decimal NetWeight { get; set; }

    public MetalPurity Purity { get; set; }
    public decimal PurityFactor { get; set; }
    public decimal FineWeight { get; set; }

    public decimal MetalRate { get; set; }
    public decimal DeductionPercent { get; set; }
    public decimal DeductionAmount { get; set; }

    public decimal GrossValue { get; set; }
    public decimal FinalValue { get; set; }
    public decimal PaymentAmount { get; set; }

    /// <summary>
    /// When set, points to the sale this purchase was offset against, with AdjustedAmount holding
    /// the amount.
    /// </summary>
    public long? AdjustedAgainstSaleId { get; set; }
    public decimal AdjustedAmount { get; set; }
    public TransactionStatus Status { get; set; } = TransactionStatus.Active;
    public string? Notes { get; set; }
}
