/*
 * Holds one line of an estimate, with its inputs (weights, purity, rate, wastage percent, making
 * charge method and value, stone and other charges, discount, GST percent) and its results. No
 * result is derived here; values like NetWeight, SubTotal and FinalAmount hold whatever was set,
 * and SaleItem carries the same field set.
 */
using JewelleryManager.Domain.Enums;

namespace JewelleryManager.Domain.Entities;

public class EstimateItem : BaseEntity
{
    /// <summary>
    /// Links to the owning Estimate's Id.
    /// </summary>
    public long EstimateId { get; set; }
    public string JewelleryType { get; set; } = string.Empty;
    public Metal Metal { get; set; }
    public string? Description { get; set; }

    public decimal GrossWeight { get; set; }
    public decimal StoneWeight { get; set; }
    public decimal NetWeight { get; set; }

    public MetalPurity Purity { get; set; }

    public decimal MetalRate { get; set; }
    public decimal WastagePercent { get; set; }
    public decimal WastageWeight { get; set; }
    public decimal WastageValue { get; set; }

    public MakingChargeMethod MakingChargeMethod { get; set; }
    public decimal MakingChargeValue { get; set; }
    public decimal MakingChargeAmount { get; set; }

    public decimal StoneCharge { get; set; }
    public decimal OtherCharge { get; set; }
    public decimal Discount { get; set; }

    public decimal MetalValue { get; set; }
    public decimal SubTotal { get; set; }

    public decimal GstPercent { get; set; }
    public decimal GstAmount { get; set; }
    public decimal FinalAmount { get; set; }

    public int SortOrder { get; set; }
}
