/*
 * Backs the product tag screen: a searchable, filtered list of tags with in-stock counts and
 * weights for gold and silver, a form to add or edit one tag, and commands to find a scanned tag,
 * delete, import and print. LoadTagsAsync is the only place that fills Tags and the summaries. The
 * constructor, every search or filter change, and each successful save, delete and import end in
 * it. The Edit fields are a detached copy of one tag: NewTagAsync resets them, EditTag copies the
 * selected tag into them, and SaveTagAsync writes them back. Printing uses each row's IsSelected
 * tick, which is separate from SelectedTag.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JewelleryManager.Domain.Calculators;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.UI.Printing;
using JewelleryManager.UI.Views.Tags;

namespace JewelleryManager.UI.ViewModels.Tags;

public partial class ProductTagsViewModel : ObservableObject
{
    private readonly IProductTagRepository _productTagRepository;
    private readonly IStockLedgerRepository _stockLedgerRepository;
    private readonly ISettingsRepository _settingsRepository;

    /// <summary>
    /// Replaced wholesale on every reload, with new row objects built from the repository's tags.
    /// </summary>
    [ObservableProperty] private ObservableCollection<ProductTagItemViewModel> _tags = [];
    [ObservableProperty] private ProductTagItemViewModel? _selectedTag;
    [ObservableProperty] private string _searchText = string.Empty;
    /// <summary>
    /// A null status or metal filter shows every status or metal.
    /// </summary>
    [ObservableProperty] private ProductTagStatus? _filterStatus;
    [ObservableProperty] private Metal? _filterMetal;
    [ObservableProperty] private string _scanText = string.Empty;
    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private string _statusMessage = string.Empty;

    // In-stock summary
    [ObservableProperty] private int _goldCount;
    [ObservableProperty] private decimal _goldWeight;
    [ObservableProperty] private int _silverCount;
    [ObservableProperty] private decimal _silverWeight;

    // Entry fields
    [ObservableProperty] private bool _isEditing;
    [ObservableProperty] private bool _isNewTag;
    [ObservableProperty] private string _editTagNumber = string.Empty;
    [ObservableProperty] private string _editBarcode = string.Empty;
    [ObservableProperty] private string _editItemType = string.Empty;
    [ObservableProperty] private Metal _editMetal = Metal.Gold;
    [ObservableProperty] private MetalPurity _editPurity = MetalPurity.Gold22K;
    [ObservableProperty] private decimal _editGrossWeight;
    [ObservableProperty] private decimal _editStoneWeight;
    [ObservableProperty] private decimal _editWastagePercent;
    [ObservableProperty] private MakingChargeMethod _editMakingChargeMethod = MakingChargeMethod.PerGram;
    [ObservableProperty] private decimal _editMakingChargeValue;
    [ObservableProperty] private decimal _editStoneCharge;
    [ObservableProperty] private decimal _editOtherCharge;
    [ObservableProperty] private string _editHuid = string.Empty;
    [ObservableProperty] private string _editSize = string.Empty;
    [ObservableProperty] private string _editDescription = string.Empty;
    [ObservableProperty] private decimal _editCostPrice;
    [ObservableProperty] private ProductTagStatus _editStatus = ProductTagStatus.InStock;

    /// <summary>
    /// Begins with null so the filter boxes can offer "all", matching the null-means-all rule of
    /// the filter fields; Statuses, used by the form, has no null.
    /// </summary>
    public IReadOnlyList<ProductTagStatus?> StatusFilters { get; } = [null, ProductTagStatus.InStock, ProductTagStatus.Sold, ProductTagStatus.Reserved, ProductTagStatus.Cancelled];
    public IReadOnlyList<Metal?> MetalFilters { get; } = [null, Metal.Gold, Metal.Silver];
    public IReadOnlyList<ProductTagStatus> Statuses { get; } = [ProductTagStatus.InStock, ProductTagStatus.Sold, ProductTagStatus.Reserved, ProductTagStatus.Cancelled];
    public IReadOnlyList<Metal> Metals { get; } = [Metal.Gold, Metal.Silver];
    public IReadOnlyList<MakingChargeMethod> MakingChargeMethods { get; } = [MakingChargeMethod.PerGram, MakingChargeMethod.Percentage, MakingChargeMethod.FixedAmount];
    /// <summary>
    /// Recomputed from EditMetal on each read; OnEditMetalChanged raises the change notice that
    /// makes the view read it again.
    /// </summary>
    public IReadOnlyList<MetalPurity> AvailablePurities => PurityHelper.GetPuritiesForMetal(EditMetal);

    public ProductTagsViewModel(
        IProductTagRepository productTagRepository,
        IStockLedgerRepository stockLedgerRepository,
        ISettingsRepository settingsRepository)
    {
        _productTagRepository = productTagRepository;
        _stockLedgerRepository = stockLedgerRepository;
        _settingsRepository = settingsRepository;
        _ = LoadTagsAsync();
    }

    /// <summary>
    /// Each change to the search text or a filter starts a reload without awaiting the previous one.
    /// </summary>
    partial void OnSearchTextChanged(string value) => _ = LoadTagsAsync();
    partial void OnFilterStatusChanged(ProductTagStatus? value) => _ = LoadTagsAsync();
    partial void OnFilterMetalChanged(Metal? value) => _ = LoadTagsAsync();

    /// <summary>
    /// Refreshes the purity list and replaces a purity that does not belong to the new metal. For
    /// example, switching to Silver while Gold22K is chosen sets Silver925; switching to Gold with
    /// a silver purity sets Gold22K.
    /// </summary>
    partial void OnEditMetalChanged(Metal value)
    {
        OnPropertyChanged(nameof(AvailablePurities));
        if (!PurityHelper.IsMetalPurity(EditPurity, value))
            EditPurity = value == Metal.Gold ? MetalPurity.Gold22K : MetalPurity.Silver925;
    }

    [RelayCommand]
    private async Task LoadTagsAsync()
    {
        IsLoading = true;
        try
        {
            // With no search text the full list (by status) is read and the metal filter applied
            // here; with text the repository filters all three.
            var tags = string.IsNullOrWhiteSpace(SearchText)
                ? (await _productTagRepository.GetAllAsync(FilterStatus)).Where(t => FilterMetal == null || t.Metal == FilterMetal)
                : await _productTagRepository.SearchAsync(SearchText, FilterStatus, FilterMetal);
            // The in-stock summaries are read per metal after the list and ignore the search text
            // and filters.
            Tags = new ObservableCollection<ProductTagItemViewModel>(tags.Select(t => new ProductTagItemViewModel(t)));

            (GoldCount, GoldWeight) = await _productTagRepository.GetInStockSummaryAsync(Metal.Gold);
            (SilverCount, SilverWeight) = await _productTagRepository.GetInStockSummaryAsync(Metal.Silver);
        }
        catch (Exception ex) { StatusMessage = $"Error: {ex.Message}"; }
        finally { IsLoading = false; }
    }

    /// <summary>
    /// A scanned code is looked up as a barcode first, then as a tag number. The found tag is
    /// ticked and selected; if the current filter hides it, its row is put at the top of the list.
    /// </summary>
    [RelayCommand]
    private async Task FindTagAsync()
    {
        if (string.IsNullOrWhiteSpace(ScanText)) return;
        try
        {
            // The barcode lookup gets the text as typed; only the tag-number lookup trims it.
            var tag = await _productTagRepository.GetByBarcodeAsync(ScanText)
                ?? await _productTagRepository.GetByTagNumberAsync(ScanText.Trim());
            if (tag == null)
            {
                StatusMessage = $"No tag found for {ScanText}.";
                return;
            }

            // The found tag is matched by Id among the rows already shown. A row inserted because
            // the filter hid it lasts only until the next reload.
            var row = Tags.FirstOrDefault(r => r.Id == tag.Id);
            if (row == null)
            {
                row = new ProductTagItemViewModel(tag);
                Tags.Insert(0, row);
            }
            // Ticking adds the tag to what PrintTagsAsync prints; rows ticked earlier stay ticked,
            // so successive scans build up a print batch.
            row.IsSelected = true;
            SelectedTag = row;
            StatusMessage = $"Found tag {tag.TagNumber}.";
            // Cleared only when a tag is found, so after a miss or an error the text stays for
            // correction.
            ScanText = string.Empty;
        }
        catch (Exception ex) { StatusMessage = $"Error: {ex.Message}"; }
    }

    [RelayCommand]
    private async Task NewTagAsync()
    {
        // IsNewTag decides in SaveTagAsync whether a new ProductTag is created or the selected one
        // is updated.
        IsNewTag = true;
        IsEditing = true;
        // The number is a preview taken when the form opens, and is stored as shown.
        EditTagNumber = await _productTagRepository.GetNextTagNumberAsync();
        EditBarcode = string.Empty;
        EditItemType = string.Empty;
        // Setting EditMetal runs OnEditMetalChanged first; the purity is then set explicitly to
        // the same default.
        EditMetal = Metal.Gold;
        EditPurity = MetalPurity.Gold22K;
        EditGrossWeight = 0;
        EditStoneWeight = 0;
        EditWastagePercent = 0;
        EditMakingChargeMethod = MakingChargeMethod.PerGram;
        EditMakingChargeValue = 0;
        EditStoneCharge = 0;
        EditOtherCharge = 0;
        EditHuid = string.Empty;
        EditSize = string.Empty;
        EditDescription = string.Empty;
        EditCostPrice = 0;
        EditStatus = ProductTagStatus.InStock;
    }

    [RelayCommand]
    private void EditTag()
    {
        // With no selection there is nothing to copy, so the command returns without opening the
        // form or giving a message.
        if (SelectedTag == null) return;
        var tag = SelectedTag.Tag;
        IsNewTag = false;
        IsEditing = true;
        EditTagNumber = tag.TagNumber;
        EditBarcode = tag.Barcode;
        EditItemType = tag.ItemType;
        // Metal must be set before purity. Setting the metal can reset the purity to a default,
        // and the tag's own purity then overwrites that default.
        EditMetal = tag.Metal;
        EditPurity = tag.Purity;
        EditGrossWeight = tag.GrossWeight;
        EditStoneWeight = tag.StoneWeight;
        EditWastagePercent = tag.WastagePercent;
        EditMakingChargeMethod = tag.MakingChargeMethod;
        EditMakingChargeValue = tag.MakingChargeValue;
        EditStoneCharge = tag.StoneCharge;
        EditOtherCharge = tag.OtherCharge;
        // Optional fields may be null on the entity; the form holds empty strings, and
        // SaveTagAsync turns blank values back into null.
        EditHuid = tag.Huid ?? string.Empty;
        EditSize = tag.Size ?? string.Empty;
        EditDescription = tag.Description ?? string.Empty;
        EditCostPrice = tag.CostPrice;
        EditStatus = tag.Status;
    }

    [RelayCommand]
    private async Task SaveTagAsync()
    {
        // Both checks run before any tag object is touched, so a rejected save leaves the stored
        // tag and the open form as they were.
        if (string.IsNullOrWhiteSpace(EditItemType))
        {
            StatusMessage = "Item type is required.";
            return;
        }

        decimal netWeight;
        try
        {
            // For example, gross 10 and stone 0.5 give 9.5. Per the calculator tests, a stone
            // weight above the gross weight, or a negative gross weight, throws ArgumentException,
            // and its message is shown.
            netWeight = MetalCalculator.CalculateNetWeight(EditGrossWeight, EditStoneWeight);
        }
        catch (ArgumentException ex)
        {
            StatusMessage = ex.Message;
            return;
        }

        try
        {
            // When editing, the fields are written onto the ProductTag held by the selected row
            // itself, so that row's values change before UpdateAsync runs. If no tag is selected,
            // the save returns without a message.
            var tag = IsNewTag ? new ProductTag() : SelectedTag?.Tag;
            if (tag == null) return;

            // The tag number is stored exactly as shown in the form, without trimming.
            tag.TagNumber = EditTagNumber;
            // With no barcode entered, the tag number is the barcode.
            tag.Barcode = string.IsNullOrWhiteSpace(EditBarcode) ? EditTagNumber : EditBarcode.Trim();
            tag.ItemType = EditItemType.Trim();
            tag.Metal = EditMetal;
            tag.Purity = EditPurity;
            tag.GrossWeight = EditGrossWeight;
            tag.StoneWeight = EditStoneWeight;
            tag.NetWeight = netWeight;
            tag.WastagePercent = EditWastagePercent;
            tag.MakingChargeMethod = EditMakingChargeMethod;
            tag.MakingChargeValue = EditMakingChargeValue;
            tag.StoneCharge = EditStoneCharge;
            tag.OtherCharge = EditOtherCharge;
            tag.Huid = string.IsNullOrWhiteSpace(EditHuid) ? null : EditHuid.Trim();
            tag.Size = string.IsNullOrWhiteSpace(EditSize) ? null : EditSize.Trim();
            tag.Description = string.IsNullOrWhiteSpace(EditDescription) ? null : EditDescription.Trim();
            tag.CostPrice = EditCostPrice;
            tag.Status = EditStatus;

            if (IsNewTag)
            {
                await _productTagRepository.CreateAsync(tag);
                StatusMessage = $"Tag {tag.TagNumber} added.";
            }
            else
            {
                await _productTagRepository.UpdateAsync(tag);
                StatusMessage = $"Tag {tag.TagNumber} updated.";
            }

            // The form closes only after a successful create or update. LoadTagsAsync writes
            // StatusMessage only on error, so the "added" or "updated" message stays visible.
            IsEditing = false;
            await LoadTagsAsync();
        }
        catch (Exception ex) { StatusMessage = $"Error saving: {ex.Message}"; }
    }

    [RelayCommand]
    private void CancelEdit()
    {
        // The Edit fields keep their values; the next NewTagAsync or EditTag overwrites them.
        IsEditing = false;
        StatusMessage = string.Empty;
    }

    [RelayCommand]
    private async Task DeleteTagAsync()
    {
        if (SelectedTag == null) return;
        try
        {
            await _productTagRepository.DeleteAsync(SelectedTag.Id);
            // SelectedTag still refers to the deleted row here, because the list is not reloaded
            // until the next line.
            StatusMessage = $"Tag {SelectedTag.TagNumber} deleted.";
            await LoadTagsAsync();
        }
        catch (Exception ex) { StatusMessage = $"Error: {ex.Message}"; }
    }

    [RelayCommand]
    private async Task ImportAsync()
    {
        // The dialog gets the same repositories; its owner is null when the application has no
        // main window.
        var dialog = new ProductImportDialog(_productTagRepository, _stockLedgerRepository, _settingsRepository)
        {
            Owner = System.Windows.Application.Current?.MainWindow
        };
        // ShowDialog blocks until the dialog closes, so the reload below runs only after the
        // import dialog is gone.
        dialog.ShowDialog();
        // Reloads whatever the dialog's result, since a failed import may still have stored tags.
        await LoadTagsAsync();
    }

    /// <summary>
    /// Prints the ticked rows with the tag print settings saved in the settings store.
    /// </summary>
    [RelayCommand]
    private async Task PrintTagsAsync()
    {
        // Uses the ticked rows, not SelectedTag, in list order.
        var tags = Tags.Where(r => r.IsSelected).Select(r => r.Tag).ToList();
        if (tags.Count == 0)
        {
            StatusMessage = "Tick the tags to print.";
            return;
        }

        // The print settings are read from the store on every print, so changes made in settings
        // apply to the next print.
        var config = await TagPrintConfig.LoadFromSettingsAsync(_settingsRepository);
        var dialog = new TagPrintPreviewDialog(tags, config)
        {
            Owner = System.Windows.Application.Current?.MainWindow
        };
        dialog.ShowDialog();
    }
}
