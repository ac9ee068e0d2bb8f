/*
 * Reports a license check's outcome, message and status, plus an optional payload.
 */
namespace JewelleryManager.Domain.Entities;

public class LicenseValidationResult
{
    public bool IsValid { get; set; }
    public string Message { get; set; } = string.Empty;
    public LicenseStatus Status { get; set; }
    public LicensePayload? Payload { get; set; }
}
