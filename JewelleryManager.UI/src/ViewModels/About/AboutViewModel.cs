/*
 * Backs an About window. It shows fixed product and support details, fills the license fields from
 * the license service, and offers commands that open the website, a WhatsApp chat or a mail
 * client, or copy details to the clipboard. The constructor starts LoadLicenseInfoAsync without
 * awaiting it, so the license fields show their defaults such as "Checking..." until that call
 * finishes. The support commands put MachineId into their message text, so they use whatever value
 * the load has set by then, which is empty before it completes. Closing the registration dialog
 * reloads the license fields.
 */
using System.Diagnostics;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.UI.Views.Licensing;
using Microsoft.Extensions.DependencyInjection;

namespace JewelleryManager.UI.ViewModels.About;

/// <summary>
/// ViewModel for the standalone About window, licensing health checks, and commercial support triggers.
/// </summary>
public partial class AboutViewModel : ObservableObject
{
    private readonly ILicenseService _licenseService;
    private readonly IServiceProvider _serviceProvider;

    public AboutViewModel(ILicenseService licenseService, IServiceProvider serviceProvider)
    {
        _licenseService = licenseService;
        _serviceProvider = serviceProvider;
        
        // Trigger background initialization of license verification state
        _ = LoadLicenseInfoAsync();
    }

    [ObservableProperty] private string _appName = "JewelleryManager";
    [ObservableProperty] private string _appVersion = "v1.1.0 Professional";
    [ObservableProperty] private string _companyName = "SelvoFen Solutions";
    [ObservableProperty] private string _supportEmail = "support@selvofen.example";
    [ObservableProperty] private string _supportMobile = "5550101234";
    [ObservableProperty] private string _supportMobileDisplay = "+91 5550101234";
    [ObservableProperty] private string _websiteUrl = "https://www.selvofen.example";
    [ObservableProperty] private string _websiteDisplay = "www.selvofen.example";
    [ObservableProperty] private string _machineId = string.Empty;

    // ── License Metadata ─────────────────────────────────────────────
    [ObservableProperty] private string _licenseStatusText = "Checking...";
    [ObservableProperty] private string _licenseEditionText = "Professional Edition";
    [ObservableProperty] private string _licenseExpiryText = "Lifetime";
    [ObservableProperty] private string _statusMessage = string.Empty;

    /// <summary>
    /// Maps the service's license info onto display text. Each listed Status value gets its own
    /// message, and any other status falls through to the unregistered text. On any exception only
    /// MachineId and the status text change, so edition and expiry keep whatever they held before.
    /// </summary>
    public async Task LoadLicenseInfoAsync()
    {
        try
        {
            var info = await _licenseService.GetLicenseInfoAsync();
            MachineId = info.MachineId;
            LicenseEditionText = $"{info.Edition} Edition";
            LicenseStatusText = info.Status switch
            {
                JewelleryManager.Domain.Entities.LicenseStatus.Licensed => info.IsPerpetual ? "⭐ Lifetime License Active" : "⭐ Commercial Subscription Active",
                JewelleryManager.Domain.Entities.LicenseStatus.TrialActive => $"⏳ Free Trial Active ({info.TrialDaysRemaining} Days Remaining)",
                JewelleryManager.Domain.Entities.LicenseStatus.TrialExpired => "❌ Free Trial Expired",
                JewelleryManager.Domain.Entities.LicenseStatus.LicenseExpired => "❌ License Expired",
                _ => "Unregistered / Evaluation"
            };
            // A missing expiry date is shown as perpetual. Otherwise a date such as 5 March 2030
            // formats as "05 Mar 2030", with the month abbreviation taken from the current
            // culture.
            LicenseExpiryText = info.ExpiryDate.HasValue 
                ? info.ExpiryDate.Value.ToString("dd MMM yyyy") 
                : "Never (Perpetual Lifetime)";
        }
        catch
        {
            MachineId = "Unavailable";
            LicenseStatusText = "Error reading license state";
        }
    }


    [RelayCommand]
    private void OpenWebsite()
    {
        try
        {
            // UseShellExecute lets the shell hand the URL to the default browser. Any failure is
            // reported in StatusMessage instead of being thrown.
            Process.Start(new ProcessStartInfo { FileName = WebsiteUrl, UseShellExecute = true });
        }
        catch (Exception ex)
        {
            StatusMessage = $"Could not open browser: {ex.Message}";
        }
    }

    [RelayCommand]
    private void OpenWhatsApp()
    {
        try
        {
            // Uri.EscapeDataString turns spaces, parentheses and the colon into percent-escapes so
            // the whole message can sit in the link's text query value.
            var encodedMsg = Uri.EscapeDataString($"Hello SelvoFen Solutions, I need support for JewelleryManager (Machine ID: {MachineId})");
            Process.Start(new ProcessStartInfo
            {
                FileName = $"https://wa.me/915550101234?text={encodedMsg}",
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            StatusMessage = $"Could not open WhatsApp: {ex.Message}";
        }
    }

    [RelayCommand]
    private void SendEmail()
    {
        try
        {
            // The subject is escaped by hand with %20, while SupportEmail and MachineId are
            // inserted as they are.
            Process.Start(new ProcessStartInfo
            {
                FileName = $"mailto:{SupportEmail}?subject=JewelleryManager%20Support%20Inquiry%20(Machine:%20{MachineId})",
                UseShellExecute = true
            });
        }
        catch
        {
            // If no mail client can be started, this falls back to copying the address, so the
            // user still gets it along with the clipboard status message.
            CopyEmail();
        }
    }

    [RelayCommand]
    private void CopyEmail()
    {
        Clipboard.SetText(SupportEmail);
        StatusMessage = "✔ Support email copied to clipboard.";
    }

    [RelayCommand]
    private void CopyMobile()
    {
        Clipboard.SetText(SupportMobile);
        StatusMessage = "✔ Contact number copied to clipboard.";
    }

    [RelayCommand]
    private void CopyMachineId()
    {
        // An empty MachineId, as seen before the license load finishes, is not copied, and no
        // status message is set.
        if (!string.IsNullOrEmpty(MachineId))
        {
            Clipboard.SetText(MachineId);
            StatusMessage = "✔ Hardware Machine ID copied to clipboard.";
        }
    }

    [RelayCommand]
    private void CopyWebsite()
    {
        Clipboard.SetText(WebsiteUrl);
        StatusMessage = "✔ Website URL copied to clipboard.";
    }


    [RelayCommand]
    private async Task OpenLicenseRegistrationAsync()
    {
        // The window is resolved from the service provider on each call. ShowDialog blocks until
        // the window closes, and only then is the license info reloaded, so a new registration
        // shows up here.
        var window = _serviceProvider.GetRequiredService<LicenseRegistrationWindow>();
        window.ShowDialog();
        await LoadLicenseInfoAsync();
    }
}
