/*
 * Builds WPF FlowDocuments for printing product tags, either one tag per thermal-roll page or many
 * tags tiled in a grid on A4 pages. CreateTagDocument picks the layout from the template name.
 * Both layouts size each tag box in device-independent units and pass it to CreateSingleTagVisual,
 * which draws the same two-column tag at any size. The page size comes from millimetres in the
 * config for rolls and from fixed A4 dimensions for sheets. Page padding is subtracted before
 * sizing each tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using JewelleryManager.Domain.Calculators;
using JewelleryManager.Domain.Entities;
using JewelleryManager.UI.Services;

namespace JewelleryManager.UI.Printing;

/// <summary>
/// Generates perfectly scaled WPF visuals and FlowDocuments for both:
/// 1. Thermal Roll Stickers (one tag per page, sized from the configured width and height).
/// 2. A4 sheet tiled arrays (3×8 or 4×10 sticker sheets).
/// </summary>
public static class ProductTagPrintDocument
{
    /// <summary>
    /// 96 dips per inch divided by 25.4 mm per inch; for example, 50 mm becomes about 189 dips.
    /// </summary>
    private const double DipsPerMm = 3.779527559; // 96 DPI = 37.795275 dips/cm = 3.779527559 dips/mm

    /// <summary>
    /// Enumerates the tags once into a list. An empty input returns a one-paragraph placeholder
    /// document instead of a blank page.
    /// </summary>
    public static FlowDocument CreateTagDocument(IEnumerable<ProductTag> tags, TagPrintConfig config)
    {
        var tagList = tags.ToList();
        if (tagList.Count == 0)
        {
            var emptyDoc = new FlowDocument();
            emptyDoc.Blocks.Add(new Paragraph(new Run("No tags selected for printing.")));
            return emptyDoc;
        }

        // Any template whose name starts with "A4Sheet", in any casing, uses the grid layout.
        // Every other name falls through to thermal roll.
        if (config.Template.StartsWith("A4Sheet", StringComparison.OrdinalIgnoreCase))
        {
            return CreateA4SheetDocument(tagList, config);
        }
        else
        {
            return CreateThermalRollDocument(tagList, config);
        }
    }

    // ──────────── 1. THERMAL ROLL STICKERS ────────────
    private static FlowDocument CreateThermalRollDocument(List<ProductTag> tags, TagPrintConfig config)
    {
        // A 50 × 25 mm label gives a page of about 189 × 94.5 dips.
        double pageWidthDips = config.WidthMm * DipsPerMm;
        double pageHeightDips = config.HeightMm * DipsPerMm;

        var doc = new FlowDocument
        {
            PageWidth = pageWidthDips,
            PageHeight = pageHeightDips,
            PagePadding = new Thickness(4),
            ColumnWidth = pageWidthDips,
            FontFamily = new FontFamily("Segoe UI, Arial, sans-serif"),
            Background = Brushes.White
        };

        var section = new Section();

        for (int i = 0; i < tags.Count; i++)
        {
            // Subtracts 8 for the 4-dip page padding on each side, so the tag fits inside the page
            // content area.
            var tagVisual = CreateSingleTagVisual(tags[i], config, pageWidthDips - 8, pageHeightDips - 8);
            var container = new BlockUIContainer(tagVisual)
            {
                Margin = new Thickness(0, 0, 0, 4)
            };

            // A break before every tag except the first gives one tag per page without an empty
            // leading page.
            if (i > 0)
            {
                container.BreakPageBefore = true;
            }
            section.Blocks.Add(container);
        }

        doc.Blocks.Add(section);
        return doc;
    }

    // ──────────── 2. A4 COVER SHEET (3×8 or 4×10 TILED GRID) ────────────
    private static FlowDocument CreateA4SheetDocument(List<ProductTag> tags, TagPrintConfig config)
    {
        // These are 210 mm and 297 mm multiplied by DipsPerMm.
        double A4WidthDips = 793.70078739;  // 210mm
        double A4HeightDips = 1122.519685023; // 297mm

        // Only the exact name "A4Sheet40" gives 4 × 10 labels. Any other A4Sheet name gives 3 × 8.
        int cols = config.Template.Equals("A4Sheet40", StringComparison.OrdinalIgnoreCase) ? 4 : 3;
        int rows = config.Template.Equals("A4Sheet40", StringComparison.OrdinalIgnoreCase) ? 10 : 8;
        int labelsPerPage = cols * rows;

        var doc = new FlowDocument
        {
            PageWidth = A4WidthDips,
            PageHeight = A4HeightDips,
            PagePadding = new Thickness(20),
            ColumnWidth = A4WidthDips - 40,
            FontFamily = new FontFamily("Segoe UI, Arial, sans-serif"),
            Background = Brushes.White
        };

        // For example, 50 tags at 24 per page give Ceiling(2.08) = 3 pages, and the third page
        // holds 2 tags.
        int pageCount = (int)Math.Ceiling((double)tags.Count / labelsPerPage);

        for (int page = 0; page < pageCount; page++)
        {
            var pageTags = tags.Skip(page * labelsPerPage).Take(labelsPerPage).ToList();

            // The grid fills the page minus 20 dips of padding on each side.
            var gridPanel = new Grid
            {
                Width = A4WidthDips - 40,
                Height = A4HeightDips - 40,
                Margin = new Thickness(0)
            };

            for (int c = 0; c < cols; c++)
                gridPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            for (int r = 0; r < rows; r++)
                gridPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // These match the equal star rows and columns. Three columns give (793.7 − 40) / 3 ≈
            // 251.2 dips, and eight rows give (1122.5 − 40) / 8 ≈ 135.3 dips.
            double cellWidth = (A4WidthDips - 40) / cols;
            double cellHeight = (A4HeightDips - 40) / rows;

            for (int i = 0; i < pageTags.Count; i++)
            {
                // Fills in row-major order: with 3 columns, i = 5 goes to row 1, column 2. A
                // partly filled last page leaves its trailing cells empty.
                int rIdx = i / cols;
                int cIdx = i % cols;

                // Shrinks the box so the tag plus the border's 3-dip margin on each side stays
                // within the cell.
                var tagVisual = CreateSingleTagVisual(pageTags[i], config, cellWidth - 8, cellHeight - 6);

                var border = new Border
                {
                    Margin = new Thickness(3),
                    BorderBrush = Brushes.LightGray,
                    BorderThickness = new Thickness(0.5),
                    CornerRadius = new CornerRadius(3),
                    Child = tagVisual
                };

                Grid.SetRow(border, rIdx);
                Grid.SetColumn(border, cIdx);
                gridPanel.Children.Add(border);
            }

            var container = new BlockUIContainer(gridPanel);
            // Each grid after the first starts a new page, so every sheet is one grid.
            if (page > 0)
            {
                container.BreakPageBefore = true;
            }
            doc.Blocks.Add(container);
        }

        return doc;
    }

    // ──────────── CORE SINGLE TAG VISUAL RENDERER ────────────
    public static FrameworkElement CreateSingleTagVisual(ProductTag tag, TagPrintConfig config, double width, double height)
    {
        var mainBorder = new Border
        {
            Width = width,
            Height = height,
            Background = Brushes.White,
            Padding = new Thickness(3)
        };

        var grid = new Grid();
        // A 1.1 : 1.3 star ratio gives the left column about 46% of the width.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.3, GridUnitType.Star) });

        // Side A: Jewellery details & dynamic weight
        var leftStack = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 4, 0)
        };

        // The shop name is printed only when it is enabled and not blank. It is upper-cased and
        // trimmed with an ellipsis if too long.
        if (config.ShowShopName && !string.IsNullOrWhiteSpace(config.ShopName))
        {
            leftStack.Children.Add(new TextBlock
            {
                Text = config.ShopName.ToUpperInvariant(),
                FontWeight = FontWeights.Bold,
                FontSize = 7.5,
                Foreground = Brushes.Black,
                TextTrimming = TextTrimming.CharacterEllipsis
            });
        }

        string metalPurityStr = $"{tag.ItemType} {PurityHelper.GetDisplayName(tag.Purity)}";
        leftStack.Children.Add(new TextBlock
        {
            Text = metalPurityStr,
            FontWeight = FontWeights.SemiBold,
            FontSize = 7,
            Foreground = Brushes.Black,
            TextTrimming = TextTrimming.CharacterEllipsis
        });

        string wtStr = $"GW: {tag.GrossWeight:N3}g";
        // With ShowNetWeight on, a different positive net weight is printed: GW 10.250 and NW
        // 9.800 give "GW: 10.250g NW: 9.800g". A zero net weight, or one within 0.001 g of gross,
        // prints gross as NW instead.
        if (config.ShowNetWeight && tag.NetWeight > 0 && Math.Abs(tag.NetWeight - tag.GrossWeight) > 0.001m)
        {
            wtStr += $" NW: {tag.NetWeight:N3}g";
        }
        else if (config.ShowNetWeight)
        {
            wtStr += $" NW: {tag.GrossWeight:N3}g"; // enforce printing requirement
        }

        leftStack.Children.Add(new TextBlock
        {
            Text = wtStr,
            FontSize = 6.5,
            FontWeight = FontWeights.Bold,
            Foreground = Brushes.Black
        });

        var metaStrings = new List<string>();
        // HUID depends on the config flag, but size prints whenever it is not blank. The line is
        // left out when neither is present.
        if (config.ShowHuid && !string.IsNullOrWhiteSpace(tag.Huid))
            metaStrings.Add($"HUID:{tag.Huid}");
        if (!string.IsNullOrWhiteSpace(tag.Size))
            metaStrings.Add($"Sz:{tag.Size}");

        if (metaStrings.Count > 0)
        {
            leftStack.Children.Add(new TextBlock
            {
                Text = string.Join(" ", metaStrings),
                FontSize = 6,
                Foreground = Brushes.DarkSlateGray
            });
        }

        Grid.SetColumn(leftStack, 0);
        grid.Children.Add(leftStack);

        // Side B: Barcode + Tag Number
        var rightStack = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center
        };

        // A blank barcode falls back to the tag number as the encoded text.
        string code = string.IsNullOrWhiteSpace(tag.Barcode) ? tag.TagNumber : tag.Barcode;

        if (config.BarcodeFormat.Equals("QRCode", StringComparison.OrdinalIgnoreCase))
        {
            // The bitmap is rendered at 1.5 × the box height in pixels and then shown within a
            // square of height − 12. For example, a height of 80 gives a 120-pixel bitmap shown at
            // no more than 68 dips.
            var qrBitmap = BarcodeImageRenderer.GenerateQrBitmap(code, (int)(height * 1.5));
            var imgControl = new Image
            {
                Source = qrBitmap,
                MaxHeight = height - 12,
                MaxWidth = height - 12,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            rightStack.Children.Add(imgControl);
        }
        else
        {
            // The Code128 bitmap is rendered at 90% of the width and 55% of the height at 96 DPI.
            // It is displayed at 45% of the height, but never under 12 dips, and Uniform stretch
            // keeps its aspect ratio.
            var barcodeBitmap = BarcodeImageRenderer.GenerateCode128Bitmap(code, (int)(width * 0.9), (int)(height * 0.55), 96);
            var imgControl = new Image
            {
                Source = barcodeBitmap,
                Height = Math.Max(12, height * 0.45),
                Stretch = Stretch.Uniform,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            rightStack.Children.Add(imgControl);
        }

        // The tag number is always printed under the code, even when the barcode encodes a
        // different value.
        rightStack.Children.Add(new TextBlock
        {
            Text = tag.TagNumber,
            FontSize = 6.5,
            FontWeight = FontWeights.Bold,
            HorizontalAlignment = HorizontalAlignment.Center,
            Foreground = Brushes.Black
        });

        Grid.SetColumn(rightStack, 1);
        grid.Children.Add(rightStack);

        mainBorder.Child = grid;
        return mainBorder;
    }
}
