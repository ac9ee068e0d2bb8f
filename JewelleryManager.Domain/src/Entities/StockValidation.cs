/*
 * Compares system and physical weight for a metal and purity on a date; Difference is stored
 * rather than computed here, and AdjustmentLedgerId can link a ledger adjustment.
 */
using JewelleryManager.Domain.Enums;

namespace JewelleryManager.Domain.Entities;

public class StockValidation : BaseEntity
{
    public DateTime ValidationDate { get; set; }
    public Metal Metal { get; set; }
    public MetalPurity Purity { get; set; }
    public decimal SystemWeight { get; set; }
    public decimal PhysicalWeight { get; set; }
    public decimal Difference { get; set; }
    public string? Reason { get; set; }
    public bool AdjustmentCreated { get; set; }
    public long? AdjustmentLedgerId { get; set; }
}
