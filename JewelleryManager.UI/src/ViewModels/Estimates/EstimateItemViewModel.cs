/*
 * Holds one editable estimate line and recomputes its net weight, metal value, wastage, making
 * charge, subtotal, GST and final amount whenever an input property changes, using the
 * CommunityToolkit-generated On…Changed hooks. Choosing a jewellery type can fill in metal,
 * purity, making method and wastage from an optional item-master lookup, and metal or purity
 * changes can pull a rate from an optional rate lookup. Each recalculation raises
 * CalculationChanged so the owning document can refresh its totals.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using JewelleryManager.Domain.Calculators;
using JewelleryManager.Domain.Enums;

namespace JewelleryManager.UI.ViewModels.Estimates;

/// <summary>Mutable estimate line item with live calculation</summary>
public partial class EstimateItemViewModel : ObservableObject
{
    /// <summary>
    /// Maps a jewellery type name to an item-master entry; when null, a type change fills in
    /// nothing.
    /// </summary>
    private readonly Func<string, Domain.Entities.JewelleryItem?>? _itemMasterLookup;
    /// <summary>
    /// Returns the rate for a metal and purity; results of zero or below are ignored by every
    /// caller here.
    /// </summary>
    private readonly Func<Metal, MetalPurity, decimal>? _rateLookup;

    [ObservableProperty] private Metal _metal = Metal.Gold;
    [ObservableProperty] private string _jewelleryType = string.Empty;
    [ObservableProperty] private string _description = string.Empty;
    [ObservableProperty] private MetalPurity _purity = MetalPurity.Gold24K;

    [ObservableProperty] private decimal _grossWeight;
    [ObservableProperty] private decimal _stoneWeight;
    /// <summary>
    /// These derived values are overwritten by each Recalculate, so setting them directly does not
    /// last past the next input change.
    /// </summary>
    [ObservableProperty] private decimal _netWeight;
    [ObservableProperty] private decimal _metalRate;
    [ObservableProperty] private decimal _wastagePercent;
    [ObservableProperty] private decimal _wastageWeight;
    [ObservableProperty] private decimal _wastageValue;

    [ObservableProperty] private MakingChargeMethod _makingChargeMethod = MakingChargeMethod.PerGram;
    [ObservableProperty] private decimal _makingChargeValue;
    [ObservableProperty] private decimal _makingChargeAmount;

    [ObservableProperty] private decimal _stoneCharge;
    [ObservableProperty] private decimal _otherCharge;
    [ObservableProperty] private decimal _discount;

    [ObservableProperty] private decimal _metalValue;
    [ObservableProperty] private decimal _subTotal;
    /// <summary>
    /// Starts at the calculator's default rate, so new lines carry GST without user input.
    /// </summary>
    [ObservableProperty] private decimal _gstPercent = GstCalculator.DefaultGstPercent;
    [ObservableProperty] private decimal _gstAmount;
    [ObservableProperty] private decimal _finalAmount;

    [ObservableProperty] private int _sortOrder;

    public EstimateItemViewModel(
        Func<string, Domain.Entities.JewelleryItem?>? itemMasterLookup = null,
        Func<Metal, MetalPurity, decimal>? rateLookup = null)
    {
        _itemMasterLookup = itemMasterLookup;
        _rateLookup = rateLookup;
    }

    /// <summary>Raised whenever the computed values change — used to refresh document totals</summary>
    public event Action? CalculationChanged;

    /// <summary>
    /// Recomputes all derived values from the raw inputs.
    /// Wraps in try/catch so bad input never breaks data binding.
    /// </summary>
    public void Recalculate()
    {
        // If the calculator throws, the derived values keep their previous results rather than
        // being reset.
        try
        {
            var calc = Domain.Calculators.EstimateCalculator.CalculateItem(
                GrossWeight, StoneWeight,
                MetalRate, WastagePercent,
                MakingChargeMethod, MakingChargeValue,
                StoneCharge, OtherCharge, Discount, GstPercent);

            NetWeight = calc.NetWeight;
            MetalValue = calc.MetalValue;
            WastageWeight = calc.WastageWeight;
            WastageValue = calc.WastageValue;
            MakingChargeAmount = calc.MakingChargeAmount;
            SubTotal = calc.SubTotal;
            GstAmount = calc.GstAmount;
            FinalAmount = calc.FinalAmount;
        }
        catch { /* bad input must not crash binding */ }

        // Raised even after a failed calculation, so listeners may see unchanged values.
        CalculationChanged?.Invoke();
    }

    /// <summary>Sets the metal rate</summary>
    public void SetMetalRate(decimal rate) => MetalRate = rate;

    // -------- MVVM hooks ---------------------------------------------------

    partial void OnMetalChanged(Metal value)
    {
        if (_rateLookup != null)
        {
            var rate = _rateLookup(value, Purity);
            // A non-positive rate means none is known, so the current rate stays. A rate change
            // also triggers OnMetalRateChanged, so Recalculate and the event run twice.
            if (rate > 0) MetalRate = rate;
        }
        Recalculate();
    }

    partial void OnJewelleryTypeChanged(string value)
    {
        if (!string.IsNullOrWhiteSpace(value) && _itemMasterLookup != null)
        {
            var item = _itemMasterLookup(value);
            if (item != null)
            {
                // Auto-fill from Item Master
                Metal = item.Metal;
                Purity = item.DefaultPurity;
                MakingChargeMethod = item.DefaultMakingChargeMethod;
                WastagePercent = item.DefaultWastagePercent;
                if (_rateLookup != null)
                {
                    // Uses the item's own metal and purity, so the rate matches both even when
                    // neither value changed and no hook fired.
                    var rate = _rateLookup(item.Metal, item.DefaultPurity);
                    if (rate > 0) MetalRate = rate;
                }
            }
        }
        // Runs even when the type is blank or not found, so the previous defaults stay in place.
        Recalculate();
    }

    /// <summary>
    /// Every raw input recalculates on change, so the totals follow each edit.
    /// </summary>
    partial void OnGrossWeightChanged(decimal value) => Recalculate();
    partial void OnStoneWeightChanged(decimal value) => Recalculate();

    partial void OnPurityChanged(MetalPurity value)
    {
        if (_rateLookup != null)
        {
            var rate = _rateLookup(Metal, value);
            if (rate > 0) MetalRate = rate;
        }
        Recalculate();
    }

    partial void OnMetalRateChanged(decimal value) => Recalculate();
    partial void OnWastagePercentChanged(decimal value) => Recalculate();
    partial void OnMakingChargeMethodChanged(MakingChargeMethod value) => Recalculate();
    partial void OnMakingChargeValueChanged(decimal value) => Recalculate();
    partial void OnStoneChargeChanged(decimal value) => Recalculate();
    partial void OnOtherChargeChanged(decimal value) => Recalculate();
    partial void OnDiscountChanged(decimal value) => Recalculate();
    partial void OnGstPercentChanged(decimal value) => Recalculate();
}
