/*
 * Tests the sales screen end to end. A sale is billed from a stored estimate or from scanned tags,
 * saved, and then checked in the sale, payment, stock-ledger, estimate and tag repositories.
 * BillEstimateAsync stores a one-line estimate, starts a new sale once jewellery types are
 * present, optionally scans a tag first, and loads the estimate through the search suggestions.
 * ScanAsync feeds barcodes one at a time through the scan command. The payment tests open the
 * dialog for a saved sale and confirm it, which settles the outstanding balance.
 */
using JewelleryManager.Application.Interfaces;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.UI.ViewModels.Sales;

namespace JewelleryManager.Tests.Screens;

public class SalesTests
{
    /// <param name="scannedBarcode">A tag scanned onto the new sale before the estimate is loaded.</param>
    private static async Task<(Estimate, SalesViewModel)> BillEstimateAsync(TestServices services, long? customerId = null, string? scannedBarcode = null)
    {
        var repo = services.Get<IEstimateRepository>();
        var estimate = new Estimate
        {
            EstimateNumber = await repo.GetNextEstimateNumberAsync(), Date = DateTime.Today, CustomerName = "Asha Rao", CustomerId = customerId,
            GoldRate = 7930m, SilverRate = 105m, Status = TransactionStatus.Active
        };
        // The estimate has one 5 g 22K gold ring at 7930 with 3% GST, so the billed grand total is
        // 5 × 7930 × 1.03 = 40839.50.
        var line = new EstimateItem { Metal = Metal.Gold, JewelleryType = "Ring", GrossWeight = 5m, Purity = MetalPurity.Gold22K, MetalRate = 7930m, GstPercent = 3m, SortOrder = 1 };
        estimate.Id = await repo.CreateAsync(estimate, [line]);

        var vm = services.Get<SalesViewModel>();
        // The jewellery types fill in asynchronously, and the sale is started only once they are
        // present.
        await TestServices.WaitUntil(() => vm.JewelleryTypes.Count > 0);
        await vm.NewSaleCommand.ExecuteAsync(null);
        if (scannedBarcode is not null) await ScanAsync(vm, scannedBarcode);
        vm.EstimateSearch = "EST";
        // Suggestions arrive asynchronously. The test waits for them and expects exactly one, the
        // estimate just stored.
        await TestServices.WaitUntil(() => vm.HasEstimateSuggestions);
        await vm.LoadFromEstimateCommand.ExecuteAsync(vm.EstimateSuggestions.Single());
        return (estimate, vm);
    }

    private static async Task ScanAsync(SalesViewModel vm, params string[] barcodes)
    {
        foreach (var barcode in barcodes)
        {
            vm.ScannedBarcode = barcode;
            await vm.ScanBarcodeCommand.ExecuteAsync(null);
        }
    }

    [Fact]
    public async Task SaleFromEstimateWithPartPayment()
    {
        using var services = new TestServices();
        var (estimate, vm) = await BillEstimateAsync(services);
        Assert.Equal(5m * 7930m * 1.03m, vm.GrandTotal);
        vm.PaymentReceived = 10000m;
        await vm.SaveSaleCommand.ExecuteAsync(null);

        var sale = (await services.Get<ISaleRepository>().GetByDateRangeAsync(DateTime.Today, DateTime.Today)).Single();
        // The balance is 40839.50 − 10000 = 30839.50.
        Assert.Equal(($"SAL-{DateTime.Today.Year}-0001", estimate.Id, vm.GrandTotal - 10000m), (sale.SaleNumber, sale.EstimateId, sale.Balance));
        Assert.Equal(5m, Assert.Single(await services.Get<ISaleRepository>().GetItemsAsync(sale.Id)).NetWeight);
        Assert.Equal(10000m, Assert.Single(await services.Get<IPaymentRepository>().GetByReferenceAsync("Sale", sale.Id)).Amount);
        var ledger = Assert.Single(await services.Get<IStockLedgerRepository>().GetByReferenceAsync("Sale", sale.Id));
        // Selling 5 g at 22K takes 4.584 fine weight out (5 × 0.9167 = 4.5835).
        Assert.Equal((TransactionType.Sale, 5m, 4.584m, 0m), (ledger.TransactionType, ledger.WeightOut, ledger.FineWeightOut, ledger.WeightIn));
        Assert.Equal(TransactionStatus.Converted, (await services.Get<IEstimateRepository>().GetByIdAsync(estimate.Id))!.Status);

        var suggestions = vm.EstimateSuggestions;
        vm.EstimateSearch = estimate.EstimateNumber[..8];
        // The wait is for a new suggestions list instance, which must be empty: the converted
        // estimate no longer appears for its own number prefix.
        await TestServices.WaitUntil(() => vm.EstimateSuggestions != suggestions);
        Assert.Empty(vm.EstimateSuggestions);
    }

    [Fact]
    public async Task CustomerStatementCountsThePaymentsOfTheSale()
    {
        using var services = new TestServices();
        var customerId = await services.Get<ICustomerRepository>().CreateAsync(new Customer { CustomerCode = "C1", Name = "Asha Rao", Mobile = "9000000001" });
        var (_, vm) = await BillEstimateAsync(services, customerId);
        vm.PaymentReceived = 10000m;
        await vm.SaveSaleCommand.ExecuteAsync(null);
        vm.OpenPaymentDialog(vm.Sales.Single());
        // Confirming the dialog pays the 30839.50 left after the 10000 part payment.
        await vm.ConfirmPaymentCommand.ExecuteAsync(null);

        var sale = vm.Sales.Single();
        var statement = await services.Get<IStatementValidationService>().GenerateCustomerStatementAsync(customerId, DateTime.Today, DateTime.Today);
        // Credits equal the whole grand total across both payments, so the closing balance and the
        // sale balance are both zero.
        Assert.Equal((sale.GrandTotal, 0m, 0m), (statement.TotalCredits, statement.ClosingBalance, sale.Balance));
    }

    [Fact]
    public async Task ConfirmPaymentRecordsTheBalance()
    {
        using var services = new TestServices();
        var sales = services.Get<ISaleRepository>();
        var sale = new Sale { SaleNumber = "SAL-1", Date = DateTime.Today, Status = TransactionStatus.Active, TotalAmount = 1000m, GrandTotal = 1000m, PaymentReceived = 400m, Balance = 600m };
        sale.Id = await sales.CreateAsync(sale, []);
        var vm = services.Get<SalesViewModel>();

        vm.OpenPaymentDialog(sale);
        await vm.ConfirmPaymentCommand.ExecuteAsync(null);

        // Confirming pays exactly the 600 outstanding. One 600 payment is stored, and the sale
        // moves to balance 0 with 1000 received.
        Assert.Equal(600m, Assert.Single(await services.Get<IPaymentRepository>().GetByReferenceAsync("Sale", sale.Id)).Amount);
        var paid = await sales.GetByIdAsync(sale.Id);
        Assert.Equal((0m, 1000m), (paid!.Balance, paid.PaymentReceived));
    }

    [Fact]
    public async Task ScannedTagIsSoldWithTheSaleAndRefusedAfterwards()
    {
        using var services = new TestServices();
        var tags = services.Get<IProductTagRepository>();
        var tag = new ProductTag { ItemType = "Chain", Purity = MetalPurity.Gold22K, GrossWeight = 8m, NetWeight = 8m };
        await tags.CreateAsync(tag);
        var vm = services.Get<SalesViewModel>();
        await TestServices.WaitUntil(() => vm.JewelleryTypes.Count > 0);

        await vm.NewSaleCommand.ExecuteAsync(null);
        // The tag is scanned by the barcode read back after the repository created it.
        await ScanAsync(vm, tag.Barcode);
        Assert.Equal(8m, Assert.Single(vm.Items).NetWeight);
        await vm.SaveSaleCommand.ExecuteAsync(null);

        var sold = await tags.GetByIdAsync(tag.Id);
        Assert.Equal(ProductTagStatus.Sold, sold!.Status);
        var ledger = Assert.Single(await services.Get<IStockLedgerRepository>().GetByReferenceAsync("Sale", sold.SaleId!.Value));
        Assert.Equal(8m, ledger.WeightOut);

        await vm.NewSaleCommand.ExecuteAsync(null);
        await ScanAsync(vm, tag.Barcode);
        // Scanning a sold tag is refused with a warning and leaves only a blank item line of zero
        // gross weight.
        Assert.Equal($"⚠️ Tag {tag.TagNumber} is already marked as SOLD.", vm.ScanStatusMessage);
        Assert.Equal(0m, Assert.Single(vm.Items).GrossWeight);
    }

    [Fact]
    public async Task OnlyTagsStillOnTheInvoiceAreMarkedSold()
    {
        using var services = new TestServices();
        var tags = services.Get<IProductTagRepository>();
        var chain = new ProductTag { ItemType = "Chain", Purity = MetalPurity.Gold22K, GrossWeight = 8m, NetWeight = 8m };
        var ring = new ProductTag { ItemType = "Ring", Purity = MetalPurity.Gold22K, GrossWeight = 4m, NetWeight = 4m };
        await tags.CreateAsync(chain);
        await tags.CreateAsync(ring);

        var (_, vm) = await BillEstimateAsync(services, scannedBarcode: ring.Barcode);
        await vm.SaveSaleCommand.ExecuteAsync(null);
        // The ring was scanned before the estimate was loaded, and loading replaced the items, so
        // saving leaves the ring in stock.
        Assert.Equal(ProductTagStatus.InStock, (await tags.GetByIdAsync(ring.Id))!.Status);

        await vm.NewSaleCommand.ExecuteAsync(null);
        await ScanAsync(vm, chain.Barcode, chain.Barcode, ring.Barcode);
        // Scanning the chain a second time adds no second line, so only the chain and ring lines
        // are present.
        Assert.Equal([8m, 4m], vm.Items.Select(i => i.GrossWeight));
        vm.SelectedItem = vm.Items[1];
        // The ring's line is removed before saving, so only the chain is marked sold.
        vm.RemoveItemCommand.Execute(null);
        await vm.SaveSaleCommand.ExecuteAsync(null);
        Assert.Equal((ProductTagStatus.Sold, ProductTagStatus.InStock), ((await tags.GetByIdAsync(chain.Id))!.Status, (await tags.GetByIdAsync(ring.Id))!.Status));
    }
}
