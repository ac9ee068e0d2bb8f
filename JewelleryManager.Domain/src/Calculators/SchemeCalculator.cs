using JewelleryManager.Domain.Enums;

namespace JewelleryManager.Domain.Calculators;

/// <summary>
/// Calculator methods for jewellery savings schemes (chit funds).
/// </summary>
public static class SchemeCalculator
{
    /// <summary>
    /// Calculates the gold weight a customer can receive for a given payment amount.
    /// </summary>
    /// <param name="paymentAmount">Accumulated scheme payment amount.</param>
    /// <param name="goldRatePerGram">Today's gold rate per gram.</param>
    /// <returns>Gold weight in grams.</returns>
    public static decimal CalculateGoldWeightForPayment(decimal paymentAmount, decimal goldRatePerGram)
    {
        if (paymentAmount < 0)
        {
            throw new ArgumentException("Payment amount cannot be negative.", nameof(paymentAmount));
        }

        // A zero rate is rejected to keep the division below defined.
        if (goldRatePerGram <= 0)
        {
            throw new ArgumentException("Gold rate must be positive.", nameof(goldRatePerGram));
        }

        // Example: 50000 at 6000 per gram gives 8.3333, which rounds to 8.333 g.
        return Math.Round(paymentAmount / goldRatePerGram, 3, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Calculates pending installments for a scheme.
    /// </summary>
    public static int CalculatePendingInstallments(int totalInstallments, int paidInstallments)
    {
        // Overpaying gives 0, never a negative count.
        return Math.Max(0, totalInstallments - paidInstallments);
    }

    /// <summary>
    /// Calculates maturity value when scheme completes.
    /// </summary>
    public static decimal CalculateMaturityValue(decimal totalPaid, decimal bonusAmount)
    {
        return totalPaid + bonusAmount;
    }

    /// <summary>
    /// Calculates redemption balance (extra payment needed for new purchase).
    /// </summary>
    public static decimal CalculateRedemptionBalance(decimal purchaseAmount, decimal schemeValue)
    {
        // When the scheme value exceeds the purchase, the result is 0. The surplus is not
        // returned.
        return Math.Max(0, purchaseAmount - schemeValue);
    }

    /// <summary>
    /// Calculates a scheme's target amount from its installment size and duration.
    /// </summary>
    /// <param name="installmentAmount">Fixed installment amount.</param>
    /// <param name="durationMonths">Number of installments.</param>
    /// <returns>Target amount (installmentAmount * durationMonths).</returns>
    public static decimal CalculateTargetAmount(decimal installmentAmount, int durationMonths)
    {
        if (installmentAmount <= 0)
        {
            throw new ArgumentException("Installment amount must be positive.", nameof(installmentAmount));
        }

        if (durationMonths <= 0)
        {
            throw new ArgumentException("Duration must be positive.", nameof(durationMonths));
        }

        // Example: 5000 for 11 months gives 55000.
        return installmentAmount * durationMonths;
    }
}
