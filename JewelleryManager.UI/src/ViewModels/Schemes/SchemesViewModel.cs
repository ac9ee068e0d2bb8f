/*
 * Runs savings schemes. It picks a customer through the inherited search, creates a scheme with
 * one scheduled instalment per month, and takes payments that fill the earliest unpaid instalment
 * and turn the amount into gold weight at a rate. Schemes can also be redeemed or cancelled.
 * Selecting a scheme loads its instalments and the latest 22K gold rate. Any change to the payment
 * amount or rate recomputes the weight through SchemeCalculator, which throws ArgumentException on
 * input it refuses. After each change, the lists reload and the scheme is selected again by Id.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JewelleryManager.Domain.Calculators;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;
using System.Collections.ObjectModel;

namespace JewelleryManager.UI.ViewModels.Schemes;

public partial class SchemesViewModel : CustomerSearchViewModel
{
    private readonly ISchemeRepository _schemeRepository;
    private readonly IMetalRateRepository _metalRateRepository;

    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private string _statusMessage = string.Empty;
    [ObservableProperty] private ObservableCollection<Scheme> _schemes = [];
    [ObservableProperty] private ObservableCollection<Scheme> _maturingSchemes = [];
    [ObservableProperty] private Scheme? _selectedScheme;
    [ObservableProperty] private ObservableCollection<SchemeInstallment> _installments = [];
    /// <summary>
    /// Read only by LoadSchemesAsync, and only when no customer filter applies; toggling it does
    /// not reload.
    /// </summary>
    [ObservableProperty] private bool _showActiveOnly;
    /// <summary>
    /// Lists only the picked customer's schemes; the same customer is used for a new scheme.
    /// </summary>
    [ObservableProperty] private bool _filterByCustomer;
    /// <summary>
    /// Both counts are refreshed on every load and ignore the list filters.
    /// </summary>
    [ObservableProperty] private int _dueTodayCount;
    [ObservableProperty] private int _overdueCount;


    // New scheme fields
    [ObservableProperty] private string _schemeNumber = string.Empty;
    [ObservableProperty] private SchemeType _schemeType = SchemeType.AmountBased;
    [ObservableProperty] private DateTime _startDate = DateTime.Today;
    /// <summary>
    /// Also restored to 11 by NewScheme.
    /// </summary>
    [ObservableProperty] private int _durationMonths = 11;
    [ObservableProperty] private decimal _installmentAmount;

    // Payment fields for the selected scheme
    [ObservableProperty] private decimal _paymentAmount;
    [ObservableProperty] private PaymentMode _paymentMode = PaymentMode.Cash;
    /// <summary>
    /// Filled from the latest stored 22K rate when a scheme is selected, and editable after that; 0
    /// when no rate is stored.
    /// </summary>
    [ObservableProperty] private decimal _paymentGoldRate;
    [ObservableProperty] private decimal _paymentGoldWeight;

    public IReadOnlyList<SchemeType> SchemeTypes { get; } = Enum.GetValues<SchemeType>();
    public IReadOnlyList<PaymentMode> PaymentModes { get; } = Enum.GetValues<PaymentMode>();

    public SchemesViewModel(
        ISchemeRepository schemeRepository,
        ICustomerRepository customerRepository,
        IMetalRateRepository metalRateRepository)
        : base(customerRepository)
    {
        _schemeRepository = schemeRepository;
        _metalRateRepository = metalRateRepository;
        // Not awaited; no scheme is selected yet, so the payment fields start at 0.
        _ = LoadSchemesAsync();
    }

    /// <summary>
    /// A newly selected scheme offers its instalment amount and the latest 22K rate for payment.
    /// </summary>
    partial void OnSelectedSchemeChanged(Scheme? value)
    {
        // Setting the amount recomputes the weight with the old rate. The load below then sets the
        // fresh rate, which recomputes it again.
        PaymentAmount = value?.InstallmentAmount ?? 0;
        _ = LoadSelectedSchemeAsync();
    }

    partial void OnPaymentAmountChanged(decimal value) => RecalculatePaymentWeight();
    partial void OnPaymentGoldRateChanged(decimal value) => RecalculatePaymentWeight();

    private async Task<decimal> GetLatestGoldRateAsync()
    {
        // With no stored 22K rate the rate is 0, which the calculator refuses.
        var rate = await _metalRateRepository.GetLatestRateAsync(Metal.Gold, MetalPurity.Gold22K);
        // A missing rate row and a missing rate both give 0.
        return rate?.RatePerGram ?? 0;
    }

    private void RecalculatePaymentWeight()
    {
        // A refused amount or rate, such as a zero rate, shows a weight of 0 instead of an error
        // while the user types.
        try { PaymentGoldWeight = SchemeCalculator.CalculateGoldWeightForPayment(PaymentAmount, PaymentGoldRate); }
        catch (ArgumentException) { PaymentGoldWeight = 0; }
    }

    private async Task LoadSelectedSchemeAsync()
    {
        // Captured before awaiting, so the instalments belong to the scheme selected when this
        // load began.
        var scheme = SelectedScheme;
        try
        {
            // The rate is read even when the selection is null.
            PaymentGoldRate = await GetLatestGoldRateAsync();
            Installments = scheme is null
                ? []
                : new ObservableCollection<SchemeInstallment>(await _schemeRepository.GetInstallmentsAsync(scheme.Id));
        }
        catch (Exception ex) { StatusMessage = $"Error: {ex.Message}"; }
    }

    [RelayCommand]
    private async Task LoadSchemesAsync()
    {
        IsLoading = true;
        try
        {
            // A picked customer with the filter on takes priority, then the active-only switch,
            // then everything. With the filter on but no customer picked, it falls through to the
            // other two.
            var results = FilterByCustomer && CustomerId is long customerId
                ? await _schemeRepository.GetByCustomerAsync(customerId)
                : ShowActiveOnly
                    ? await _schemeRepository.GetActiveAsync()
                    : await _schemeRepository.GetAllAsync();
            Schemes = new ObservableCollection<Scheme>(results);
            // Reloaded on every call, whatever filter produced the main list.
            MaturingSchemes = new ObservableCollection<Scheme>(await _schemeRepository.GetMaturingAsync(30));
            DueTodayCount = await _schemeRepository.GetDueInstallmentCountAsync();
            OverdueCount = await _schemeRepository.GetOverdueInstallmentCountAsync();
        }
        catch (Exception ex) { StatusMessage = $"Error: {ex.Message}"; }
        finally { IsLoading = false; }
    }

    /// <summary>
    /// Reloads the lists and selects the same scheme again from the fresh rows.
    /// </summary>
    private async Task ReloadAsync(long schemeId)
    {
        await LoadSchemesAsync();
        // Null when the scheme is not in the reloaded list under the current filter, which also
        // resets PaymentAmount to 0 through OnSelectedSchemeChanged.
        SelectedScheme = Schemes.FirstOrDefault(s => s.Id == schemeId);
    }

    [RelayCommand]
    private async Task NewSchemeAsync()
    {
        // Only fills the form; nothing is stored until SaveScheme, and the picked customer stays
        // as it is.
        SchemeNumber = await _schemeRepository.GetNextSchemeNumberAsync();
        SchemeType = SchemeType.AmountBased;
        StartDate = DateTime.Today;
        DurationMonths = 11;
        InstallmentAmount = 0;
    }

    /// <summary>
    /// Saves the scheme and its schedule: one unpaid instalment per month from the start date.
    /// </summary>
    [RelayCommand]
    private async Task SaveSchemeAsync()
    {
        if (CustomerId is not long customerId)
        {
            StatusMessage = "Select a customer for the scheme.";
            return;
        }

        IsLoading = true;
        try
        {
            // A blank number is fetched at save time, the same way NewScheme fetches it.
            if (string.IsNullOrWhiteSpace(SchemeNumber))
                SchemeNumber = await _schemeRepository.GetNextSchemeNumberAsync();
            // MaturityDate is StartDate plus DurationMonths, one month after the last instalment
            // falls due. With 11 months, instalments are due at months 0 to 10 and maturity comes
            // at month 11.
            var scheme = new Scheme
            {
                SchemeNumber = SchemeNumber,
                CustomerId = customerId,
                CustomerName = CustomerName,
                SchemeType = SchemeType,
                StartDate = StartDate,
                DurationMonths = DurationMonths,
                InstallmentAmount = InstallmentAmount,
                TargetAmount = SchemeCalculator.CalculateTargetAmount(InstallmentAmount, DurationMonths),
                MaturityDate = StartDate.AddMonths(DurationMonths),
                Status = SchemeStatus.Active,
            };
            if (SchemeType == SchemeType.GoldWeightBased)
            {
                // Gold-weight schemes fix the latest 22K rate as their basis. With no stored rate
                // this is 0, the calculator throws ArgumentException, and the catch below shows
                // its message before anything is saved.
                scheme.GoldRateBasis = await GetLatestGoldRateAsync();
                scheme.TargetWeight = SchemeCalculator.CalculateGoldWeightForPayment(scheme.TargetAmount, scheme.GoldRateBasis.Value);
            }

            var id = await _schemeRepository.CreateAsync(scheme);
            // n runs from 1 to DurationMonths, and each due date is StartDate plus n−1 months, so
            // instalment 1 is due on the start date. AddMonths clamps to the month's end, so a
            // start on the 31st falls due on the 30th in a 30-day month; each date is computed
            // from the start, so later months do not drift.
            for (var n = 1; n <= DurationMonths; n++)
            {
                await _schemeRepository.CreateInstallmentAsync(new SchemeInstallment
                {
                    SchemeId = id,
                    InstallmentNumber = n,
                    DueDate = StartDate.AddMonths(n - 1),
                    PaymentMode = PaymentMode.Cash,
                });
            }

            StatusMessage = $"Scheme {SchemeNumber} saved.";
            // Cleared so that the next save fetches a fresh number, unless NewScheme fills one
            // first.
            SchemeNumber = string.Empty;
            await ReloadAsync(id);
        }
        catch (ArgumentException ex) { StatusMessage = ex.Message; }
        catch (Exception ex) { StatusMessage = $"Error: {ex.Message}"; }
        finally { IsLoading = false; }
    }

    /// <summary>
    /// Fills the first unpaid instalment and adds the payment to the scheme; the last one matures
    /// it.
    /// </summary>
    [RelayCommand]
    private async Task PayInstallmentAsync()
    {
        var scheme = SelectedScheme;
        if (scheme is null || !scheme.CanAcceptPayment)
        {
            StatusMessage = "Select an active scheme with instalments left to pay.";
            return;
        }
        if (PaymentAmount <= 0)
        {
            StatusMessage = "Payment amount must be positive.";
            return;
        }

        IsLoading = true;
        try
        {
            // The weight is computed first, so a refused rate such as 0 stops the payment before
            // anything is written.
            var weight = SchemeCalculator.CalculateGoldWeightForPayment(PaymentAmount, PaymentGoldRate);
            // Takes the first instalment in the order the repository returns whose PaidDate is
            // empty; paid status is judged by PaidDate alone.
            var installment = (await _schemeRepository.GetInstallmentsAsync(scheme.Id))
                .FirstOrDefault(i => i.PaidDate is null);
            if (installment is null)
            {
                StatusMessage = "No unpaid instalment is scheduled for this scheme.";
                return;
            }

            installment.PaidDate = DateTime.Today;
            installment.AmountReceived = PaymentAmount;
            installment.PaymentMode = PaymentMode;
            installment.GoldRate = PaymentGoldRate;
            installment.GoldWeightEarned = weight;
            await _schemeRepository.UpdateInstallmentAsync(installment);

            // Updates the selected object in memory and then saves it; ReloadAsync then replaces
            // it with the stored row.
            scheme.TotalPaid += PaymentAmount;
            scheme.GoldAccumulated += weight;
            scheme.PaidInstallments++;
            // Example: with 11 months, the 11th payment sets Matured; >= also covers a count
            // already past the duration.
            if (scheme.PaidInstallments >= scheme.DurationMonths)
                scheme.Status = SchemeStatus.Matured;
            await _schemeRepository.UpdateAsync(scheme);

            StatusMessage = $"Instalment {installment.InstallmentNumber} of {scheme.SchemeNumber} paid.";
            await ReloadAsync(scheme.Id);
        }
        catch (ArgumentException ex) { StatusMessage = ex.Message; }
        catch (Exception ex) { StatusMessage = $"Error: {ex.Message}"; }
        finally { IsLoading = false; }
    }

    [RelayCommand]
    private Task RedeemSchemeAsync() => SetStatusAsync(SchemeStatus.Redeemed, "redeemed");

    [RelayCommand]
    private Task CancelSchemeAsync() => SetStatusAsync(SchemeStatus.Cancelled, "cancelled");

    /// <summary>
    /// Redeeming and cancelling are both refused once a scheme is redeemed or cancelled.
    /// </summary>
    private async Task SetStatusAsync(SchemeStatus status, string done)
    {
        var scheme = SelectedScheme;
        if (scheme is null || !scheme.CanRedeem)
        {
            StatusMessage = "Select a scheme that is not redeemed or cancelled.";
            return;
        }

        try
        {
            // Only the status changes; the paid totals and instalments stay as they are, and no
            // IsLoading toggle is shown during this save.
            scheme.Status = status;
            await _schemeRepository.UpdateAsync(scheme);
            StatusMessage = $"Scheme {scheme.SchemeNumber} {done}.";
            await ReloadAsync(scheme.Id);
        }
        catch (Exception ex) { StatusMessage = $"Error: {ex.Message}"; }
    }
}
