/*
 * Holds an estimate's header: its date, an optional customer link with a free-text name, the gold
 * and silver rates used, and stored totals. The totals are plain fields and are not derived from
 * items here, so they reflect the items only when the caller sets them.
 */
using JewelleryManager.Domain.Enums;

namespace JewelleryManager.Domain.Entities;

public class Estimate : BaseEntity
{
    public string EstimateNumber { get; set; } = string.Empty;
    public DateTime Date { get; set; }
    public long? CustomerId { get; set; }
    public string? CustomerName { get; set; }

    public decimal GoldRate { get; set; }
    public decimal SilverRate { get; set; }

    public string? Notes { get; set; }

    public decimal TotalMetalValue { get; set; }
    public decimal TotalWastageValue { get; set; }
    public decimal TotalMakingCharge { get; set; }
    public decimal TotalStoneCharge { get; set; }
    public decimal TotalOtherCharge { get; set; }
    public decimal TotalDiscount { get; set; }
    public decimal TotalGst { get; set; }
    public decimal GrandTotal { get; set; }

    /// <summary>
    /// New estimates start Active.
    /// </summary>
    public TransactionStatus Status { get; set; } = TransactionStatus.Active;
}
