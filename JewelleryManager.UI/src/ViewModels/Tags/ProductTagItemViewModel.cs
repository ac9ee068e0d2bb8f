/*
 * Wraps one ProductTag for display, forwarding its fields as read-only properties and adding a
 * selectable flag. The forwarded properties read the tag on each access, so they show its current
 * values but raise no change notifications; only IsSelected notifies. StatusBadgeColor turns the
 * status into a hex colour for a badge.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using JewelleryManager.Domain.Calculators;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;

namespace JewelleryManager.UI.ViewModels.Tags;

public partial class ProductTagItemViewModel : ObservableObject
{
    /// <summary>
    /// Set only in the constructor, so every forwarded property reads from this same instance.
    /// </summary>
    public ProductTag Tag { get; }

    /// <summary>
    /// The toolkit generates a public IsSelected property from this field that raises
    /// PropertyChanged; it is the only state held apart from the tag.
    /// </summary>
    [ObservableProperty] private bool _isSelected;

    public ProductTagItemViewModel(ProductTag tag)
    {
        Tag = tag;
    }

    public long Id => Tag.Id;
    public string TagNumber => Tag.TagNumber;
    public string Barcode => Tag.Barcode;
    public string ItemType => Tag.ItemType;
    public Metal Metal => Tag.Metal;
    public MetalPurity Purity => Tag.Purity;
    /// <summary>
    /// Display text comes from PurityHelper instead of the raw enum value that Purity returns.
    /// </summary>
    public string PurityName => PurityHelper.GetDisplayName(Tag.Purity);
    public decimal GrossWeight => Tag.GrossWeight;
    public decimal StoneWeight => Tag.StoneWeight;
    public decimal NetWeight => Tag.NetWeight;
    public decimal WastagePercent => Tag.WastagePercent;
    public MakingChargeMethod MakingChargeMethod => Tag.MakingChargeMethod;
    public decimal MakingChargeValue => Tag.MakingChargeValue;
    public decimal StoneCharge => Tag.StoneCharge;
    public decimal OtherCharge => Tag.OtherCharge;
    public string? Huid => Tag.Huid;
    public string? Size => Tag.Size;
    public string? Description => Tag.Description;
    public decimal CostPrice => Tag.CostPrice;
    public ProductTagStatus Status => Tag.Status;
    public DateTime CreatedDate => Tag.CreatedDate;

    /// <summary>
    /// Any status other than InStock, Sold or Reserved falls through to grey, so a newly added
    /// status still gets a badge.
    /// </summary>
    public string StatusBadgeColor => Status switch
    {
        ProductTagStatus.InStock => "#10B981",
        ProductTagStatus.Sold => "#EF4444",
        ProductTagStatus.Reserved => "#F59E0B",
        _ => "#6B7280",
    };
}
