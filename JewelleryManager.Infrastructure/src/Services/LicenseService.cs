/*
 * Works out whether this install is licensed, has an expired license, or is running a trial, and
 * keeps that state in the settings repository. GetLicenseInfoAsync reads the saved key and checks
 * it with ValidateLicenseKey against the id from GetSystemMachineId. If no key is saved, or the
 * key fails for any reason other than expiry, it falls back to EvaluateTrialAsync.
 * ActivateLicenseAsync runs the same validation and stores the key only when it passes.
 * GenerateLicenseKey builds keys in the format ValidateLicenseKey reads: a base64 JSON payload, a
 * dot, then an HMAC-SHA256 of that base64 text.
 */
using System;
using System.Globalization;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Interfaces;

namespace JewelleryManager.Infrastructure.Services;

[SupportedOSPlatform("windows")]
public class LicenseService : ILicenseService
{
    /// <summary>
    /// One store holds both the license values (License_Key, License_Customer) and the trial values
    /// (Trial_InstallDate, Trial_LastRunDate), all written under the "Licensing" category.
    /// </summary>
    private readonly ISettingsRepository _settingsRepository;
    
    // Secret symmetric HMAC-SHA256 signing key. In a production environment,
    // you would manage asymmetric cryptography (e.g., RSA/ECDSA) where the publisher keeps 
    // the Private Key hidden and ships the Public Key in the app. Here, we sign and verify using 
    // a deterministic embedded salt key to provide full offline verification.
    private const string SecretSigningKey = "REPLACE_WITH_LICENSE_SIGNING_KEY";
    /// <summary>
    /// Drives both the remaining-day count and the reported TotalTrialDays. The trial-expired
    /// message spells out the same number as literal text.
    /// </summary>
    private const int TrialDurationDays = 7;

    public LicenseService(ISettingsRepository settingsRepository)
    {
        _settingsRepository = settingsRepository;
    }

    public Task<string> GetMachineIdAsync()
    {
        return Task.FromResult(GetSystemMachineId());
    }

    /// <summary>
    /// Hashes the concatenated identifiers and keeps the first 16 hex characters. Any change to the
    /// sources or their order changes every machine id, so keys issued for the old ids stop
    /// matching. It is static so it can be called without a service instance.
    /// </summary>
    public static string GetSystemMachineId()
    {
        try
        {
            var rawId = new StringBuilder();

            // 1. Get Windows Security Identifier (SID) - highly stable per Windows Installation
            try
            {
                // This is the SID of the current user account, so a different Windows user on the
                // same machine produces a different id.
                var sid = WindowsIdentity.GetCurrent()?.User?.Value;
                if (!string.IsNullOrEmpty(sid)) rawId.Append(sid);
            }
            catch { }

            // 2. Get HKLM Cryptography MachineGuid from Registry
            try
            {
                // Asks for the 64-bit registry view explicitly, so a 32-bit process reads the same
                // MachineGuid as a 64-bit one.
                using var reg = Microsoft.Win32.RegistryKey.OpenBaseKey(
                    Microsoft.Win32.RegistryHive.LocalMachine, 
                    Microsoft.Win32.RegistryView.Registry64)
                    .OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
                
                var machineGuid = reg?.GetValue("MachineGuid")?.ToString();
                if (!string.IsNullOrEmpty(machineGuid)) rawId.Append(machineGuid);
            }
            catch { }

            // Fallback if registry/SID retrieval failed
            if (rawId.Length == 0)
            {
                // Used only when both the SID and the MachineGuid came back empty or threw.
                rawId.Append(Environment.MachineName);
                rawId.Append(Environment.ProcessorCount);
                rawId.Append(Environment.UserName);
            }

            // Deterministic SHA-256 Hash of the combined raw strings
            using var sha256 = SHA256.Create();
            // The string hashed is the SID followed directly by the GUID, with no separator. Only
            // the first 8 of the 32 hash bytes end up in the id, e.g. hex "4A1B9C02D3E4F5A6..."
            // becomes "JM-4A1B-9C02-D3E4-F5A6".
            var hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(rawId.ToString()));
            var hashHex = Convert.ToHexString(hashBytes); // Uppercase hex, e.g. "4A1B..."

            // Format into chunks of 4 for user-friendly reading: JM-XXXX-XXXX-XXXX-XXXX
            return $"JM-{hashHex.Substring(0, 4)}-{hashHex.Substring(4, 4)}-{hashHex.Substring(8, 4)}-{hashHex.Substring(12, 4)}";
        }
        catch
        {
            // A constant id, shared by every machine on which building the id throws.
            return "JM-DEFAULT-HOST-0001";
        }
    }

    public async Task<LicenseInfo> GetLicenseInfoAsync()
    {
        // Recomputed on every call rather than cached.
        var machineId = GetSystemMachineId();
        var savedKey = await _settingsRepository.GetValueAsync("License_Key");
        var savedCustomer = await _settingsRepository.GetValueAsync("License_Customer");

        // 1. Check if a valid license key exists
        if (!string.IsNullOrWhiteSpace(savedKey))
        {
            // The saved key is checked against the current machine id, so a key copied from
            // another machine comes back InvalidMachine and the trial path is taken.
            var validation = ValidateLicenseKey(savedKey, machineId);
            if (validation.IsValid && validation.Payload != null)
            {
                return new LicenseInfo
                {
                    Status = LicenseStatus.Licensed,
                    MachineId = machineId,
                    CustomerName = validation.Payload.CustomerName,
                    IssueDate = validation.Payload.IssueDate,
                    ExpiryDate = validation.Payload.ExpiryDate,
                    Edition = validation.Payload.Edition,
                    DisplayMessage = validation.Payload.ExpiryDate.HasValue
                        ? $"Licensed to {validation.Payload.CustomerName} (Expires: {validation.Payload.ExpiryDate.Value:dd MMM yyyy})"
                        : $"Licensed to {validation.Payload.CustomerName} (Lifetime / Perpetual)"
                };
            }
            else if (validation.Status == LicenseStatus.LicenseExpired)
            {
                // ValidateLicenseKey sets no payload on its expiry result, so the customer name
                // here comes from the stored License_Customer, or from the literal default.
                return new LicenseInfo
                {
                    Status = LicenseStatus.LicenseExpired,
                    MachineId = machineId,
                    CustomerName = validation.Payload?.CustomerName ?? savedCustomer ?? "Customer",
                    ExpiryDate = validation.Payload?.ExpiryDate,
                    DisplayMessage = "Your commercial license subscription has expired. Please renew."
                };
            }
        }

        // 2. Evaluate Trial Period
        return await EvaluateTrialAsync(machineId);
    }

    private async Task<LicenseInfo> EvaluateTrialAsync(string machineId)
    {
        // Both values are read before any write below. On first startup lastRunStr is therefore
        // still empty, and the rollback check is skipped.
        var installDateStr = await _settingsRepository.GetValueAsync("Trial_InstallDate");
        var lastRunStr = await _settingsRepository.GetValueAsync("Trial_LastRunDate");

        var now = DateTimeOffset.UtcNow;

        // First Time Startup
        if (string.IsNullOrWhiteSpace(installDateStr) || !DateTimeOffset.TryParse(installDateStr, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var installDate))
        {
            // A missing or unparsable install date restarts the trial from now.
            installDate = now;
            await _settingsRepository.SetValueAsync("Trial_InstallDate", installDate.ToString("o"), "Licensing");
            await _settingsRepository.SetValueAsync("Trial_LastRunDate", now.ToString("o"), "Licensing");
        }

        // Check last run date for rollback detection
        if (!string.IsNullOrWhiteSpace(lastRunStr) && DateTimeOffset.TryParse(lastRunStr, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var lastRun))
        {
            // If current time is earlier than recorded LastRunDate (minus 12hr timezone grace), flag rollback
            if (now < installDate.AddHours(-12) || now < lastRun.AddHours(-12))
            {
                // Fires only when the clock is more than 12 hours behind a stored date. Example:
                // last run recorded at 10:00; a clock showing 21:00 the previous day (13 hours
                // back) is flagged, while 23:00 (11 hours back) passes. This return skips the
                // LastRunDate update, so the stored value stays until the clock is corrected.
                return new LicenseInfo
                {
                    Status = LicenseStatus.Tampered,
                    MachineId = machineId,
                    DisplayMessage = "System clock irregularity detected. Please restore correct system time to continue trial."
                };
            }
        }

        // Update LastRunDate to current time
        await _settingsRepository.SetValueAsync("Trial_LastRunDate", now.ToString("o"), "Licensing");

        // Counts calendar-date changes, not 24-hour spans: installed at 23:50 and run at 00:10 the
        // next date gives 1 elapsed day and 6 remaining. The Math.Max call clamps to 0 when now
        // falls slightly before the install date within the grace window.
        var daysElapsed = (int)Math.Max(0, (now.Date - installDate.Date).TotalDays);
        var daysRemaining = TrialDurationDays - daysElapsed;

        // Seven dates after the install date, daysRemaining reaches 0. So the trial covers the
        // install date plus the six dates that follow.
        if (daysRemaining > 0)
        {
            return new LicenseInfo
            {
                Status = LicenseStatus.TrialActive,
                MachineId = machineId,
                IssueDate = installDate.DateTime,
                TrialDaysRemaining = daysRemaining,
                TotalTrialDays = TrialDurationDays,
                DisplayMessage = $"Free Trial Active — {daysRemaining} day{(daysRemaining == 1 ? "" : "s")} remaining"
            };
        }
        else
        {
            return new LicenseInfo
            {
                Status = LicenseStatus.TrialExpired,
                MachineId = machineId,
                IssueDate = installDate.DateTime,
                TrialDaysRemaining = 0,
                TotalTrialDays = TrialDurationDays,
                DisplayMessage = "7-Day Free Trial has expired. Please activate a valid license."
            };
        }
    }

    /// <summary>
    /// An invalid key returns its failure result without touching the settings, so any previously
    /// stored key stays in effect.
    /// </summary>
    public async Task<LicenseValidationResult> ActivateLicenseAsync(string licenseKey)
    {
        var machineId = GetSystemMachineId();
        var validation = ValidateLicenseKey(licenseKey, machineId);

        if (validation.IsValid)
        {
            await _settingsRepository.SetValueAsync("License_Key", licenseKey.Trim(), "Licensing");
            if (validation.Payload != null)
            {
                await _settingsRepository.SetValueAsync("License_Customer", validation.Payload.CustomerName, "Licensing");
            }
        }

        return validation;
    }

    /// <summary>
    /// The steps run in order: shape, signature, payload decode, machine binding, expiry. The JSON
    /// is deserialized only after the signature matches.
    /// </summary>
    public LicenseValidationResult ValidateLicenseKey(string licenseKey, string machineId)
    {
        if (string.IsNullOrWhiteSpace(licenseKey))
        {
            // An empty key is reported with the TrialExpired status, not Tampered.
            return new LicenseValidationResult { IsValid = false, Status = LicenseStatus.TrialExpired, Message = "License key cannot be empty." };
        }

        try
        {
            var key = licenseKey.Trim();
            
            // Remove optional prefix "JMKEY-"
            if (key.StartsWith("JMKEY-", StringComparison.OrdinalIgnoreCase))
            {
                // Drops the six characters of "JMKEY-", matched case-insensitively.
                key = key.Substring(6);
            }

            var parts = key.Split('.');
            // Base64 never contains '.', so a well-formed key splits into exactly two parts.
            if (parts.Length != 2)
            {
                return new LicenseValidationResult { IsValid = false, Status = LicenseStatus.Tampered, Message = "Invalid license key structure." };
            }

            var payloadBase64 = parts[0];
            var signatureBase64 = parts[1];

            // 1. Verify Cryptographic Signature (HMAC-SHA256)
            var payloadBytes = Convert.FromBase64String(PadBase64(payloadBase64));
            // Both parts are decoded up front. Malformed base64 throws, and the catch below turns
            // that into a Tampered result.
            var providedSignatureBytes = Convert.FromBase64String(PadBase64(signatureBase64));

            using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(SecretSigningKey));
            // The HMAC covers the base64 text exactly as received, not the decoded bytes. This
            // matches GenerateLicenseKey, which signs the unpadded text. A key whose payload keeps
            // its '=' padding therefore fails this check.
            var computedSignatureBytes = hmac.ComputeHash(Encoding.UTF8.GetBytes(payloadBase64));

            // FixedTimeEquals takes the same time for any mismatch and returns false when the
            // lengths differ.
            if (!CryptographicOperations.FixedTimeEquals(providedSignatureBytes, computedSignatureBytes))
            {
                return new LicenseValidationResult { IsValid = false, Status = LicenseStatus.Tampered, Message = "License key cryptographic signature is invalid or altered." };
            }

            // 2. Parse and Validate Payload
            var payloadJson = Encoding.UTF8.GetString(payloadBytes);
            // Property names must match the DTO's lowercase names exactly, because no
            // case-insensitive options are passed. Missing properties keep the DTO defaults.
            var payload = JsonSerializer.Deserialize<LicensePayloadDto>(payloadJson);

            if (payload == null)
            {
                return new LicenseValidationResult { IsValid = false, Status = LicenseStatus.Tampered, Message = "Failed to decode license payload." };
            }

            // 3. Check Machine ID binding
            if (!string.Equals(payload.mid, machineId, StringComparison.OrdinalIgnoreCase))
            {
                // The match is case-insensitive; GenerateLicenseKey stores the id in upper case.
                return new LicenseValidationResult 
                { 
                    IsValid = false, 
                    Status = LicenseStatus.InvalidMachine, 
                    Message = $"License was issued for a different system (Machine ID: {payload.mid}). This system is {machineId}." 
                };
            }

            // 4. Check Expiration
            if (payload.exp.HasValue && DateTime.UtcNow.Date > payload.exp.Value.Date)
            {
                // A key stays valid through its whole expiry date in UTC. With exp on 10 Mar it
                // passes on 10 Mar and fails from 11 Mar.
                return new LicenseValidationResult 
                { 
                    IsValid = false, 
                    Status = LicenseStatus.LicenseExpired, 
                    Message = $"License expired on {payload.exp.Value:dd MMM yyyy}." 
                };
            }

            // The edition number is cast straight to the enum with no range check.
            var resultPayload = new LicensePayload
            {
                MachineId = payload.mid,
                CustomerName = payload.cn,
                IssueDate = payload.iss,
                ExpiryDate = payload.exp,
                Edition = (LicenseEdition)payload.ed,
                MaxUsers = payload.usr
            };

            return new LicenseValidationResult
            {
                IsValid = true,
                Status = LicenseStatus.Licensed,
                Message = "License activated successfully.",
                Payload = resultPayload
            };
        }
        catch (Exception ex)
        {
            // Any decode or JSON exception is reported as Tampered, with the exception text
            // appended.
            return new LicenseValidationResult 
            { 
                IsValid = false, 
                Status = LicenseStatus.Tampered, 
                Message = "License validation error: " + ex.Message 
            };
        }
    }

    /// <summary>
    /// Normalises the machine id (trimmed, upper case) and stamps the issue date as today's UTC
    /// date. MaxUsers is always 1.
    /// </summary>
    public string GenerateLicenseKey(string machineId, string customerName, DateTime? expiryDate, LicenseEdition edition)
    {
        var payload = new LicensePayloadDto
        {
            mid = machineId.Trim().ToUpperInvariant(),
            cn = string.IsNullOrWhiteSpace(customerName) ? "Licensed Customer" : customerName.Trim(),
            iss = DateTime.UtcNow.Date,
            exp = expiryDate?.Date,
            ed = (int)edition,
            usr = 1
        };

        var payloadJson = JsonSerializer.Serialize(payload);
        // Trailing '=' is stripped here; PadBase64 restores it before decoding during validation.
        var payloadBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(payloadJson)).TrimEnd('=');

        using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(SecretSigningKey));
        var signatureBytes = hmac.ComputeHash(Encoding.UTF8.GetBytes(payloadBase64));
        var signatureBase64 = Convert.ToBase64String(signatureBytes).TrimEnd('=');

        return $"JMKEY-{payloadBase64}.{signatureBase64}";
    }

    /// <summary>
    /// Restores the padding from the length mod 4: a remainder of 2 gets "==", 3 gets "=", and 0
    /// stays as is. A remainder of 1 is left unchanged and fails to decode, e.g. "QUI" becomes
    /// "QUI=", while "QUJDR" stays invalid.
    /// </summary>
    private static string PadBase64(string s)
    {
        var mod = s.Length % 4;
        if (mod == 2) s += "==";
        else if (mod == 3) s += "=";
        return s;
    }

    /// <summary>
    /// These short property names become the JSON keys inside signed keys. Renaming them changes
    /// the payload format and stops existing keys from deserializing correctly.
    /// </summary>
    private class LicensePayloadDto
    {
        public string mid { get; set; } = string.Empty;
        public string cn { get; set; } = string.Empty;
        public DateTime iss { get; set; }
        public DateTime? exp { get; set; }
        /// <summary>
        /// These defaults apply when a payload omits the property.
        /// </summary>
        public int ed { get; set; } = 2;
        public int usr { get; set; } = 1;
    }
}
