/*
 * Checks the reports screen against purchases and sales written for today directly through the
 * repositories. The helpers build minimal rows: a purchase with fine weight 1 and a given final
 * value and payment, and an itemless sale. Each test then runs one load command and reads the
 * screen's lists and totals.
 */
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.UI.ViewModels.Reports;

namespace JewelleryManager.Tests.Screens;

public class ReportsTests
{
    private static Task<long> AddPurchaseAsync(TestServices services, string number, Metal metal, decimal value, decimal paid) =>
        services.Get<IOldMetalPurchaseRepository>().CreateAsync(new OldMetalPurchase
        {
            PurchaseNumber = number, Date = DateTime.Today, Metal = metal,
            Purity = metal == Metal.Gold ? MetalPurity.Gold22K : MetalPurity.Silver925,
            FineWeight = 1m, FinalValue = value, PaymentAmount = paid,
        });

    private static Task<long> AddSaleAsync(TestServices services, string number, decimal total, decimal balance) =>
        services.Get<ISaleRepository>().CreateAsync(new Sale
        {
            SaleNumber = number, Date = DateTime.Today, TotalAmount = total, GrandTotal = total,
            PaymentReceived = total - balance, Balance = balance,
        }, []);

    [Fact]
    public async Task PurchaseStatementFiltersByMetalAndShowsPendingPayout()
    {
        using var services = new TestServices();
        await AddPurchaseAsync(services, "OMP-1", Metal.Gold, 50000m, 50000m);
        await AddPurchaseAsync(services, "OMP-2", Metal.Silver, 8000m, 4000m);
        var vm = services.Get<ReportsViewModel>();

        vm.MetalFilter = Metal.Gold;
        await vm.LoadPurchaseStatementCommand.ExecuteAsync(null);
        Assert.Equal("OMP-1", Assert.Single(vm.PurchaseEntries).PurchaseNumber);
        Assert.True(vm.PurchaseSummary.IsReconciled);
        Assert.Equal(50000m, vm.PurchaseSummary.TotalCashPaid);
        // With only the gold purchase selected, the 50000 value was paid in full.
        Assert.Equal("All Purchase Accounts 100% Reconciled & Disbursed", vm.PurchaseSummary.ValidationStatusText);

        vm.MetalFilter = null;
        await vm.LoadPurchaseStatementCommand.ExecuteAsync(null);
        Assert.Equal(2, vm.PurchaseEntries.Count);
        Assert.True(vm.PurchaseSummary.IsReconciled);
        // Across both purchases, the silver one's 8000 final value less 4000 paid leaves 4000
        // pending, and the summary still counts as reconciled.
        Assert.Equal(4000m, vm.PurchaseSummary.TotalPendingPayable);
        Assert.Contains("Pending Payout", vm.PurchaseSummary.ValidationStatusText);
    }

    [Fact]
    public async Task SalesReportSumsTotalsAndBalances()
    {
        using var services = new TestServices();
        await AddSaleAsync(services, "S-1", 10000m, 2500m);
        await AddSaleAsync(services, "S-2", 6000m, 0m);
        var vm = services.Get<ReportsViewModel>();

        await vm.LoadSalesCommand.ExecuteAsync(null);
        Assert.Equal(2, vm.Sales.Count);
        Assert.Equal(16000m, vm.SalesTotal);
        // The balance is 2500 + 0 across the two sales.
        Assert.Equal(2500m, vm.SalesBalance);
    }

    [Fact]
    public async Task TodayTotalsMatchWhatWasEnteredToday()
    {
        using var services = new TestServices();
        await services.Get<IEstimateRepository>().CreateAsync(
            new Estimate { EstimateNumber = "E-1", Date = DateTime.Today, GrandTotal = 3000m }, []);
        await AddSaleAsync(services, "S-1", 10000m, 0m);
        await AddPurchaseAsync(services, "OMP-1", Metal.Gold, 50000m, 50000m);
        await AddPurchaseAsync(services, "OMP-2", Metal.Silver, 8000m, 4000m);
        var vm = services.Get<ReportsViewModel>();

        await vm.LoadTodayTotalsCommand.ExecuteAsync(null);
        Assert.Equal(3000m, vm.TodayEstimatesTotal);
        Assert.Equal(10000m, vm.TodaySalesTotal);
        Assert.Equal(50000m, vm.TodayOldGoldTotal);
        // The old-metal totals follow final values, 50000 and 8000, not the 4000 paid on the
        // silver purchase.
        Assert.Equal(8000m, vm.TodayOldSilverTotal);
    }
}
