/*
 * Exercises the product-tag screen by adding tags through its new and save commands. It then
 * checks the listed tags, the gold and silver summary, search and filters, scan lookup, editing,
 * deletion and refusals of bad input. Open waits for the screen's first load before any command
 * runs. Add always runs NewTag, fills the edit fields and runs SaveTag, so a refused save leaves
 * the screen in edit mode. The last test reads tag-printing settings straight back from the
 * settings repository.
 */
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.UI.Printing;
using JewelleryManager.UI.ViewModels.Tags;

namespace JewelleryManager.Tests.Screens;

public class ProductTagsTests
{
    private static async Task<ProductTagsViewModel> Open(TestServices services)
    {
        var vm = services.Get<ProductTagsViewModel>();
        // Tests start only once the screen reports no load in progress, so their assertions see a
        // settled list.
        await TestServices.WaitUntil(() => !vm.IsLoading);
        return vm;
    }

    private static async Task Add(ProductTagsViewModel vm, string itemType, Metal metal, decimal gross, decimal stone, string barcode = "")
    {
        await vm.NewTagCommand.ExecuteAsync(null);
        vm.EditItemType = itemType;
        vm.EditMetal = metal;
        vm.EditGrossWeight = gross;
        vm.EditStoneWeight = stone;
        // The barcode defaults to empty, and the first test expects such a tag's barcode to equal
        // its tag number.
        vm.EditBarcode = barcode;
        await vm.SaveTagCommand.ExecuteAsync(null);
    }

    [Fact]
    public async Task AddsTwoTagsAndListsThemWithInStockSummary()
    {
        using var services = new TestServices();
        var vm = await Open(services);
        await Add(vm, "Ring", Metal.Gold, 10m, 0.5m);
        await Add(vm, "Anklet", Metal.Silver, 25m, 0m, "SCAN-1");

        Assert.Equal(2, vm.Tags.Count);
        var ring = vm.Tags.Single(t => t.ItemType == "Ring");
        // Net weight is gross less stone: 10 − 0.5 = 9.5. Gold gives 22K purity here and silver
        // gives 925.
        Assert.Equal(9.5m, ring.NetWeight);
        Assert.Equal(MetalPurity.Gold22K, ring.Purity);
        Assert.Equal(ring.TagNumber, ring.Barcode);
        Assert.StartsWith("TAG-", ring.TagNumber);
        Assert.Equal(MetalPurity.Silver925, vm.Tags.Single(t => t.ItemType == "Anklet").Purity);
        Assert.Equal("SCAN-1", vm.Tags.Single(t => t.ItemType == "Anklet").Barcode);
        Assert.NotEqual(vm.Tags[0].TagNumber, vm.Tags[1].TagNumber);
        // GoldWeight is 10, the ring's gross weight rather than its 9.5 net weight.
        Assert.Equal((1, 10m, 1, 25m), (vm.GoldCount, vm.GoldWeight, vm.SilverCount, vm.SilverWeight));
    }

    [Fact]
    public async Task SearchesAndFiltersByStatusAndMetal()
    {
        using var services = new TestServices();
        var vm = await Open(services);
        await Add(vm, "Gold Ring", Metal.Gold, 5m, 0m);
        await Add(vm, "Silver Ring", Metal.Silver, 8m, 0m);
        await Add(vm, "Chain", Metal.Gold, 12m, 0m);
        await Add(vm, "Bangle", Metal.Gold, 20m, 0m);

        // The search ignores case: "ring" matches Gold Ring and Silver Ring, and the silver filter
        // then narrows the list to one.
        vm.SearchText = "ring";
        await TestServices.WaitUntil(() => vm.Tags.Count == 2);
        vm.FilterMetal = Metal.Silver;
        await TestServices.WaitUntil(() => vm.Tags.Count == 1);
        Assert.Equal("Silver Ring", vm.Tags[0].ItemType);

        vm.SearchText = "";
        // The list already holds one row before the reload, so the wait also needs IsLoading
        // false. That confirms the cleared search was applied with the silver filter still set.
        await TestServices.WaitUntil(() => vm.Tags.Count == 1 && vm.Tags[0].ItemType == "Silver Ring" && !vm.IsLoading);
        vm.FilterMetal = Metal.Gold;
        // With no search, the gold filter lists Ring, Chain and Bangle. None of them is sold, so
        // the Sold status empties the list.
        await TestServices.WaitUntil(() => vm.Tags.Count == 3);
        vm.FilterStatus = ProductTagStatus.Sold;
        await TestServices.WaitUntil(() => vm.Tags.Count == 0);
    }

    [Fact]
    public async Task FindsATagByScannedBarcodeOrTagNumberAndSelectsIt()
    {
        using var services = new TestServices();
        var vm = await Open(services);
        await Add(vm, "Ring", Metal.Gold, 4m, 0m, "8901234");
        await Add(vm, "Chain", Metal.Gold, 9m, 0m);
        var chain = vm.Tags.Single(t => t.ItemType == "Chain");

        vm.ScanText = "8901234";
        await vm.FindTagCommand.ExecuteAsync(null);
        Assert.Equal("Ring", vm.SelectedTag?.ItemType);
        // A lower-cased tag number must still find the chain, so tag-number lookup ignores case.
        vm.ScanText = chain.TagNumber.ToLowerInvariant();
        await vm.FindTagCommand.ExecuteAsync(null);
        Assert.Equal(chain.Id, vm.SelectedTag?.Id);
        // The ring marked by the earlier scan stays marked, so two rows carry IsSelected.
        Assert.Equal(2, vm.Tags.Count(t => t.IsSelected));

        vm.ScanText = "NOPE";
        await vm.FindTagCommand.ExecuteAsync(null);
        Assert.Equal("No tag found for NOPE.", vm.StatusMessage);
    }

    [Fact]
    public async Task EditsTheSelectedTag()
    {
        using var services = new TestServices();
        var vm = await Open(services);
        await Add(vm, "Ring", Metal.Gold, 10m, 0m);
        vm.SelectedTag = vm.Tags[0];
        vm.EditTagCommand.Execute(null);
        Assert.Equal("Ring", vm.EditItemType);
        vm.EditItemType = "Stone Ring";
        vm.EditStoneWeight = 1.25m;
        vm.EditStatus = ProductTagStatus.Reserved;
        await vm.SaveTagCommand.ExecuteAsync(null);

        var tag = Assert.Single(vm.Tags);
        Assert.Equal(("Stone Ring", 8.75m, ProductTagStatus.Reserved), (tag.ItemType, tag.NetWeight, tag.Status));
        // Net weight becomes 10 − 1.25 = 8.75. The tag, now reserved, no longer counts in the gold
        // summary.
        Assert.Equal(0, vm.GoldCount);
    }

    [Fact]
    public async Task DeletesTheSelectedTag()
    {
        using var services = new TestServices();
        var vm = await Open(services);
        await Add(vm, "Ring", Metal.Gold, 10m, 0m);
        await Add(vm, "Chain", Metal.Gold, 6m, 0m);
        vm.SelectedTag = vm.Tags.Single(t => t.ItemType == "Ring");
        await vm.DeleteTagCommand.ExecuteAsync(null);

        Assert.Equal("Chain", Assert.Single(vm.Tags).ItemType);
        // Only the 6 g chain remains in the gold summary.
        Assert.Equal((1, 6m), (vm.GoldCount, vm.GoldWeight));
    }

    [Fact]
    public async Task RefusesAMissingItemTypeAndStoneOverGross()
    {
        using var services = new TestServices();
        var vm = await Open(services);
        await Add(vm, " ", Metal.Gold, 10m, 0m);
        Assert.Equal("Item type is required.", vm.StatusMessage);
        await Add(vm, "Ring", Metal.Gold, 2m, 3m);
        // Stone weight 3 over gross weight 2 is refused. StartsWith allows more text after the
        // message.
        Assert.StartsWith("Stone weight cannot exceed gross weight.", vm.StatusMessage);
        // The refused save keeps the edit form open and stores no tag.
        Assert.True(vm.IsEditing);
        Assert.Empty(vm.Tags);
    }

    [Fact]
    public async Task TagPrintingLeavesOutStoneWeightWhenSetOff()
    {
        using var services = new TestServices();
        var settings = services.Get<ISettingsRepository>();
        // The flag is written as the string "false" under the key and group that
        // LoadFromSettingsAsync reads.
        await settings.SetValueAsync("Tag_ShowStoneWeight", "false", "TagPrinting");

        Assert.False((await TagPrintConfig.LoadFromSettingsAsync(settings)).ShowStoneWeight);
    }
}
