/*
 * Tests the stock screen and its validation part on top of one seeded day. The day holds a 10 g
 * old 22K gold purchase made through the old-metal screen and a 3.5 g 22K sale written directly
 * with its ledger row. The tests check per-purity current weights, fine stock, the ledger list and
 * its date filter, a validation that records a shortage and posts an adjustment, and closing the
 * day. After saving, the validation result is read back from the day-closing record and the
 * dashboard.
 */
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.UI.ViewModels.Dashboard;
using JewelleryManager.UI.ViewModels.OldMetal;
using JewelleryManager.UI.ViewModels.Stock;

namespace JewelleryManager.Tests.Screens;

public class StockTests
{
    /// <summary>
    /// Buys 10 g of old 22K gold through the old-metal screen, then sells 3.5 g of 22K, writing
    /// the sale and its ledger row out as the sales screen does; returns the loaded stock screen.
    /// </summary>
    private static async Task<StockViewModel> SeedAsync(TestServices services)
    {
        var oldMetal = services.Get<OldMetalViewModel>();
        await oldMetal.NewPurchaseCommand.ExecuteAsync(null);
        oldMetal.GrossWeight = 10m;
        await oldMetal.SavePurchaseCommand.ExecuteAsync(null);

        var saleId = await services.Get<ISaleRepository>().CreateAsync(
            new Sale { SaleNumber = "S-1", Date = DateTime.Today },
            [new SaleItem { JewelleryType = "Ring", Metal = Metal.Gold, Purity = MetalPurity.Gold22K, GrossWeight = 3.5m, NetWeight = 3.5m }]);
        await services.Get<IStockLedgerRepository>().CreateAsync(new StockLedger
        {
            TransactionDate = DateTime.Today, Metal = Metal.Gold, Purity = MetalPurity.Gold22K,
            TransactionType = TransactionType.Sale, ReferenceType = "Sale", ReferenceId = saleId, WeightOut = 3.5m, FineWeightOut = 3.208m,
        });

        var stock = services.Get<StockViewModel>();
        await TestServices.WaitUntil(() => !stock.IsLoading);
        // An empty status message shows the load completed without an error.
        Assert.Equal(string.Empty, stock.StatusMessage);
        return stock;
    }

    [Fact]
    public async Task StockRowsShowNetPerPurityAndFineStock()
    {
        using var services = new TestServices();
        var stock = await SeedAsync(services);

        // Every purity gets a row, even one with no movements, as the 24K row at 0 shows. For 22K,
        // 10 in less 3.5 out leaves 6.5.
        Assert.Equal(Enum.GetValues<MetalPurity>().Length, stock.StockItems.Count);
        Assert.Equal(6.5m, stock.StockItems.Single(i => i.Purity == MetalPurity.Gold22K).CurrentWeight);
        Assert.Equal(0m, stock.StockItems.Single(i => i.Purity == MetalPurity.Gold24K).CurrentWeight);
        // Fine weight in from the purchase (10 × 0.9167) less the sale's (3.5 × 0.9167).
        Assert.Equal(5.959m, stock.GoldFineStock);
        Assert.Equal(0m, stock.SilverFineStock);
    }

    [Fact]
    public async Task LedgerListsTheRowsOfTheDateRange()
    {
        using var services = new TestServices();
        var stock = await SeedAsync(services);

        // Both rows are dated today, and the sale row is expected first.
        Assert.Equal([TransactionType.Sale, TransactionType.OldMetalPurchase], stock.LedgerEntries.Select(e => e.TransactionType));
        stock.FilterFrom = DateTime.Today.AddDays(1);
        stock.FilterTo = DateTime.Today.AddDays(2);
        await stock.LoadLedgerCommand.ExecuteAsync(null);
        // A range starting tomorrow excludes both of today's rows.
        Assert.Empty(stock.LedgerEntries);
    }

    [Fact]
    public async Task ValidationShortBy02StoresRowsAndOneAdjustmentOut()
    {
        using var services = new TestServices();
        var stock = await SeedAsync(services);
        var entry = stock.Validation.Entries.Single(e => e.Purity == MetalPurity.Gold22K);
        Assert.Equal(6.5m, entry.SystemWeight);
        var changed = new List<string?>();
        entry.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        // Difference derives from the physical weight (6.3 − 6.5 = −0.2), so setting the physical
        // weight must also notify Difference as changed.
        entry.PhysicalWeight = 6.3m;
        Assert.Contains(nameof(entry.Difference), changed);
        entry.Reason = "Weighing loss";

        await stock.Validation.SaveValidationCommand.ExecuteAsync(null);

        var rows = (await services.Get<IStockValidationRepository>().GetByDateAsync(DateTime.Today)).ToList();
        // A row is stored for every validated purity, but only the 22K row creates an adjustment.
        Assert.Equal(stock.Validation.Entries.Count, rows.Count);
        var adjusted = Assert.Single(rows, r => r.AdjustmentCreated);
        Assert.Equal((MetalPurity.Gold22K, -0.2m, "Weighing loss"), (adjusted.Purity, adjusted.Difference, adjusted.Reason));
        var ledger = await services.Get<IStockLedgerRepository>().GetByDateRangeAsync(DateTime.Today, DateTime.Today);
        var adjustment = Assert.Single(ledger, l => l.TransactionType == TransactionType.StockValidationAdjustment);
        // The 0.2 shortfall is posted as weight out, and the validation row points to that ledger
        // row by id.
        Assert.Equal((adjusted.AdjustmentLedgerId, 0m, 0.2m), (adjustment.Id, adjustment.WeightIn, adjustment.WeightOut));

        // After the adjustment, the current 22K weight is 6.5 − 0.2 = 6.3.
        Assert.Equal(6.3m, stock.StockItems.Single(i => i.Purity == MetalPurity.Gold22K).CurrentWeight);
        Assert.True(stock.Validation.IsValidationCompleted);
        // Saving the validation also marks today's day-closing record and the dashboard as
        // verified.
        Assert.True((await services.Get<IDayClosingRepository>().GetByDateAsync(DateTime.Today))!.StockValidationCompleted);
        var dashboard = services.Get<DashboardViewModel>();
        await TestServices.WaitUntil(() => !dashboard.IsLoading);
        Assert.Equal("Verified ✓", dashboard.StockValidationStatus);
    }

    [Fact]
    public async Task ClosingTheDayMarksItClosedOnce()
    {
        using var services = new TestServices();
        var stock = services.Get<StockViewModel>();
        await TestServices.WaitUntil(() => !stock.IsLoading);
        var days = services.Get<IDayClosingRepository>();

        // No seeding is needed to close a day.
        await stock.Validation.CloseDayCommand.ExecuteAsync(null);
        var closed = await days.GetByDateAsync(DateTime.Today);
        Assert.True(stock.Validation.IsDayClosed);
        Assert.True(closed!.IsClosed);
        Assert.NotNull(closed.ClosedAt);
        Assert.NotNull(closed.ClosedBy);

        await stock.Validation.CloseDayCommand.ExecuteAsync(null);
        Assert.Equal("Today is already closed.", stock.Validation.StatusMessage);
        var again = await days.GetByDateAsync(DateTime.Today);
        // The second close changes nothing: the closing time and modified date match those from
        // the first close.
        Assert.Equal((closed.ClosedAt, closed.ModifiedDate), (again!.ClosedAt, again.ModifiedDate));
    }
}
