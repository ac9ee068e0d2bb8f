/*
 * View model for buying old gold or silver from customers. It lists purchases in a date range and
 * switches to an entry form, where OldMetalCalculator recomputes the derived weights and values
 * whenever an input changes. Saving writes the purchase and then a stock ledger IN entry against
 * its id. Changing the metal resets the purity and fetches the latest rate, and the new rate
 * triggers another recalculation. Customer fields come from the CustomerSearchViewModel base.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JewelleryManager.Domain.Calculators;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;
using System.Collections.ObjectModel;

namespace JewelleryManager.UI.ViewModels.OldMetal;

public partial class OldMetalViewModel : CustomerSearchViewModel
{
    private readonly IOldMetalPurchaseRepository _purchaseRepository;
    private readonly IMetalRateRepository _metalRateRepository;
    private readonly IStockLedgerRepository _stockLedgerRepository;
    /// <summary>
    /// The id of the purchase on the form once it is saved, so that saving again after a failed
    /// stock write does not create it a second time.
    /// </summary>
    private long? _savedPurchaseId;

    /// <summary>
    /// IsListMode and IsEntryMode are only ever set as a pair, by NewPurchase and BackToList, so
    /// exactly one of them is true.
    /// </summary>
    [ObservableProperty] private bool _isListMode = true;
    [ObservableProperty] private bool _isEntryMode;
    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private string _statusMessage = string.Empty;
    [ObservableProperty] private ObservableCollection<OldMetalPurchase> _purchases = [];
    [ObservableProperty] private OldMetalPurchase? _selectedPurchase;
    /// <summary>
    /// The default filter is taken when the view model is built, so it covers the 30 days before
    /// that day up to that day.
    /// </summary>
    [ObservableProperty] private DateTime _filterFrom = DateTime.Today.AddDays(-30);
    [ObservableProperty] private DateTime _filterTo = DateTime.Today;

    // Entry fields
    [ObservableProperty] private string _purchaseNumber = string.Empty;
    [ObservableProperty] private DateTime _purchaseDate = DateTime.Today;
    [ObservableProperty] private Metal _metal = Metal.Gold;
    [ObservableProperty] private string _itemDescription = string.Empty;
    [ObservableProperty] private decimal _grossWeight;
    [ObservableProperty] private decimal _stoneWeight;
    /// <summary>
    /// NetWeight, PurityFactor, FineWeight, DeductionAmount, GrossValue and FinalValue are outputs
    /// written by Recalculate, and the next input change overwrites any value typed into them.
    /// </summary>
    [ObservableProperty] private decimal _netWeight;
    [ObservableProperty] private MetalPurity _purity = MetalPurity.Gold22K;
    [ObservableProperty] private decimal _purityFactor;
    [ObservableProperty] private decimal _fineWeight;
    [ObservableProperty] private decimal _metalRate;
    [ObservableProperty] private decimal _deductionPercent;
    [ObservableProperty] private decimal _deductionAmount;
    [ObservableProperty] private decimal _grossValue;
    [ObservableProperty] private decimal _finalValue;
    [ObservableProperty] private string _notes = string.Empty;

    public IReadOnlyList<Metal> Metals { get; } = [Metal.Gold, Metal.Silver];
    public IReadOnlyList<MetalPurity> GoldPurities { get; } = [MetalPurity.Gold24K, MetalPurity.Gold22K, MetalPurity.Gold18K, MetalPurity.Gold14K];
    public IReadOnlyList<MetalPurity> SilverPurities { get; } = [MetalPurity.Silver925, MetalPurity.Silver999];

    /// <summary>
    /// AvailablePurities has no backing field, so OnMetalChanged raises its change notice by hand.
    /// </summary>
    public IReadOnlyList<MetalPurity> AvailablePurities =>
        Metal == Metal.Gold ? GoldPurities : SilverPurities;

    public OldMetalViewModel(
        IOldMetalPurchaseRepository purchaseRepository,
        ICustomerRepository customerRepository,
        IMetalRateRepository metalRateRepository,
        IStockLedgerRepository stockLedgerRepository)
        : base(customerRepository)
    {
        _purchaseRepository = purchaseRepository;
        _metalRateRepository = metalRateRepository;
        _stockLedgerRepository = stockLedgerRepository;
        // The first list load is started without being awaited. Its errors are caught inside
        // LoadPurchasesAsync and shown in StatusMessage.
        _ = LoadPurchasesAsync();
    }

    partial void OnMetalChanged(Metal value)
    {
        OnPropertyChanged(nameof(AvailablePurities));
        // The purity is reset because the old one belongs to the other metal's list. When the
        // value differs, this already recalculates with the old rate until the lookup below sets
        // MetalRate.
        Purity = value == Metal.Gold ? MetalPurity.Gold22K : MetalPurity.Silver925;
        // The rate lookup is not awaited here. When it sets a different MetalRate,
        // OnMetalRateChanged recalculates again.
        _ = LoadRateForMetalAsync();
    }

    /// <summary>
    /// Each of these five inputs feeds OldMetalCalculator, and any change to one recomputes all six
    /// outputs together.
    /// </summary>
    partial void OnGrossWeightChanged(decimal value) => Recalculate();
    partial void OnStoneWeightChanged(decimal value) => Recalculate();
    partial void OnPurityChanged(MetalPurity value) => Recalculate();
    partial void OnMetalRateChanged(decimal value) => Recalculate();
    partial void OnDeductionPercentChanged(decimal value) => Recalculate();

    private async Task LoadRateForMetalAsync()
    {
        // With no stored rate for this metal and purity, or when the lookup fails, the rate becomes
        // 0 and every value works out to zero.
        try
        {
            var rate = await _metalRateRepository.GetLatestRateAsync(Metal, Purity);
            MetalRate = rate?.RatePerGram ?? 0;
        }
        catch (Exception ex)
        {
            MetalRate = 0;
            StatusMessage = $"Error: {ex.Message}";
        }
    }

    /// <summary>
    /// Any exception from the calculator is swallowed, so the outputs keep their previous values
    /// rather than being cleared.
    /// </summary>
    private void Recalculate()
    {
        try
        {
            var calc = OldMetalCalculator.Calculate(GrossWeight, StoneWeight, Purity, MetalRate, DeductionPercent);
            NetWeight = calc.NetWeight;
            PurityFactor = calc.PurityFactor;
            FineWeight = calc.FineWeight;
            GrossValue = calc.GrossValue;
            DeductionAmount = calc.DeductionAmount;
            FinalValue = calc.FinalValue;
        }
        catch { }
    }

    [RelayCommand]
    private async Task LoadPurchasesAsync()
    {
        IsLoading = true;
        try
        {
            var results = await _purchaseRepository.GetByDateRangeAsync(FilterFrom, FilterTo);
            // The whole collection is replaced rather than edited in place, so bindings see a
            // single property change.
            Purchases = new ObservableCollection<OldMetalPurchase>(results);
        }
        catch (Exception ex) { StatusMessage = $"Error: {ex.Message}"; }
        finally { IsLoading = false; }
    }

    [RelayCommand]
    private async Task NewPurchaseAsync()
    {
        // The form is shown before the purchase number is awaited, so its fields fill in a moment
        // later.
        IsListMode = false;
        IsEntryMode = true;
        PurchaseNumber = await _purchaseRepository.GetNextPurchaseNumberAsync();
        // Clearing the saved id makes the next save create a new purchase instead of reusing the
        // previous one.
        _savedPurchaseId = null;
        PurchaseDate = DateTime.Today;
        CustomerId = null;
        CustomerName = string.Empty;
        CustomerSearch = string.Empty;
        // If Metal is already Gold, OnMetalChanged does not run and Purity keeps its current
        // value. The explicit rate load below covers that case.
        Metal = Metal.Gold;
        ItemDescription = string.Empty;
        GrossWeight = 0;
        StoneWeight = 0;
        DeductionPercent = 0;
        Notes = string.Empty;
        await LoadRateForMetalAsync();
        // Recalculate is called directly because when the inputs were already zero and the rate
        // was unchanged, no change handler has refreshed the outputs.
        Recalculate();
    }

    [RelayCommand]
    private async Task SavePurchaseAsync()
    {
        // Gross weight is the only field checked. A value of zero or less stops the save before
        // IsLoading is set.
        if (GrossWeight <= 0)
        {
            StatusMessage = "Gross weight is required.";
            return;
        }

        IsLoading = true;
        try
        {
            // Blank text fields are stored as null. The full final value is recorded as paid and
            // the purchase is marked Active.
            var purchase = new OldMetalPurchase
            {
                PurchaseNumber = PurchaseNumber,
                Date = PurchaseDate,
                CustomerId = CustomerId,
                CustomerName = string.IsNullOrWhiteSpace(CustomerName) ? null : CustomerName,
                Metal = Metal,
                ItemDescription = string.IsNullOrWhiteSpace(ItemDescription) ? null : ItemDescription,
                GrossWeight = GrossWeight,
                StoneWeight = StoneWeight,
                NetWeight = NetWeight,
                Purity = Purity,
                PurityFactor = PurityFactor,
                FineWeight = FineWeight,
                MetalRate = MetalRate,
                DeductionPercent = DeductionPercent,
                DeductionAmount = DeductionAmount,
                GrossValue = GrossValue,
                FinalValue = FinalValue,
                PaymentAmount = FinalValue,
                Status = TransactionStatus.Active,
                Notes = string.IsNullOrWhiteSpace(Notes) ? null : Notes,
            };
            // The purchase is saved first because its id becomes the ledger's ReferenceId. If the
            // ledger write then throws, the purchase stays saved, the error shows in StatusMessage
            // and the screen remains in entry mode; saving again writes only the ledger.
            var id = _savedPurchaseId ??= await _purchaseRepository.CreateAsync(purchase);

            // Record stock ledger — IN
            await _stockLedgerRepository.CreateAsync(new StockLedger
            {
                TransactionDate = PurchaseDate,
                Metal = Metal,
                Purity = Purity,
                TransactionType = TransactionType.OldMetalPurchase,
                ReferenceType = "OldMetalPurchase",
                ReferenceId = id,
                WeightIn = NetWeight,
                WeightOut = 0,
                FineWeightIn = FineWeight,
                FineWeightOut = 0,
                Remarks = $"Old metal purchase {PurchaseNumber}",
            });

            // After a successful save, _savedPurchaseId is left set until NewPurchase clears it.
            StatusMessage = $"Purchase {PurchaseNumber} saved. Stock updated.";
            BackToList();
            // The list is reloaded with the current filter, so the new purchase appears only if
            // its date falls within FilterFrom and FilterTo.
            await LoadPurchasesAsync();
        }
        catch (Exception ex) { StatusMessage = $"Error: {ex.Message}"; }
        finally { IsLoading = false; }
    }

    /// <summary>
    /// BackToList only flips the mode flags, so the entry fields keep their values until
    /// NewPurchase resets them.
    /// </summary>
    [RelayCommand]
    private void BackToList()
    {
        IsEntryMode = false;
        IsListMode = true;
    }
}
