/*
 * Backs the settings screen. It loads business details, numbering formats, backup options and
 * print-template options from ISettingsRepository into bindable properties, and it reads the
 * current theme and license state from their services. Commands change the theme, reset groups of
 * values to defaults, preview sample documents, make backups and write every value back in one
 * save. The same default literals appear in the field initializers, the load fallbacks and the
 * reset commands, so a changed default has to be edited in each of those places.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using JewelleryManager.UI.Views.Licensing;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.Infrastructure.Services;

namespace JewelleryManager.UI.ViewModels.Settings;

public partial class SettingsViewModel : ObservableObject
{
    private readonly ISettingsRepository _settingsRepository;
    /// <summary>
    /// The concrete BackupService is injected. It is used only by BackupNow.
    /// </summary>
    private readonly Infrastructure.Services.BackupService _backupService;
    private readonly ILicenseService _licenseService;
    private readonly UI.Services.IThemeService _themeService;
    /// <summary>
    /// Used only to resolve a fresh LicenseRegistrationWindow each time the registration command
    /// runs.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;

    public SettingsViewModel(
        ISettingsRepository settingsRepository,
        Infrastructure.Services.BackupService backupService,
        ILicenseService licenseService,
        UI.Services.IThemeService themeService,
        IServiceProvider serviceProvider)
    {
        _settingsRepository = settingsRepository;
        _backupService = backupService;
        _licenseService = licenseService;
        _themeService = themeService;
        _serviceProvider = serviceProvider;
        // The task is discarded, so the constructor returns before loading finishes. Until then
        // the bound properties show their field initializer values.
        _ = LoadSettingsAsync();
    }

    /// <summary>
    /// ObservableProperty generates a public property (BusinessName and so on) that raises
    /// PropertyChanged. Bindings target the generated names, not these fields.
    /// </summary>
    [ObservableProperty] private string _businessName = string.Empty;
    [ObservableProperty] private string _businessAddress = string.Empty;
    [ObservableProperty] private string _businessMobile = string.Empty;
    [ObservableProperty] private string _businessEmail = string.Empty;
    [ObservableProperty] private string _businessGstin = string.Empty;
    /// <summary>
    /// Numeric settings are kept as text. They are stored and read back unparsed, so this class
    /// does no range or format check.
    /// </summary>
    [ObservableProperty] private string _defaultGstPercent = "3";
    [ObservableProperty] private string _defaultWastagePercent = "0";
    /// <summary>
    /// Starts true, but LoadSettingsAsync overwrites both theme flags from the theme service.
    /// </summary>
    [ObservableProperty] private bool _isDarkTheme = true;
    [ObservableProperty] private bool _isLightTheme;
    [ObservableProperty] private string _machineId = string.Empty;
    [ObservableProperty] private string _licenseStatusText = string.Empty;
    [ObservableProperty] private string _licenseStatusColor = "#38BDF8";

    /// <summary>
    /// Numbering templates. The fallbacks in LoadSettingsAsync and the values in
    /// ResetToDefaultFormats repeat these literals.
    /// </summary>
    [ObservableProperty] private string _estimateFormat = "EST-{YYYY}-{NUM:4}";
    [ObservableProperty] private string _saleFormat = "SAL-{YYYY}-{NUM:4}";
    [ObservableProperty] private string _maintenanceFormat = "MNT-{YYYY}-{NUM:4}";
    [ObservableProperty] private string _schemeFormat = "SCH-{YYYY}-{NUM:4}";
    [ObservableProperty] private string _oldMetalFormat = "OMP-{YYYY}-{NUM:4}";
    [ObservableProperty] private string _customerCodeFormat = "CUST-{NUM:4}";
    [ObservableProperty] private string _productTagFormat = "TAG-{YYYY}-{NUM:4}";

    /// <summary>
    /// Sample outputs derived from the matching format property. Nothing here writes them to the
    /// repository.
    /// </summary>
    [ObservableProperty] private string _estimateFormatPreview = string.Empty;
    [ObservableProperty] private string _saleFormatPreview = string.Empty;
    [ObservableProperty] private string _maintenanceFormatPreview = string.Empty;
    [ObservableProperty] private string _schemeFormatPreview = string.Empty;
    [ObservableProperty] private string _oldMetalFormatPreview = string.Empty;
    [ObservableProperty] private string _customerCodeFormatPreview = string.Empty;
    [ObservableProperty] private string _productTagFormatPreview = string.Empty;

    /// <summary>
    /// An empty folder is passed to CreateBackup as is; only BrowseBackupFolder or a binding fills
    /// it.
    /// </summary>
    [ObservableProperty] private string _backupFolder = string.Empty;
    [ObservableProperty] private string _backupsToRetain = "30";
    [ObservableProperty] private string _lastBackupMessage = string.Empty;

    /// <summary>
    /// The print defaults below are repeated in ResetPrintTemplateDefaults.
    /// </summary>
    [ObservableProperty] private string _printPaperSize = "A4";
    [ObservableProperty] private string _printHeaderTagline = "BIS 916 Hallmarked Gold & Pure Silver Jewellery";
    [ObservableProperty] private bool _printShowLogo = true;
    [ObservableProperty] private bool _printShowGstin = true;
    [ObservableProperty] private bool _printShowContact = true;
    [ObservableProperty] private bool _printShowMetalRates = true;
    [ObservableProperty] private bool _printShowMakingCharges = true;
    [ObservableProperty] private bool _printShowWastage = true;
    [ObservableProperty] private bool _printShowGstColumn = true;
    [ObservableProperty] private bool _printShowPurity = true;
    [ObservableProperty] private bool _printShowBankDetails = true;
    [ObservableProperty] private string _printBankName = string.Empty;
    [ObservableProperty] private string _printBankAccountNo = string.Empty;
    [ObservableProperty] private string _printBankIfsc = string.Empty;
    [ObservableProperty] private string _printBankUpi = string.Empty;
    [ObservableProperty] private bool _printShowAmountInWords = true;
    [ObservableProperty] private bool _printShowSignatures = true;
    [ObservableProperty] private string _printTermsAndConditions = "1. Goods once sold cannot be returned without original cash bill.\n2. 100% buyback/exchange on hallmarked jewellery purity as per daily market rates.\n3. Subject to local jurisdiction only.";
    [ObservableProperty] private string _printFooterGreeting = "Thank you for your business! Visit again.";

    /// <summary>
    /// True only while SaveSettingsAsync runs; the finally block clears it even on failure.
    /// </summary>
    [ObservableProperty] private bool _isSaving;
    [ObservableProperty] private string _statusMessage = string.Empty;

    private async Task LoadSettingsAsync()
    {
        // Keys are read one after another. A missing key gives null, and the value then falls back
        // to the same literal as the field default.
        BusinessName = await _settingsRepository.GetValueAsync("BusinessName") ?? string.Empty;
        BusinessAddress = await _settingsRepository.GetValueAsync("BusinessAddress") ?? string.Empty;
        BusinessMobile = await _settingsRepository.GetValueAsync("BusinessMobile") ?? string.Empty;
        BusinessEmail = await _settingsRepository.GetValueAsync("BusinessEmail") ?? string.Empty;
        // The stored key is spelled "BusinessGSTIN". SaveSettingsAsync writes the same spelling,
        // and the two must stay identical or the value will not round-trip.
        BusinessGstin = await _settingsRepository.GetValueAsync("BusinessGSTIN") ?? string.Empty;
        DefaultGstPercent = await _settingsRepository.GetValueAsync("DefaultGstPercent") ?? "3";
        DefaultWastagePercent = await _settingsRepository.GetValueAsync("DefaultWastagePercent") ?? "0";

        // The theme comes from the live theme service, not from the "AppTheme" key that
        // SaveSettingsAsync writes.
        IsDarkTheme = _themeService.IsDarkMode;
        IsLightTheme = !_themeService.IsDarkMode;

        EstimateFormat = await _settingsRepository.GetValueAsync("Format_Estimate") ?? "EST-{YYYY}-{NUM:4}";
        SaleFormat = await _settingsRepository.GetValueAsync("Format_Sale") ?? "SAL-{YYYY}-{NUM:4}";
        MaintenanceFormat = await _settingsRepository.GetValueAsync("Format_Maintenance") ?? "MNT-{YYYY}-{NUM:4}";
        SchemeFormat = await _settingsRepository.GetValueAsync("Format_Scheme") ?? "SCH-{YYYY}-{NUM:4}";
        OldMetalFormat = await _settingsRepository.GetValueAsync("Format_OldMetal") ?? "OMP-{YYYY}-{NUM:4}";
        CustomerCodeFormat = await _settingsRepository.GetValueAsync("Format_Customer") ?? "CUST-{NUM:4}";
        ProductTagFormat = await _settingsRepository.GetValueAsync("Format_ProductTag") ?? "TAG-{YYYY}-{NUM:4}";

        BackupFolder = await _settingsRepository.GetValueAsync("BackupFolder") ?? string.Empty;
        BackupsToRetain = await _settingsRepository.GetValueAsync("BackupsToRetain") ?? "30";

        // Print template
        var printConfig = await JewelleryManager.UI.Printing.PrintTemplateConfig.LoadFromSettingsAsync(_settingsRepository);
        PrintPaperSize = printConfig.PaperSize;
        PrintHeaderTagline = printConfig.HeaderTagline;
        PrintShowLogo = printConfig.ShowLogo;
        PrintShowGstin = printConfig.ShowGstin;
        PrintShowContact = printConfig.ShowContact;
        PrintShowMetalRates = printConfig.ShowMetalRates;
        PrintShowMakingCharges = printConfig.ShowMakingCharges;
        PrintShowWastage = printConfig.ShowWastage;
        PrintShowGstColumn = printConfig.ShowGstColumn;
        PrintShowPurity = printConfig.ShowPurity;
        PrintShowBankDetails = printConfig.ShowBankDetails;
        PrintBankName = printConfig.BankName;
        PrintBankAccountNo = printConfig.BankAccountNo;
        PrintBankIfsc = printConfig.BankIfsc;
        PrintBankUpi = printConfig.BankUpi;
        PrintShowAmountInWords = printConfig.ShowAmountInWords;
        PrintShowSignatures = printConfig.ShowSignatures;
        PrintTermsAndConditions = printConfig.TermsAndConditions;
        PrintFooterGreeting = printConfig.FooterGreeting;

        // Required because the change hooks fire only when a value differs. If a stored format
        // equals the field default, no hook runs and its preview would stay empty.
        UpdateAllPreviews();
        // Runs last, so license fields stay empty until every setting above has loaded.
        await RefreshLicenseStatusAsync();
    }

    /// <summary>
    /// Public so other code can refresh the license display. It is also awaited at the end of
    /// loading and after the registration dialog closes.
    /// </summary>
    public async Task RefreshLicenseStatusAsync()
    {
        MachineId = await _licenseService.GetMachineIdAsync();

        var info = await _licenseService.GetLicenseInfoAsync();
        LicenseStatusText = info.DisplayMessage;
        // Any status other than Licensed or TrialActive, including values added to the enum later,
        // takes the default arm.
        LicenseStatusColor = info.Status switch
        {
            LicenseStatus.Licensed => "#4ADE80", // Success Green
            LicenseStatus.TrialActive => "#F59E0B", // Warning Amber
            _ => "#F87171" // Error Red
        };
    }

    [RelayCommand]
    private void SelectDarkTheme()
    {
        // Both flags are set so the pair stays mutually exclusive. ApplyTheme takes effect at
        // once, while the preference is only persisted by SaveSettingsAsync.
        IsDarkTheme = true;
        IsLightTheme = false;
        _themeService.ApplyTheme(true);
    }

    [RelayCommand]
    private void SelectLightTheme()
    {
        // Mirror of SelectDarkTheme. The theme changes immediately, but the stored "AppTheme"
        // value changes only on save.
        IsDarkTheme = false;
        IsLightTheme = true;
        _themeService.ApplyTheme(false);
    }

    [RelayCommand]
    private async Task OpenLicenseRegistrationAsync()
    {
        // GetRequiredService throws if the window type is not registered. Because a new instance
        // is resolved each time, the dialog can be opened repeatedly.
        var window = _serviceProvider.GetRequiredService<LicenseRegistrationWindow>();
        window.ShowDialog();
        // ShowDialog blocks until the window closes, so the status refresh picks up any
        // registration made in it.
        await RefreshLicenseStatusAsync();
    }

    /// <summary>
    /// Source-generated hooks run after the property value changes, so typing in a format box
    /// updates its preview live. Each hook passes 1 as the sample sequence number.
    /// </summary>
    partial void OnEstimateFormatChanged(string value) => EstimateFormatPreview = DocumentNumberService.FormatSample(value, 1);
    partial void OnSaleFormatChanged(string value) => SaleFormatPreview = DocumentNumberService.FormatSample(value, 1);
    partial void OnMaintenanceFormatChanged(string value) => MaintenanceFormatPreview = DocumentNumberService.FormatSample(value, 1);
    partial void OnSchemeFormatChanged(string value) => SchemeFormatPreview = DocumentNumberService.FormatSample(value, 1);
    partial void OnOldMetalFormatChanged(string value) => OldMetalFormatPreview = DocumentNumberService.FormatSample(value, 1);
    partial void OnCustomerCodeFormatChanged(string value) => CustomerCodeFormatPreview = DocumentNumberService.FormatSample(value, 1);
    partial void OnProductTagFormatChanged(string value) => ProductTagFormatPreview = DocumentNumberService.FormatSample(value, 1);

    /// <summary>
    /// Recomputes every preview with the same sample number 1 as the change hooks. Used after
    /// loading, where unchanged values would not trigger those hooks.
    /// </summary>
    private void UpdateAllPreviews()
    {
        EstimateFormatPreview = DocumentNumberService.FormatSample(EstimateFormat, 1);
        SaleFormatPreview = DocumentNumberService.FormatSample(SaleFormat, 1);
        MaintenanceFormatPreview = DocumentNumberService.FormatSample(MaintenanceFormat, 1);
        SchemeFormatPreview = DocumentNumberService.FormatSample(SchemeFormat, 1);
        OldMetalFormatPreview = DocumentNumberService.FormatSample(OldMetalFormat, 1);
        CustomerCodeFormatPreview = DocumentNumberService.FormatSample(CustomerCodeFormat, 1);
        ProductTagFormatPreview = DocumentNumberService.FormatSample(ProductTagFormat, 1);
    }

    [RelayCommand]
    private async Task SaveSettingsAsync()
    {
        // The generated command is async, and this flag lets the view show progress while the
        // writes below are awaited.
        IsSaving = true;
        try
        {
            // Writes run one at a time. If one throws, the rest are skipped, and this method does
            // not undo the writes before it. The third argument is the category each key is stored
            // under.
            await _settingsRepository.SetValueAsync("BusinessName", BusinessName, "Business");
            await _settingsRepository.SetValueAsync("BusinessAddress", BusinessAddress, "Business");
            await _settingsRepository.SetValueAsync("BusinessMobile", BusinessMobile, "Business");
            await _settingsRepository.SetValueAsync("BusinessEmail", BusinessEmail, "Business");
            await _settingsRepository.SetValueAsync("BusinessGSTIN", BusinessGstin, "Business");
            await _settingsRepository.SetValueAsync("DefaultGstPercent", DefaultGstPercent, "Calculation");
            await _settingsRepository.SetValueAsync("DefaultWastagePercent", DefaultWastagePercent, "Calculation");
            // The theme is saved as the text "Dark" or "Light", derived from IsDarkTheme alone.
            await _settingsRepository.SetValueAsync("AppTheme", IsDarkTheme ? "Dark" : "Light", "Appearance");

            await _settingsRepository.SetValueAsync("Format_Estimate", EstimateFormat, "Numbering");
            await _settingsRepository.SetValueAsync("Format_Sale", SaleFormat, "Numbering");
            await _settingsRepository.SetValueAsync("Format_Maintenance", MaintenanceFormat, "Numbering");
            await _settingsRepository.SetValueAsync("Format_Scheme", SchemeFormat, "Numbering");
            await _settingsRepository.SetValueAsync("Format_OldMetal", OldMetalFormat, "Numbering");
            await _settingsRepository.SetValueAsync("Format_Customer", CustomerCodeFormat, "Numbering");
            await _settingsRepository.SetValueAsync("Format_ProductTag", ProductTagFormat, "Numbering");

            // Print keys carry a "Print_" prefix. PrintTemplateConfig.LoadFromSettingsAsync is the
            // reader on load.
            await _settingsRepository.SetValueAsync("Print_PaperSize", PrintPaperSize, "PrintTemplate");
            await _settingsRepository.SetValueAsync("Print_HeaderTagline", PrintHeaderTagline, "PrintTemplate");
            // Booleans are stored as the lowercase strings "true" or "false".
            await _settingsRepository.SetValueAsync("Print_ShowLogo", PrintShowLogo ? "true" : "false", "PrintTemplate");
            await _settingsRepository.SetValueAsync("Print_ShowGstin", PrintShowGstin ? "true" : "false", "PrintTemplate");
            await _settingsRepository.SetValueAsync("Print_ShowContact", PrintShowContact ? "true" : "false", "PrintTemplate");
            await _settingsRepository.SetValueAsync("Print_ShowMetalRates", PrintShowMetalRates ? "true" : "false", "PrintTemplate");
            await _settingsRepository.SetValueAsync("Print_ShowMakingCharges", PrintShowMakingCharges ? "true" : "false", "PrintTemplate");
            await _settingsRepository.SetValueAsync("Print_ShowWastage", PrintShowWastage ? "true" : "false", "PrintTemplate");
            await _settingsRepository.SetValueAsync("Print_ShowGstColumn", PrintShowGstColumn ? "true" : "false", "PrintTemplate");
            await _settingsRepository.SetValueAsync("Print_ShowPurity", PrintShowPurity ? "true" : "false", "PrintTemplate");
            await _settingsRepository.SetValueAsync("Print_ShowBankDetails", PrintShowBankDetails ? "true" : "false", "PrintTemplate");
            await _settingsRepository.SetValueAsync("Print_BankName", PrintBankName, "PrintTemplate");
            await _settingsRepository.SetValueAsync("Print_BankAccountNo", PrintBankAccountNo, "PrintTemplate");
            await _settingsRepository.SetValueAsync("Print_BankIfsc", PrintBankIfsc, "PrintTemplate");
            await _settingsRepository.SetValueAsync("Print_BankUpi", PrintBankUpi, "PrintTemplate");
            await _settingsRepository.SetValueAsync("Print_ShowAmountInWords", PrintShowAmountInWords ? "true" : "false", "PrintTemplate");
            await _settingsRepository.SetValueAsync("Print_ShowSignatures", PrintShowSignatures ? "true" : "false", "PrintTemplate");
            await _settingsRepository.SetValueAsync("Print_TermsAndConditions", PrintTermsAndConditions, "PrintTemplate");
            await _settingsRepository.SetValueAsync("Print_FooterGreeting", PrintFooterGreeting, "PrintTemplate");

            await _settingsRepository.SetValueAsync("BackupFolder", BackupFolder, "Backup");
            await _settingsRepository.SetValueAsync("BackupsToRetain", BackupsToRetain, "Backup");

            // Shown only when every write above completed without throwing.
            StatusMessage = "Settings saved successfully!";
        }
        catch (Exception ex)
        {
            // Only the exception message reaches the user. The exception is not rethrown.
            StatusMessage = $"Error saving settings: {ex.Message}";
        }
        finally
        {
            IsSaving = false;
        }
    }

    /// <summary>
    /// Public. It builds the config from the current, possibly unsaved, property values, so
    /// previews reflect edits made before Save.
    /// </summary>
    public JewelleryManager.UI.Printing.PrintTemplateConfig BuildCurrentTemplateConfig()
    {
        return new JewelleryManager.UI.Printing.PrintTemplateConfig
        {
            PaperSize = PrintPaperSize,
            HeaderTagline = PrintHeaderTagline,
            ShowLogo = PrintShowLogo,
            ShowGstin = PrintShowGstin,
            ShowContact = PrintShowContact,
            ShowMetalRates = PrintShowMetalRates,
            ShowMakingCharges = PrintShowMakingCharges,
            ShowWastage = PrintShowWastage,
            ShowGstColumn = PrintShowGstColumn,
            ShowPurity = PrintShowPurity,
            ShowBankDetails = PrintShowBankDetails,
            BankName = PrintBankName,
            BankAccountNo = PrintBankAccountNo,
            BankIfsc = PrintBankIfsc,
            BankUpi = PrintBankUpi,
            ShowAmountInWords = PrintShowAmountInWords,
            ShowSignatures = PrintShowSignatures,
            TermsAndConditions = PrintTermsAndConditions,
            FooterGreeting = PrintFooterGreeting
        };
    }

    [RelayCommand]
    private void PreviewSampleInvoice()
    {
        // Fixed sample sale used only for preview. Its totals are hard-coded: 148500 − 15000 old
        // metal − 20000 scheme = 113500 grand total. PaymentReceived equals that, hence Balance 0.
        var sale = new JewelleryManager.Domain.Entities.Sale
        {
            SaleNumber = "SAL-2026-0088",
            Date = System.DateTime.Today,
            CustomerName = "Rohan Verma (Walk-in)",
            Status = JewelleryManager.Domain.Enums.TransactionStatus.Active,
            TotalAmount = 148500m,
            OldMetalAdjustment = 15000m,
            SchemeRedemption = 20000m,
            GrandTotal = 113500m,
            PaymentReceived = 113500m,
            Balance = 0m,
            Notes = "Hallmark Certified #HM-99823. Thank you!"
        };

        // Hard-coded line items. No amount here is computed from weight, rate or percentages.
        var items = new List<JewelleryManager.Domain.Entities.SaleItem>
        {
            new JewelleryManager.Domain.Entities.SaleItem { JewelleryType = "Gold Necklace", Purity = MetalPurity.Gold22K, Description = "22K Antique Floral Finish", GrossWeight = 18.500m, NetWeight = 18.000m, MetalRate = 7200m, WastagePercent = 6.0m, MakingChargeAmount = 5500m, GstAmount = 4050m, FinalAmount = 139150m, SortOrder = 1 },
            new JewelleryManager.Domain.Entities.SaleItem { JewelleryType = "Silver Anklet", Purity = MetalPurity.Silver925, Description = "92.5 Sterling Silver Pair", GrossWeight = 75.000m, NetWeight = 75.000m, MetalRate = 95m, WastagePercent = 2.0m, MakingChargeAmount = 1200m, GstAmount = 250m, FinalAmount = 8575m, SortOrder = 2 }
        };

        // Uses the in-memory template, so unsaved print options are previewed.
        var config = BuildCurrentTemplateConfig();
        // A blank or whitespace business name is replaced with a placeholder shop name, and the
        // other business fields are passed as they are.
        var doc = JewelleryManager.UI.Printing.EstimatePrintDocument.CreateSaleDocument(
            sale, items, string.IsNullOrWhiteSpace(BusinessName) ? "My Jewellery Shop" : BusinessName, BusinessAddress, BusinessMobile, BusinessGstin, config);

        // Nothing is saved or printed by this command; it only opens a preview.
        JewelleryManager.UI.Printing.EstimatePrintDocument.ShowPrintPreview(doc, "Template Preview - Sample Tax Invoice");
    }

    [RelayCommand]
    private void PreviewSampleEstimate()
    {
        // Sample totals agree with each other: 12 g × 7200 = 86400 metal value, and 6% of that is
        // 5184 wastage. Adding 4500 making charge and 2882 GST gives 86400 + 5184 + 4500 + 2882 =
        // 98966.
        var estimate = new JewelleryManager.Domain.Entities.Estimate
        {
            EstimateNumber = "EST-2026-0042",
            Date = System.DateTime.Today,
            CustomerName = "Meera Iyer",
            GoldRate = 7200m,
            SilverRate = 95m,
            TotalMetalValue = 86400m,
            TotalWastageValue = 5184m,
            TotalMakingCharge = 4500m,
            TotalGst = 2882m,
            GrandTotal = 98966m,
            Notes = "Rate locked for today's trade."
        };

        // A single item whose FinalAmount and GstAmount equal the estimate totals above.
        var items = new List<JewelleryManager.Domain.Entities.EstimateItem>
        {
            new JewelleryManager.Domain.Entities.EstimateItem { JewelleryType = "Gold Bangles Pair", Purity = MetalPurity.Gold22K, Description = "22K Traditional Design", GrossWeight = 12.000m, NetWeight = 12.000m, MetalRate = 7200m, WastagePercent = 6.0m, MakingChargeAmount = 4500m, GstAmount = 2882m, FinalAmount = 98966m, SortOrder = 1 }
        };

        // Same template and business-name fallback as PreviewSampleInvoice, but it goes through
        // CreateEstimateDocument.
        var config = BuildCurrentTemplateConfig();
        var doc = JewelleryManager.UI.Printing.EstimatePrintDocument.CreateEstimateDocument(
            estimate, items, string.IsNullOrWhiteSpace(BusinessName) ? "My Jewellery Shop" : BusinessName, BusinessAddress, BusinessMobile, BusinessGstin, config);

        JewelleryManager.UI.Printing.EstimatePrintDocument.ShowPrintPreview(doc, "Template Preview - Sample Estimate");
    }

    [RelayCommand]
    private void ResetPrintTemplateDefaults()
    {
        // Restores the print field defaults in memory only, and SaveSettingsAsync must run to
        // persist them. Bank name, account number, IFSC and UPI are not touched, so entered bank
        // details survive a reset.
        PrintPaperSize = "A4";
        PrintHeaderTagline = "BIS 916 Hallmarked Gold & Pure Silver Jewellery";
        PrintShowLogo = true;
        PrintShowGstin = true;
        PrintShowContact = true;
        PrintShowMetalRates = true;
        PrintShowMakingCharges = true;
        PrintShowWastage = true;
        PrintShowGstColumn = true;
        PrintShowPurity = true;
        PrintShowBankDetails = true;
        PrintShowAmountInWords = true;
        PrintShowSignatures = true;
        PrintTermsAndConditions = "1. Goods once sold cannot be returned without original cash bill.\n2. 100% buyback/exchange on hallmarked jewellery purity as per daily market rates.\n3. Subject to local jurisdiction only.";
        PrintFooterGreeting = "Thank you for your business! Visit again.";
    }

    [RelayCommand]
    private void ResetToDefaultFormats()
    {
        // Each assignment that changes a value fires its change hook, so previews refresh without
        // calling UpdateAllPreviews. Persisting still needs a save.
        EstimateFormat = "EST-{YYYY}-{NUM:4}";
        SaleFormat = "SAL-{YYYY}-{NUM:4}";
        MaintenanceFormat = "MNT-{YYYY}-{NUM:4}";
        SchemeFormat = "SCH-{YYYY}-{NUM:4}";
        OldMetalFormat = "OMP-{YYYY}-{NUM:4}";
        CustomerCodeFormat = "CUST-{NUM:4}";
        ProductTagFormat = "TAG-{YYYY}-{NUM:4}";
    }

    [RelayCommand]
    private void BackupNow()
    {
        try
        {
            // Runs synchronously on the calling thread with the current, possibly unsaved, folder
            // value. The returned path is reduced to its file name for display.
            string filePath = _backupService.CreateBackup(BackupFolder);
            LastBackupMessage = $"Backup created: {System.IO.Path.GetFileName(filePath)}";
        }
        catch (Exception ex)
        {
            // Any exception becomes a message instead of propagating out of the command.
            LastBackupMessage = $"Backup failed: {ex.Message}";
        }
    }

    [RelayCommand]
    private void BrowseBackupFolder()
    {
        // WPF folder picker. The chosen folder is only held in BackupFolder until
        // SaveSettingsAsync stores it.
        var dialog = new Microsoft.Win32.OpenFolderDialog
        {
            Title = "Select Backup Folder"
        };
        // ShowDialog returns a nullable bool, and comparing with true means a cancel or null
        // result leaves the folder unchanged.
        if (dialog.ShowDialog() == true)
        {
            BackupFolder = dialog.FolderName;
        }
    }
}
