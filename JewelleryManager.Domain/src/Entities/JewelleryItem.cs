/*
 * Describes a jewellery type with its metal and default purity, making charge method and wastage
 * percent; IsActive defaults to true.
 */
using JewelleryManager.Domain.Enums;

namespace JewelleryManager.Domain.Entities;

public class JewelleryItem : BaseEntity
{
    public string ItemType { get; set; } = string.Empty;
    public Metal Metal { get; set; }
    public MetalPurity DefaultPurity { get; set; }
    public MakingChargeMethod DefaultMakingChargeMethod { get; set; }
    public decimal DefaultWastagePercent { get; set; }
    public bool IsActive { get; set; } = true;
}
