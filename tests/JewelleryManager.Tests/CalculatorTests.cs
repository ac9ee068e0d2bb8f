using JewelleryManager.Domain.Calculators;
using JewelleryManager.Domain.Enums;

namespace JewelleryManager.Tests;

public class CalculatorTests
{
    [Fact]
    public void NetWeightSubtractsStoneWeight()
    {
        Assert.Equal(9.5m, MetalCalculator.CalculateNetWeight(10m, 0.5m));
    }
}
