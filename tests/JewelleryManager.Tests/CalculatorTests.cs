/*
 * Checks the domain calculators and the amount-in-words helper against fixed worked figures: net
 * and fine weight, the three making-charge methods, GST added and taken out, the old-metal
 * exchange chain, the reverse wastage search, and scheme weight and target. Alongside the exact
 * results, several cases pin which inputs must throw ArgumentException.
 */
using JewelleryManager.Domain.Calculators;
using JewelleryManager.Domain.Enums;
using JewelleryManager.UI.Printing;

namespace JewelleryManager.Tests;

public class CalculatorTests
{
    [Fact]
    public void NetAndFineWeight()
    {
        // Net weight is gross minus stone, 10 − 0.5 = 9.5. A stone weight above the gross weight,
        // or a negative gross weight, is rejected.
        Assert.Equal(9.5m, MetalCalculator.CalculateNetWeight(10m, 0.5m));
        Assert.Throws<ArgumentException>(() => MetalCalculator.CalculateNetWeight(1m, 2m));
        Assert.Throws<ArgumentException>(() => MetalCalculator.CalculateNetWeight(-1m, 0m));
        // 10 g at Gold22K gives 9.167 fine; a purity of zero or an enum value outside MetalPurity
        // is rejected.
        Assert.Equal(9.167m, MetalCalculator.CalculateFineWeight(10m, MetalPurity.Gold22K));
        Assert.Equal(9.25m, MetalCalculator.CalculateFineWeight(10m, MetalPurity.Silver925));
        Assert.Throws<ArgumentException>(() => MetalCalculator.CalculateFineWeight(10m, 0m));
        Assert.Throws<ArgumentException>(() => MetalCalculator.CalculateFineWeight(10m, (MetalPurity)999));
    }

    [Fact]
    public void MakingChargeMethods()
    {
        // Per gram is 300 × 10 = 3000; percentage is 12% of 60000 = 7200; a fixed amount is
        // returned as given.
        Assert.Equal(3000m, MetalCalculator.CalculateMakingCharge(MakingChargeMethod.PerGram, 300m, 10m, 60000m));
        Assert.Equal(7200m, MetalCalculator.CalculateMakingCharge(MakingChargeMethod.Percentage, 12m, 10m, 60000m));
        Assert.Equal(1500m, MetalCalculator.CalculateMakingCharge(MakingChargeMethod.FixedAmount, 1500m, 10m, 60000m));
    }

    [Fact]
    public void GstAndBaseExtraction()
    {
        // 3% of 10000 is 300, and taking the base out of 10300 at 3% gives back 10000.
        Assert.Equal(300m, GstCalculator.CalculateGst(10000m, 3m));
        Assert.Equal(10300m, GstCalculator.CalculateAmountWithGst(10000m, 3m));
        Assert.Equal(10000m, GstCalculator.ExtractBaseAmount(10300m, 3m));
        Assert.Throws<ArgumentException>(() => GstCalculator.CalculateGst(-1m, 3m));
    }

    [Fact]
    public void OldMetalChain()
    {
        // The chain in figures: net 10.5 − 0.5 = 10, fine 10 × 0.9167 = 9.167, value 9.167 × 6000
        // = 55002, and a 2% deduction of 1100.04 leaves 53901.96.
        var result = OldMetalCalculator.Calculate(10.5m, 0.5m, MetalPurity.Gold22K, 6000m, 2m);

        Assert.Equal(10m, result.NetWeight);
        Assert.Equal(0.9167m, result.PurityFactor);
        Assert.Equal(9.167m, result.FineWeight);
        Assert.Equal(55002.00m, result.GrossValue);
        Assert.Equal(1100.04m, result.DeductionAmount);
        Assert.Equal(53901.96m, result.FinalValue);
    }

    [Fact]
    public void ReverseWastageFindsThePercentForATarget()
    {
        // A target of 70000 needs 8.27% wastage; a target of 50000 gives 0 rather than a negative
        // percent.
        Assert.Equal(8.27m, EstimateCalculator.ReverseCalculateWastage(70000m, 10m, 0m, 6000m, MakingChargeMethod.PerGram, 300m, 0m, 0m, 0m, 3m));
        Assert.Equal(0m, EstimateCalculator.ReverseCalculateWastage(50000m, 10m, 0m, 6000m, MakingChargeMethod.PerGram, 300m, 0m, 0m, 0m, 3m));

        // Feeding the found percent back lands within 10 of the target, since the percent is
        // rounded to two places.
        var item = EstimateCalculator.CalculateItem(10m, 0m, 6000m, 8.27m, MakingChargeMethod.PerGram, 300m, 0m, 0m, 0m, 3m);
        Assert.InRange(item.FinalAmount, 69990m, 70010m);
    }

    [Fact]
    public void SchemeWeightAndTarget()
    {
        // 50000 ÷ 6000 gives 8.333 g; a zero rate is rejected. The target is 5000 × 11 = 55000,
        // and zero months is rejected.
        Assert.Equal(8.333m, SchemeCalculator.CalculateGoldWeightForPayment(50000m, 6000m));
        Assert.Throws<ArgumentException>(() => SchemeCalculator.CalculateGoldWeightForPayment(50000m, 0m));
        Assert.Equal(55000m, SchemeCalculator.CalculateTargetAmount(5000m, 11));
        Assert.Throws<ArgumentException>(() => SchemeCalculator.CalculateTargetAmount(5000m, 0));
    }

    [Fact]
    public void AmountInWordsKeepsTheSignOfARefund()
    {
        Assert.Equal("Minus One Rupees and Twenty Five Paise Only", NumberToWords.ConvertToIndianCurrencyWords(-1.25m));
    }
}
