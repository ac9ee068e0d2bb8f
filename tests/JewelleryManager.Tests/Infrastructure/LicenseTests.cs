/*
 * Drives ILicenseService against a fresh database to check trial start, trial expiry,
 * clock-rollback detection and refusal of bad activation keys. Trial state lives in the settings
 * repository under Trial_InstallDate and Trial_LastRunDate. SetTrialDates overwrites both before
 * the service reads them, so the settings writes must come before the status query.
 */
using System.Text;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Interfaces;

namespace JewelleryManager.Tests;

public class LicenseTests
{
    [Fact]
    public async Task FirstRunStartsASevenDayTrial()
    {
        using var services = new TestServices();

        var info = await services.Get<ILicenseService>().GetLicenseInfoAsync();

        Assert.Equal(LicenseStatus.TrialActive, info.Status);
        Assert.Equal(7, info.TrialDaysRemaining);
    }

    [Fact]
    public async Task TrialExpiresAfterSevenDays()
    {
        using var services = new TestServices();
        // Installed eight days ago with a last run yesterday: past the seven-day window, with no
        // backwards clock.
        await SetTrialDates(services, DateTimeOffset.UtcNow.AddDays(-8), DateTimeOffset.UtcNow.AddDays(-1));

        Assert.Equal(LicenseStatus.TrialExpired, (await services.Get<ILicenseService>().GetLicenseInfoAsync()).Status);
    }

    [Fact]
    public async Task ALastRunInTheFutureIsTampering()
    {
        using var services = new TestServices();
        // A recorded last run two days ahead of now means the clock has gone backwards, which the
        // service reports as Tampered even though the install is only a day old.
        await SetTrialDates(services, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(2));

        Assert.Equal(LicenseStatus.Tampered, (await services.Get<ILicenseService>().GetLicenseInfoAsync()).Status);
    }

    [Fact]
    public async Task BadKeysAreRefusedAndNotStored()
    {
        using var services = new TestServices();
        var license = services.Get<ILicenseService>();
        // Base64 without padding, as the key format expects; the payload is readable JSON, but the
        // part after the dot is not a signature the service accepts.
        var payload = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"mid\":\"JM-0000-0000-0000-0000\",\"cn\":\"Shop\",\"ed\":2}")).TrimEnd('=');
        var altered = $"JMKEY-{payload}.{Convert.ToBase64String(new byte[32]).TrimEnd('=')}";

        foreach (var key in new[] { "", "JMKEY-not-a-key", altered })
        {
            var result = await license.ActivateLicenseAsync(key);
            Assert.False(result.IsValid);
        }

        // A key that parses but fails the signature check is reported as Tampered rather than as a
        // structure error.
        Assert.Equal(LicenseStatus.Tampered, (await license.ActivateLicenseAsync(altered)).Status);
        // None of the refused keys may be persisted.
        Assert.Null(await services.Get<ISettingsRepository>().GetValueAsync("License_Key"));
    }

    private static async Task SetTrialDates(TestServices services, DateTimeOffset install, DateTimeOffset lastRun)
    {
        var settings = services.Get<ISettingsRepository>();
        // The "o" round-trip format keeps the offset, so the dates read back exactly.
        await settings.SetValueAsync("Trial_InstallDate", install.ToString("o"), "Licensing");
        await settings.SetValueAsync("Trial_LastRunDate", lastRun.ToString("o"), "Licensing");
    }
}
