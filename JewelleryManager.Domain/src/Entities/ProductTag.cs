/*
 * Describes one tagged stock piece with its barcode, weights, pricing inputs and stock status. New
 * tags default to Gold, Gold22K purity, PerGram making charge and InStock, so a caller that sets
 * nothing else still gets a complete gold tag.
 */
using JewelleryManager.Domain.Enums;

namespace JewelleryManager.Domain.Entities;

public class ProductTag : BaseEntity
{
    public string TagNumber { get; set; } = string.Empty;
    public string Barcode { get; set; } = string.Empty;
    public string ItemType { get; set; } = string.Empty;
    public Metal Metal { get; set; } = Metal.Gold;
    public MetalPurity Purity { get; set; } = MetalPurity.Gold22K;

    public decimal GrossWeight { get; set; }
    public decimal StoneWeight { get; set; }
    /// <summary>
    /// NetWeight is stored beside gross and stone weight and is not derived from them here.
    /// </summary>
    public decimal NetWeight { get; set; }

    public decimal WastagePercent { get; set; }
    public MakingChargeMethod MakingChargeMethod { get; set; } = MakingChargeMethod.PerGram;
    public decimal MakingChargeValue { get; set; }

    public decimal StoneCharge { get; set; }
    public decimal OtherCharge { get; set; }

    public string? Huid { get; set; }
    public string? Size { get; set; }
    public string? Description { get; set; }

    public decimal CostPrice { get; set; }
    public ProductTagStatus Status { get; set; } = ProductTagStatus.InStock;

    /// <summary>
    /// Nullable links to the sale or estimate this tag is tied to.
    /// </summary>
    public long? SaleId { get; set; }
    public long? EstimateId { get; set; }
}
