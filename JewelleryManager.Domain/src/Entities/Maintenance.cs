/*
 * Tracks a repair job from receipt to delivery: the item's metal, purity and weight, the problem
 * and work needed, the charges and the advance. TotalCharge and Balance are stored fields and are
 * not computed here, so a change to LabourCharge, OtherCharges or Advance leaves them unchanged
 * unless they are set as well.
 */
using JewelleryManager.Domain.Enums;

namespace JewelleryManager.Domain.Entities;

public class Maintenance : BaseEntity
{
    public string MaintenanceNumber { get; set; } = string.Empty;
    public long? CustomerId { get; set; }
    public string? CustomerName { get; set; }
    public DateTime ReceivedDate { get; set; }
    public DateTime? ExpectedDeliveryDate { get; set; }
    public DateTime? ActualDeliveryDate { get; set; }
    /// <summary>
    /// New jobs start in the Received status.
    /// </summary>
    public MaintenanceStatus Status { get; set; } = MaintenanceStatus.Received;
    public string JewelleryDescription { get; set; } = string.Empty;
    public Metal Metal { get; set; }
    public MetalPurity Purity { get; set; }
    public decimal Weight { get; set; }
    public string? ProblemDescription { get; set; }
    public string? WorkRequired { get; set; }
    public decimal LabourCharge { get; set; }
    public decimal MaterialAddedWeight { get; set; }
    public decimal MaterialRemovedWeight { get; set; }
    public decimal OtherCharges { get; set; }
    public decimal TotalCharge { get; set; }
    public decimal Advance { get; set; }
    public decimal Balance { get; set; }
    public string? Notes { get; set; }
}
