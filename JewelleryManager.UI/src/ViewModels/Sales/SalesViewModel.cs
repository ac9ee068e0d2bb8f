/*
 * Drives the sales billing screen, switching between a date-filtered list of saved sales and an
 * entry form whose lines are EstimateItemViewModel instances. Lines are filled by hand, by
 * scanning a product tag's barcode, or by importing an active estimate. Each line raises
 * CalculationChanged, which feeds RecalculateTotals and then RecalculateBalance, so the header
 * figures follow the lines. Saving writes the sale and its items first, then a payment for any
 * down payment, stock-out ledger rows, sold marks for the scanned tags and the estimate's
 * Converted status, in that order, before returning to the list. The list side records balance
 * payments against saved sales and prints either the unsaved form or a saved sale.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.UI.Printing;
using JewelleryManager.UI.ViewModels.Estimates;
using System.Collections.ObjectModel;
using System.Windows;

namespace JewelleryManager.UI.ViewModels.Sales;

/// <summary>
/// ViewModel for the Sales Billing module.
/// </summary>
public partial class SalesViewModel : ObservableObject
{
    /// <summary>
    /// Each repository is injected once through the constructor and is used only through the
    /// awaited calls below.
    /// </summary>
    private readonly ISaleRepository _saleRepository;
    private readonly IEstimateRepository _estimateRepository;
    private readonly ICustomerRepository _customerRepository;
    private readonly IOldMetalPurchaseRepository _oldMetalPurchaseRepository;
    private readonly ISchemeRepository _schemeRepository;
    private readonly IStockLedgerRepository _stockLedgerRepository;
    private readonly IPaymentRepository _paymentRepository;
    private readonly IJewelleryItemRepository _jewelleryItemRepository;
    private readonly IMetalRateRepository _metalRateRepository;
    private readonly ISettingsRepository _settingsRepository;
    private readonly IProductTagRepository _productTagRepository;

    /// <summary>
    /// NewSaleAsync and BackToList keep these two flags opposite. PrintSaleAsync reads IsEntryMode
    /// to decide whether to print the open form or SelectedSale.
    /// </summary>
    [ObservableProperty] private bool _isListMode = true;
    [ObservableProperty] private bool _isEntryMode;
    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private string _statusMessage = string.Empty;

    // Barcode Scanning properties
    [ObservableProperty] private string _scannedBarcode = string.Empty;
    [ObservableProperty] private string _scanStatusMessage = string.Empty;
    /// <summary>
    /// False after a scan that is refused (not found, already sold, already on this invoice) and
    /// true after a line is added. The view can style ScanStatusMessage from it.
    /// </summary>
    [ObservableProperty] private bool _isScanSuccess;
    /// <summary>
    /// Holds the id of the tag behind each line scanned onto the current invoice.
    /// </summary>
    private readonly Dictionary<EstimateItemViewModel, long> _scannedTagIds = new();

    // List
    [ObservableProperty] private ObservableCollection<Sale> _sales = new();
    [ObservableProperty] private Sale? _selectedSale;
    /// <summary>
    /// The list starts at one month back through today. LoadSalesAsync passes both dates to the
    /// repository on every reload.
    /// </summary>
    [ObservableProperty] private DateTime _filterFrom = DateTime.Today.AddMonths(-1);
    [ObservableProperty] private DateTime _filterTo = DateTime.Today;

    // Header
    [ObservableProperty] private string _saleNumber = string.Empty;
    [ObservableProperty] private DateTime _saleDate = DateTime.Today;
    [ObservableProperty] private long? _customerId;
    [ObservableProperty] private string? _customerName;
    [ObservableProperty] private long? _estimateId;
    [ObservableProperty] private string? _notes;
    /// <summary>
    /// GetRateForMetalPurity treats GoldRate as the Gold22K rate and SilverRate as the Silver999
    /// rate. NewSaleAsync fills them from the latest stored rates, and LoadFromEstimateAsync fills
    /// them from the chosen estimate.
    /// </summary>
    [ObservableProperty] private decimal _goldRate;
    [ObservableProperty] private decimal _silverRate;

    // Lines
    [ObservableProperty] private ObservableCollection<JewelleryItem> _jewelleryTypes = new();
    [ObservableProperty] private ObservableCollection<string> _availableItemTypes = new();
    [ObservableProperty] private ObservableCollection<EstimateItemViewModel> _items = new();
    [ObservableProperty] private EstimateItemViewModel? _selectedItem;

    // Totals
    [ObservableProperty] private decimal _totalAmount;
    [ObservableProperty] private decimal _oldMetalAdjustment;
    [ObservableProperty] private decimal _schemeRedemption;
    [ObservableProperty] private decimal _paymentReceived;
    [ObservableProperty] private decimal _balance;
    [ObservableProperty] private decimal _grandTotal;
    /// <summary>
    /// This is the mode of the down payment that is written when the sale is saved.
    /// SelectedPaymentMode is the separate mode chosen in the balance payment dialog.
    /// </summary>
    [ObservableProperty] private PaymentMode _paymentMode = PaymentMode.Cash;

    // Add Payment Dialog State
    [ObservableProperty] private bool _isPaymentDialogOpen;
    [ObservableProperty] private Sale? _paymentSale;
    [ObservableProperty] private decimal _paymentAmount;
    [ObservableProperty] private PaymentMode _selectedPaymentMode = PaymentMode.Cash;
    [ObservableProperty] private string _paymentReceipt = string.Empty;
    [ObservableProperty] private string _paymentNotes = string.Empty;

    // Estimate search
    [ObservableProperty] private string _estimateSearch = string.Empty;
    [ObservableProperty] private ObservableCollection<Estimate> _estimateSuggestions = new();
    [ObservableProperty] private bool _hasEstimateSuggestions;

    /// <summary>
    /// Lines use 3% until InitializeAsync reads DefaultGstPercent. If that setting is missing or
    /// does not parse, 3% stays. Lines created before the read completes keep 3% on their own.
    /// </summary>
    private decimal _defaultGstPercent = 3m;
    /// <summary>
    /// Every estimate search increments this counter. A search whose number no longer matches when
    /// its results arrive discards them.
    /// </summary>
    private int _estimateSearchVersion;

    public IReadOnlyList<PaymentMode> PaymentModes { get; } = new[] 
    { 
        PaymentMode.Cash,
        PaymentMode.UPI,
        PaymentMode.Card,
        PaymentMode.Cheque,
        PaymentMode.NEFT,
        PaymentMode.RTGS,
        PaymentMode.IMPS,
        PaymentMode.Bank,
        PaymentMode.Wallet
    };

    public SalesViewModel(
        ISaleRepository saleRepository,
        IEstimateRepository estimateRepository,
        ICustomerRepository customerRepository,
        IOldMetalPurchaseRepository oldMetalPurchaseRepository,
        ISchemeRepository schemeRepository,
        IStockLedgerRepository stockLedgerRepository,
        IPaymentRepository paymentRepository,
        IJewelleryItemRepository jewelleryItemRepository,
        IMetalRateRepository metalRateRepository,
        ISettingsRepository settingsRepository,
        IProductTagRepository productTagRepository)
    {
        _saleRepository = saleRepository;
        _estimateRepository = estimateRepository;
        _customerRepository = customerRepository;
        _oldMetalPurchaseRepository = oldMetalPurchaseRepository;
        _schemeRepository = schemeRepository;
        _stockLedgerRepository = stockLedgerRepository;
        _paymentRepository = paymentRepository;
        _jewelleryItemRepository = jewelleryItemRepository;
        _metalRateRepository = metalRateRepository;
        _settingsRepository = settingsRepository;
        _productTagRepository = productTagRepository;

        // Not awaited: settings, types and the list load after construction returns.
        _ = InitializeAsync();
    }

    /// <summary>
    /// The steps run in order: GST default, then jewellery types, then the sales list. Nothing
    /// awaits this task, so the view can show before any of them finish.
    /// </summary>
    private async Task InitializeAsync()
    {
        var gstStr = await _settingsRepository.GetValueAsync("DefaultGstPercent");
        // decimal.TryParse without a culture argument parses with the current culture. A setting
        // of "3" or "1.5" parses as-is, and a failed parse leaves the previous default.
        if (decimal.TryParse(gstStr, out var gst)) _defaultGstPercent = gst;

        await RefreshJewelleryTypesAsync();
        await LoadSalesAsync();
    }

    private async Task RefreshJewelleryTypesAsync()
    {
        // The list is materialised once and feeds both collections, so AvailableItemTypes holds
        // the same types in the same order as JewelleryTypes. Both collections are replaced rather
        // than cleared, so bindings see new instances.
        var types = (await _jewelleryItemRepository.GetAllAsync(false)).ToList();
        JewelleryTypes = new ObservableCollection<JewelleryItem>(types);
        AvailableItemTypes = new ObservableCollection<string>(types.Select(t => t.ItemType));
    }

    private void RecalculateTotals()
    {
        // With two lines whose FinalAmount values are 10000 and 5000.50, GrandTotal and
        // TotalAmount both become 15000.50. The balance is then recomputed from that total.
        GrandTotal = Items.Sum(i => i.FinalAmount);
        TotalAmount = GrandTotal;
        RecalculateBalance();
    }

    private void RecalculateBalance()
    {
        // With GrandTotal 50000, old metal 12000, scheme 3000 and 20000 paid, Balance is 15000. No
        // lower bound is applied here, unlike the clamp to zero in ConfirmPaymentAsync.
        Balance = GrandTotal - OldMetalAdjustment - SchemeRedemption - PaymentReceived;
    }

    /// <summary>
    /// Editing any of the three deductions updates Balance at once. Changes to the lines reach
    /// Balance through RecalculateTotals instead.
    /// </summary>
    partial void OnOldMetalAdjustmentChanged(decimal value) => RecalculateBalance();
    partial void OnSchemeRedemptionChanged(decimal value) => RecalculateBalance();
    partial void OnPaymentReceivedChanged(decimal value) => RecalculateBalance();

    [RelayCommand]
    public async Task LoadSalesAsync()
    {
        IsLoading = true;
        try
        {
            // The result replaces Sales as a new collection. Any failure ends up in StatusMessage,
            // and the finally block clears IsLoading either way.
            var list = await _saleRepository.GetByDateRangeAsync(FilterFrom, FilterTo);
            Sales = new ObservableCollection<Sale>(list);
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error: {ex.Message}";
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task NewSaleAsync()
    {
        // The mode flips before the first await, so the form shows first and its fields reset as
        // each awaited call returns.
        IsListMode = false;
        IsEntryMode = true;

        SaleNumber = await _saleRepository.GetNextSaleNumberAsync();
        SaleDate = DateTime.Today;
        CustomerId = null;
        CustomerName = string.Empty;
        EstimateId = null;
        Notes = string.Empty;
        TotalAmount = 0m;
        // Each of these assignments fires its change hook and recomputes Balance. The
        // RecalculateTotals call at the end settles every figure together.
        OldMetalAdjustment = 0m;
        SchemeRedemption = 0m;
        PaymentReceived = 0m;
        Balance = 0m;
        GrandTotal = 0m;
        EstimateSearch = string.Empty;
        HasEstimateSuggestions = false;

        // Types are refreshed before any line exists, so the item master lookup in
        // CreateItemViewModel matches against the current list.
        await RefreshJewelleryTypesAsync();

        var gold = await _metalRateRepository.GetLatestRateAsync(Metal.Gold, MetalPurity.Gold22K);
        var silver = await _metalRateRepository.GetLatestRateAsync(Metal.Silver, MetalPurity.Silver999);
        // A metal with no stored rate gives 0, and the lines then price that metal at zero until a
        // rate is entered.
        GoldRate = gold?.RatePerGram ?? 0m;
        SilverRate = silver?.RatePerGram ?? 0m;

        // The scanned-tag map is cleared together with the lines, so tags from an abandoned form
        // are never marked sold. AddItem then leaves one blank line, which the first scan
        // replaces.
        Items.Clear();
        _scannedTagIds.Clear();
        ScannedBarcode = string.Empty;
        ScanStatusMessage = string.Empty;
        AddItem();

        RecalculateTotals();
    }

    [RelayCommand]
    public async Task ScanBarcodeAsync()
    {
        // An empty or whitespace-only scan does nothing and leaves the previous status message on
        // screen.
        if (string.IsNullOrWhiteSpace(ScannedBarcode))
            return;

        var barcode = ScannedBarcode.Trim();
        // The box is cleared before the lookup is awaited, so a scanner can start its next read
        // while this one is still resolving.
        ScannedBarcode = string.Empty; // Clear immediately

        var tag = await _productTagRepository.GetByBarcodeAsync(barcode);

        if (tag is null)
        {
            ScanStatusMessage = $"❌ Barcode '{barcode}' not found in inventory.";
            IsScanSuccess = false;
            // Any exception from sound playback is swallowed, so the status message set above
            // still stands.
            try { System.Media.SystemSounds.Hand.Play(); } catch { }
            return;
        }

        // The checks run in order: unknown barcode first, then a tag already sold in an earlier
        // sale, then a tag already on this invoice.
        if (tag.Status == ProductTagStatus.Sold)
        {
            ScanStatusMessage = $"⚠️ Tag {tag.TagNumber} is already marked as SOLD.";
            IsScanSuccess = false;
            try { System.Media.SystemSounds.Exclamation.Play(); } catch { }
            return;
        }

        // A tag stays unsold until the sale is saved, so a second scan of it is refused here.
        if (_scannedTagIds.ContainsValue(tag.Id))
        {
            ScanStatusMessage = $"⚠️ Tag {tag.TagNumber} is already on this invoice.";
            IsScanSuccess = false;
            try { System.Media.SystemSounds.Exclamation.Play(); } catch { }
            return;
        }

        // Map Tag to EstimateItemViewModel
        var item = CreateItemViewModel();
        item.Metal = tag.Metal;
        item.JewelleryType = tag.ItemType;
        // For tag T100 with HUID AB12 and no description, this gives "Tag: T100 | HUID: AB12".
        // With the description "Ring" it gives "T100 - Ring (HUID: AB12)". Without a HUID, each
        // form drops its HUID part.
        item.Description = string.IsNullOrWhiteSpace(tag.Description) 
            ? $"Tag: {tag.TagNumber}" + (string.IsNullOrWhiteSpace(tag.Huid) ? "" : $" | HUID: {tag.Huid}")
            : $"{tag.TagNumber} - {tag.Description}" + (string.IsNullOrWhiteSpace(tag.Huid) ? "" : $" (HUID: {tag.Huid})");
        item.GrossWeight = tag.GrossWeight;
        item.StoneWeight = tag.StoneWeight;
        item.Purity = tag.Purity;
        // The rate comes from the current header rates scaled for the tag's purity. Setting it
        // recalculates the item, as each field below does; the Recalculate at the end computes it
        // again once all its fields are in place.
        item.SetMetalRate(GetRateForMetalPurity(tag.Metal, tag.Purity));
        item.WastagePercent = tag.WastagePercent;
        item.MakingChargeMethod = tag.MakingChargeMethod;
        item.MakingChargeValue = tag.MakingChargeValue;
        item.StoneCharge = tag.StoneCharge;
        item.OtherCharge = tag.OtherCharge;
        // GST comes from the shop default, not from the tag, so every scanned line uses the same
        // rate.
        item.GstPercent = _defaultGstPercent;
        // The count still includes a blank first line that is removed just below, so the first
        // scan onto a new form gets SortOrder 2. SaveSaleAsync and printing renumber lines by
        // position, so the gap is not kept.
        item.SortOrder = Items.Count + 1;
        item.Recalculate();

        // If the first item in line is empty, replace it
        if (Items.Count == 1 && Items[0].GrossWeight == 0 && string.IsNullOrWhiteSpace(Items[0].Description))
        {
            // The replaced line is unsubscribed first, so it can no longer call RecalculateTotals
            // once it leaves the collection.
            Items[0].CalculationChanged -= RecalculateTotals;
            Items.Clear();
        }

        Items.Add(item);
        // The key is the line's view model, so RemoveItem can drop exactly this tag when its line
        // is removed.
        _scannedTagIds.Add(item, tag.Id);

        RecalculateTotals();

        ScanStatusMessage = $"✓ Scanned: {tag.TagNumber} ({tag.ItemType} {tag.GrossWeight:N3}g) added to invoice";
        IsScanSuccess = true;

        // Play success beep
        try { System.Media.SystemSounds.Asterisk.Play(); } catch { }
    }

    [RelayCommand]
    private void AddItem()
    {
        // A hand-added line takes GoldRate, which is the Gold22K rate, whatever metal it later
        // gets, and it takes the shop's default GST.
        var item = CreateItemViewModel();
        item.SortOrder = Items.Count + 1;
        item.GstPercent = _defaultGstPercent;
        item.SetMetalRate(GoldRate);
        Items.Add(item);
    }

    [RelayCommand]
    private void RemoveItem()
    {
        // At least one line always remains, and with no selection nothing happens.
        if (SelectedItem is not null && Items.Count > 1)
        {
            // Unsubscribing stops a removed line from driving totals if anything still edits it.
            SelectedItem.CalculationChanged -= RecalculateTotals;
            // A removed scanned line takes its tag off the invoice too.
            _scannedTagIds.Remove(SelectedItem);
            Items.Remove(SelectedItem);
            RecalculateTotals();
        }
    }

    private EstimateItemViewModel CreateItemViewModel()
    {
        // Both lookups are evaluated when the line calls them, not when it is created. Type
        // matching is case-insensitive against whatever JewelleryTypes holds at that moment, and
        // rates come from the current GoldRate and SilverRate.
        var vm = new EstimateItemViewModel(
            itemMasterLookup: itemTypeName => JewelleryTypes
                .FirstOrDefault(j => j.ItemType.Equals(itemTypeName, StringComparison.OrdinalIgnoreCase)),
            rateLookup: (metal, purity) => GetRateForMetalPurity(metal, purity));

        // Every line built here is wired to the totals. Code that drops a single line unsubscribes
        // this handler before removing it.
        vm.CalculationChanged += RecalculateTotals;
        return vm;
    }

    /// <summary>
    /// Gold rates are scaled from GoldRate by carat ratio over 22, so GoldRate serves as the Gold22K
    /// rate. With GoldRate 6600, Gold24K gives 7200.00, Gold20K gives 6000.00 and Gold18K gives
    /// 5400.00. Any other gold purity falls back to GoldRate unchanged.
    /// </summary>
    public decimal GetRateForMetalPurity(Metal metal, MetalPurity purity)
    {
        // Any metal other than Silver goes through the gold table below. For silver, only
        // Silver925 is scaled: with SilverRate 80 it gives 74.00, and every other silver purity
        // gets SilverRate unchanged.
        if (metal == Metal.Silver)
        {
            if (purity == MetalPurity.Silver925)
            {
                return Math.Round(SilverRate * 0.925m, 2);
            }
            return SilverRate;
        }

        return purity switch
        {
            MetalPurity.Gold24K => Math.Round(GoldRate * 24m / 22m, 2),
            MetalPurity.Gold22K => GoldRate,
            MetalPurity.Gold20K => Math.Round(GoldRate * 20m / 22m, 2),
            MetalPurity.Gold18K => Math.Round(GoldRate * 18m / 22m, 2),
            _ => GoldRate,
        };
    }

    // ---- Estimate search & import ----
    partial void OnEstimateSearchChanged(string value) => _ = SearchEstimatesAsync();

    private async Task SearchEstimatesAsync()
    {
        // Each search takes a number, and one overtaken by a later search or by a chosen estimate
        // shows nothing.
        var version = ++_estimateSearchVersion;
        // The version has already been incremented, so shortening the text below three characters
        // also discards a slower earlier search. For example, the results for "EST" are dropped
        // once the text becomes "ES".
        if (string.IsNullOrWhiteSpace(EstimateSearch) || EstimateSearch.Length < 3)
        {
            EstimateSuggestions.Clear();
            HasEstimateSuggestions = false;
            return;
        }

        var matches = await _estimateRepository.SearchAsync(EstimateSearch);
        // Checked after the await, because another keystroke or an estimate import may have taken
        // a newer number while this search was pending.
        if (version != _estimateSearchVersion) return;
        // Only active estimates can be converted
        EstimateSuggestions = new ObservableCollection<Estimate>(
            matches.Where(e => e.Status == TransactionStatus.Active));
        HasEstimateSuggestions = EstimateSuggestions.Count > 0;
    }

    [RelayCommand]
    private async Task LoadFromEstimateAsync(Estimate estimate)
    {
        // A null argument from the view does nothing.
        if (estimate is null) return;

        await RefreshJewelleryTypesAsync();

        EstimateId = estimate.Id;
        CustomerId = estimate.CustomerId;
        CustomerName = estimate.CustomerName ?? string.Empty;
        // The header rates come from the estimate, so later rate lookups by its lines use the
        // estimate's rates rather than today's.
        GoldRate = estimate.GoldRate;
        SilverRate = estimate.SilverRate;
        EstimateSearch = estimate.EstimateNumber;
        // Drops the search the line above starts, so the suggestions stay closed.
        _estimateSearchVersion++;
        EstimateSuggestions.Clear();
        HasEstimateSuggestions = false;

        var estimateItems = await _estimateRepository.GetItemsAsync(estimate.Id);

        // Every existing line is discarded, including lines entered by hand, and the estimate's
        // items take their place.
        Items.Clear();
        // The scanned lines go with the rest, so their tags are not marked sold with this sale.
        _scannedTagIds.Clear();
        foreach (var item in estimateItems)
        {
            var viewModel = CreateItemViewModel();
            viewModel.Metal = item.Metal;
            viewModel.JewelleryType = item.JewelleryType;
            viewModel.Description = item.Description ?? string.Empty;
            viewModel.GrossWeight = item.GrossWeight;
            viewModel.StoneWeight = item.StoneWeight;
            viewModel.Purity = item.Purity;
            // Each line keeps the rate stored on the estimate item rather than one derived from
            // the header rates.
            viewModel.SetMetalRate(item.MetalRate);
            viewModel.WastagePercent = item.WastagePercent;
            viewModel.MakingChargeMethod = item.MakingChargeMethod;
            viewModel.MakingChargeValue = item.MakingChargeValue;
            viewModel.StoneCharge = item.StoneCharge;
            viewModel.OtherCharge = item.OtherCharge;
            viewModel.Discount = item.Discount;
            viewModel.GstPercent = item.GstPercent;
            // The estimate's SortOrder is kept on screen. Saving renumbers lines by their position
            // in Items.
            viewModel.SortOrder = item.SortOrder;
            viewModel.Recalculate();
            Items.Add(viewModel);
        }

        RecalculateTotals();
    }

    // ---- Save ----
    [RelayCommand]
    private async Task SaveSaleAsync()
    {
        // Blocks saving only when every line is blank, as the form's starting line is, and there
        // is no total. A zero-value sale with a filled-in line is saved.
        if (Items.All(i => i.GrossWeight == 0 && string.IsNullOrWhiteSpace(i.Description)) && GrandTotal == 0m)
        {
            StatusMessage = "No items in this sale.";
            return;
        }

        IsLoading = true;
        try
        {
            // Blank customer names and notes are stored as null, and a new sale always starts as
            // Active.
            var sale = new Sale
            {
                SaleNumber = SaleNumber,
                Date = SaleDate,
                CustomerId = CustomerId,
                CustomerName = string.IsNullOrWhiteSpace(CustomerName) ? null : CustomerName,
                EstimateId = EstimateId,
                Notes = string.IsNullOrWhiteSpace(Notes) ? null : Notes,
                Status = TransactionStatus.Active,
                TotalAmount = TotalAmount,
                OldMetalAdjustment = OldMetalAdjustment,
                SchemeRedemption = SchemeRedemption,
                PaymentReceived = PaymentReceived,
                Balance = Balance,
                GrandTotal = GrandTotal
            };

            // The computed amounts are copied from the line view models as they stand and are not
            // recalculated here. SortOrder follows the current line order, starting at 1.
            var saleItems = Items.Select((item, idx) => new SaleItem
            {
                Metal = item.Metal,
                JewelleryType = item.JewelleryType,
                Description = string.IsNullOrWhiteSpace(item.Description) ? null : item.Description,
                GrossWeight = item.GrossWeight,
                StoneWeight = item.StoneWeight,
                NetWeight = item.NetWeight,
                Purity = item.Purity,
                MetalRate = item.MetalRate,
                WastagePercent = item.WastagePercent,
                WastageWeight = item.WastageWeight,
                WastageValue = item.WastageValue,
                MakingChargeMethod = item.MakingChargeMethod,
                MakingChargeValue = item.MakingChargeValue,
                MakingChargeAmount = item.MakingChargeAmount,
                StoneCharge = item.StoneCharge,
                OtherCharge = item.OtherCharge,
                Discount = item.Discount,
                MetalValue = item.MetalValue,
                SubTotal = item.SubTotal,
                GstPercent = item.GstPercent,
                GstAmount = item.GstAmount,
                FinalAmount = item.FinalAmount,
                SortOrder = idx + 1
            }).ToList();

            // The returned id links the payment, the ledger rows, the sold tags and the converted
            // estimate below. If any later call throws, the catch reports it and the form stays
            // open in entry mode.
            var saleId = await _saleRepository.CreateAsync(sale, saleItems);

            // Record down-payment cash ledger entry if applicable
            if (PaymentReceived > 0)
            {
                // The down payment is dated on the sale date and uses the header PaymentMode.
                await _paymentRepository.CreateAsync(new Payment
                {
                    TransactionRefType = "Sale",
                    ReferenceId = saleId,
                    CustomerId = CustomerId,
                    PaymentMode = PaymentMode,
                    Amount = PaymentReceived,
                    PaymentDate = SaleDate
                });
            }

            // Record stock ledger entries
            foreach (var item in saleItems)
            {
                // Lines with no positive net weight, such as the blank starting line, write no
                // stock movement.
                if (item.NetWeight > 0)
                {
                    await _stockLedgerRepository.CreateAsync(new StockLedger
                    {
                        TransactionDate = SaleDate,
                        Metal = item.Metal,
                        Purity = item.Purity,
                        TransactionType = TransactionType.Sale,
                        ReferenceType = "Sale",
                        ReferenceId = saleId,
                        WeightIn = 0m,
                        WeightOut = item.NetWeight,
                        FineWeightOut = Domain.Calculators.MetalCalculator.CalculateFineWeight(item.NetWeight, item.Purity),
                        Remarks = $"Sale {SaleNumber} - {item.JewelleryType}"
                    });
                }
            }

            // Record barcode scanning as SOLD
            foreach (var tagId in _scannedTagIds.Values)
            {
                // Only tags whose lines are still on the invoice are here, because removing,
                // replacing or importing lines takes their tags out of the map.
                await _productTagRepository.MarkAsSoldAsync(tagId, saleId);
            }

            // Mark estimate as converted so it isn't billed twice
            if (EstimateId.HasValue)
            {
                // The estimate is re-read with its items because UpdateAsync takes both. Once its
                // status is Converted, the active-only search no longer offers it.
                var est = await _estimateRepository.GetByIdAsync(EstimateId.Value);
                if (est is not null)
                {
                    est.Status = TransactionStatus.Converted;
                    var estItems = await _estimateRepository.GetItemsAsync(est.Id);
                    await _estimateRepository.UpdateAsync(est, estItems);
                }
            }

            // BackToList runs before the reload, so the list is refreshed with the current date
            // filter.
            StatusMessage = $"✔ Sale {SaleNumber} completed successfully.";
            BackToList();
            await LoadSalesAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error: {ex.Message}";
        }
        finally
        {
            IsLoading = false;
        }
    }

    // ---- Record Balance Payment ----
    [RelayCommand]
    public void OpenPaymentDialog(Sale sale)
    {
        if (sale is null) return;
        PaymentSale = sale;
        // A sale with no positive balance opens the dialog with zero, which ConfirmPaymentAsync
        // refuses until an amount is entered.
        PaymentAmount = sale.Balance > 0 ? sale.Balance : 0m;
        SelectedPaymentMode = PaymentMode.Cash;
        PaymentReceipt = string.Empty;
        PaymentNotes = string.Empty;
        IsPaymentDialogOpen = true;
    }

    [RelayCommand]
    public void ClosePaymentDialog()
    {
        IsPaymentDialogOpen = false;
        // Clearing PaymentSale makes a later ConfirmPaymentAsync call do nothing.
        PaymentSale = null;
    }

    [RelayCommand]
    public async Task ConfirmPaymentAsync()
    {
        if (PaymentSale is null) return;

        // The dialog stays open after the warning so the amount can be corrected.
        if (PaymentAmount <= 0)
        {
            ShowInvalidAmountMessage();
            return;
        }

        IsLoading = true;
        try
        {
            // Add new ledger record for the incoming DEBIT
            await _paymentRepository.CreateAsync(new Payment
            {
                TransactionRefType = "Sale",
                ReferenceId = PaymentSale.Id,
                CustomerId = PaymentSale.CustomerId,
                PaymentMode = SelectedPaymentMode,
                Amount = PaymentAmount,
                PaymentDate = DateTime.Today,
                Notes = string.IsNullOrWhiteSpace(PaymentNotes) 
                        ? $"Balance payment for Invoice {PaymentSale.SaleNumber}" 
                        : $"{PaymentNotes} (Ref: {PaymentReceipt})"
            });

            // Update sale record balances
            PaymentSale.PaymentReceived += PaymentAmount;
            // The sale object from the list is changed in place before it is saved. With
            // GrandTotal 50000, old metal 12000 and 40000 received in total, this gives -2000,
            // which the check below raises to 0.
            PaymentSale.Balance = PaymentSale.GrandTotal - PaymentSale.OldMetalAdjustment - PaymentSale.SchemeRedemption - PaymentSale.PaymentReceived;

            if (PaymentSale.Balance < 0)
                PaymentSale.Balance = 0;

            await _saleRepository.UpdateAsync(PaymentSale);

            // The message uses the rupee sign, and N2 formats both amounts with two decimals.
            StatusMessage = $"✔ Recorded payment of ₹{PaymentAmount:N2} for Invoice {PaymentSale.SaleNumber}. Remaining Balance: ₹{PaymentSale.Balance:N2}";
            ClosePaymentDialog();
            // The dialog closes before the reload, and the reloaded list shows the updated
            // balance.
            await LoadSalesAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error recording payment: {ex.Message}";
        }
        finally
        {
            IsLoading = false;
        }
    }

    // Kept out of ConfirmPaymentAsync so that its state machine loads where WPF does not.
    private static void ShowInvalidAmountMessage()
    {
        MessageBox.Show("Payment amount must be greater than zero.", "Invalid Amount", MessageBoxButton.OK, MessageBoxImage.Warning);
    }

    // ---- Print Invoice Row ----
    [RelayCommand]
    public async Task PrintSaleRowAsync(Sale sale)
    {
        if (sale is null) return;
        // If the form is in entry mode, PrintSaleAsync prints the open form, not the row chosen
        // here.
        SelectedSale = sale;
        await PrintSaleAsync();
    }

    // ---- Print Invoice ----
    [RelayCommand]
    private async Task PrintSaleAsync()
    {
        Sale? saleToPrint = null;
        IEnumerable<SaleItem>? itemsToPrint = null;

        if (IsEntryMode)
        {
            // Printing current unsaved sale
            saleToPrint = new Sale
            {
                SaleNumber = SaleNumber,
                Date = SaleDate,
                CustomerName = CustomerName,
                Notes = Notes,
                TotalAmount = TotalAmount,
                OldMetalAdjustment = OldMetalAdjustment,
                SchemeRedemption = SchemeRedemption,
                PaymentReceived = PaymentReceived,
                Balance = Balance,
                GrandTotal = GrandTotal
            };
            // This projection is lazy, so the lines are read only when the print document
            // enumerates them.
            itemsToPrint = Items.Select((i, idx) => new SaleItem
            {
                JewelleryType = i.JewelleryType,
                Purity = i.Purity,
                Metal = i.Metal,
                Description = i.Description,
                GrossWeight = i.GrossWeight,
                StoneWeight = i.StoneWeight,
                NetWeight = i.NetWeight,
                MetalRate = i.MetalRate,
                WastagePercent = i.WastagePercent,
                MakingChargeAmount = i.MakingChargeAmount,
                GstAmount = i.GstAmount,
                FinalAmount = i.FinalAmount,
                SortOrder = idx + 1
            });
        }
        else if (SelectedSale is not null)
        {
            // Printing saved historical sale
            saleToPrint = SelectedSale;
            itemsToPrint = await _saleRepository.GetItemsAsync(SelectedSale.Id);
        }

        // If neither branch supplied a sale, nothing is printed and no message is shown.
        if (saleToPrint is not null && itemsToPrint is not null)
        {
            // Missing business settings fall back to a default shop name and empty address, mobile
            // and GSTIN.
            var shopName = await _settingsRepository.GetValueAsync("BusinessName") ?? "My Jewellery Shop";
            var shopAddress = await _settingsRepository.GetValueAsync("BusinessAddress") ?? "";
            var shopMobile = await _settingsRepository.GetValueAsync("BusinessMobile") ?? "";
            var shopGstin = await _settingsRepository.GetValueAsync("BusinessGSTIN") ?? "";
            var config = await PrintTemplateConfig.LoadFromSettingsAsync(_settingsRepository);

            var doc = EstimatePrintDocument.CreateSaleDocument(
                saleToPrint, itemsToPrint, shopName, shopAddress, shopMobile, shopGstin, config);
            EstimatePrintDocument.ShowPrintPreview(doc, $"Invoice {saleToPrint.SaleNumber}");
        }
    }

    [RelayCommand]
    private void BackToList()
    {
        // The entry form is only hidden, and its values stay until NewSaleAsync resets them.
        IsEntryMode = false;
        IsListMode = true;
    }
}
