/*
 * Checks IStatementValidationService's customer and purchase statements and the payment
 * repository's voucher numbering. All data is written directly through the repositories. Each test
 * builds a small ledger with the AddSale, AddPayment and AddOldMetal helpers, then asks the
 * service for a statement over a date range. Opening, running and closing figures are compared
 * with hand-computed numbers. The customer test then alters one running balance to show that
 * ValidateCustomerStatement recomputes the figures rather than trusting the stored ones.
 */
using JewelleryManager.Application.Interfaces;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;

namespace JewelleryManager.Tests;

public class StatementTests
{
    /// <summary>
    /// All dates are offsets from this fixed day, so the expected balances never depend on today's
    /// date.
    /// </summary>
    private static readonly DateTime From = new(2025, 3, 10);

    [Fact]
    public async Task CustomerStatementCarriesBalancesAndFlagsTampering()
    {
        using var services = new TestServices();
        var customerId = await services.Get<ICustomerRepository>().CreateAsync(new Customer { CustomerCode = "CUST-0001", Name = "Asha", Mobile = "9800000000" });
        await AddSale(services, customerId, "SAL-1", From.AddDays(-5), 10000m);
        await AddPayment(services, customerId, From.AddDays(-3), 3000m);
        await AddOldMetal(services, customerId, "OMP-1", From.AddDays(-2), 1000m, 1000m);
        await AddSale(services, customerId, "SAL-2", From.AddDays(1), 5000m);
        await services.Get<IMaintenanceRepository>().CreateAsync(new Maintenance { MaintenanceNumber = "MNT-1", CustomerId = customerId, ReceivedDate = From.AddDays(2), JewelleryDescription = "Chain", Metal = Metal.Gold, Purity = MetalPurity.Gold22K, TotalCharge = 500m });
        await AddPayment(services, customerId, From.AddDays(3), 2000m);
        await AddOldMetal(services, customerId, "OMP-2", From.AddDays(4), 1500m, 1500m);
        var service = services.Get<IStatementValidationService>();

        var statement = await service.GenerateCustomerStatementAsync(customerId, From, From.AddDays(20));

        // Before From: sale 10000 minus payment 3000 minus old metal adjusted 1000 gives 6000.
        Assert.Equal(6000m, statement.OpeningBalance);
        // In date order: +5000 sale = 11000, +500 repair charge = 11500, -2000 payment = 9500,
        // -1500 old metal = 8000.
        Assert.Equal(new[] { 11000m, 11500m, 9500m, 8000m }, statement.Entries.Select(e => e.RunningBalance));
        Assert.Equal(8000m, statement.ClosingBalance);
        Assert.True(statement.ValidationResult.IsValid);
        Assert.Equal("Statement Mathematically Verified & Balanced (100% Reconciled)", statement.ValidationResult.ValidationStatusText);

        // Corrupting the second entry (MNT-1) must be caught; discrepancy messages number entries
        // from 1.
        statement.Entries[1].RunningBalance += 100m;
        var check = service.ValidateCustomerStatement(statement);
        Assert.False(check.IsValid);
        Assert.Contains(check.Discrepancies, d => d.Contains("entry #2 (MNT-1)"));
    }

    [Fact]
    public async Task PurchaseStatementReconcilesCashAndBankAndShowsPending()
    {
        using var services = new TestServices();
        var first = await AddOldMetal(services, null, "OMP-1", From, 10000m, 0m);
        var second = await AddOldMetal(services, null, "OMP-2", From.AddDays(1), 5000m, 0m);
        // Payments without a customer are recorded as OldMetalPurchase and linked to their
        // purchase by ReferenceId.
        await AddPayment(services, null, From, 4000m, PaymentMode.Cash, first);
        await AddPayment(services, null, From, 6000m, PaymentMode.UPI, first);
        await AddPayment(services, null, From.AddDays(1), 2000m, PaymentMode.Cash, second);

        var summary = (await services.Get<IStatementValidationService>().GeneratePurchaseStatementAsync(From, From.AddDays(5))).Summary;

        // Valuation 10000 + 5000 = 15000; cash 4000 + 2000 = 6000; the UPI payment counts as bank,
        // 6000; pending 15000 - 12000 = 3000.
        Assert.True(summary.IsValid);
        Assert.Equal(15000m, summary.TotalPurchaseValuation);
        Assert.Equal(6000m, summary.TotalCashPaid);
        Assert.Equal(6000m, summary.TotalBankPaid);
        Assert.Equal(3000m, summary.TotalPendingPayable);
        Assert.Contains("Pending Payout", summary.ValidationStatusText);
    }

    /// <summary>
    /// The sale has no items, and TotalAmount, GrandTotal and Balance all equal the given amount,
    /// so the whole sale counts as owed.
    /// </summary>
    private static Task<long> AddSale(TestServices services, long customerId, string number, DateTime date, decimal total) =>
        services.Get<ISaleRepository>().CreateAsync(new Sale { SaleNumber = number, CustomerId = customerId, Date = date, TotalAmount = total, GrandTotal = total, Balance = total }, Array.Empty<SaleItem>());

    /// <summary>
    /// With a customer the payment is a CustomerReceipt, otherwise an OldMetalPurchase payout; it
    /// is stamped 11:00 on the given day rather than midnight.
    /// </summary>
    private static Task<long> AddPayment(TestServices services, long? customerId, DateTime date, decimal amount, PaymentMode mode = PaymentMode.Cash, long referenceId = 0) =>
        services.Get<IPaymentRepository>().CreateAsync(new Payment { TransactionRefType = customerId.HasValue ? "CustomerReceipt" : "OldMetalPurchase", ReferenceId = referenceId, CustomerId = customerId, PaymentMode = mode, Amount = amount, PaymentDate = date.AddHours(11) });

    /// <summary>
    /// adjusted is the part of the value set against the customer's dues; the customer test passes
    /// the full value, while the purchase test passes 0 so nothing is offset.
    /// </summary>
    private static Task<long> AddOldMetal(TestServices services, long? customerId, string number, DateTime date, decimal value, decimal adjusted) =>
        services.Get<IOldMetalPurchaseRepository>().CreateAsync(new OldMetalPurchase { PurchaseNumber = number, CustomerId = customerId, Date = date, Metal = Metal.Gold, Purity = MetalPurity.Gold22K, FinalValue = value, AdjustedAmount = adjusted });

    [Fact]
    public async Task NextVoucherNumberStepsOverOneTypedByHand()
    {
        using var services = new TestServices();
        var payments = services.Get<IPaymentRepository>();
        var year = DateTime.Now.Year;
        // A hand-entered voucher that skips 0001 must still push the sequence past it: with one
        // stored row the next number is 0003, not a row count plus one.
        await payments.CreateAsync(new Payment { TransactionRefType = "CustomerReceipt", VoucherNumber = $"REC-{year}-0002", Amount = 500m, PaymentDate = DateTime.Today });

        Assert.Equal($"REC-{year}-0003", await payments.GetNextVoucherNumberAsync("REC"));
    }
}
