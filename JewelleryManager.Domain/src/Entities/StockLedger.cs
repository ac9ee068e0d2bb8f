/*
 * Records one stock movement for a metal and purity, keeping weight in and out apart from fine
 * weight in and out; ReferenceType and ReferenceId can link the source record.
 */
using JewelleryManager.Domain.Enums;

namespace JewelleryManager.Domain.Entities;

public class StockLedger : BaseEntity
{
    public DateTime TransactionDate { get; set; }
    public Metal Metal { get; set; }
    public MetalPurity Purity { get; set; }
    public TransactionType TransactionType { get; set; }
    public string? ReferenceType { get; set; }
    public long? ReferenceId { get; set; }

    public decimal WeightIn { get; set; }
    public decimal WeightOut { get; set; }

    public decimal FineWeightIn { get; set; }
    public decimal FineWeightOut { get; set; }

    public string? Remarks { get; set; }
}
