/*
 * Stores a per-gram rate for one metal and purity on a given date.
 */
using JewelleryManager.Domain.Enums;

namespace JewelleryManager.Domain.Entities;

public class MetalRate : BaseEntity
{
    public DateTime Date { get; set; }
    public Metal Metal { get; set; }
    public MetalPurity Purity { get; set; }
    public decimal RatePerGram { get; set; }
    public string? Notes { get; set; }
}
