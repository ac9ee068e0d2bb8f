using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JewelleryManager.Domain.Calculators;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;

namespace JewelleryManager.UI.ViewModels.Masters;

/// <summary>
/// ViewModel for managing Jewellery Types — the categories of jewellery items (e.g., Necklace, Ring, Bracelet)
/// with their default metal type, purity, making charge method, and wastage percentage.
/// Supports viewing, adding, editing, and deactivating jewellery types.
/// </summary>
public partial class JewelleryTypesViewModel : ObservableObject
{
    private readonly IJewelleryItemRepository _jewelleryItemRepository;

    [ObservableProperty]
    private ObservableCollection<JewelleryItem> _jewelleryItems = [];

    [ObservableProperty]
    private JewelleryItem? _selectedItem;

    [ObservableProperty]
    private bool _isEditing;

    [ObservableProperty]
    private bool _isNewItem;

    [ObservableProperty]
    private string _statusMessage = string.Empty;

    // --- Editable fields for the selected/new item ---

    [ObservableProperty]
    private string _editItemType = string.Empty;

    [ObservableProperty]
    private Metal _editMetal = Metal.Gold;

    [ObservableProperty]
    private MetalPurity _editPurity = MetalPurity.Gold22K;

    [ObservableProperty]
    private MakingChargeMethod _editMakingChargeMethod = MakingChargeMethod.PerGram;

    [ObservableProperty]
    private decimal _editWastagePercent;

    // --- Available options ---
    public IReadOnlyList<Metal> Metals { get; } = [Metal.Gold, Metal.Silver];

    public IReadOnlyList<MetalPurity> GoldPurities { get; } =
    [
        MetalPurity.Gold24K, MetalPurity.Gold23K, MetalPurity.Gold22K,
        MetalPurity.Gold21K, MetalPurity.Gold18K, MetalPurity.Gold14K,
        MetalPurity.Gold9K
    ];

    public IReadOnlyList<MetalPurity> SilverPurities { get; } =
    [
        MetalPurity.Silver999, MetalPurity.Silver925
    ];

    public IReadOnlyList<MakingChargeMethod> MakingChargeMethods { get; } =
        Enum.GetValues<MakingChargeMethod>().ToList();

    /// <summary>
    /// Available purities based on the selected metal.
    /// </summary>
    public IReadOnlyList<MetalPurity> AvailablePurities =>
        EditMetal == Metal.Gold ? GoldPurities : SilverPurities;

    /// <summary>
    /// Purity display data with factor information.
    /// </summary>
    public ObservableCollection<PurityDisplayInfo> PurityInfo { get; } = [];

    public JewelleryTypesViewModel(IJewelleryItemRepository jewelleryItemRepository)
    {
        _jewelleryItemRepository = jewelleryItemRepository;

        foreach (var purity in GoldPurities.Concat(SilverPurities))
        {
            var factor = PurityHelper.GetPurityFactor(purity);
            PurityInfo.Add(new PurityDisplayInfo(PurityHelper.GetDisplayName(purity), $"{factor * 100:0.00}%", $"{factor:0.0000}"));
        }

        // Not awaited, so the list fills after construction returns; a failure shows in StatusMessage.
        _ = LoadItemsAsync();
    }

    /// <summary>
    /// Loads all jewellery types from the database.
    /// </summary>
    [RelayCommand]
    private async Task LoadItemsAsync()
    {
        try
        {
            // Inactive types are included so they stay listed and can be activated again.
            var items = await _jewelleryItemRepository.GetAllAsync(includeInactive: true);
            // A new collection is assigned instead of clearing and refilling the old one, which
            // raises a single change notification for the whole list.
            JewelleryItems = new ObservableCollection<JewelleryItem>(items);
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error: {ex.Message}";
        }
    }

    /// <summary>
    /// Starts creating a new jewellery type.
    /// </summary>
    [RelayCommand]
    private void NewItem()
    {
        IsNewItem = true;
        IsEditing = true;
        EditItemType = string.Empty;
        // If the metal was Silver, this assignment fires the change handler and resets purity; the
        // explicit Gold22K on the next line keeps the default fixed either way.
        EditMetal = Metal.Gold;
        EditPurity = MetalPurity.Gold22K;
        EditMakingChargeMethod = MakingChargeMethod.PerGram;
        EditWastagePercent = 0m;
        // Clearing the selection marks this as a create, so a later save cannot fall into the
        // update branch.
        SelectedItem = null;
    }

    /// <summary>
    /// Starts editing the selected jewellery type.
    /// </summary>
    [RelayCommand]
    private void EditItem()
    {
        if (SelectedItem == null) return;

        IsNewItem = false;
        IsEditing = true;
        EditItemType = SelectedItem.ItemType;
        // Metal is set before purity on purpose: the metal change handler resets EditPurity, and
        // the stored purity assigned next then replaces that default.
        EditMetal = SelectedItem.Metal;
        EditPurity = SelectedItem.DefaultPurity;
        EditMakingChargeMethod = SelectedItem.DefaultMakingChargeMethod;
        EditWastagePercent = SelectedItem.DefaultWastagePercent;
    }

    /// <summary>
    /// Saves the current edits (creates or updates).
    /// </summary>
    [RelayCommand]
    private async Task SaveItemAsync()
    {
        // Whitespace-only names are rejected here, and saved names are trimmed, so the stored type
        // never has leading or trailing spaces.
        if (string.IsNullOrWhiteSpace(EditItemType))
        {
            StatusMessage = "Item Type is required.";
            return;
        }

        try
        {
            if (IsNewItem)
            {
                var newItem = new JewelleryItem
                {
                    ItemType = EditItemType.Trim(),
                    Metal = EditMetal,
                    DefaultPurity = EditPurity,
                    DefaultMakingChargeMethod = EditMakingChargeMethod,
                    DefaultWastagePercent = EditWastagePercent,
                    IsActive = true
                };
                await _jewelleryItemRepository.CreateAsync(newItem);
                StatusMessage = $"Item type '{EditItemType}' created.";
            }
            else if (SelectedItem != null)
            {
                SelectedItem.ItemType = EditItemType.Trim();
                SelectedItem.Metal = EditMetal;
                SelectedItem.DefaultPurity = EditPurity;
                SelectedItem.DefaultMakingChargeMethod = EditMakingChargeMethod;
                SelectedItem.DefaultWastagePercent = EditWastagePercent;
                await _jewelleryItemRepository.UpdateAsync(SelectedItem);
                StatusMessage = $"Item type '{EditItemType}' updated.";
            }

            // Editing ends only after a successful save; on an exception the form stays open with
            // the entered values.
            IsEditing = false;
            await LoadItemsAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error: {ex.Message}";
        }
    }

    /// <summary>
    /// Cancels the current edit.
    /// </summary>
    [RelayCommand]
    private void CancelEdit()
    {
        IsEditing = false;
    }

    /// <summary>
    /// Toggles the active state of the selected jewellery type.
    /// </summary>
    [RelayCommand]
    private async Task ToggleActiveAsync()
    {
        if (SelectedItem == null) return;

        // The flag is flipped on the bound entity in place, before the repository call, so the row
        // shows the new state even while the update is still pending; a failed update flips it back.
        SelectedItem.IsActive = !SelectedItem.IsActive;
        try
        {
            await _jewelleryItemRepository.UpdateAsync(SelectedItem);
        }
        catch (Exception ex)
        {
            SelectedItem.IsActive = !SelectedItem.IsActive;
            StatusMessage = $"Error: {ex.Message}";
            return;
        }
        StatusMessage = $"'{SelectedItem.ItemType}' {(SelectedItem.IsActive ? "activated" : "deactivated")}.";
        // Reloading replaces the whole collection with fresh entity instances, so the grid shows
        // what the repository returned rather than the edited objects.
        await LoadItemsAsync();
    }

    partial void OnEditMetalChanged(Metal value)
    {
        // AvailablePurities is computed from EditMetal and has no backing field, so bindings only
        // refresh when this notification is raised by hand.
        OnPropertyChanged(nameof(AvailablePurities));
        // Changing metal always resets purity to that metal's default (22K for gold, 999 for
        // silver), so a purity copied from an item in EditItem would be overwritten if EditMetal
        // were assigned after it.
        EditPurity = value == Metal.Gold ? MetalPurity.Gold22K : MetalPurity.Silver999;
    }
}

/// <summary>
/// Display info for a purity option showing name, percentage, and calculation factor.
/// </summary>
public record PurityDisplayInfo(string Name, string Percentage, string Factor);
