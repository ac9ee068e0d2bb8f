/*
 * Holds the license state for a machine, with a display message and trial day counts.
 */
namespace JewelleryManager.Domain.Entities;

public class LicenseInfo
{
    public string MachineId { get; set; } = string.Empty;
    public LicenseStatus Status { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public LicenseEdition Edition { get; set; } = LicenseEdition.Professional;
    public DateTime? IssueDate { get; set; }
    public DateTime? ExpiryDate { get; set; }
    public int TrialDaysRemaining { get; set; }
    public int TotalTrialDays { get; set; } = 7;
    public string DisplayMessage { get; set; } = string.Empty;

    /// <summary>
    /// A null ExpiryDate is read as a perpetual license.
    /// </summary>
    public bool IsPerpetual => ExpiryDate == null;
    /// <summary>
    /// Only TrialActive and Licensed count as active.
    /// </summary>
    public bool IsActive => Status == LicenseStatus.TrialActive || Status == LicenseStatus.Licensed;
}
