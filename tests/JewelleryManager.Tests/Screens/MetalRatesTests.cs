/*
 * Checks MetalRatesViewModel against the six rates the test database holds for today, and checks
 * that a saved rate reaches the dashboard and new estimates. OpenAsync waits for the background
 * load to list all six rates before a test acts. Saving uses the view model's SelectedDate, Metal,
 * Purity and RatePerGram. The second test shows that with none of these changed except the rate, a
 * save applies to gold 22K for today.
 */
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.UI.ViewModels.Dashboard;
using JewelleryManager.UI.ViewModels.Estimates;
using JewelleryManager.UI.ViewModels.MetalRates;

namespace JewelleryManager.Tests.Screens;

public class MetalRatesTests
{
    private static async Task<MetalRatesViewModel> OpenAsync(TestServices services)
    {
        var vm = services.Get<MetalRatesViewModel>();
        await TestServices.WaitUntil(() => vm.Rates.Count == 6);
        return vm;
    }

    [Fact]
    public async Task TodaysSeededRatesAreListed()
    {
        using var services = new TestServices();
        var vm = await OpenAsync(services);
        Assert.Contains(vm.Rates, r => r.Purity == MetalPurity.Gold22K && r.RatePerGram == 7930m && r.Date == DateTime.Today);
    }

    [Fact]
    public async Task NewTodayRateReplacesSeededOneForDashboardAndEstimate()
    {
        using var services = new TestServices();
        var vm = await OpenAsync(services);
        vm.RatePerGram = 8100m;
        await vm.SaveRateCommand.ExecuteAsync(null);

        // The same date and purity replaces the stored rate rather than adding a row, so the count
        // stays at six.
        Assert.Equal(6, vm.Rates.Count);
        Assert.Equal(8100m, vm.Rates.Single(r => r.Purity == MetalPurity.Gold22K).RatePerGram);
        var dashboard = services.Get<DashboardViewModel>();
        await TestServices.WaitUntil(() => !dashboard.IsLoading);
        Assert.Equal(8100m, dashboard.Gold22KRate);
        var estimates = services.Get<EstimatesViewModel>();
        // A fresh estimate picks up the new rate as its GoldRate.
        await estimates.NewEstimateCommand.ExecuteAsync(null);
        Assert.Equal(8100m, estimates.GoldRate);
    }

    [Fact]
    public async Task RateForAnotherDateAppearsInHistory()
    {
        using var services = new TestServices();
        var vm = await OpenAsync(services);
        vm.SelectedDate = DateTime.Today.AddDays(-3);
        vm.Metal = Metal.Silver;
        vm.Purity = MetalPurity.Silver999;
        vm.RatePerGram = 99m;
        await vm.SaveRateCommand.ExecuteAsync(null);

        // Rates lists only the selected date, which now holds just the new silver rate; History
        // spans dates, newest first.
        Assert.Single(vm.Rates);
        Assert.Equal([DateTime.Today, DateTime.Today.AddDays(-3)], vm.History.Select(r => r.Date));
        Assert.Equal(99m, vm.History[1].RatePerGram);
    }

    [Fact]
    public async Task DeleteRemovesSelectedRate()
    {
        using var services = new TestServices();
        var vm = await OpenAsync(services);
        vm.SelectedRate = vm.Rates.Single(r => r.Purity == MetalPurity.Gold22K);
        await vm.DeleteRateCommand.ExecuteAsync(null);

        Assert.Equal(5, vm.Rates.Count);
        // No earlier 22K gold rate exists, so once today's is deleted there is no latest rate at
        // all.
        Assert.Null(await services.Get<IMetalRateRepository>().GetLatestRateAsync(Metal.Gold, MetalPurity.Gold22K));
    }

    [Fact]
    public async Task ZeroRateIsRefused()
    {
        using var services = new TestServices();
        var vm = await OpenAsync(services);
        vm.RatePerGram = 0m;
        await vm.SaveRateCommand.ExecuteAsync(null);

        Assert.Equal("Rate must be greater than zero.", vm.StatusMessage);
        // The refused save leaves today's 22K rate at its seeded value.
        Assert.Equal(7930m, vm.Rates.Single(r => r.Purity == MetalPurity.Gold22K).RatePerGram);
    }
}
