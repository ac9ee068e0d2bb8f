/*
 * Holds the options that shape a printed bill or invoice and builds them from stored settings.
 * LoadFromSettingsAsync starts from a new instance that carries the property defaults. It then
 * awaits one settings read per property, one after another, and overwrites a property only when
 * its key yields a value. A key that returns null keeps the default. Show flags and text fields
 * follow different parsing rules, noted at each read.
 */
using System.Threading.Tasks;
using JewelleryManager.Domain.Interfaces;

namespace JewelleryManager.UI.Printing;

/// <summary>
/// Configuration options for Bill/Invoice print layout, populated dynamically from database settings.
/// </summary>
public class PrintTemplateConfig
{
    public string PaperSize { get; set; } = "A4";
    public string HeaderTagline { get; set; } = "BIS 916 Hallmarked Gold & Pure Silver Jewellery";
    public bool ShowLogo { get; set; } = true;
    public bool ShowGstin { get; set; } = true;
    public bool ShowContact { get; set; } = true;
    public bool ShowMetalRates { get; set; } = true;
    public bool ShowMakingCharges { get; set; } = true;
    public bool ShowWastage { get; set; } = true;
    public bool ShowGstColumn { get; set; } = true;
    public bool ShowPurity { get; set; } = true;
    public bool ShowBankDetails { get; set; } = true;
    public string BankName { get; set; } = string.Empty;
    public string BankAccountNo { get; set; } = string.Empty;
    public string BankIfsc { get; set; } = string.Empty;
    public string BankUpi { get; set; } = string.Empty;
    public bool ShowAmountInWords { get; set; } = true;
    public bool ShowSignatures { get; set; } = true;
    public string TermsAndConditions { get; set; } = "1. Goods once sold cannot be returned without original cash bill.\n2. 100% buyback/exchange on hallmarked jewellery purity as per daily market rates.\n3. Subject to local jurisdiction only.";
    public string FooterGreeting { get; set; } = "Thank you for your business! Visit again.";

    /// <summary>
    /// Needs a non-null repository, because every property is read through it. Each key name starts
    /// with "Print_" followed by the property name, apart from ShowGstColumn, which reads
    /// "Print_ShowGstColumn" through a shorter local. Stored values are taken as they are, without
    /// trimming.
    /// </summary>
    public static async Task<PrintTemplateConfig> LoadFromSettingsAsync(ISettingsRepository settingsRepo)
    {
        var config = new PrintTemplateConfig();

        // Falls back to the literal "A4", the same value as the property default.
        config.PaperSize = await settingsRepo.GetValueAsync("Print_PaperSize") ?? "A4";

        // The ?? operator replaces only null, so a stored empty string is kept and prints an empty
        // tagline instead of the default.
        config.HeaderTagline = await settingsRepo.GetValueAsync("Print_HeaderTagline") ?? config.HeaderTagline;

        var showLogo = await settingsRepo.GetValueAsync("Print_ShowLogo");
        // Flags use a negative test: any stored value except "false" in any casing leaves the
        // option on. "FALSE" hides the logo, while "0" or "no" keeps it shown.
        if (showLogo != null) config.ShowLogo = !showLogo.Equals("false", System.StringComparison.OrdinalIgnoreCase);

        var showGstin = await settingsRepo.GetValueAsync("Print_ShowGstin");
        if (showGstin != null) config.ShowGstin = !showGstin.Equals("false", System.StringComparison.OrdinalIgnoreCase);

        var showContact = await settingsRepo.GetValueAsync("Print_ShowContact");
        if (showContact != null) config.ShowContact = !showContact.Equals("false", System.StringComparison.OrdinalIgnoreCase);

        var showMetalRates = await settingsRepo.GetValueAsync("Print_ShowMetalRates");
        if (showMetalRates != null) config.ShowMetalRates = !showMetalRates.Equals("false", System.StringComparison.OrdinalIgnoreCase);

        var showMakingCharges = await settingsRepo.GetValueAsync("Print_ShowMakingCharges");
        if (showMakingCharges != null) config.ShowMakingCharges = !showMakingCharges.Equals("false", System.StringComparison.OrdinalIgnoreCase);

        var showWastage = await settingsRepo.GetValueAsync("Print_ShowWastage");
        if (showWastage != null) config.ShowWastage = !showWastage.Equals("false", System.StringComparison.OrdinalIgnoreCase);

        var showGstCol = await settingsRepo.GetValueAsync("Print_ShowGstColumn");
        if (showGstCol != null) config.ShowGstColumn = !showGstCol.Equals("false", System.StringComparison.OrdinalIgnoreCase);

        var showPurity = await settingsRepo.GetValueAsync("Print_ShowPurity");
        if (showPurity != null) config.ShowPurity = !showPurity.Equals("false", System.StringComparison.OrdinalIgnoreCase);

        var showBank = await settingsRepo.GetValueAsync("Print_ShowBankDetails");
        // Bank details use the opposite test: only "true" in any casing turns them on, so a stored
        // "yes" or "1" hides them. A missing key keeps the default of true.
        if (showBank != null) config.ShowBankDetails = showBank.Equals("true", System.StringComparison.OrdinalIgnoreCase);

        // Bank fields fall back to an empty string, which is also their property default.
        config.BankName = await settingsRepo.GetValueAsync("Print_BankName") ?? string.Empty;
        config.BankAccountNo = await settingsRepo.GetValueAsync("Print_BankAccountNo") ?? string.Empty;
        config.BankIfsc = await settingsRepo.GetValueAsync("Print_BankIfsc") ?? string.Empty;
        config.BankUpi = await settingsRepo.GetValueAsync("Print_BankUpi") ?? string.Empty;

        var showWords = await settingsRepo.GetValueAsync("Print_ShowAmountInWords");
        if (showWords != null) config.ShowAmountInWords = !showWords.Equals("false", System.StringComparison.OrdinalIgnoreCase);

        var showSig = await settingsRepo.GetValueAsync("Print_ShowSignatures");
        if (showSig != null) config.ShowSignatures = !showSig.Equals("false", System.StringComparison.OrdinalIgnoreCase);

        // A stored value replaces the whole default terms text, including its "\n"-separated
        // numbered lines.
        config.TermsAndConditions = await settingsRepo.GetValueAsync("Print_TermsAndConditions") ?? config.TermsAndConditions;
        config.FooterGreeting = await settingsRepo.GetValueAsync("Print_FooterGreeting") ?? config.FooterGreeting;

        return config;
    }
}
