namespace JewelleryManager.Domain.Interfaces;

using JewelleryManager.Domain.Entities;

/// <summary>
/// Service for license management including trial tracking and activation.
/// </summary>
public interface ILicenseService
{
    Task<string> GetMachineIdAsync();
    Task<LicenseInfo> GetLicenseInfoAsync();
    Task<LicenseValidationResult> ActivateLicenseAsync(string licenseKey);
    /// <summary>
    /// Takes the machine id explicitly. ActivateLicenseAsync receives only the key.
    /// </summary>
    LicenseValidationResult ValidateLicenseKey(string licenseKey, string machineId);
    string GenerateLicenseKey(string machineId, string customerName, DateTime? expiryDate, LicenseEdition edition);
}
