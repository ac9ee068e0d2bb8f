/*
 * Holds the size, barcode format and field-visibility options for printed item tags. The defaults
 * describe a 50 x 15 mm Code128 tag with every field shown. LoadFromSettingsAsync starts from
 * these defaults and overrides each option from its own settings key, awaiting the repository for
 * one key at a time.
 */
using JewelleryManager.Domain.Interfaces;

namespace JewelleryManager.UI.Printing;

public class TagPrintConfig
{
    public string Template { get; set; } = "Thermal50x15";
    public string BarcodeFormat { get; set; } = "Code128";
    public double WidthMm { get; set; } = 50.0;
    public double HeightMm { get; set; } = 15.0;
    public bool ShowShopName { get; set; } = true;
    public bool ShowHuid { get; set; } = true;
    public bool ShowGrossWeight { get; set; } = true;
    public bool ShowNetWeight { get; set; } = true;
    public bool ShowStoneWeight { get; set; } = true;
    public bool ShowPurity { get; set; } = true;
    public bool ShowMakingWastage { get; set; } = true;
    public string ShopName { get; set; } = "My Jewellery Shop";

    public static async Task<TagPrintConfig> LoadFromSettingsAsync(ISettingsRepository settingsRepo)
    {
        var config = new TagPrintConfig();

        // Only a null result keeps the default, so an empty stored string replaces the shop name,
        // template or barcode format.
        config.ShopName = await settingsRepo.GetValueAsync("BusinessName") ?? config.ShopName;
        config.Template = await settingsRepo.GetValueAsync("Tag_Template") ?? config.Template;
        config.BarcodeFormat = await settingsRepo.GetValueAsync("Barcode_Type") ?? config.BarcodeFormat;

        // A missing, unparsable, zero or negative value keeps the default; for example "0" or
        // "abc" leaves WidthMm at 50.
        if (double.TryParse(await settingsRepo.GetValueAsync("Tag_WidthMm"), out var width) && width > 0)
            config.WidthMm = width;

        if (double.TryParse(await settingsRepo.GetValueAsync("Tag_HeightMm"), out var height) && height > 0)
            config.HeightMm = height;

        // Any stored value other than "false" (compared case-insensitively) turns the field on, so
        // "no" or "0" still shows it; a missing key keeps the default of true.
        var showShopName = await settingsRepo.GetValueAsync("Tag_ShowShopName");
        if (showShopName != null) config.ShowShopName = !showShopName.Equals("false", StringComparison.OrdinalIgnoreCase);

        var showHuid = await settingsRepo.GetValueAsync("Tag_ShowHuid");
        if (showHuid != null) config.ShowHuid = !showHuid.Equals("false", StringComparison.OrdinalIgnoreCase);

        var showGrossWeight = await settingsRepo.GetValueAsync("Tag_ShowGrossWeight");
        if (showGrossWeight != null) config.ShowGrossWeight = !showGrossWeight.Equals("false", StringComparison.OrdinalIgnoreCase);

        var showNetWeight = await settingsRepo.GetValueAsync("Tag_ShowNetWeight");
        if (showNetWeight != null) config.ShowNetWeight = !showNetWeight.Equals("false", StringComparison.OrdinalIgnoreCase);

        var showPurity = await settingsRepo.GetValueAsync("Tag_ShowPurity");
        if (showPurity != null) config.ShowPurity = !showPurity.Equals("false", StringComparison.OrdinalIgnoreCase);

        var showStoneWeight = await settingsRepo.GetValueAsync("Tag_ShowStoneWeight");
        if (showStoneWeight != null) config.ShowStoneWeight = !showStoneWeight.Equals("false", StringComparison.OrdinalIgnoreCase);

        var showMakingWastage = await settingsRepo.GetValueAsync("Tag_ShowMakingWastage");
        if (showMakingWastage != null) config.ShowMakingWastage = !showMakingWastage.Equals("false", StringComparison.OrdinalIgnoreCase);

        return config;
    }
}
