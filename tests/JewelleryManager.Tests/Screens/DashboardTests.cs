/*
 * Seeds one estimate and a 25 g opening-stock ledger row for today, then checks the figures the
 * dashboard loads. The asserted rates are ones the test database already holds for today, not ones
 * written here. DashboardViewModel starts loading by itself when created, so the test waits for
 * IsLoading to clear before reading.
 */
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.UI.ViewModels.Dashboard;

namespace JewelleryManager.Tests.Screens;

public class DashboardTests
{
    [Fact]
    public async Task ShowsTodaysRatesCountsStockAndValidation()
    {
        using var services = new TestServices();
        // [] passes no estimate items; an active estimate dated today still counts toward
        // TodayEstimates.
        await services.Get<IEstimateRepository>().CreateAsync(new Estimate { EstimateNumber = "EST-1", Date = DateTime.Today, Status = TransactionStatus.Active }, []);
        await services.Get<IStockLedgerRepository>().CreateAsync(new StockLedger
        {
            TransactionDate = DateTime.Today, Metal = Metal.Gold, Purity = MetalPurity.Gold22K,
            TransactionType = TransactionType.OpeningStock, WeightIn = 25m
        });

        var vm = services.Get<DashboardViewModel>();
        await TestServices.WaitUntil(() => !vm.IsLoading);

        Assert.True(vm.IsRatesForToday);
        Assert.Equal((8650m, 7930m, 97m), (vm.Gold24KRate, vm.Gold22KRate, vm.Silver925Rate));
        Assert.Equal((1, 0), (vm.TodayEstimates, vm.TodaySales));
        Assert.Equal((25m, 0m), (vm.GoldStock, vm.SilverStock));
        Assert.Equal("Pending", vm.StockValidationStatus);
    }
}
