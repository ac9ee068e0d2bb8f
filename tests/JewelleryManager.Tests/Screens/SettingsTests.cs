/*
 * Saves business, GST, numbering and print settings through one settings screen, then checks that
 * a second screen loads the same values back. A non-empty licence status text is taken as the sign
 * that loading has finished.
 */
using JewelleryManager.UI.ViewModels.Settings;

namespace JewelleryManager.Tests.Screens;

public class SettingsTests
{
    [Fact]
    public async Task SavedSettingsLoadBack()
    {
        using var services = new TestServices();
        var vm = services.Get<SettingsViewModel>();
        await TestServices.WaitUntil(() => vm.LicenseStatusText != string.Empty);

        vm.BusinessName = "Lakshmi Jewellers";
        vm.BusinessGstin = "33ABCDE1234F1Z5";
        vm.DefaultGstPercent = "3.5";
        vm.EstimateFormat = "Q/{YY}/{NUM:3}";
        vm.PrintShowWastage = false;
        vm.PrintBankName = "City Bank";
        await vm.SaveSettingsCommand.ExecuteAsync(null);

        var again = services.Get<SettingsViewModel>();
        await TestServices.WaitUntil(() => again.LicenseStatusText != string.Empty);
        Assert.Equal(("Lakshmi Jewellers", "33ABCDE1234F1Z5", "3.5"), (again.BusinessName, again.BusinessGstin, again.DefaultGstPercent));
        Assert.Equal(("Q/{YY}/{NUM:3}", false, "City Bank"), (again.EstimateFormat, again.PrintShowWastage, again.PrintBankName));
        // {YY} becomes the two-digit year and {NUM:3} a three-digit counter, so the first number
        // previews as 001.
        Assert.Equal($"Q/{DateTime.Today:yy}/001", again.EstimateFormatPreview);
    }
}
