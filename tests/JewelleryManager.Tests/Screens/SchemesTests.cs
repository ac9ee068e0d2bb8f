/*
 * Covers the savings-scheme screen: creating a scheme for a picked customer, its instalment
 * schedule, payments, overdue counts, maturity, redeeming, cancelling and refusals. OpenAsync
 * stores a 22K gold rate of 6000 for today before opening the screen. SaveSchemeAsync waits until
 * the schedule and that rate are loaded, so the gold weights below are amounts divided by 6000.
 * Each instalment is 5000, so a scheme of n months targets 5000 × n.
 */
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.UI.ViewModels.Schemes;

namespace JewelleryManager.Tests.Screens;

public class SchemesTests
{
    /// <summary>A screen with a 22K rate of 6000 stored, opened and loaded.</summary>
    private static async Task<SchemesViewModel> OpenAsync(TestServices services)
    {
        await services.Get<IMetalRateRepository>().CreateAsync(new MetalRate
        {
            Date = DateTime.Today, Metal = Metal.Gold, Purity = MetalPurity.Gold22K, RatePerGram = 6000m
        });
        var vm = services.Get<SchemesViewModel>();
        await TestServices.WaitUntil(() => !vm.IsLoading);
        return vm;
    }

    private static async Task PickCustomerAsync(TestServices services, SchemesViewModel vm, string name)
    {
        var id = await services.Get<ICustomerRepository>().CreateAsync(new Customer
        {
            CustomerCode = name, Name = name, Mobile = "9000000000", IsActive = true
        });
        // The command receives a Customer carrying only the stored id and the name.
        vm.SelectCustomerCommand.Execute(new Customer { Id = id, Name = name });
    }

    /// <summary>Saves a scheme for the picked customer and leaves it selected with its rate loaded.</summary>
    private static async Task<Scheme> SaveSchemeAsync(SchemesViewModel vm, int months, DateTime start,
        SchemeType type = SchemeType.AmountBased)
    {
        await vm.NewSchemeCommand.ExecuteAsync(null);
        vm.SchemeType = type;
        vm.StartDate = start;
        vm.DurationMonths = months;
        vm.InstallmentAmount = 5000m;
        await vm.SaveSchemeCommand.ExecuteAsync(null);
        // Both conditions must hold, so the schedule is built and the payment rate is loaded
        // before a test pays or reads them.
        await TestServices.WaitUntil(() => vm.Installments.Count == months && vm.PaymentGoldRate == 6000m);
        return vm.SelectedScheme!;
    }

    [Fact]
    public async Task NewSchemeGetsTargetMaturityAndSchedule()
    {
        using var services = new TestServices();
        var vm = await OpenAsync(services);
        await PickCustomerAsync(services, vm, "Asha");
        var start = DateTime.Today;

        var scheme = await SaveSchemeAsync(vm, 11, start, SchemeType.GoldWeightBased);

        Assert.StartsWith("SCH-", scheme.SchemeNumber);
        // 11 × 5000 = 55000, which at 6000 per gram is 9.1666… g, expected as 9.167.
        Assert.Equal(55000m, scheme.TargetAmount);
        Assert.Equal(start.AddMonths(11), scheme.MaturityDate);
        Assert.Equal(6000m, scheme.GoldRateBasis);
        Assert.Equal(9.167m, scheme.TargetWeight);
        Assert.All(vm.Installments, i => Assert.Null(i.PaidDate));
        // Due dates step by a month from the start, so the eleventh falls 10 months in and
        // maturity one month later.
        Assert.Equal(start.AddMonths(10), vm.Installments[10].DueDate);
    }

    [Fact]
    public async Task PayingFillsFirstInstalmentAndRaisesTotals()
    {
        using var services = new TestServices();
        var vm = await OpenAsync(services);
        await PickCustomerAsync(services, vm, "Asha");
        var scheme = await SaveSchemeAsync(vm, 11, DateTime.Today);

        // The payment amount is pre-filled with the 5000 instalment.
        Assert.Equal(5000m, vm.PaymentAmount);
        await vm.PayInstallmentCommand.ExecuteAsync(null);

        var stored = await services.Get<ISchemeRepository>().GetByIdAsync(scheme.Id);
        Assert.Equal(5000m, stored!.TotalPaid);
        // 5000 / 6000 = 0.8333… g, expected as 0.833.
        Assert.Equal(0.833m, stored.GoldAccumulated);
        Assert.Equal(1, stored.PaidInstallments);
        await TestServices.WaitUntil(() => vm.Installments.Count == 11 && vm.Installments[0].PaidDate != null);
        Assert.Equal(DateTime.Today, vm.Installments[0].PaidDate);
        Assert.Equal(0.833m, vm.Installments[0].GoldWeightEarned);
        Assert.Null(vm.Installments[1].PaidDate);
    }

    [Fact]
    public async Task SchemeStartedTwoMonthsAgoShowsOverdueInstalments()
    {
        using var services = new TestServices();
        var vm = await OpenAsync(services);
        await PickCustomerAsync(services, vm, "Asha");

        // Starting two months ago plus a day puts instalments 0 and 1 in the past and instalment 2
        // due tomorrow. That gives two overdue and none due today.
        await SaveSchemeAsync(vm, 11, DateTime.Today.AddMonths(-2).AddDays(1));

        Assert.Equal(2, vm.OverdueCount);
        Assert.Equal(0, vm.DueTodayCount);
    }

    [Fact]
    public async Task PayingAllMaturesAndTakesNoFurtherPayment()
    {
        using var services = new TestServices();
        var vm = await OpenAsync(services);
        await PickCustomerAsync(services, vm, "Asha");
        var scheme = await SaveSchemeAsync(vm, 2, DateTime.Today);

        await vm.PayInstallmentCommand.ExecuteAsync(null);
        await vm.PayInstallmentCommand.ExecuteAsync(null);
        // The third payment on a two-month scheme is refused, because the second payment matured
        // it.
        await vm.PayInstallmentCommand.ExecuteAsync(null);

        var stored = await services.Get<ISchemeRepository>().GetByIdAsync(scheme.Id);
        Assert.Equal(SchemeStatus.Matured, stored!.Status);
        Assert.Equal(10000m, stored.TotalPaid);
        Assert.StartsWith("Select an active scheme", vm.StatusMessage);
        Assert.Contains(vm.MaturingSchemes, s => s.Id == scheme.Id);
        vm.ShowActiveOnly = true;
        await vm.LoadSchemesCommand.ExecuteAsync(null);
        // The matured scheme is excluded once only active schemes are shown.
        Assert.Empty(vm.Schemes);
    }

    [Fact]
    public async Task RedeemAndCancel()
    {
        using var services = new TestServices();
        var vm = await OpenAsync(services);
        await PickCustomerAsync(services, vm, "Asha");
        var redeemed = await SaveSchemeAsync(vm, 11, DateTime.Today);
        await vm.RedeemSchemeCommand.ExecuteAsync(null);
        await PickCustomerAsync(services, vm, "Bina");
        var cancelled = await SaveSchemeAsync(vm, 11, DateTime.Today);
        await vm.CancelSchemeCommand.ExecuteAsync(null);

        var repository = services.Get<ISchemeRepository>();
        Assert.Equal(SchemeStatus.Redeemed, (await repository.GetByIdAsync(redeemed.Id))!.Status);
        Assert.Equal(SchemeStatus.Cancelled, (await repository.GetByIdAsync(cancelled.Id))!.Status);
        // The selected scheme is now the cancelled one, and redeeming it is refused.
        await vm.RedeemSchemeCommand.ExecuteAsync(null);
        Assert.StartsWith("Select a scheme that is not", vm.StatusMessage);

        vm.FilterByCustomer = true;
        await vm.LoadSchemesCommand.ExecuteAsync(null);
        // Filtering by the current customer, Bina, lists only her cancelled scheme.
        Assert.Equal(cancelled.Id, Assert.Single(vm.Schemes).Id);
    }

    [Fact]
    public async Task SchemeWithoutCustomerOrAmountIsRefused()
    {
        using var services = new TestServices();
        var vm = await OpenAsync(services);
        await vm.NewSchemeCommand.ExecuteAsync(null);
        vm.InstallmentAmount = 5000m;
        await vm.SaveSchemeCommand.ExecuteAsync(null);
        // No customer has been picked yet, so the save is refused.
        Assert.Equal("Select a customer for the scheme.", vm.StatusMessage);

        await PickCustomerAsync(services, vm, "Asha");
        vm.InstallmentAmount = 0;
        await vm.SaveSchemeCommand.ExecuteAsync(null);
        // A zero amount is refused. Neither attempt stores a scheme.
        Assert.StartsWith("Installment amount must be positive.", vm.StatusMessage);
        Assert.Empty(await services.Get<ISchemeRepository>().GetAllAsync());
    }
}
