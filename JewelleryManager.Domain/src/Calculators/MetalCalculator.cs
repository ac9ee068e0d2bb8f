using JewelleryManager.Domain.Enums;

namespace JewelleryManager.Domain.Calculators;

/// <summary>
/// Core metal calculation methods used across estimates, invoices, purchases, and maintenance.
/// All methods are pure functions — no side effects, no database access.
/// </summary>
public static class MetalCalculator
{
    /// <summary>
    /// Calculates net weight by subtracting stone weight from gross weight.
    /// </summary>
    /// <param name="grossWeight">Gross weight of the item in grams.</param>
    /// <param name="stoneWeight">Weight of stones in grams.</param>
    /// <returns>Net weight rounded to 3 decimal places.</returns>
    /// <exception cref="ArgumentException">Thrown when stone weight exceeds gross weight.</exception>
    public static decimal CalculateNetWeight(decimal grossWeight, decimal stoneWeight)
    {
        if (grossWeight < 0)
        {
            throw new ArgumentException("Gross weight cannot be negative.", nameof(grossWeight));
        }

        if (stoneWeight < 0)
        {
            throw new ArgumentException("Stone weight cannot be negative.", nameof(stoneWeight));
        }

        // Equal gross and stone weight is allowed and gives a net weight of zero.
        if (stoneWeight > grossWeight)
        {
            throw new ArgumentException("Stone weight cannot exceed gross weight.", nameof(stoneWeight));
        }

        // Weights round half away from zero to 3 places. Money amounts in this class round half to
        // even at 2 places.
        return Math.Round(grossWeight - stoneWeight, 3, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Calculates metal fine weight from net weight and purity factor.
    /// </summary>
    /// <param name="netWeight">Net weight in grams.</param>
    /// <param name="purity">Metal purity.</param>
    /// <returns>Fine weight rounded to 3 decimal places.</returns>
    public static decimal CalculateFineWeight(decimal netWeight, MetalPurity purity)
    {
        // Throws for a purity missing from PurityHelper's factor table.
        decimal purityFactor = PurityHelper.GetPurityFactor(purity);
        return CalculateFineWeight(netWeight, purityFactor);
    }

    /// <summary>
    /// Calculates metal fine weight from net weight and explicit purity factor.
    /// </summary>
    /// <param name="netWeight">Net weight in grams.</param>
    /// <param name="purityFactor">Purity factor as decimal (e.g., 0.9200).</param>
    /// <returns>Fine weight rounded to 3 decimal places.</returns>
    public static decimal CalculateFineWeight(decimal netWeight, decimal purityFactor)
    {
        if (netWeight < 0)
        {
            throw new ArgumentException("Net weight cannot be negative.", nameof(netWeight));
        }

        // 1 is accepted (24K) but 0 is rejected, so a fine weight is never computed from a zero
        // factor.
        if (purityFactor <= 0 || purityFactor > 1)
        {
            throw new ArgumentException("Purity factor must be between 0 (exclusive) and 1 (inclusive).", nameof(purityFactor));
        }

        // Example: 10.000 g at 0.9167 gives 9.167 g.
        return Math.Round(netWeight * purityFactor, 3, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Calculates metal value.
    /// </summary>
    /// <param name="netWeight">Net weight in grams.</param>
    /// <param name="ratePerGram">Metal rate per gram.</param>
    /// <returns>Metal value rounded to 2 decimal places.</returns>
    public static decimal CalculateMetalValue(decimal netWeight, decimal ratePerGram)
    {
        if (netWeight < 0)
        {
            throw new ArgumentException("Net weight cannot be negative.", nameof(netWeight));
        }

        if (ratePerGram < 0)
        {
            throw new ArgumentException("Rate per gram cannot be negative.", nameof(ratePerGram));
        }

        // Example: 10.000 g at 6000 per gram gives 60000.00.
        return Math.Round(netWeight * ratePerGram, 2, MidpointRounding.ToEven);
    }

    /// <summary>
    /// Calculates wastage weight from net weight and wastage percent.
    /// </summary>
    /// <param name="netWeight">Net weight in grams.</param>
    /// <param name="wastagePercent">Wastage percentage (e.g., 6.50 for 6.5%).</param>
    /// <returns>Wastage weight rounded to 3 decimal places.</returns>
    public static decimal CalculateWastageWeight(decimal netWeight, decimal wastagePercent)
    {
        if (netWeight < 0)
        {
            throw new ArgumentException("Net weight cannot be negative.", nameof(netWeight));
        }

        if (wastagePercent < 0)
        {
            throw new ArgumentException("Wastage percent cannot be negative.", nameof(wastagePercent));
        }

        // wastagePercent is a percentage, not a fraction: 6.50 means 6.5%, so 10 g gives 0.650 g.
        return Math.Round(netWeight * (wastagePercent / 100m), 3, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Calculates wastage amount from wastage weight and rate.
    /// </summary>
    public static decimal CalculateWastageValue(decimal wastageWeight, decimal ratePerGram)
    {
        if (wastageWeight < 0)
        {
            throw new ArgumentException("Wastage weight cannot be negative.", nameof(wastageWeight));
        }

        if (ratePerGram < 0)
        {
            throw new ArgumentException("Rate per gram cannot be negative.", nameof(ratePerGram));
        }

        return Math.Round(wastageWeight * ratePerGram, 2, MidpointRounding.ToEven);
    }

    /// <summary>
    /// Calculates making charge based on method and value.
    /// </summary>
    /// <param name="method">Making charge calculation method.</param>
    /// <param name="makingChargeValue">Making charge rate (per gram, percentage, or fixed amount).</param>
    /// <param name="netWeight">Net weight in grams (used for PerGram).</param>
    /// <param name="metalValue">Metal value (used for Percentage).</param>
    /// <returns>Making charge amount rounded to 2 decimal places.</returns>
    public static decimal CalculateMakingCharge(
        MakingChargeMethod method,
        decimal makingChargeValue,
        decimal netWeight,
        decimal metalValue)
    {
        // Inputs are not range-checked here. Percentage applies to metal value only, not to
        // wastage. Examples: PerGram 300 on 10 g gives 3000, and Percentage 12 on 60000 gives
        // 7200. An integer cast outside the enum reaches the throwing arm.
        decimal result = method switch
        {
            MakingChargeMethod.PerGram => makingChargeValue * netWeight,
            MakingChargeMethod.Percentage => metalValue * (makingChargeValue / 100m),
            MakingChargeMethod.FixedAmount => makingChargeValue,
            _ => throw new ArgumentException($"Unknown making charge method: {method}", nameof(method))
        };

        // Rounding happens once, after the method is chosen, so all three methods round
        // identically.
        return Math.Round(result, 2, MidpointRounding.ToEven);
    }
}
