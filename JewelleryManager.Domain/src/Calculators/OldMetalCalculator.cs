using JewelleryManager.Domain.Enums;

namespace JewelleryManager.Domain.Calculators;

/// <summary>
/// Calculator methods for old metal purchase (shop buying old metal from customer).
/// </summary>
public static class OldMetalCalculator
{
    /// <summary>
    /// Calculates fine weight from net weight and purity.
    /// </summary>
    /// <param name="netWeight">Net weight in grams.</param>
    /// <param name="purity">Metal purity.</param>
    /// <returns>Fine weight rounded to 3 decimal places.</returns>
    public static decimal CalculateFineWeight(decimal netWeight, MetalPurity purity)
    {
        // Delegates so that purity lookup, validation and rounding match the new-item path
        // exactly.
        return MetalCalculator.CalculateFineWeight(netWeight, purity);
    }

    /// <summary>
    /// Calculates fine weight from net weight and explicit purity factor.
    /// </summary>
    public static decimal CalculateFineWeight(decimal netWeight, decimal purityFactor)
    {
        return MetalCalculator.CalculateFineWeight(netWeight, purityFactor);
    }

    /// <summary>
    /// Calculates gross value before deduction.
    /// </summary>
    public static decimal CalculateGrossValue(decimal fineWeight, decimal ratePerGram)
    {
        // Each step checks its own inputs, so the parts can be called separately as well as
        // through Calculate.
        if (fineWeight < 0)
        {
            throw new ArgumentException("Fine weight cannot be negative.", nameof(fineWeight));
        }

        if (ratePerGram < 0)
        {
            throw new ArgumentException("Rate per gram cannot be negative.", nameof(ratePerGram));
        }

        // The rate is applied to fine weight, not net weight, so 22K metal is valued at 0.9167 of
        // its net grams.
        return Math.Round(fineWeight * ratePerGram, 2, MidpointRounding.ToEven);
    }

    /// <summary>
    /// Calculates deduction amount.
    /// </summary>
    public static decimal CalculateDeduction(decimal grossValue, decimal deductionPercent)
    {
        if (grossValue < 0)
        {
            throw new ArgumentException("Gross value cannot be negative.", nameof(grossValue));
        }

        if (deductionPercent < 0)
        {
            throw new ArgumentException("Deduction percent cannot be negative.", nameof(deductionPercent));
        }

        // Example: 2% of 55002.00 gives 1100.04.
        return Math.Round(grossValue * (deductionPercent / 100m), 2, MidpointRounding.ToEven);
    }

    /// <summary>
    /// Calculates final payable value after deduction.
    /// </summary>
    public static decimal CalculateFinalValue(decimal grossValue, decimal deductionAmount)
    {
        // No validation here. The result is the plain difference of the two inputs, rounded.
        return Math.Round(grossValue - deductionAmount, 2, MidpointRounding.ToEven);
    }

    /// <summary>
    /// Performs a complete old metal purchase calculation.
    /// </summary>
    /// <param name="grossWeight">Gross weight in grams.</param>
    /// <param name="stoneWeight">Stone weight in grams.</param>
    /// <param name="purity">Metal purity of the old metal.</param>
    /// <param name="ratePerGram">Today's rate per gram.</param>
    /// <param name="deductionPercent">Shop deduction percentage.</param>
    /// <returns>Complete purchase calculation.</returns>
    public static OldMetalPurchaseCalculation Calculate(
        decimal grossWeight,
        decimal stoneWeight,
        MetalPurity purity,
        decimal ratePerGram,
        decimal deductionPercent)
    {
        // Order matters: each step takes the previous step's rounded result. Example: 10 g, no
        // stone, 22K, rate 6000, 2% deduction gives fine 9.167, gross 55002.00, deduction 1100.04
        // and final 53901.96.
        decimal netWeight = MetalCalculator.CalculateNetWeight(grossWeight, stoneWeight);
        decimal fineWeight = CalculateFineWeight(netWeight, purity);
        decimal grossValue = CalculateGrossValue(fineWeight, ratePerGram);
        decimal deductionAmount = CalculateDeduction(grossValue, deductionPercent);
        decimal finalValue = CalculateFinalValue(grossValue, deductionAmount);

        // The factor is looked up again from the same table, so it matches the one used for the
        // fine weight.
        return new OldMetalPurchaseCalculation
        {
            NetWeight = netWeight,
            PurityFactor = PurityHelper.GetPurityFactor(purity),
            FineWeight = fineWeight,
            GrossValue = grossValue,
            DeductionAmount = deductionAmount,
            FinalValue = finalValue
        };
    }
}

/// <summary>
/// Represents the complete calculation result for an old metal purchase.
/// </summary>
public class OldMetalPurchaseCalculation
{
    /// <summary>
    /// Values are stored as rounded at each step of Calculate.
    /// </summary>
    public decimal NetWeight { get; set; }
    public decimal PurityFactor { get; set; }
    public decimal FineWeight { get; set; }
    public decimal GrossValue { get; set; }
    public decimal DeductionAmount { get; set; }
    public decimal FinalValue { get; set; }
}
