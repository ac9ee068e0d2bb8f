/*
 * Runs the estimates screen, which switches between a list of saved estimates and an entry form
 * for one estimate. The constructor starts loading the GST setting, jewellery types and the
 * estimate list, and does not wait for it. Each entry row is an EstimateItemViewModel made by
 * CreateItemViewModel. That method hooks the row's CalculationChanged to RecalculateTotals and
 * gives the row lookups back into JewelleryTypes and GetRateForMetalPurity, so row rates follow
 * the form's GoldRate and SilverRate. Saving and printing copy the current rows and totals into
 * Estimate and EstimateItem entities, and barcode scans add rows built from product tags.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.UI.Printing;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace JewelleryManager.UI.ViewModels.Estimates;

public partial class EstimatesViewModel : ObservableObject
{
    private readonly IEstimateRepository _estimateRepository;
    private readonly ICustomerRepository _customerRepository;
    private readonly IMetalRateRepository _metalRateRepository;
    private readonly IJewelleryItemRepository _jewelleryItemRepository;
    private readonly ISettingsRepository _settingsRepository;
    /// <summary>
    /// Used only by ScanBarcodeAsync, to find the product tag for a scanned barcode.
    /// </summary>
    private readonly IProductTagRepository _productTagRepository;

    /// <summary>
    /// Every command that changes the screen sets both IsListMode and IsEntryMode, so exactly one
    /// of them is true.
    /// </summary>
    [ObservableProperty]
    private bool _isListMode = true;

    [ObservableProperty]
    private bool _isEntryMode;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private string _statusMessage = string.Empty;

    [ObservableProperty]
    private string _scannedBarcode = string.Empty;

    [ObservableProperty]
    private string _scanStatusMessage = string.Empty;

    /// <summary>
    /// Tells the view whether ScanStatusMessage reports an added item or a failed lookup; it starts
    /// true, before any scan.
    /// </summary>
    [ObservableProperty]
    private bool _isScanSuccess = true;

    /// <summary>
    /// Blank input does nothing. Otherwise the trimmed barcode is looked up. On a miss it reports
    /// the failure and plays a sound; on a hit it builds a row from the tag and appends it.
    /// </summary>
    [RelayCommand]
    public async Task ScanBarcodeAsync()
    {
        if (string.IsNullOrWhiteSpace(ScannedBarcode)) return;
        var barcode = ScannedBarcode.Trim();
        ScannedBarcode = string.Empty; // Clear for next scan

        var tag = await _productTagRepository.GetByBarcodeAsync(barcode);
        if (tag is null)
        {
            ScanStatusMessage = $"❌ Barcode '{barcode}' not found in inventory.";
            IsScanSuccess = false;
            // Play error sound if possible
            try { System.Media.SystemSounds.Hand.Play(); } catch { }
            return;
        }

        var item = CreateItemViewModel();
        item.Metal = tag.Metal;
        item.JewelleryType = tag.ItemType;
        // For tag T1 with HUID AB12, an empty description gives "Tag: T1 | HUID: AB12" and a
        // description "Ring" gives "T1 - Ring (HUID: AB12)". The HUID part is left out when it is
        // blank.
        item.Description = string.IsNullOrWhiteSpace(tag.Description)
            ? $"Tag: {tag.TagNumber}" + (string.IsNullOrWhiteSpace(tag.Huid) ? "" : $" | HUID: {tag.Huid}")
            : $"{tag.TagNumber} - {tag.Description}" + (string.IsNullOrWhiteSpace(tag.Huid) ? "" : $" (HUID: {tag.Huid})");
        item.GrossWeight = tag.GrossWeight;
        item.StoneWeight = tag.StoneWeight;
        item.Purity = tag.Purity;
        // Setting the rate recalculates the item, as each field below does; the Recalculate at
        // the end computes it again once all its fields are in place.
        item.SetMetalRate(GetRateForMetalPurity(tag.Metal, tag.Purity));
        item.WastagePercent = tag.WastagePercent;
        item.MakingChargeMethod = tag.MakingChargeMethod;
        item.MakingChargeValue = tag.MakingChargeValue;
        item.StoneCharge = tag.StoneCharge;
        item.OtherCharge = tag.OtherCharge;
        // GST uses the default read at start-up, not a value from the tag; Discount is not set
        // here.
        item.GstPercent = _defaultGstPercent;
        // This only matters until saving, because SaveEstimateAsync renumbers SortOrder by grid
        // position.
        item.SortOrder = Items.Count + 1;
        item.Recalculate();

        // Replace the default empty item if it exists
        if (Items.Count == 1 && Items[0].GrossWeight == 0 && string.IsNullOrWhiteSpace(Items[0].Description))
        {
            Items[0].CalculationChanged -= RecalculateTotals;
            Items.Clear();
        }

        Items.Add(item);
        // RecalculateTotals sums over the whole collection, so it runs after the add to count the
        // new row.
        RecalculateTotals();
        ScanStatusMessage = $"✓ Scanned: {tag.TagNumber} ({tag.ItemType} {tag.GrossWeight:N3}g) added to estimate";
        IsScanSuccess = true;

        // Play success sound
        try { System.Media.SystemSounds.Asterisk.Play(); } catch { }
    }

    // ─── List Properties ──────────────────────────────────────────────────────
    [ObservableProperty]
    private ObservableCollection<Estimate> _estimates = [];

    /// <summary>
    /// The estimate that EditEstimateAsync, DuplicateEstimateAsync and CancelEstimateAsync act on,
    /// and that PrintEstimateAsync prints when not in entry mode.
    /// </summary>
    [ObservableProperty]
    private Estimate? _selectedEstimate;

    /// <summary>
    /// The default range covers the last 30 days up to today. LoadEstimatesAsync uses it only when
    /// SearchText is blank.
    /// </summary>
    [ObservableProperty]
    private DateTime _filterFrom = DateTime.Today.AddDays(-30);

    [ObservableProperty]
    private DateTime _filterTo = DateTime.Today;

    [ObservableProperty]
    private string _searchText = string.Empty;

    // ─── Entry Properties ─────────────────────────────────────────────────────
    [ObservableProperty]
    private string _estimateNumber = string.Empty;

    [ObservableProperty]
    private DateTime _estimateDate = DateTime.Today;

    /// <summary>
    /// Set only by SelectCustomer or when an estimate is loaded. It stays null for a new estimate
    /// until a customer is picked.
    /// </summary>
    [ObservableProperty]
    private long? _customerId;

    [ObservableProperty]
    private string _customerName = string.Empty;

    [ObservableProperty]
    private string _customerSearch = string.Empty;

    [ObservableProperty]
    private ObservableCollection<Customer> _customerSuggestions = [];

    [ObservableProperty]
    private bool _hasCustomerSuggestions;

    /// <summary>
    /// GoldRate is the 22K rate per gram, and GetRateForMetalPurity scales other gold purities from
    /// it. With GoldRate 6000, 24K gives 6545.45, 20K gives 5454.55 and 18K gives 4909.09. With
    /// SilverRate 80, 925 silver gives 74.00 and any other silver purity gives 80. A non-silver
    /// metal with an unmatched purity falls back to GoldRate.
    /// </summary>
    [ObservableProperty]
    private decimal _goldRate;

    [ObservableProperty]
    private decimal _silverRate;

    [ObservableProperty]
    private string _notes = string.Empty;

    [ObservableProperty]
    private bool _isEditingExisting;

    /// <summary>
    /// Id of the estimate being edited. It is 0 for a new or duplicated estimate and is used on
    /// save only when IsEditingExisting is true.
    /// </summary>
    private long _editingEstimateId;

    // ─── Items Grid ───────────────────────────────────────────────────────────
    [ObservableProperty]
    private ObservableCollection<EstimateItemViewModel> _items = [];

    [ObservableProperty]
    private EstimateItemViewModel? _selectedItem;

    // ─── Jewellery Types (from Masters) ───────────────────────────────────────
    [ObservableProperty]
    private ObservableCollection<JewelleryItem> _jewelleryTypes = [];

    /// <summary>Item type names only.</summary>
    [ObservableProperty]
    private ObservableCollection<string> _availableItemTypes = [];

    // ─── Totals ───────────────────────────────────────────────────────────────
    [ObservableProperty]
    private decimal _totalMetalValue;

    [ObservableProperty]
    private decimal _totalWastageValue;

    [ObservableProperty]
    private decimal _totalMakingCharge;

    [ObservableProperty]
    private decimal _totalStoneCharge;

    [ObservableProperty]
    private decimal _totalOtherCharge;

    [ObservableProperty]
    private decimal _totalDiscount;

    [ObservableProperty]
    private decimal _totalGst;

    [ObservableProperty]
    private decimal _grandTotal;

    /// <summary>
    /// Holds the calculator's default until InitializeAsync reads the stored setting, so rows
    /// created before that finishes get the calculator default.
    /// </summary>
    private decimal _defaultGstPercent = Domain.Calculators.GstCalculator.DefaultGstPercent;
    /// <summary>
    /// Counter that lets SearchCustomersAsync tell whether its result is still wanted.
    /// </summary>
    private int _customerSearchVersion;

    // ─── Constructor ──────────────────────────────────────────────────────────
    public EstimatesViewModel(
        IEstimateRepository estimateRepository,
        ICustomerRepository customerRepository,
        IMetalRateRepository metalRateRepository,
        IJewelleryItemRepository jewelleryItemRepository,
        ISettingsRepository settingsRepository,
        IProductTagRepository productTagRepository)
    {
        _estimateRepository = estimateRepository;
        _customerRepository = customerRepository;
        _metalRateRepository = metalRateRepository;
        _jewelleryItemRepository = jewelleryItemRepository;
        _settingsRepository = settingsRepository;
        _productTagRepository = productTagRepository;

        // The constructor returns before loading finishes, and nothing observes the task's
        // outcome, so the lists fill in later.
        _ = InitializeAsync();
    }

    private async Task InitializeAsync()
    {
        var gstSetting = await _settingsRepository.GetValueAsync("DefaultGstPercent");
        // If the setting is missing or not a number, TryParse fails and the default stays.
        if (decimal.TryParse(gstSetting, out var gst))
            _defaultGstPercent = gst;

        await RefreshJewelleryTypesAsync();
        await LoadEstimatesAsync();
    }

    private async Task RefreshJewelleryTypesAsync()
    {
        var types = (await _jewelleryItemRepository.GetAllAsync(false)).ToList();
        JewelleryTypes = new ObservableCollection<JewelleryItem>(types);
        // Holds the same types as JewelleryTypes, in the same order, as plain names for the type
        // picker.
        AvailableItemTypes = new ObservableCollection<string>(types.Select(t => t.ItemType));
    }

    // ─── Customer Search (DB-backed autocomplete) ─────────────────────────────
    partial void OnCustomerSearchChanged(string value)
    {
        // Each change starts its own search, which isn't awaited. Only the latest search started
        // sets the suggestions.
        _ = SearchCustomersAsync();
    }

    private async Task SearchCustomersAsync()
    {
        // Each search takes a number, and one overtaken by a later search or by a chosen customer
        // shows nothing.
        var version = ++_customerSearchVersion;
        // Text shorter than two characters clears the suggestions without querying. For example,
        // "A" clears them and "Ab" searches.
        if (string.IsNullOrWhiteSpace(CustomerSearch) || CustomerSearch.Length < 2)
        {
            CustomerSuggestions.Clear();
            HasCustomerSuggestions = false;
            return;
        }

        var results = await _customerRepository.SearchAsync(CustomerSearch);
        // Typing "Ra" then "Ram" starts searches 1 and 2. If search 1 finishes last, its version
        // no longer matches, so its results are dropped.
        if (version != _customerSearchVersion) return;
        CustomerSuggestions = new ObservableCollection<Customer>(results);
        HasCustomerSuggestions = CustomerSuggestions.Count > 0;
    }

    [RelayCommand]
    private void SelectCustomer(Customer? customer)
    {
        if (customer is null) return;
        CustomerId = customer.Id;
        CustomerName = customer.Name;
        // Setting CustomerSearch also starts a search for the chosen name, which the next line
        // drops so the suggestions stay closed.
        CustomerSearch = customer.Name;
        _customerSearchVersion++;
        CustomerSuggestions.Clear();
        HasCustomerSuggestions = false;
    }

    // ─── Commands ─────────────────────────────────────────────────────────────
    [RelayCommand]
    private async Task LoadEstimatesAsync()
    {
        // Non-blank SearchText takes precedence over the date range. Any failure shows in
        // StatusMessage, and IsLoading is reset in either case.
        IsLoading = true;
        try
        {
            IEnumerable<Estimate> result;
            if (!string.IsNullOrWhiteSpace(SearchText))
                result = await _estimateRepository.SearchAsync(SearchText);
            else
                result = await _estimateRepository.GetByDateRangeAsync(FilterFrom, FilterTo);

            Estimates = new ObservableCollection<Estimate>(result);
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
    private async Task NewEstimateAsync()
    {
        // Switches to the entry form and resets it. The jewellery types are reloaded first so that
        // newly added types appear, then a new estimate number is fetched.
        IsListMode = false;
        IsEntryMode = true;
        IsEditingExisting = false;
        _editingEstimateId = 0;

        // Refresh types from DB
        await RefreshJewelleryTypesAsync();

        EstimateNumber = await _estimateRepository.GetNextEstimateNumberAsync();
        EstimateDate = DateTime.Today;
        CustomerId = null;
        CustomerName = string.Empty;
        CustomerSearch = string.Empty;
        Notes = string.Empty;

        // The base rates are the latest 22K gold and 999 silver rates. A missing rate becomes 0,
        // which prices new rows at 0 until a rate is entered.
        var goldRate = await _metalRateRepository.GetLatestRateAsync(Metal.Gold, MetalPurity.Gold22K);
        var silverRate = await _metalRateRepository.GetLatestRateAsync(Metal.Silver, MetalPurity.Silver999);
        GoldRate = goldRate?.RatePerGram ?? 0;
        SilverRate = silverRate?.RatePerGram ?? 0;

        Items.Clear();
        // This blank row is the one ScanBarcodeAsync replaces on the first scan.
        AddItem();
        RecalculateTotals();
    }

    [RelayCommand]
    private async Task EditEstimateAsync()
    {
        // Loads the selected estimate into the entry form. It restores the saved gold and silver
        // rates rather than the latest ones, so editing keeps the estimate's original pricing.
        if (SelectedEstimate is null) return;

        // Refresh types before editing
        await RefreshJewelleryTypesAsync();

        IsListMode = false;
        IsEntryMode = true;
        IsEditingExisting = true;
        _editingEstimateId = SelectedEstimate.Id;

        EstimateNumber = SelectedEstimate.EstimateNumber;
        EstimateDate = SelectedEstimate.Date;
        CustomerId = SelectedEstimate.CustomerId;
        CustomerName = SelectedEstimate.CustomerName ?? string.Empty;
        CustomerSearch = SelectedEstimate.CustomerName ?? string.Empty;
        GoldRate = SelectedEstimate.GoldRate;
        SilverRate = SelectedEstimate.SilverRate;
        Notes = SelectedEstimate.Notes ?? string.Empty;

        var items = await _estimateRepository.GetItemsAsync(SelectedEstimate.Id);
        Items.Clear();
        foreach (var item in items)
        {
            var vm = CreateItemViewModel();
            vm.Metal = item.Metal;
            vm.JewelleryType = item.JewelleryType;
            vm.Description = item.Description ?? string.Empty;
            vm.GrossWeight = item.GrossWeight;
            vm.StoneWeight = item.StoneWeight;
            vm.Purity = item.Purity;
            // Each row keeps its stored rate instead of taking one derived from the form rates.
            vm.SetMetalRate(item.MetalRate);
            vm.WastagePercent = item.WastagePercent;
            vm.MakingChargeMethod = item.MakingChargeMethod;
            vm.MakingChargeValue = item.MakingChargeValue;
            vm.StoneCharge = item.StoneCharge;
            vm.OtherCharge = item.OtherCharge;
            // Discount is restored only here; AddItem and ScanBarcodeAsync leave it at the row's
            // default.
            vm.Discount = item.Discount;
            vm.GstPercent = item.GstPercent;
            vm.SortOrder = item.SortOrder;
            vm.Recalculate();
            Items.Add(vm);
        }
        RecalculateTotals();
    }

    [RelayCommand]
    private void AddItem()
    {
        var item = CreateItemViewModel();
        // A new row starts at the 22K gold rate and the default GST, whatever metal is later
        // chosen.
        item.SortOrder = Items.Count + 1;
        item.GstPercent = _defaultGstPercent;
        // Auto-fill rate with the base gold rate
        item.SetMetalRate(GoldRate);
        Items.Add(item);
    }

    [RelayCommand]
    private void RemoveItem()
    {
        // The last row cannot be removed, so the form always keeps at least one row.
        if (SelectedItem is not null && Items.Count > 1)
        {
            SelectedItem.CalculationChanged -= RecalculateTotals;
            Items.Remove(SelectedItem);
            RecalculateTotals();
        }
    }

    private EstimateItemViewModel CreateItemViewModel()
    {
        // Both lookups read JewelleryTypes and the rates when the row calls them, so reloaded
        // types or a changed GoldRate are seen by existing rows.
        var vm = new EstimateItemViewModel(
            itemMasterLookup: itemTypeName =>
                JewelleryTypes.FirstOrDefault(j => j.ItemType.Equals(itemTypeName, StringComparison.OrdinalIgnoreCase)),
            rateLookup: (metal, purity) => GetRateForMetalPurity(metal, purity));
        // Every row made here feeds the totals. RemoveItem and ScanBarcodeAsync unhook the rows
        // they drop.
        vm.CalculationChanged += RecalculateTotals;
        return vm;
    }

    /// <summary>Returns the correct rate based on the selected metal and purity.</summary>
    public decimal GetRateForMetalPurity(Metal metal, MetalPurity purity) => (metal, purity) switch
    {
        (Metal.Silver, MetalPurity.Silver925) => Math.Round(SilverRate * 0.925m, 2),
        (Metal.Silver, _) => SilverRate,
        (_, MetalPurity.Gold24K) => Math.Round(GoldRate * 24m / 22m, 2),
        (_, MetalPurity.Gold22K) => GoldRate,
        (_, MetalPurity.Gold20K) => Math.Round(GoldRate * 20m / 22m, 2),
        (_, MetalPurity.Gold18K) => Math.Round(GoldRate * 18m / 22m, 2),
        _ => GoldRate,
    };


    private void RecalculateTotals()
    {
        // Each total is a plain sum of one row field. GrandTotal is the sum of FinalAmount, not
        // recomputed from the other totals.
        TotalMetalValue = Items.Sum(i => i.MetalValue);
        TotalWastageValue = Items.Sum(i => i.WastageValue);
        TotalMakingCharge = Items.Sum(i => i.MakingChargeAmount);
        TotalStoneCharge = Items.Sum(i => i.StoneCharge);
        TotalOtherCharge = Items.Sum(i => i.OtherCharge);
        TotalDiscount = Items.Sum(i => i.Discount);
        TotalGst = Items.Sum(i => i.GstAmount);
        GrandTotal = Items.Sum(i => i.FinalAmount);
    }

    [RelayCommand]
    private async Task SaveEstimateAsync()
    {
        // Only an empty grid is refused; blank rows still save.
        if (Items.Count == 0)
        {
            StatusMessage = "At least one item is required.";
            return;
        }

        IsLoading = true;
        try
        {
            // Saving always sets Active, for updates as well as new estimates.
            var estimate = new Estimate
            {
                EstimateNumber = EstimateNumber,
                Date = EstimateDate,
                CustomerId = CustomerId,
                CustomerName = string.IsNullOrWhiteSpace(CustomerName) ? null : CustomerName,
                GoldRate = GoldRate,
                SilverRate = SilverRate,
                Notes = string.IsNullOrWhiteSpace(Notes) ? null : Notes,
                Status = TransactionStatus.Active,
                TotalMetalValue = TotalMetalValue,
                TotalWastageValue = TotalWastageValue,
                TotalMakingCharge = TotalMakingCharge,
                TotalStoneCharge = TotalStoneCharge,
                TotalOtherCharge = TotalOtherCharge,
                TotalDiscount = TotalDiscount,
                TotalGst = TotalGst,
                GrandTotal = GrandTotal
            };

            // SortOrder is taken from grid position, so the saved order matches the grid and
            // ignores each row's own SortOrder. Totals are copied from the properties, not
            // recomputed.
            var estimateItems = Items.Select((item, idx) => new EstimateItem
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

            // Only an update carries the Id. A new estimate is passed with the entity's default
            // Id.
            if (IsEditingExisting)
            {
                estimate.Id = _editingEstimateId;
                await _estimateRepository.UpdateAsync(estimate, estimateItems);
                StatusMessage = $"Estimate {EstimateNumber} updated.";
            }
            else
            {
                await _estimateRepository.CreateAsync(estimate, estimateItems);
                StatusMessage = $"Estimate {EstimateNumber} saved.";
            }

            // BackToList clears the status, so the saved message is put back after it.
            var savedMessage = StatusMessage;
            BackToList();
            StatusMessage = savedMessage;
            // Reloading makes the list show the saved estimate under the current filter or search.
            await LoadEstimatesAsync();
        }
        catch (Exception ex)
        {
            // A failed save never reaches BackToList, so the form and its rows stay open as
            // entered.
            StatusMessage = $"Error saving: {ex.Message}";
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task DuplicateEstimateAsync()
    {
        // Loads the estimate through EditEstimateAsync, then turns it into a new one. It clears
        // the Id, takes a fresh number and today's date, and keeps the original rows and rates.
        if (SelectedEstimate is null) return;
        await EditEstimateAsync();
        IsEditingExisting = false;
        _editingEstimateId = 0;
        EstimateNumber = await _estimateRepository.GetNextEstimateNumberAsync();
        EstimateDate = DateTime.Today;
        StatusMessage = "Duplicated — save as new estimate.";
    }

    [RelayCommand]
    private async Task CancelEstimateAsync()
    {
        // Only active estimates can be cancelled.
        if (SelectedEstimate is null || SelectedEstimate.Status != TransactionStatus.Active) return;

        // The stored items are fetched and passed back, because UpdateAsync takes the items along
        // with the estimate.
        var existingItems = await _estimateRepository.GetItemsAsync(SelectedEstimate.Id);
        // The list's own entity is changed before the update, so the grid object reflects the new
        // status.
        SelectedEstimate.Status = TransactionStatus.Cancelled;
        await _estimateRepository.UpdateAsync(SelectedEstimate, existingItems);
        StatusMessage = $"Estimate {SelectedEstimate.EstimateNumber} cancelled.";
        await LoadEstimatesAsync();
    }

    [RelayCommand]
    private async Task PrintEstimateAsync()
    {
        Estimate? estimateToPrint = null;
        IEnumerable<EstimateItem>? itemsToPrint = null;

        // In entry mode the unsaved form is printed, copying only the row fields shown here. In
        // list mode the stored estimate and items are printed. With neither, nothing is printed.
        if (IsEntryMode)
        {
            estimateToPrint = new Estimate
            {
                EstimateNumber = EstimateNumber,
                Date = EstimateDate,
                CustomerName = CustomerName,
                GoldRate = GoldRate,
                SilverRate = SilverRate,
                Notes = Notes,
                TotalMetalValue = TotalMetalValue,
                TotalWastageValue = TotalWastageValue,
                TotalMakingCharge = TotalMakingCharge,
                TotalStoneCharge = TotalStoneCharge,
                TotalOtherCharge = TotalOtherCharge,
                TotalDiscount = TotalDiscount,
                TotalGst = TotalGst,
                GrandTotal = GrandTotal
            };
            // The Select is not materialised, so rows are read when the print document enumerates
            // them.
            itemsToPrint = Items.Select(i => new EstimateItem
            {
                JewelleryType = i.JewelleryType,
                Purity = i.Purity,
                GrossWeight = i.GrossWeight,
                NetWeight = i.NetWeight,
                MetalRate = i.MetalRate,
                WastagePercent = i.WastagePercent,
                MakingChargeAmount = i.MakingChargeAmount,
                GstAmount = i.GstAmount,
                FinalAmount = i.FinalAmount
            });
        }
        else if (SelectedEstimate is not null)
        {
            estimateToPrint = SelectedEstimate;
            itemsToPrint = await _estimateRepository.GetItemsAsync(SelectedEstimate.Id);
        }

        if (estimateToPrint is not null && itemsToPrint is not null)
        {
            // Missing settings fall back to a default shop name and empty address, mobile and
            // GSTIN.
            var shopName = await _settingsRepository.GetValueAsync("BusinessName") ?? "My Jewellery Shop";
            var shopAddress = await _settingsRepository.GetValueAsync("BusinessAddress") ?? "";
            var shopMobile = await _settingsRepository.GetValueAsync("BusinessMobile") ?? "";
            var shopGstin = await _settingsRepository.GetValueAsync("BusinessGSTIN") ?? "";
            var config = await PrintTemplateConfig.LoadFromSettingsAsync(_settingsRepository);

            var doc = EstimatePrintDocument.CreateEstimateDocument(
                estimateToPrint, itemsToPrint, shopName, shopAddress, shopMobile, shopGstin, config);
            EstimatePrintDocument.ShowPrintPreview(doc, $"Estimate {estimateToPrint.EstimateNumber}");
        }
    }

    [RelayCommand]
    private void BackToList()
    {
        // Only the rows and status are cleared here; the other form fields keep their values until
        // NewEstimateAsync or EditEstimateAsync sets them.
        IsEntryMode = false;
        IsListMode = true;
        Items.Clear();
        StatusMessage = string.Empty;
    }
}
