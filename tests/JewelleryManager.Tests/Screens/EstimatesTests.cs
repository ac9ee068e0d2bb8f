/*
 * Runs EstimatesViewModel through creating, editing, duplicating and cancelling an estimate, and
 * through barcode scanning, checking what reaches IEstimateRepository. Jewellery types load in the
 * background, so each test waits for them before issuing commands. A new estimate starts with one
 * blank line in Items and takes the next EST-year-NNNN number. SaveEstimateCommand writes header
 * totals that are sums of the line amounts.
 */
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.UI.ViewModels.Estimates;

namespace JewelleryManager.Tests.Screens;

public class EstimatesTests
{
    /// <summary>
    /// Estimate numbers embed the current year, so the expectations are built from today.
    /// </summary>
    private static readonly string Year = DateTime.Today.Year.ToString();

    [Fact]
    public async Task NewEstimateSavesEditsDuplicatesAndCancels()
    {
        using var services = new TestServices();
        var repo = services.Get<IEstimateRepository>();
        var vm = services.Get<EstimatesViewModel>();
        await TestServices.WaitUntil(() => vm.JewelleryTypes.Count > 0);

        await vm.NewEstimateCommand.ExecuteAsync(null);
        Assert.Equal($"EST-{Year}-0001", vm.EstimateNumber);
        vm.Items[0].JewelleryType = "Ring";
        vm.Items[0].GrossWeight = 10m;
        vm.AddItemCommand.Execute(null);
        vm.Items[1].JewelleryType = "Anklet";
        vm.Items[1].GrossWeight = 50m;
        await vm.SaveEstimateCommand.ExecuteAsync(null);

        var saved = await repo.GetByNumberAsync($"EST-{Year}-0001");
        Assert.NotNull(saved);
        var items = (await repo.GetItemsAsync(saved.Id)).ToList();
        // Purity comes from the jewellery type's default: the Ring gets 22K gold, the Anklet 925
        // silver.
        Assert.Equal(new[] { MetalPurity.Gold22K, MetalPurity.Silver925 }, items.Select(i => i.Purity));
        // The 22K rate of 7930 per gram times 10 g gives 79300.
        Assert.Equal(7930m * 10m, items[0].MetalValue);
        Assert.True(saved.GrandTotal > 0);
        Assert.Equal(items.Sum(i => i.FinalAmount), saved.GrandTotal);
        Assert.Equal(items.Sum(i => i.MetalValue), saved.TotalMetalValue);
        Assert.Equal(items.Sum(i => i.GstAmount), saved.TotalGst);

        vm.SelectedEstimate = saved;
        await vm.EditEstimateCommand.ExecuteAsync(null);
        vm.Items[0].GrossWeight = 12m;
        await vm.SaveEstimateCommand.ExecuteAsync(null);
        var edited = await repo.GetByIdAsync(saved.Id);
        // Saving after an edit updates the same record rather than creating a new number.
        Assert.Equal(12m, (await repo.GetItemsAsync(saved.Id)).First().GrossWeight);
        Assert.Equal((await repo.GetItemsAsync(saved.Id)).Sum(i => i.FinalAmount), edited!.GrandTotal);

        vm.SelectedEstimate = edited;
        await vm.DuplicateEstimateCommand.ExecuteAsync(null);
        // The duplicate takes the next number, 0002, and carries the edited lines.
        Assert.Equal($"EST-{Year}-0002", vm.EstimateNumber);
        await vm.SaveEstimateCommand.ExecuteAsync(null);
        var copy = await repo.GetByNumberAsync($"EST-{Year}-0002");
        Assert.Equal(edited.GrandTotal, copy!.GrandTotal);
        Assert.Equal(2, (await repo.GetItemsAsync(copy.Id)).Count());

        vm.SelectedEstimate = edited;
        await vm.CancelEstimateCommand.ExecuteAsync(null);
        Assert.Equal(TransactionStatus.Cancelled, (await repo.GetByIdAsync(saved.Id))!.Status);
        // Cancelling only changes the status; the lines remain.
        Assert.Equal(2, (await repo.GetItemsAsync(saved.Id)).Count());
    }

    [Fact]
    public async Task ScanningAddsStockedTagAndRefusesUnknownBarcode()
    {
        using var services = new TestServices();
        var tag = new ProductTag { ItemType = "Chain", Purity = MetalPurity.Gold22K, GrossWeight = 8m, NetWeight = 8m, Barcode = "BC-100" };
        await services.Get<IProductTagRepository>().CreateAsync(tag);
        var vm = services.Get<EstimatesViewModel>();
        await TestServices.WaitUntil(() => vm.JewelleryTypes.Count > 0);
        await vm.NewEstimateCommand.ExecuteAsync(null);

        vm.ScannedBarcode = "BC-100";
        await vm.ScanBarcodeCommand.ExecuteAsync(null);
        // The scanned tag fills the new estimate's blank line instead of adding a second one.
        var line = Assert.Single(vm.Items);
        // Net weight comes from the tag and the rate from today's 22K rate.
        Assert.Equal((8m, 7930m), (line.NetWeight, line.MetalRate));
        Assert.Equal(line.FinalAmount, vm.GrandTotal);

        vm.ScannedBarcode = "NOPE";
        await vm.ScanBarcodeCommand.ExecuteAsync(null);
        Assert.Equal("❌ Barcode 'NOPE' not found in inventory.", vm.ScanStatusMessage);
        // An unknown barcode leaves the lines as they were.
        Assert.Single(vm.Items);
    }
}
