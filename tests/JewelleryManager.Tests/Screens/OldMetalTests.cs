/*
 * Drives the old-metal purchase screen through its commands, then reads the purchase and
 * stock-ledger repositories to check what was stored. Each test opens a new purchase, sets weights
 * and saves. It then compares the stored purchase, its one ledger row and the screen's status
 * message with worked values.
 */
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.Infrastructure.Repositories;
using JewelleryManager.UI.ViewModels.OldMetal;

namespace JewelleryManager.Tests.Screens;

public class OldMetalTests
{
    [Fact]
    public async Task OldGoldPurchaseSavesValuesAndStockIn()
    {
        using var services = new TestServices();
        var vm = services.Get<OldMetalViewModel>();

        await vm.NewPurchaseCommand.ExecuteAsync(null);
        vm.GrossWeight = 10m;
        vm.DeductionPercent = 2m;
        await vm.SavePurchaseCommand.ExecuteAsync(null);

        var purchase = Assert.Single(await services.Get<IOldMetalPurchaseRepository>().GetByDateRangeAsync(DateTime.Today, DateTime.Today));
        Assert.Equal($"OMP-{DateTime.Today.Year}-0001", purchase.PurchaseNumber);
        // Purity and rate are never set here, so these are the new purchase's defaults. Fine
        // weight is 10 × 0.9167 = 9.167.
        Assert.Equal((MetalPurity.Gold22K, 7930m, 9.167m), (purchase.Purity, purchase.MetalRate, purchase.FineWeight));
        // Gross value is 9.167 × 7930 = 72694.31. The 2% deduction is 1453.89, and 72694.31 −
        // 1453.89 leaves 71240.42.
        Assert.Equal((72694.31m, 1453.89m, 71240.42m), (purchase.GrossValue, purchase.DeductionAmount, purchase.FinalValue));
        var ledger = Assert.Single(await services.Get<IStockLedgerRepository>().GetByReferenceAsync("OldMetalPurchase", purchase.Id));
        Assert.Equal((TransactionType.OldMetalPurchase, 10m, 9.167m, 0m), (ledger.TransactionType, ledger.WeightIn, ledger.FineWeightIn, ledger.WeightOut));
    }

    [Fact]
    public async Task ZeroGrossWeightIsRefused()
    {
        using var services = new TestServices();
        var vm = services.Get<OldMetalViewModel>();

        await vm.NewPurchaseCommand.ExecuteAsync(null);
        // Gross weight keeps the new purchase's value, which the refusal below shows counts as
        // missing.
        await vm.SavePurchaseCommand.ExecuteAsync(null);

        Assert.Equal("Gross weight is required.", vm.StatusMessage);
        Assert.Empty(await services.Get<IOldMetalPurchaseRepository>().GetByDateRangeAsync(DateTime.Today, DateTime.Today));
    }

    [Fact]
    public async Task SavingAgainAfterTheStockWriteFailedAddsOnlyTheStock()
    {
        // The first stock-ledger create is set to fail, as the status message checked after the
        // first save shows.
        using var services = new TestServices(TestServices.FailOnce<IStockLedgerRepository, StockLedgerRepository>(nameof(IStockLedgerRepository.CreateAsync)));
        var vm = services.Get<OldMetalViewModel>();

        await vm.NewPurchaseCommand.ExecuteAsync(null);
        vm.GrossWeight = 10m;
        await vm.SavePurchaseCommand.ExecuteAsync(null);
        Assert.Equal("Error: database is locked", vm.StatusMessage);
        // The retry must not store a second purchase: one purchase with a single 10 g ledger row
        // is expected.
        await vm.SavePurchaseCommand.ExecuteAsync(null);

        var purchase = Assert.Single(await services.Get<IOldMetalPurchaseRepository>().GetByDateRangeAsync(DateTime.Today, DateTime.Today));
        Assert.Equal(10m, Assert.Single(await services.Get<IStockLedgerRepository>().GetByReferenceAsync("OldMetalPurchase", purchase.Id)).WeightIn);
    }
}
