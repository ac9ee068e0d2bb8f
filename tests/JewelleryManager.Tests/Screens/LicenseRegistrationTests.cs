/*
 * Checks LicenseRegistrationViewModel on a fresh database: the trial path and two refused
 * activations. The view model reads license state in the background, so tests wait for
 * IsTrialAllowed before acting.
 */
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.UI.ViewModels.Licensing;

namespace JewelleryManager.Tests.Screens;

public class LicenseRegistrationTests
{
    [Fact]
    public async Task NewDatabaseShowsTrialAndAllowsContinuing()
    {
        using var services = new TestServices();
        var vm = services.Get<LicenseRegistrationViewModel>();
        await TestServices.WaitUntil(() => vm.IsTrialAllowed);
        bool? closedWith = null;
        // RequestClose carries a bool, which the test captures; continuing the trial must pass
        // true.
        vm.RequestClose += ok => closedWith = ok;

        vm.ContinueTrialCommand.Execute(null);

        Assert.Equal((LicenseStatus.TrialActive, 7), (vm.Status, vm.TrialDaysRemaining));
        Assert.Equal("⏳ 7-Day Free Trial: 7 days remaining", vm.LicenseStatusText);
        Assert.True(closedWith);
    }

    [Theory]
    [InlineData(" ", "Please paste or enter your license key.")]
    [InlineData("not-a-key", "✖ Activation failed: Invalid license key structure.")]
    public async Task EmptyOrMalformedKeyIsRefused(string key, string message)
    {
        using var services = new TestServices();
        var vm = services.Get<LicenseRegistrationViewModel>();
        await TestServices.WaitUntil(() => vm.IsTrialAllowed);

        vm.LicenseKey = key;
        await vm.ActivateLicenseCommand.ExecuteAsync(null);

        Assert.Equal(message, vm.ActivationMessage);
        Assert.False(vm.IsActivated);
        Assert.Null(await services.Get<ISettingsRepository>().GetValueAsync("License_Key"));
    }
}
