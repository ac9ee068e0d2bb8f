/*
 * Checks MainViewModel's start-up state and navigation. It opens on the dashboard and sets the
 * license badge asynchronously, so the test polls for the trial text. NavigateToCommand replaces
 * CurrentViewModel according to the string key it is given.
 */
using JewelleryManager.UI.ViewModels;
using JewelleryManager.UI.ViewModels.Customers;
using JewelleryManager.UI.ViewModels.Dashboard;
using JewelleryManager.UI.ViewModels.Estimates;
using JewelleryManager.UI.ViewModels.Maintenance;
using JewelleryManager.UI.ViewModels.Masters;
using JewelleryManager.UI.ViewModels.MetalRates;
using JewelleryManager.UI.ViewModels.OldMetal;
using JewelleryManager.UI.ViewModels.Reports;
using JewelleryManager.UI.ViewModels.Sales;
using JewelleryManager.UI.ViewModels.Schemes;
using JewelleryManager.UI.ViewModels.Stock;
using JewelleryManager.UI.ViewModels.Tags;

namespace JewelleryManager.Tests.Screens;

public class MainWindowTests
{
    [Fact]
    public async Task StartsOnTheDashboardInTrialAndEveryKeyOpensItsScreen()
    {
        using var services = new TestServices();
        var vm = services.Get<MainViewModel>();

        Assert.IsType<DashboardViewModel>(vm.CurrentViewModel);
        await TestServices.WaitUntil(() => vm.LicenseBadgeText == "⏳ TRIAL (7 Days Left)");

        // Each key passed to the command, with the view model type it must open.
        var screens = new Dictionary<string, Type>
        {
            ["Customers"] = typeof(CustomersViewModel), ["JewelleryTypes"] = typeof(JewelleryTypesViewModel),
            ["MetalRates"] = typeof(MetalRatesViewModel), ["Estimates"] = typeof(EstimatesViewModel),
            ["Sales"] = typeof(SalesViewModel), ["ProductTags"] = typeof(ProductTagsViewModel),
            ["OldGoldSilver"] = typeof(OldMetalViewModel), ["Maintenance"] = typeof(MaintenanceViewModel),
            ["Schemes"] = typeof(SchemesViewModel), ["Stock"] = typeof(StockViewModel),
            ["Reports"] = typeof(ReportsViewModel),
        };
        foreach (var (key, type) in screens)
        {
            // CurrentViewModel is already replaced when Execute returns, so it is asserted
            // straight away with no waiting.
            vm.NavigateToCommand.Execute(key);
            Assert.IsType(type, vm.CurrentViewModel);
        }
    }
}
