using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;

namespace JewelleryManager.Domain.Calculators;

/// <summary>
/// Calculator methods for estimate and invoice calculations.
/// All methods are pure functions — no side effects, no database access.
/// </summary>
public static class EstimateCalculator
{
    /// <summary>
    /// Calculates invoice values for a single estimate line item.
    /// </summary>
    /// <param name="grossWeight">Gross weight in grams.</param>
    /// <param name="stoneWeight">Stone weight in grams.</param>
    /// <param name="metalRate">Live metal rate per gram.</param>
    /// <param name="wastagePercent">Wastage percentage.</param>
    /// <param name="makingChargeMethod">How making charge is calculated.</param>
    /// <param name="makingChargeValue">Making charge rate (depends on method).</param>
    /// <param name="stoneCharge">Stone setting charge.</param>
    /// <param name="otherCharge">Other miscellaneous charges.</param>
    /// <param name="discount">Discount amount (subtracted from subtotal).</param>
    /// <param name="gstPercent">GST percentage.</param>
    /// <returns>Calculated invoice item with all amounts.</returns>
    public static EstimateItemCalculation CalculateItem(
        decimal grossWeight,
        decimal stoneWeight,
        decimal metalRate,
        decimal wastagePercent,
        MakingChargeMethod makingChargeMethod,
        decimal makingChargeValue,
        decimal stoneCharge,
        decimal otherCharge,
        decimal discount,
        decimal gstPercent)
    {
        // Step 1: Net weight
        decimal netWeight = MetalCalculator.CalculateNetWeight(grossWeight, stoneWeight);

        // Step 2: Metal value
        decimal metalValue = MetalCalculator.CalculateMetalValue(netWeight, metalRate);

        // Step 3: Wastage
        decimal wastageWeight = MetalCalculator.CalculateWastageWeight(netWeight, wastagePercent);
        // Wastage value uses the wastage weight already rounded to 3 places, not netWeight *
        // percent directly. Example: 10.000 g at 6.5% gives 0.650 g, and at 6000 per gram that is
        // 3900.00.
        decimal wastageValue = MetalCalculator.CalculateWastageValue(wastageWeight, metalRate);

        // Step 4: Making charge
        decimal makingChargeAmount = MetalCalculator.CalculateMakingCharge(
            makingChargeMethod, makingChargeValue, netWeight, metalValue);

        // Step 5: Subtotal (before GST)
        decimal subTotal = metalValue + wastageValue + makingChargeAmount + stoneCharge + otherCharge - discount;
        // CalculateGst throws on a negative taxable amount, so a discount larger than the charges
        // must be clamped to 0 here first.
        subTotal = Math.Max(0, subTotal); // Ensure non-negative

        // Step 6: GST
        decimal gstAmount = GstCalculator.CalculateGst(subTotal, gstPercent);

        // Step 7: Final amount
        decimal finalAmount = Math.Round(subTotal + gstAmount, 2, MidpointRounding.ToEven);

        return new EstimateItemCalculation
        {
            NetWeight = netWeight,
            MetalValue = metalValue,
            WastageWeight = wastageWeight,
            WastageValue = wastageValue,
            MakingChargeAmount = makingChargeAmount,
            SubTotal = subTotal,
            GstAmount = gstAmount,
            FinalAmount = finalAmount
        };
    }

    /// <summary>
    /// Calculates totals for multiple estimate items.
    /// </summary>
    public static EstimateTotalCalculation CalculateTotal(IEnumerable<EstimateItem> items)
    {
        // Materialise once, because the eight Sum calls below would otherwise enumerate the source
        // eight times.
        var itemList = items.ToList();
        // Sums the amounts stored on each item without recomputing them. GrandTotal is therefore
        // the sum of already-rounded final amounts. An empty list gives all zeros.
        return new EstimateTotalCalculation
        {
            TotalMetalValue = itemList.Sum(i => i.MetalValue),
            TotalWastageValue = itemList.Sum(i => i.WastageValue),
            TotalMakingCharge = itemList.Sum(i => i.MakingChargeAmount),
            TotalStoneCharge = itemList.Sum(i => i.StoneCharge),
            TotalOtherCharge = itemList.Sum(i => i.OtherCharge),
            TotalDiscount = itemList.Sum(i => i.Discount),
            TotalGst = itemList.Sum(i => i.GstAmount),
            GrandTotal = itemList.Sum(i => i.FinalAmount)
        };
    }

    /// <summary>
    /// Reverse calculates wastage percent from a target amount.
    /// This is useful when the customer says "I want to pay ₹X for this item."
    /// </summary>
    /// <returns>Calculated wastage percent that would produce the target amount.</returns>
    public static decimal ReverseCalculateWastage(
        decimal targetAmount,
        decimal grossWeight,
        decimal stoneWeight,
        decimal metalRate,
        MakingChargeMethod makingChargeMethod,
        decimal makingChargeValue,
        decimal stoneCharge,
        decimal otherCharge,
        decimal discount,
        decimal gstPercent)
    {
        // Same validation as the forward path: negative weights, or stone heavier than gross,
        // throw here.
        decimal netWeight = MetalCalculator.CalculateNetWeight(grossWeight, stoneWeight);
        // Guards the division by netWeight * metalRate below. A zero net weight or rate gives 0%
        // instead of an error.
        if (netWeight == 0 || metalRate == 0)
        {
            return 0;
        }

        // Metal value and making charge are computed exactly as in CalculateItem, so only wastage
        // is left unknown.
        decimal metalValue = MetalCalculator.CalculateMetalValue(netWeight, metalRate);
        decimal makingChargeAmount = MetalCalculator.CalculateMakingCharge(
            makingChargeMethod, makingChargeValue, netWeight, metalValue);

        // Taxable amount is the base (GST-exclusive) portion of the target total.
        // The discount is added back because it was subtracted from the subtotal.
        decimal taxable = GstCalculator.ExtractBaseAmount(targetAmount, gstPercent);
        // The residual is the wastage value that the target leaves after every other charge.
        decimal remainingForWastage = taxable - metalValue - makingChargeAmount - stoneCharge - otherCharge + discount;

        // If the target cannot even cover metal, making and other charges, the result is 0% rather
        // than a negative percent.
        if (remainingForWastage <= 0)
        {
            return 0;
        }

        // Invert wastageValue = netWeight * (wastagePercent / 100) * metalRate
        // to recover the wastage percent from the residual value.
        decimal wastagePercent = remainingForWastage / (netWeight * metalRate) * 100;
        // Example: target 70000 at 3% GST gives a base of 67961.17. With 10 g at 6000 (60000) and
        // 300 per gram making (3000), the residual is 4961.17, which gives 8.27%. Feeding the
        // result back through CalculateItem may miss the target slightly, because that path rounds
        // weight to 3 places and amounts to 2.
        return Math.Round(Math.Max(0, wastagePercent), 2, MidpointRounding.AwayFromZero);
    }
}
