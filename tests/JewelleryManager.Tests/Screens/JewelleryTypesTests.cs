/*
 * Tests the jewellery-type master screen through JewelleryTypesViewModel against a database seeded
 * with ten types. The view model loads in the background, so each test waits for all ten before
 * acting. SaveItemCommand saves the Edit* fields, which NewItemCommand clears and EditItemCommand
 * fills from SelectedItem. ToggleActiveCommand flips the selected type's active flag. The last
 * test makes the repository update fail, to check that the view model's copy stays unchanged when
 * the save does not go through.
 */
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.Infrastructure.Repositories;
using JewelleryManager.UI.ViewModels.Masters;

namespace JewelleryManager.Tests.Screens;

public class JewelleryTypesTests
{
    [Fact]
    public async Task AddEditAndDeactivateType()
    {
        using var services = new TestServices();
        var vm = services.Get<JewelleryTypesViewModel>();
        await TestServices.WaitUntil(() => vm.JewelleryItems.Count == 10);
        // Each purity is shown as a label, a percentage and a fineness, so 22K appears as 91.67%
        // and 0.9167.
        Assert.Contains(new PurityDisplayInfo("22K", "91.67%", "0.9167"), vm.PurityInfo);

        vm.NewItemCommand.Execute(null);
        // Surrounding spaces are trimmed, so the type is stored as "Toe Ring".
        vm.EditItemType = " Toe Ring ";
        await vm.SaveItemCommand.ExecuteAsync(null);
        vm.SelectedItem = Assert.Single(vm.JewelleryItems, i => i.ItemType == "Toe Ring");

        vm.EditItemCommand.Execute(null);
        vm.EditMetal = Metal.Silver;
        vm.EditWastagePercent = 2m;
        await vm.SaveItemCommand.ExecuteAsync(null);
        var edited = Assert.Single(vm.JewelleryItems, i => i.ItemType == "Toe Ring");
        // Switching the metal to silver resets the default purity to Silver999 rather than keeping
        // a gold purity.
        Assert.Equal((Metal.Silver, MetalPurity.Silver999, 2m), (edited.Metal, edited.DefaultPurity, edited.DefaultWastagePercent));

        vm.SelectedItem = edited;
        await vm.ToggleActiveCommand.ExecuteAsync(null);
        Assert.False(Assert.Single(vm.JewelleryItems, i => i.ItemType == "Toe Ring").IsActive);
        // A deactivated type is left out of GetAllAsync(false).
        Assert.DoesNotContain(await services.Get<IJewelleryItemRepository>().GetAllAsync(false), i => i.ItemType == "Toe Ring");
    }

    [Fact]
    public async Task EmptyNameIsRefused()
    {
        using var services = new TestServices();
        var vm = services.Get<JewelleryTypesViewModel>();
        await TestServices.WaitUntil(() => vm.JewelleryItems.Count == 10);

        vm.NewItemCommand.Execute(null);
        vm.EditItemType = "  ";
        await vm.SaveItemCommand.ExecuteAsync(null);

        Assert.Equal("Item Type is required.", vm.StatusMessage);
        Assert.Equal(10, (await services.Get<IJewelleryItemRepository>().GetAllAsync(true)).Count());
    }

    [Fact]
    public async Task ToggleThatIsNotSavedLeavesTheTypeAsStored()
    {
        // The repository is set up so its UpdateAsync call fails in this test, and the view model
        // shows that failure as its status message.
        using var services = new TestServices(TestServices.FailOnce<IJewelleryItemRepository, JewelleryItemRepository>(nameof(IJewelleryItemRepository.UpdateAsync)));
        var vm = services.Get<JewelleryTypesViewModel>();
        await TestServices.WaitUntil(() => vm.JewelleryItems.Count == 10);
        vm.SelectedItem = vm.JewelleryItems[0];

        await vm.ToggleActiveCommand.ExecuteAsync(null);

        // The failed save leaves IsActive true on the selected item and reports the error.
        Assert.Equal((true, "Error: database is locked"), (vm.SelectedItem.IsActive, vm.StatusMessage));
        Assert.Equal(10, (await services.Get<IJewelleryItemRepository>().GetAllAsync(false)).Count());
    }
}
