/*
 * Holds summed totals across an estimate's items without computing them; its eight fields match
 * the total fields on Estimate by name.
 */
namespace JewelleryManager.Domain.Calculators;

public class EstimateTotalCalculation
{
    public decimal TotalMetalValue { get; set; }
    public decimal TotalWastageValue { get; set; }
    public decimal TotalMakingCharge { get; set; }
    public decimal TotalStoneCharge { get; set; }
    public decimal TotalOtherCharge { get; set; }
    public decimal TotalDiscount { get; set; }
    public decimal TotalGst { get; set; }
    public decimal GrandTotal { get; set; }
}
