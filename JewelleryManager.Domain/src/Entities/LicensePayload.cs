/*
 * Carries a machine's license fields; IssueDate defaults to today, edition to Professional and
 * MaxUsers to one, and a null expiry means perpetual.
 */
namespace JewelleryManager.Domain.Entities;

public class LicensePayload
{
    public string MachineId { get; set; } = string.Empty;
    public string CustomerName { get; set; } = string.Empty;
    public DateTime IssueDate { get; set; } = DateTime.Today;
    public DateTime? ExpiryDate { get; set; }
    public LicenseEdition Edition { get; set; } = LicenseEdition.Professional;
    public int MaxUsers { get; set; } = 1;

    public bool IsPerpetual => ExpiryDate == null;
}
