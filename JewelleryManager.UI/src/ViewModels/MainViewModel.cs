/*
 * Acts as the shell view model for the main window. It follows the navigation service's current
 * view model and turns it into a section key, and that key drives one "Is…Active" flag per sidebar
 * entry plus the header text. It also keeps the license badge, the window title and the theme
 * toggle in step with their services and with the settings store. The constructor subscribes to
 * both service events before it navigates anywhere, so the first dashboard navigation already
 * flows back through OnCurrentViewModelChanged.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.UI.Navigation;
using JewelleryManager.UI.ViewModels.About;
using JewelleryManager.UI.ViewModels.Customers;
using JewelleryManager.UI.ViewModels.Dashboard;
using JewelleryManager.UI.ViewModels.Settings;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading.Tasks;

namespace JewelleryManager.UI.ViewModels;

public partial class MainViewModel : ObservableObject
{
    /// <summary>
    /// Raises CurrentViewModelChanged after each NavigateTo call, and OnCurrentViewModelChanged
    /// copies its CurrentViewModel into this class.
    /// </summary>
    private readonly INavigationService _navigationService;
    private readonly JewelleryManager.Domain.Interfaces.ILicenseService _licenseService;
    private readonly JewelleryManager.UI.Services.IThemeService _themeService;
    private readonly ISettingsRepository _settingsRepository;
    /// <summary>
    /// Used only to resolve the license registration window, so each open gets whatever instance
    /// the container hands out.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;

    /// <summary>
    /// The toolkit generates a public CurrentViewModel property from this field, and the content
    /// area binds to it. It is only ever assigned from the navigation service.
    /// </summary>
    [ObservableProperty]
    private ObservableObject? _currentViewModel;

    /// <summary>
    /// Evaluated on every read and never announced through PropertyChanged, so a bound view shows a
    /// new date only when it re-reads the property.
    /// </summary>
    public string CurrentDate => DateTime.Today.ToString("dd MMM yyyy");

    /// <summary>
    /// All fourteen flags are computed from ActiveNavKey and have no backing field.
    /// OnActiveNavKeyChanged must raise a notification for each one, or the sidebar highlight goes
    /// stale.
    /// </summary>
    public bool IsDashboardActive => ActiveNavKey == "Dashboard";

    public bool IsEstimatesActive => ActiveNavKey == "Estimates";

    public bool IsSalesActive => ActiveNavKey == "Sales";

    public bool IsProductTagsActive => ActiveNavKey == "ProductTags";

    public bool IsOldGoldSilverActive => ActiveNavKey == "OldGoldSilver";

    public bool IsMaintenanceActive => ActiveNavKey == "Maintenance";

    public bool IsSchemesActive => ActiveNavKey == "Schemes";

    public bool IsStockActive => ActiveNavKey == "Stock";

    public bool IsCustomersActive => ActiveNavKey == "Customers";

    public bool IsJewelleryTypesActive => ActiveNavKey == "JewelleryTypes";

    public bool IsMetalRatesActive => ActiveNavKey == "MetalRates";

    public bool IsReportsActive => ActiveNavKey == "Reports";

    public bool IsSettingsActive => ActiveNavKey == "Settings";

    public bool IsAboutActive => ActiveNavKey == "About";

    /// <summary>
    /// Header text for the content area. NavigateTo sets it to a long label, such as "Sales &amp;
    /// Billing" for "Sales", while ActiveNavKey keeps the short key.
    /// </summary>
    [ObservableProperty]
    private string _currentSection = "Dashboard";

    [ObservableProperty]
    private string _activeNavKey = "Dashboard";

    [ObservableProperty]
    private bool _isNavExpanded = true;

    /// <summary>
    /// The badge starts as a placeholder and RefreshLicenseStatusAsync replaces it once the license
    /// lookup finishes or fails.
    /// </summary>
    [ObservableProperty]
    private string _licenseBadgeText = "Checking...";

    [ObservableProperty]
    private string _licenseBadgeBackground = "#334155"; // Slate 700

    [ObservableProperty]
    private string _licenseBadgeForeground = "#F8FAFC"; // Slate 50

    [ObservableProperty]
    private string _windowTitle = "JewelleryManager v1.1 — From SelvoFen Solutions";

    /// <summary>
    /// This default is overwritten in the constructor by UpdateThemeProperties with the theme
    /// service's actual mode.
    /// </summary>
    [ObservableProperty]
    private bool _isDarkMode = true;

    [ObservableProperty]
    private string _themeToggleIcon = "WhiteBalanceSunny";

    [ObservableProperty]
    private string _themeToggleTooltip = "Switch to Professional Light Theme";

    public MainViewModel(
        INavigationService navigationService,
        ILicenseService licenseService,
        JewelleryManager.UI.Services.IThemeService themeService,
        ISettingsRepository settingsRepository,
        IServiceProvider serviceProvider)
    {
        _navigationService = navigationService;
        _licenseService = licenseService;
        _themeService = themeService;
        _settingsRepository = settingsRepository;
        _serviceProvider = serviceProvider;

        // Subscribing before NavigateToDashboard matters: that navigation raises this event, and
        // without the handler CurrentViewModel would stay null on startup.
        _navigationService.CurrentViewModelChanged += OnCurrentViewModelChanged;
        _themeService.ThemeChanged += OnThemeChanged;

        // Pulls the initial mode from the service so the toggle icon and tooltip match the theme
        // already applied.
        UpdateThemeProperties(_themeService.IsDarkMode);

        // Navigate to Dashboard by default
        NavigateToDashboard();

        // Load license status asynchronously (fire & forget to prevent startup lock)
        _ = RefreshLicenseStatusAsync();
        // Both refreshes run without being awaited. Each catches its own exceptions and falls back
        // to default text, so a failure cannot surface as an unobserved fault from here.
        _ = RefreshWindowTitleAsync();
    }

    private void OnThemeChanged(bool isDark)
    {
        UpdateThemeProperties(isDark);
    }

    /// <summary>
    /// The icon and tooltip describe the theme a click would switch to, not the current one. In
    /// dark mode it shows a sun and offers the light theme.
    /// </summary>
    private void UpdateThemeProperties(bool isDark)
    {
        IsDarkMode = isDark;
        ThemeToggleIcon = isDark ? "WhiteBalanceSunny" : "MoonWaxingCrescent";
        ThemeToggleTooltip = isDark ? "Switch to Professional Light Theme" : "Switch to Dark Slate Theme";
    }

    [RelayCommand]
    private async Task ToggleThemeAsync()
    {
        // The mode is read back from the service after toggling rather than flipped locally, so
        // this view model cannot drift from the service's state.
        _themeService.ToggleTheme();
        UpdateThemeProperties(_themeService.IsDarkMode);

        // Save preference to database
        await _settingsRepository.SetValueAsync("AppTheme", _themeService.IsDarkMode ? "Dark" : "Light", "Appearance");
    }

    private void OnCurrentViewModelChanged()
    {
        CurrentViewModel = _navigationService.CurrentViewModel;

        // A null view model leaves ActiveNavKey and the title untouched.
        if (CurrentViewModel != null)
        {
            // Maps the concrete view model type back to its nav key, so the highlight is right
            // even when navigation starts outside NavigateTo. A type not listed, such as
            // ProductTagsViewModel, falls to the discard arm and keeps the key NavigateTo already
            // set, e.g. "ProductTags".
            ActiveNavKey = CurrentViewModel switch
            {
                JewelleryManager.UI.ViewModels.Dashboard.DashboardViewModel => "Dashboard",
                JewelleryManager.UI.ViewModels.Estimates.EstimatesViewModel => "Estimates",
                JewelleryManager.UI.ViewModels.Sales.SalesViewModel => "Sales",
                JewelleryManager.UI.ViewModels.OldMetal.OldMetalViewModel => "OldGoldSilver",
                JewelleryManager.UI.ViewModels.Maintenance.MaintenanceViewModel => "Maintenance",
                JewelleryManager.UI.ViewModels.Schemes.SchemesViewModel => "Schemes",
                JewelleryManager.UI.ViewModels.Stock.StockViewModel => "Stock",
                JewelleryManager.UI.ViewModels.Customers.CustomersViewModel => "Customers",
                JewelleryManager.UI.ViewModels.Masters.JewelleryTypesViewModel => "JewelleryTypes",
                JewelleryManager.UI.ViewModels.MetalRates.MetalRatesViewModel => "MetalRates",
                JewelleryManager.UI.ViewModels.Reports.ReportsViewModel => "Reports",
                JewelleryManager.UI.ViewModels.Settings.SettingsViewModel => "Settings",
                JewelleryManager.UI.ViewModels.About.AboutViewModel => "About",
                _ => ActiveNavKey
            };
            // Re-reads the business name on every navigation, so a name saved on the settings
            // screen reaches the title on the next section change.
            _ = RefreshWindowTitleAsync();
        }
    }

    public async Task RefreshWindowTitleAsync()
    {
        try
        {
            var businessName = await _settingsRepository.GetValueAsync("BusinessName");
            // A blank name and the value "My Jewellery Shop", in any letter case, both count as
            // unset and leave the title without a prefix. For example, "Ruby Gems" becomes "Ruby
            // Gems - " followed by the base title.
            if (!string.IsNullOrWhiteSpace(businessName) && !businessName.Equals("My Jewellery Shop", StringComparison.OrdinalIgnoreCase))
            {
                WindowTitle = $"{businessName} - JewelleryManager v1.1 — From SelvoFen Solutions";
            }
            else
            {
                WindowTitle = "JewelleryManager v1.1 — From SelvoFen Solutions";
            }
        }
        catch
        {
            WindowTitle = "JewelleryManager v1.1 — From SelvoFen Solutions";
        }
    }

    public async Task RefreshLicenseStatusAsync()
    {
        try
        {
            var licenseInfo = await _licenseService.GetLicenseInfoAsync();

            // Chooses one of three badges. Licensed shows "PRO LIFETIME" when perpetual or the
            // expiry as day and month, TrialActive shows the days left, and every other status
            // shows the expired badge.
            if (licenseInfo.Status == JewelleryManager.Domain.Entities.LicenseStatus.Licensed)
            {
                LicenseBadgeText = licenseInfo.IsPerpetual ? "⭐ PRO LIFETIME" : $"⭐ PRO ({licenseInfo.ExpiryDate:dd MMM})";
                LicenseBadgeBackground = "#065F46"; // Green 800
                LicenseBadgeForeground = "#6EE7B7"; // Green 300
            }
            else if (licenseInfo.Status == JewelleryManager.Domain.Entities.LicenseStatus.TrialActive)
            {
                LicenseBadgeText = $"⏳ TRIAL ({licenseInfo.TrialDaysRemaining} Days Left)";
                LicenseBadgeBackground = "#78350F"; // Amber 900
                LicenseBadgeForeground = "#FCD34D"; // Amber 300
            }
            else
            {
                LicenseBadgeText = "🚫 EXPIRED / UNREGISTERED";
                LicenseBadgeBackground = "#7F1D1D"; // Red 900
                LicenseBadgeForeground = "#FCA5A5"; // Red 300
            }
        }
        catch
        {
            LicenseBadgeText = "FREE TRIAL";
            LicenseBadgeBackground = "#334155";
            LicenseBadgeForeground = "#94A3B8";
        }
    }

    [RelayCommand]
    private async Task OpenLicenseRegistrationAsync()
    {
        var window = _serviceProvider.GetRequiredService<JewelleryManager.UI.Views.Licensing.LicenseRegistrationWindow>();
        // ShowDialog blocks until the window closes, so the refresh below sees whatever
        // registration happened inside it.
        window.ShowDialog();
        await RefreshLicenseStatusAsync();
    }

    [RelayCommand]
    private void NavigateToDashboard()
    {
        CurrentSection = "Dashboard";
        ActiveNavKey = "Dashboard";
        _navigationService.NavigateTo<DashboardViewModel>();
    }

    [RelayCommand]
    private void NavigateToSettings()
    {
        NavigateTo("Settings");
    }

    [RelayCommand]
    private void NavigateToAbout()
    {
        NavigateTo("About");
    }

    [RelayCommand]
    private void ToggleNav()
    {
        IsNavExpanded = !IsNavExpanded;
    }

    /// <summary>
    /// Generated partial hook that runs after ActiveNavKey actually changes. Assigning the same key
    /// again raises nothing.
    /// </summary>
    partial void OnActiveNavKeyChanged(string value)
    {
        OnPropertyChanged(nameof(IsDashboardActive));
        OnPropertyChanged(nameof(IsEstimatesActive));
        OnPropertyChanged(nameof(IsSalesActive));
        OnPropertyChanged(nameof(IsProductTagsActive));
        OnPropertyChanged(nameof(IsOldGoldSilverActive));
        OnPropertyChanged(nameof(IsMaintenanceActive));
        OnPropertyChanged(nameof(IsSchemesActive));
        OnPropertyChanged(nameof(IsStockActive));
        OnPropertyChanged(nameof(IsCustomersActive));
        OnPropertyChanged(nameof(IsJewelleryTypesActive));
        OnPropertyChanged(nameof(IsMetalRatesActive));
        OnPropertyChanged(nameof(IsReportsActive));
        OnPropertyChanged(nameof(IsSettingsActive));
        OnPropertyChanged(nameof(IsAboutActive));
    }

    /// <summary>
    /// The generated command takes the section key as its parameter, typically a CommandParameter
    /// on each sidebar button.
    /// </summary>
    [RelayCommand]
    private void NavigateTo(string section)
    {
        // The key is set before navigating. When the resulting type is unmapped,
        // OnCurrentViewModelChanged keeps this value.
        ActiveNavKey = section;
        // An unknown key becomes the header text as it is. For "Foo", CurrentSection is "Foo",
        // every Is…Active flag is false, and the switch below navigates nowhere, so the previous
        // view stays shown.
        CurrentSection = section switch
        {
            "Dashboard" => "Dashboard",
            "Settings" => "Settings & Configuration",
            "About" => "About & Support",
            "Customers" => "Customer Management",
            "JewelleryTypes" => "Jewellery Items Master",
            "MetalRates" => "Metal Rates Management",
            "Estimates" => "Estimate Management",
            "Sales" => "Sales & Billing",
            "ProductTags" => "Product Tags & Barcode Inventory",
            "OldGoldSilver" => "Old Gold / Silver",
            "Maintenance" => "Maintenance",
            "Schemes" => "Schemes",
            "Stock" => "Stock & Ledger",
            "Reports" => "Reports",
            _ => section
        };

        // Each case asks the navigation service for one view model type. That call then raises
        // CurrentViewModelChanged, which updates CurrentViewModel and the title.
        switch (section)
        {
            case "Customers":
                _navigationService.NavigateTo<CustomersViewModel>();
                break;
            case "JewelleryTypes":
                _navigationService.NavigateTo<JewelleryManager.UI.ViewModels.Masters.JewelleryTypesViewModel>();
                break;
            case "MetalRates":
                _navigationService.NavigateTo<JewelleryManager.UI.ViewModels.MetalRates.MetalRatesViewModel>();
                break;
            case "Estimates":
                _navigationService.NavigateTo<JewelleryManager.UI.ViewModels.Estimates.EstimatesViewModel>();
                break;
            case "Sales":
                _navigationService.NavigateTo<JewelleryManager.UI.ViewModels.Sales.SalesViewModel>();
                break;
            case "ProductTags":
                _navigationService.NavigateTo<JewelleryManager.UI.ViewModels.Tags.ProductTagsViewModel>();
                break;
            case "OldGoldSilver":
                _navigationService.NavigateTo<JewelleryManager.UI.ViewModels.OldMetal.OldMetalViewModel>();
                break;
            case "Maintenance":
                _navigationService.NavigateTo<JewelleryManager.UI.ViewModels.Maintenance.MaintenanceViewModel>();
                break;
            case "Schemes":
                _navigationService.NavigateTo<JewelleryManager.UI.ViewModels.Schemes.SchemesViewModel>();
                break;
            case "Stock":
                _navigationService.NavigateTo<JewelleryManager.UI.ViewModels.Stock.StockViewModel>();
                break;
            case "Reports":
                _navigationService.NavigateTo<JewelleryManager.UI.ViewModels.Reports.ReportsViewModel>();
                break;
            case "Settings":
                _navigationService.NavigateTo<SettingsViewModel>();
                break;
            case "About":
                _navigationService.NavigateTo<AboutViewModel>();
                break;
        }
    }
}
