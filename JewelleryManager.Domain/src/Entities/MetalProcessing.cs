/*
 * Records converting an input metal, weight and purity into an output metal, weight and purity;
 * LossWastage is stored as set, not derived from the two weights.
 */
using JewelleryManager.Domain.Enums;

namespace JewelleryManager.Domain.Entities;

public class MetalProcessing : BaseEntity
{
    public DateTime ProcessingDate { get; set; }
    public Metal InputMetal { get; set; }
    public decimal InputWeight { get; set; }
    public MetalPurity InputPurity { get; set; }
    public Metal OutputMetal { get; set; }
    public decimal OutputWeight { get; set; }
    public MetalPurity OutputPurity { get; set; }
    public decimal LossWastage { get; set; }
    public string? Notes { get; set; }
}
