/*
 * Holds the computed figures for one estimate line as plain settable decimals; nothing is
 * calculated here, so callers fill every field.
 */
namespace JewelleryManager.Domain.Calculators;

public class EstimateItemCalculation
{
    public decimal NetWeight { get; set; }
    public decimal MetalValue { get; set; }
    public decimal WastageWeight { get; set; }
    public decimal WastageValue { get; set; }
    public decimal MakingChargeAmount { get; set; }

    public decimal SubTotal { get; set; }
    public decimal GstAmount { get; set; }
    public decimal FinalAmount { get; set; }
}
