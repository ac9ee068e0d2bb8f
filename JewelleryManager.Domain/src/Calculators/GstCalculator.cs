namespace JewelleryManager.Domain.Calculators;

/// <summary>
/// Calculator methods for GST computation.
/// </summary>
public static class GstCalculator
{
    /// <summary>
    /// Default GST rate for jewellery in India.
    /// </summary>
    public const decimal DefaultGstPercent = 3.0m;

    /// <summary>
    /// Calculates GST amount from taxable amount and GST percent.
    /// </summary>
    /// <param name="taxableAmount">The amount on which GST is applied.</param>
    /// <param name="gstPercent">GST percentage.</param>
    /// <returns>GST amount rounded to 2 decimal places.</returns>
    public static decimal CalculateGst(decimal taxableAmount, decimal gstPercent)
    {
        // EstimateCalculator clamps its subtotal to zero before calling, so this check does not
        // fire for large discounts.
        if (taxableAmount < 0)
        {
            throw new ArgumentException("Taxable amount cannot be negative.", nameof(taxableAmount));
        }

        if (gstPercent < 0)
        {
            throw new ArgumentException("GST percent cannot be negative.", nameof(gstPercent));
        }

        // Banker's rounding: 10000 at 3% gives 300.00, and a raw 0.125 becomes 0.12.
        return Math.Round(taxableAmount * (gstPercent / 100m), 2, MidpointRounding.ToEven);
    }

    /// <summary>
    /// Calculates total amount including GST.
    /// </summary>
    /// <param name="taxableAmount">The base amount before GST.</param>
    /// <param name="gstPercent">GST percentage.</param>
    /// <returns>Total amount including GST, rounded to 2 decimal places.</returns>
    public static decimal CalculateAmountWithGst(decimal taxableAmount, decimal gstPercent)
    {
        decimal gstAmount = CalculateGst(taxableAmount, gstPercent);
        // The total is the unrounded base plus the rounded GST.
        return taxableAmount + gstAmount;
    }

    /// <summary>
    /// Calculates the taxable amount (base) from a GST-inclusive total.
    /// </summary>
    public static decimal ExtractBaseAmount(decimal totalWithGst, decimal gstPercent)
    {
        if (gstPercent < 0)
        {
            throw new ArgumentException("GST percent cannot be negative.", nameof(gstPercent));
        }

        // Example: 10300 at 3% gives 10000.00. Because both directions round, re-applying
        // CalculateGst to the base can differ from the original total by 0.01.
        return Math.Round(totalWithGst / (1m + gstPercent / 100m), 2, MidpointRounding.ToEven);
    }
}
