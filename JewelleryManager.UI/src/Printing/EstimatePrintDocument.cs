/*
 * Builds printable WPF FlowDocuments for jewellery estimates and sale invoices, and shows a
 * finished document in a modal preview window. Both public builders pick a page size, padding and
 * base font from the config's PaperSize text: Thermal80mm, A5, or A4 for any other value. They
 * then append blocks in a fixed order: shop header, customer and details box, items table, notes
 * and totals box, optional terms, signatures and greeting. The items table gets its columns from
 * BuildItemsTableColumns and its cells from AddHeaderCell and AddDataCell, and all three must
 * follow the same config flags and column order. The font and brushes held in static fields are
 * shared by every document built here.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using JewelleryManager.Domain.Entities;

namespace JewelleryManager.UI.Printing;

/// <summary>
/// The class keeps no per-call state. The only shared members are the read-only font and brushes
/// below, which every document reuses.
/// </summary>
public static class EstimatePrintDocument
{
    /// <summary>
    /// Set on the document root, so every paragraph inherits this font because none sets its own
    /// family.
    /// </summary>
    private static readonly FontFamily DefaultFont = new("Segoe UI");
    /// <summary>
    /// Used for both the shop name and the grand total, so the two most prominent lines print in
    /// the same colour.
    /// </summary>
    private static readonly SolidColorBrush PrimaryGold = new(Color.FromRgb(180, 83, 9)); // Darker golden yellow for professional print
    /// <summary>
    /// Shared by the info, items and summary tables, so every ruled line prints in one tone.
    /// </summary>
    private static readonly SolidColorBrush BorderColor = new(Color.FromRgb(203, 213, 225)); // Light slate gray/blue borders
    /// <summary>
    /// Fills only the items header row. Data rows stay on the document's white background.
    /// </summary>
    private static readonly SolidColorBrush HeaderBg = new(Color.FromRgb(241, 245, 249)); // Slate background headers

    /// <summary>
    /// Creates a FlowDocument for Thermal POS receipt or A4/A5 document based on configuration.
    /// </summary>
    public static FlowDocument CreateEstimateDocument(
        Estimate estimate,
        IEnumerable<EstimateItem> items,
        string shopName = "My Jewellery Shop",
        string shopAddress = "Main Road, City",
        string shopMobile = "",
        string shopGstin = "",
        PrintTemplateConfig? config = null)
    {
        // A null config falls back to a default-constructed one, so the layout then follows
        // PrintTemplateConfig's defaults. PaperSize must be non-null because Equals is called on
        // it.
        config ??= new PrintTemplateConfig();

        // Determine document dimensions based on paper size
        bool isThermal = config.PaperSize.Equals("Thermal80mm", StringComparison.OrdinalIgnoreCase);
        // Matching ignores case, so "a5" selects A5. Any other value, including a misspelling,
        // falls through to the A4 branch.
        bool isA5 = config.PaperSize.Equals("A5", StringComparison.OrdinalIgnoreCase);

        // Sizes are WPF device-independent units, 96 to the inch, so millimetres convert as mm /
        // 25.4 * 96.
        double pageWidth;
        double pageHeight;
        Thickness pagePadding;

        if (isThermal)
        {
            pageWidth = 300; // 80mm paper printable width at 96 DPI
            // NaN leaves the page height unset, so the receipt isn't cut into fixed-height pages
            // and grows with its content.
            pageHeight = double.NaN; // Continuous scroll
            pagePadding = new Thickness(12, 10, 12, 10);
        }
        else if (isA5)
        {
            // 148 / 25.4 * 96 = 559.4, rounded down to 559. The 794 height is the same 210 mm that
            // sets the A4 width.
            pageWidth = 559;  // A5 148mm width
            pageHeight = 794; // A5 210mm height
            pagePadding = new Thickness(24, 20, 24, 20);
        }
        else
        {
            pageWidth = 794;  // A4 210mm width
            // 297 / 25.4 * 96 = 1122.5, rounded up to 1123.
            pageHeight = 1123; // A4 297mm height
            pagePadding = new Thickness(40, 36, 40, 36);
        }

        // Worked values: Thermal 300 - 24 = 276, A5 559 - 48 = 511, A4 794 - 80 = 714. Every table
        // column width below derives from this figure.
        double printableWidth = pageWidth - (pagePadding.Left + pagePadding.Right);
        // This base size applies only to text that sets no size of its own. Item cells and several
        // notes runs use fixed sizes that ignore the paper size.
        double fontSize = isThermal ? 8.5 : (isA5 ? 9.5 : 11);

        // An infinite ColumnWidth keeps the flow document in one column, so a viewer doesn't split
        // a wide page into several text columns.
        var document = new FlowDocument
        {
            PageWidth = pageWidth,
            PageHeight = pageHeight,
            PagePadding = pagePadding,
            ColumnWidth = double.PositiveInfinity,
            FontFamily = DefaultFont,
            FontSize = fontSize,
            Background = Brushes.White,
            Foreground = Brushes.Black
        };

        // 1. Shop Header
        var headerSection = new Section();
        
        var shopNamePara = new Paragraph
        {
            TextAlignment = TextAlignment.Center,
            Margin = new Thickness(0, 0, 0, 3)
        };
        // The shop name scales 14 / 17 / 22 for Thermal / A5 / A4. The same nested ternary pattern
        // sets most paper-dependent sizes below.
        shopNamePara.Inlines.Add(new Bold(new Run(shopName)) 
        { 
            FontSize = isThermal ? 14 : (isA5 ? 17 : 22), 
            Foreground = PrimaryGold 
        });
        headerSection.Blocks.Add(shopNamePara);

        // Professional Shop Tagline
        if (!string.IsNullOrWhiteSpace(config.HeaderTagline))
        {
            // Added only for a non-blank tagline, so an unset tagline leaves no empty gap under
            // the shop name.
            var taglinePara = new Paragraph
            {
                TextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 4),
                FontSize = isThermal ? 7.5 : (isA5 ? 8.5 : 9.5),
                Foreground = Brushes.DarkGoldenrod
            };
            taglinePara.Inlines.Add(new Italic(new Run(config.HeaderTagline)));
            headerSection.Blocks.Add(taglinePara);
        }

        // This paragraph is added even when all three runs below are skipped, so its 8-unit bottom
        // margin still separates the header from the title.
        var addressPara = new Paragraph
        {
            TextAlignment = TextAlignment.Center,
            Margin = new Thickness(0, 0, 0, 8),
            FontSize = isThermal ? 7.5 : (isA5 ? 8.5 : 10),
            Foreground = Brushes.DimGray
        };

        // Address and phone share the ShowContact flag. Each run carries its own trailing bullet
        // so the next run continues the same centred line.
        if (config.ShowContact && !string.IsNullOrWhiteSpace(shopAddress))
        {
            addressPara.Inlines.Add(new Run($"{shopAddress}  •  "));
        }
        if (config.ShowContact && !string.IsNullOrWhiteSpace(shopMobile))
        {
            addressPara.Inlines.Add(new Run($"Ph: {shopMobile}  •  "));
        }
        // GSTIN has its own ShowGstin flag, independent of ShowContact.
        if (config.ShowGstin && !string.IsNullOrWhiteSpace(shopGstin))
        {
            addressPara.Inlines.Add(new Run($"GSTIN: {shopGstin}"));
        }
        
        headerSection.Blocks.Add(addressPara);

        // Estimate Title
        var titlePara = new Paragraph
        {
            TextAlignment = TextAlignment.Center,
            Margin = new Thickness(0, 0, 0, 10)
        };
        // This fixed title is the main visible difference between the estimate header and the
        // invoice header.
        titlePara.Inlines.Add(new Bold(new Run("ESTIMATE / QUOTATION")) 
        { 
            FontSize = isThermal ? 10 : (isA5 ? 11 : 13), 
            Foreground = Brushes.DarkSlateGray 
        });
        headerSection.Blocks.Add(titlePara);

        // The whole header is appended as one Section, so its paragraphs stay together and come
        // first in the document.
        document.Blocks.Add(headerSection);

        // 2. Customer & Estimate Info Box
        var infoTable = new Table
        {
            Margin = new Thickness(0, 0, 0, 12),
            CellSpacing = 0
        };
        // This is a 55/45 split of the printable width: 392.7 and 321.3 on A4, 151.8 and 124.2 on
        // Thermal. The summary table uses the same split so the two boxes line up.
        infoTable.Columns.Add(new TableColumn { Width = new GridLength(printableWidth * 0.55) }); // Customer info
        infoTable.Columns.Add(new TableColumn { Width = new GridLength(printableWidth * 0.45) }); // Estimate info

        var infoGroup = new TableRowGroup();
        var infoRow = new TableRow();

        // Customer column
        var custPara = new Paragraph
        {
            Margin = new Thickness(6, 4, 6, 4),
            LineHeight = isThermal ? 13 : 16
        };
        custPara.Inlines.Add(new Bold(new Run("Customer: ")) { Foreground = Brushes.DarkSlateGray });
        // A blank or whitespace-only customer name prints the walk-in label instead of an empty
        // field.
        custPara.Inlines.Add(new Run(string.IsNullOrWhiteSpace(estimate.CustomerName) ? "Cash / Walk-in Customer" : estimate.CustomerName));
        custPara.Inlines.Add(new LineBreak());
        custPara.Inlines.Add(new Bold(new Run("Date: ")) { Foreground = Brushes.DarkSlateGray });
        // The "dd MMM yyyy" format takes its month abbreviation from the current culture.
        custPara.Inlines.Add(new Run($"{estimate.Date:dd MMM yyyy}"));

        var estimateDetailsPara = new Paragraph
        {
            TextAlignment = TextAlignment.Right,
            Margin = new Thickness(6, 4, 6, 4),
            LineHeight = isThermal ? 13 : 16
        };
        estimateDetailsPara.Inlines.Add(new Bold(new Run("Estimate No: ")) { Foreground = Brushes.DarkSlateGray });
        estimateDetailsPara.Inlines.Add(new Bold(new Run(estimate.EstimateNumber)));
        // The rates line and its LineBreak are added together, so the right cell holds one line
        // when rates are hidden and two when they are shown.
        if (config.ShowMetalRates)
        {
            estimateDetailsPara.Inlines.Add(new LineBreak());
            // N0 rounds each rate to a whole number with culture group separators. The smaller
            // font keeps this line below the estimate number in weight.
            estimateDetailsPara.Inlines.Add(new Run($"Gold (22K): ₹{estimate.GoldRate:N0} | Silver: ₹{estimate.SilverRate:N0}") 
            { 
                Foreground = Brushes.DimGray, 
                FontSize = isThermal ? 7 : 9 
            });
        }

        // The left cell draws all four edges.
        infoRow.Cells.Add(new TableCell(custPara)
        {
            BorderBrush = BorderColor,
            BorderThickness = new Thickness(1),
            Background = new SolidColorBrush(Color.FromRgb(248, 250, 252))
        });

        // The right cell omits its left edge because the left cell's right edge already draws that
        // line, which avoids a doubled rule.
        infoRow.Cells.Add(new TableCell(estimateDetailsPara)
        {
            BorderBrush = BorderColor,
            BorderThickness = new Thickness(0, 1, 1, 1),
            Background = new SolidColorBrush(Color.FromRgb(248, 250, 252))
        });

        infoGroup.Rows.Add(infoRow);
        infoTable.RowGroups.Add(infoGroup);
        document.Blocks.Add(infoTable);

        // 3. Items Table
        var itemsTable = new Table
        {
            CellSpacing = 0,
            Margin = new Thickness(0, 0, 0, 14)
        };

        // Columns are added here, one per header cell below, in the same order and under the same
        // flags. Changing a flag check in one place without the others shifts cells under the
        // wrong widths.
        BuildItemsTableColumns(itemsTable, config, printableWidth);

        // Header row for items
        var itemsHeaderGroup = new TableRowGroup();
        var headersRow = new TableRow
        {
            Background = HeaderBg
        };
        // The header order is fixed: #, description, gross, net, rate, then the optional columns,
        // then the total last.
        AddHeaderCell(headersRow, "#");
        AddHeaderCell(headersRow, "Item & Description");
        AddHeaderCell(headersRow, "Gross");
        AddHeaderCell(headersRow, "Net");
        AddHeaderCell(headersRow, "Rate");
        // Each optional header has a matching column from BuildItemsTableColumns and a matching
        // data cell in the loop below.
        if (config.ShowWastage) AddHeaderCell(headersRow, "Wast%");
        if (config.ShowMakingCharges) AddHeaderCell(headersRow, "MC(₹)");
        if (config.ShowGstColumn) AddHeaderCell(headersRow, "GST(₹)");
        AddHeaderCell(headersRow, "Total(₹)");
        itemsHeaderGroup.Rows.Add(headersRow);
        itemsTable.RowGroups.Add(itemsHeaderGroup);

        // Items data rows
        var itemsRowGroup = new TableRowGroup();
        // Serial numbers start at 1 and count items in enumeration order.
        int sno = 1;
        // Items are enumerated once. An empty sequence leaves the table with only its header row.
        foreach (var item in items)
        {
            var dataRow = new TableRow();
            // The description wins when set, then purity when ShowPurity is on, then the bare
            // type. For example, a blank description with ShowPurity on gives "Ring (22K)" for
            // type Ring and purity 22K.
            string itemDesc = !string.IsNullOrWhiteSpace(item.Description) 
                ? $"{item.JewelleryType} ({item.Description})" 
                : (config.ShowPurity ? $"{item.JewelleryType} ({item.Purity})" : $"{item.JewelleryType ?? ""}");

            AddDataCell(dataRow, sno.ToString());
            AddDataCell(dataRow, itemDesc);
            // N3 always prints three decimals, so a weight of 12.5 appears as 12.500.
            AddDataCell(dataRow, $"{item.GrossWeight:N3}");
            AddDataCell(dataRow, $"{item.NetWeight:N3}");
            AddDataCell(dataRow, $"₹{item.MetalRate:N0}");
            if (config.ShowWastage) AddDataCell(dataRow, $"{item.WastagePercent:N1}%");
            // Making charge and GST round to whole rupees with N0, while the total below keeps two
            // decimals.
            if (config.ShowMakingCharges) AddDataCell(dataRow, $"₹{item.MakingChargeAmount:N0}");
            if (config.ShowGstColumn) AddDataCell(dataRow, $"₹{item.GstAmount:N0}");
            // Only the total cell is bold, so each row's final amount stands out.
            AddDataCell(dataRow, $"₹{item.FinalAmount:N2}", bold: true);
            
            itemsRowGroup.Rows.Add(dataRow);
            sno++;
        }
        itemsTable.RowGroups.Add(itemsRowGroup);
        document.Blocks.Add(itemsTable);

        // 4. Summary & Notes
        var summaryTable = new Table
        {
            Margin = new Thickness(0, 0, 0, 14),
            CellSpacing = 0
        };
        // This uses the same 55/45 split as the info box, with notes on the left and amounts on
        // the right.
        summaryTable.Columns.Add(new TableColumn { Width = new GridLength(printableWidth * 0.55) }); // Notes
        summaryTable.Columns.Add(new TableColumn { Width = new GridLength(printableWidth * 0.45) }); // Amounts

        var summaryGroup = new TableRowGroup();
        var summaryRow = new TableRow();

        // Amount in words & Notes column
        var notesPara = new Paragraph
        {
            Margin = new Thickness(8, 6, 8, 6),
            LineHeight = 15
        };

        // The words come from NumberToWords.ConvertToIndianCurrencyWords on GrandTotal, the same
        // value the grand total line prints.
        if (config.ShowAmountInWords)
        {
            notesPara.Inlines.Add(new Bold(new Run("Amount in Words:\n")) { FontSize = 9.5, Foreground = Brushes.DimGray });
            notesPara.Inlines.Add(new Italic(new Run(NumberToWords.ConvertToIndianCurrencyWords(estimate.GrandTotal))) { FontSize = 10.5, FontWeight = FontWeights.SemiBold });
            notesPara.Inlines.Add(new LineBreak());
        }

        // The section appears when either a bank name or a UPI id is set. UPI is printed on the
        // IFSC line, or on its own line when no IFSC is set.
        if (config.ShowBankDetails && (!string.IsNullOrWhiteSpace(config.BankName) || !string.IsNullOrWhiteSpace(config.BankUpi)))
        {
            // The leading LineBreak separates this block from the amount-in-words block when both
            // are present.
            notesPara.Inlines.Add(new LineBreak());
            notesPara.Inlines.Add(new Bold(new Run("Payment / Bank Details:\n")) { FontSize = 9.5, Foreground = Brushes.DimGray });
            if (!string.IsNullOrWhiteSpace(config.BankName))
            {
                notesPara.Inlines.Add(new Run($"Bank: {config.BankName}  •  A/C: {config.BankAccountNo}\n") { FontSize = 9.5 });
            }
            if (!string.IsNullOrWhiteSpace(config.BankIfsc))
            {
                notesPara.Inlines.Add(new Run($"IFSC: {config.BankIfsc}  •  UPI: {config.BankUpi}\n") { FontSize = 9.5 });
            }
            else if (!string.IsNullOrWhiteSpace(config.BankUpi))
            {
                notesPara.Inlines.Add(new Run($"UPI: {config.BankUpi}\n") { FontSize = 9.5 });
            }
        }

        // Remarks are added only when the estimate has non-blank notes. With words, bank details
        // and remarks all off, this cell is empty but still bordered.
        if (!string.IsNullOrWhiteSpace(estimate.Notes))
        {
            notesPara.Inlines.Add(new LineBreak());
            notesPara.Inlines.Add(new Bold(new Run("Remarks:\n")) { FontSize = 9.5, Foreground = Brushes.DimGray });
            notesPara.Inlines.Add(new Run(estimate.Notes) { FontSize = 9.5 });
        }

        // The notes cell draws all four edges. The totals cell then omits its left edge, as in the
        // info box.
        summaryRow.Cells.Add(new TableCell(notesPara)
        {
            BorderBrush = BorderColor,
            BorderThickness = new Thickness(1),
            Background = new SolidColorBrush(Color.FromRgb(248, 250, 252))
        });

        // Totals column
        var totalsPara = new Paragraph
        {
            Margin = new Thickness(8, 6, 8, 6),
            TextAlignment = TextAlignment.Right,
            LineHeight = 17
        };

        // Each totals line ends in "\n" so that the next run starts a new line in this
        // right-aligned paragraph.
        totalsPara.Inlines.Add(new Run($"Total Metal Value: ₹{estimate.TotalMetalValue:N2}\n"));
        // The wastage and making-charge totals follow the same flags as their item columns, so
        // hiding a column also hides its total.
        if (config.ShowWastage) totalsPara.Inlines.Add(new Run($"Total Wastage Value: ₹{estimate.TotalWastageValue:N2}\n"));
        if (config.ShowMakingCharges) totalsPara.Inlines.Add(new Run($"Total Making Charges: ₹{estimate.TotalMakingCharge:N2}\n"));
        // Stone charges and discount print only when positive. A zero or negative value is
        // skipped.
        if (estimate.TotalStoneCharge > 0) totalsPara.Inlines.Add(new Run($"Stone Charges: ₹{estimate.TotalStoneCharge:N2}\n"));
        // The discount prints with a leading minus in crimson, and the stored value itself stays
        // positive.
        if (estimate.TotalDiscount > 0) totalsPara.Inlines.Add(new Run($"Discount: -₹{estimate.TotalDiscount:N2}\n") { Foreground = Brushes.Crimson });
        
        // "3%" is fixed label text. The amount is TotalGst as stored on the estimate and is not
        // computed here.
        totalsPara.Inlines.Add(new Run($"GST (3%): ₹{estimate.TotalGst:N2}\n"));
        // The grand total carries no trailing "\n" because it is the last line of the paragraph.
        totalsPara.Inlines.Add(new Bold(new Run($"Grand Total: ₹{estimate.GrandTotal:N2}")) 
        { 
            FontSize = isThermal ? 12 : 14, 
            Foreground = PrimaryGold 
        });

        summaryRow.Cells.Add(new TableCell(totalsPara)
        {
            BorderBrush = BorderColor,
            BorderThickness = new Thickness(0, 1, 1, 1),
            Background = new SolidColorBrush(Color.FromRgb(248, 250, 252))
        });

        summaryGroup.Rows.Add(summaryRow);
        summaryTable.RowGroups.Add(summaryGroup);
        document.Blocks.Add(summaryTable);

        // 5. Terms and Conditions
        if (!string.IsNullOrWhiteSpace(config.TermsAndConditions))
        {
            // Terms print only when set. Their paragraph sits outside any table, so it spans the
            // full printable width.
            var termsPara = new Paragraph
            {
                Margin = new Thickness(0, 4, 0, 8),
                FontSize = isThermal ? 7 : 8.5,
                Foreground = Brushes.DimGray
            };
            termsPara.Inlines.Add(new Bold(new Run("Terms & Conditions:\n")));
            termsPara.Inlines.Add(new Run(config.TermsAndConditions));
            document.Blocks.Add(termsPara);
        }

        // 6. Signatures
        if (config.ShowSignatures)
        {
            // The 16-unit top margin separates the signature row from the summary box or the terms
            // above it.
            var signTable = new Table
            {
                Margin = new Thickness(0, 16, 0, 0),
                CellSpacing = 0
            };
            // The two halves are equal: 357 each on A4 and 138 each on Thermal.
            signTable.Columns.Add(new TableColumn { Width = new GridLength(printableWidth * 0.5) });
            signTable.Columns.Add(new TableColumn { Width = new GridLength(printableWidth * 0.5) });

            var signGroup = new TableRowGroup();
            var signRow = new TableRow();
            
            // The signature cells have no borders, unlike the other tables.
            var customerSignPara = new Paragraph(new Run("Customer Signature"))
            {
                TextAlignment = TextAlignment.Left,
                FontSize = 9.5,
                Foreground = Brushes.Gray
            };

            // The three newlines leave blank lines between the "For" line and the signatory label,
            // making room for a handwritten signature.
            var signatoryPara = new Paragraph(new Run("For " + shopName + "\n\n\nAuthorized Signatory"))
            {
                TextAlignment = TextAlignment.Center,
                FontSize = 9.5,
                Foreground = Brushes.Gray
            };

            signRow.Cells.Add(new TableCell(customerSignPara));
            signRow.Cells.Add(new TableCell(signatoryPara));
            signGroup.Rows.Add(signRow);
            signTable.RowGroups.Add(signGroup);
            document.Blocks.Add(signTable);
        }

        // Footer Greeting
        if (!string.IsNullOrWhiteSpace(config.FooterGreeting))
        {
            // The greeting is centred with a 12-unit top gap and is always the last block when
            // present.
            var greetingsPara = new Paragraph(new Run(config.FooterGreeting))
            {
                TextAlignment = TextAlignment.Center,
                FontSize = isThermal ? 7.5 : 9,
                Foreground = Brushes.DimGray,
                Margin = new Thickness(0, 12, 0, 0)
            };
            document.Blocks.Add(greetingsPara);
        }

        // The document is only built and returned here. Nothing is printed or shown until the
        // caller passes it on, for example to ShowPrintPreview.
        return document;
    }

    /// <summary>
    /// Creates a FlowDocument for Sale Invoice.
    /// </summary>
    public static FlowDocument CreateSaleDocument(
        Sale sale,
        IEnumerable<SaleItem> items,
        string shopName = "My Jewellery Shop",
        string shopAddress = "Main Road, City",
        string shopMobile = "",
        string shopGstin = "",
        PrintTemplateConfig? config = null)
    {
        // A null config gets the same default fallback as in the estimate builder, and the same
        // non-null PaperSize requirement applies.
        config ??= new PrintTemplateConfig();
        
        bool isThermal = config.PaperSize.Equals("Thermal80mm", StringComparison.OrdinalIgnoreCase);
        bool isA5 = config.PaperSize.Equals("A5", StringComparison.OrdinalIgnoreCase);

        // These are the same sizes as the estimate builder, written as ternaries. A change to
        // either set must be mirrored here and in BuildItemsTableColumns, which works out the
        // paper size from config.PaperSize on its own.
        double pageWidth = isThermal ? 300 : (isA5 ? 559 : 794);
        double pageHeight = isThermal ? double.NaN : (isA5 ? 794 : 1123);
        Thickness pagePadding = isThermal ? new Thickness(12, 10, 12, 10) : (isA5 ? new Thickness(24, 20, 24, 20) : new Thickness(40, 36, 40, 36));
        // This gives the same results as before: 276 for Thermal, 511 for A5 and 714 for A4.
        double printableWidth = pageWidth - (pagePadding.Left + pagePadding.Right);
        double fontSize = isThermal ? 8.5 : (isA5 ? 9.5 : 11);

        var document = new FlowDocument
        {
            PageWidth = pageWidth,
            PageHeight = pageHeight,
            PagePadding = pagePadding,
            ColumnWidth = double.PositiveInfinity,
            FontFamily = DefaultFont,
            FontSize = fontSize,
            Background = Brushes.White,
            Foreground = Brushes.Black
        };

        // 1. Shop Header
        var headerSection = new Section();
        
        var shopNamePara = new Paragraph
        {
            TextAlignment = TextAlignment.Center,
            Margin = new Thickness(0, 0, 0, 3)
        };
        shopNamePara.Inlines.Add(new Bold(new Run(shopName)) 
        { 
            FontSize = isThermal ? 14 : (isA5 ? 17 : 22), 
            Foreground = PrimaryGold 
        });
        headerSection.Blocks.Add(shopNamePara);

        // The header block matches the estimate's step for step, and only the title text differs.
        if (!string.IsNullOrWhiteSpace(config.HeaderTagline))
        {
            var taglinePara = new Paragraph
            {
                TextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 4),
                FontSize = isThermal ? 7.5 : (isA5 ? 8.5 : 9.5),
                Foreground = Brushes.DarkGoldenrod
            };
            taglinePara.Inlines.Add(new Italic(new Run(config.HeaderTagline)));
            headerSection.Blocks.Add(taglinePara);
        }

        var addressPara = new Paragraph
        {
            TextAlignment = TextAlignment.Center,
            Margin = new Thickness(0, 0, 0, 8),
            FontSize = isThermal ? 7.5 : (isA5 ? 8.5 : 10),
            Foreground = Brushes.DimGray
        };

        if (config.ShowContact && !string.IsNullOrWhiteSpace(shopAddress))
        {
            addressPara.Inlines.Add(new Run($"{shopAddress}  •  "));
        }
        if (config.ShowContact && !string.IsNullOrWhiteSpace(shopMobile))
        {
            addressPara.Inlines.Add(new Run($"Ph: {shopMobile}  •  "));
        }
        if (config.ShowGstin && !string.IsNullOrWhiteSpace(shopGstin))
        {
            addressPara.Inlines.Add(new Run($"GSTIN: {shopGstin}"));
        }
        
        headerSection.Blocks.Add(addressPara);

        // Bill Title
        var titlePara = new Paragraph
        {
            TextAlignment = TextAlignment.Center,
            Margin = new Thickness(0, 0, 0, 10)
        };
        // This fixed title marks the document as an invoice rather than an estimate.
        titlePara.Inlines.Add(new Bold(new Run("TAX INVOICE / BILL OF SUPPLY")) 
        { 
            FontSize = isThermal ? 10 : (isA5 ? 11 : 13), 
            Foreground = Brushes.DarkSlateGray 
        });
        headerSection.Blocks.Add(titlePara);
        document.Blocks.Add(headerSection);

        // 2. Customer & Bill Info Box
        var infoTable = new Table
        {
            Margin = new Thickness(0, 0, 0, 12),
            CellSpacing = 0
        };
        infoTable.Columns.Add(new TableColumn { Width = new GridLength(printableWidth * 0.55) });
        infoTable.Columns.Add(new TableColumn { Width = new GridLength(printableWidth * 0.45) });

        var infoGroup = new TableRowGroup();
        var infoRow = new TableRow();

        var custPara = new Paragraph
        {
            Margin = new Thickness(6, 4, 6, 4),
            LineHeight = isThermal ? 13 : 16
        };
        custPara.Inlines.Add(new Bold(new Run("Billed To: ")) { Foreground = Brushes.DarkSlateGray });
        // A blank name falls back to "Cash Customer", a shorter label than the estimate's walk-in
        // text.
        custPara.Inlines.Add(new Run(string.IsNullOrWhiteSpace(sale.CustomerName) ? "Cash Customer" : sale.CustomerName));
        custPara.Inlines.Add(new LineBreak());
        custPara.Inlines.Add(new Bold(new Run("Invoice Date: ")) { Foreground = Brushes.DarkSlateGray });
        custPara.Inlines.Add(new Run($"{sale.Date:dd MMM yyyy}"));

        var saleDetailsPara = new Paragraph
        {
            TextAlignment = TextAlignment.Right,
            Margin = new Thickness(6, 4, 6, 4),
            LineHeight = isThermal ? 13 : 16
        };
        saleDetailsPara.Inlines.Add(new Bold(new Run("Invoice No: ")) { Foreground = Brushes.DarkSlateGray });
        saleDetailsPara.Inlines.Add(new Bold(new Run(sale.SaleNumber)));
        saleDetailsPara.Inlines.Add(new LineBreak());
        // Status is printed in its default string form. Unlike the estimate's metal rates, this
        // second line has no config flag.
        saleDetailsPara.Inlines.Add(new Run($"Status: {sale.Status}"));

        infoRow.Cells.Add(new TableCell(custPara)
        {
            BorderBrush = BorderColor,
            BorderThickness = new Thickness(1),
            Background = new SolidColorBrush(Color.FromRgb(248, 250, 252))
        });

        infoRow.Cells.Add(new TableCell(saleDetailsPara)
        {
            BorderBrush = BorderColor,
            BorderThickness = new Thickness(0, 1, 1, 1),
            Background = new SolidColorBrush(Color.FromRgb(248, 250, 252))
        });

        infoGroup.Rows.Add(infoRow);
        infoTable.RowGroups.Add(infoGroup);
        document.Blocks.Add(infoTable);

        // 3. Items Table
        var itemsTable = new Table
        {
            CellSpacing = 0,
            Margin = new Thickness(0, 0, 0, 14)
        };

        // The same column, header and cell coupling as in the estimate applies: flags and order
        // must agree across all three.
        BuildItemsTableColumns(itemsTable, config, printableWidth);

        var itemsHeaderGroup = new TableRowGroup();
        var headersRow = new TableRow
        {
            Background = HeaderBg
        };
        AddHeaderCell(headersRow, "#");
        AddHeaderCell(headersRow, "Item & Description");
        AddHeaderCell(headersRow, "Gross");
        AddHeaderCell(headersRow, "Net");
        AddHeaderCell(headersRow, "Rate");
        if (config.ShowWastage) AddHeaderCell(headersRow, "Wast%");
        if (config.ShowMakingCharges) AddHeaderCell(headersRow, "MC(₹)");
        if (config.ShowGstColumn) AddHeaderCell(headersRow, "GST(₹)");
        AddHeaderCell(headersRow, "Total(₹)");
        itemsHeaderGroup.Rows.Add(headersRow);
        itemsTable.RowGroups.Add(itemsHeaderGroup);

        var itemsRowGroup = new TableRowGroup();
        int sno = 1;
        foreach (var item in items)
        {
            var dataRow = new TableRow();
            // The description uses the same three-way rule as the estimate items: description,
            // then purity when ShowPurity is on, then the bare type.
            string itemDesc = !string.IsNullOrWhiteSpace(item.Description) 
                ? $"{item.JewelleryType} ({item.Description})" 
                : (config.ShowPurity ? $"{item.JewelleryType} ({item.Purity})" : $"{item.JewelleryType ?? ""}");

            AddDataCell(dataRow, sno.ToString());
            AddDataCell(dataRow, itemDesc);
            AddDataCell(dataRow, $"{item.GrossWeight:N3}");
            AddDataCell(dataRow, $"{item.NetWeight:N3}");
            AddDataCell(dataRow, $"₹{item.MetalRate:N0}");
            if (config.ShowWastage) AddDataCell(dataRow, $"{item.WastagePercent:N1}%");
            if (config.ShowMakingCharges) AddDataCell(dataRow, $"₹{item.MakingChargeAmount:N0}");
            if (config.ShowGstColumn) AddDataCell(dataRow, $"₹{item.GstAmount:N0}");
            AddDataCell(dataRow, $"₹{item.FinalAmount:N2}", bold: true);
            
            itemsRowGroup.Rows.Add(dataRow);
            sno++;
        }
        itemsTable.RowGroups.Add(itemsRowGroup);
        document.Blocks.Add(itemsTable);

        // 4. Summary
        var summaryTable = new Table
        {
            Margin = new Thickness(0, 0, 0, 14),
            CellSpacing = 0
        };
        summaryTable.Columns.Add(new TableColumn { Width = new GridLength(printableWidth * 0.55) });
        summaryTable.Columns.Add(new TableColumn { Width = new GridLength(printableWidth * 0.45) });

        var summaryGroup = new TableRowGroup();
        var summaryRow = new TableRow();

        var notesPara = new Paragraph
        {
            Margin = new Thickness(8, 6, 8, 6),
            LineHeight = 15
        };

        if (config.ShowAmountInWords)
        {
            notesPara.Inlines.Add(new Bold(new Run("Amount in Words:\n")) { FontSize = 9.5, Foreground = Brushes.DimGray });
            // GrandTotal here is the net invoice amount printed below, so the words follow the
            // figure after adjustments.
            notesPara.Inlines.Add(new Italic(new Run(NumberToWords.ConvertToIndianCurrencyWords(sale.GrandTotal))) { FontSize = 10.5, FontWeight = FontWeights.SemiBold });
            notesPara.Inlines.Add(new LineBreak());
        }

        // The bank section follows the same rule as the estimate: it prints when a bank name or a
        // UPI id is set.
        if (config.ShowBankDetails && (!string.IsNullOrWhiteSpace(config.BankName) || !string.IsNullOrWhiteSpace(config.BankUpi)))
        {
            notesPara.Inlines.Add(new LineBreak());
            notesPara.Inlines.Add(new Bold(new Run("Payment / Bank Details:\n")) { FontSize = 9.5, Foreground = Brushes.DimGray });
            if (!string.IsNullOrWhiteSpace(config.BankName))
            {
                notesPara.Inlines.Add(new Run($"Bank: {config.BankName}  •  A/C: {config.BankAccountNo}\n") { FontSize = 9.5 });
            }
            if (!string.IsNullOrWhiteSpace(config.BankIfsc))
            {
                notesPara.Inlines.Add(new Run($"IFSC: {config.BankIfsc}  •  UPI: {config.BankUpi}\n") { FontSize = 9.5 });
            }
            else if (!string.IsNullOrWhiteSpace(config.BankUpi))
            {
                notesPara.Inlines.Add(new Run($"UPI: {config.BankUpi}\n") { FontSize = 9.5 });
            }
        }

        // The text is the same as the estimate's remarks block, but labelled "Notes".
        if (!string.IsNullOrWhiteSpace(sale.Notes))
        {
            notesPara.Inlines.Add(new LineBreak());
            notesPara.Inlines.Add(new Bold(new Run("Notes:\n")) { FontSize = 9.5, Foreground = Brushes.DimGray });
            notesPara.Inlines.Add(new Run(sale.Notes) { FontSize = 9.5 });
        }

        summaryRow.Cells.Add(new TableCell(notesPara)
        {
            BorderBrush = BorderColor,
            BorderThickness = new Thickness(1),
            Background = new SolidColorBrush(Color.FromRgb(248, 250, 252))
        });

        var totalsPara = new Paragraph
        {
            Margin = new Thickness(8, 6, 8, 6),
            TextAlignment = TextAlignment.Right,
            LineHeight = 17
        };

        // TotalAmount is the bill before any old-metal or scheme deduction.
        totalsPara.Inlines.Add(new Run($"Total Bill Amount: ₹{sale.TotalAmount:N2}\n"));
        // Each deduction prints only when positive, with a minus sign, in its own colour.
        if (sale.OldMetalAdjustment > 0) totalsPara.Inlines.Add(new Run($"Less Old Metal Adjusted: -₹{sale.OldMetalAdjustment:N2}\n") { Foreground = Brushes.DarkGoldenrod });
        if (sale.SchemeRedemption > 0) totalsPara.Inlines.Add(new Run($"Less Scheme Redeemed: -₹{sale.SchemeRedemption:N2}\n") { Foreground = Brushes.DarkMagenta });
        
        // The net line shows sale.GrandTotal as stored. The code doesn't recompute it from
        // TotalAmount and the deductions.
        totalsPara.Inlines.Add(new Bold(new Run($"Net Invoice Amount: ₹{sale.GrandTotal:N2}\n")) { FontSize = 12.5 });
        totalsPara.Inlines.Add(new Run($"Payment Received: ₹{sale.PaymentReceived:N2}\n") { Foreground = Brushes.ForestGreen });
        // Balance is crimson only when above zero. A zero or negative balance prints green, so a
        // fully paid bill showing 0.00 is green.
        totalsPara.Inlines.Add(new Bold(new Run($"Balance Due: ₹{sale.Balance:N2}")) 
        { 
            FontSize = 13.5, 
            Foreground = sale.Balance > 0 ? Brushes.Crimson : Brushes.ForestGreen 
        });

        summaryRow.Cells.Add(new TableCell(totalsPara)
        {
            BorderBrush = BorderColor,
            BorderThickness = new Thickness(0, 1, 1, 1),
            Background = new SolidColorBrush(Color.FromRgb(248, 250, 252))
        });

        summaryGroup.Rows.Add(summaryRow);
        summaryTable.RowGroups.Add(summaryGroup);
        document.Blocks.Add(summaryTable);

        // 5. Terms & Conditions
        if (!string.IsNullOrWhiteSpace(config.TermsAndConditions))
        {
            var termsPara = new Paragraph
            {
                Margin = new Thickness(0, 4, 0, 8),
                FontSize = isThermal ? 7 : 8.5,
                Foreground = Brushes.DimGray
            };
            termsPara.Inlines.Add(new Bold(new Run("Terms & Conditions:\n")));
            termsPara.Inlines.Add(new Run(config.TermsAndConditions));
            document.Blocks.Add(termsPara);
        }

        // 6. Signatures
        if (config.ShowSignatures)
        {
            var signTable = new Table
            {
                Margin = new Thickness(0, 16, 0, 0),
                CellSpacing = 0
            };
            signTable.Columns.Add(new TableColumn { Width = new GridLength(printableWidth * 0.5) });
            signTable.Columns.Add(new TableColumn { Width = new GridLength(printableWidth * 0.5) });

            var signGroup = new TableRowGroup();
            var signRow = new TableRow();
            
            var customerSignPara = new Paragraph(new Run("Customer Signature"))
            {
                TextAlignment = TextAlignment.Left,
                FontSize = 9.5,
                Foreground = Brushes.Gray
            };

            var signatoryPara = new Paragraph(new Run("For " + shopName + "\n\n\nAuthorized Signatory"))
            {
                TextAlignment = TextAlignment.Center,
                FontSize = 9.5,
                Foreground = Brushes.Gray
            };

            signRow.Cells.Add(new TableCell(customerSignPara));
            signRow.Cells.Add(new TableCell(signatoryPara));
            signGroup.Rows.Add(signRow);
            signTable.RowGroups.Add(signGroup);
            document.Blocks.Add(signTable);
        }

        // The closing blocks (terms, signatures, greeting) are the same as the estimate's, apart
        // from the title used earlier.
        if (!string.IsNullOrWhiteSpace(config.FooterGreeting))
        {
            var greetingsPara = new Paragraph(new Run(config.FooterGreeting))
            {
                TextAlignment = TextAlignment.Center,
                FontSize = isThermal ? 7.5 : 9,
                Foreground = Brushes.DimGray,
                Margin = new Thickness(0, 12, 0, 0)
            };
            document.Blocks.Add(greetingsPara);
        }

        // As with the estimate, the document is returned without being shown or printed.
        return document;
    }

    /// <summary>
    /// Helper to allocate consistent column widths in the table grid.
    /// </summary>
    private static void BuildItemsTableColumns(Table table, PrintTemplateConfig config, double printableWidth)
    {
        // Base widths for the # column come from the PaperSize text, checked again here. For
        // example, Thermal gives 20, A5 gives 24 and A4 gives 32.
        double snoWidth = config.PaperSize.Equals("Thermal80mm", StringComparison.OrdinalIgnoreCase) ? 20 : (config.PaperSize.Equals("A5", StringComparison.OrdinalIgnoreCase) ? 24 : 32);
        double grossWidth = config.PaperSize.Equals("Thermal80mm", StringComparison.OrdinalIgnoreCase) ? 38 : (config.PaperSize.Equals("A5", StringComparison.OrdinalIgnoreCase) ? 50 : 66);
        double netWidth = config.PaperSize.Equals("Thermal80mm", StringComparison.OrdinalIgnoreCase) ? 36 : (config.PaperSize.Equals("A5", StringComparison.OrdinalIgnoreCase) ? 48 : 62);
        double rateWidth = config.PaperSize.Equals("Thermal80mm", StringComparison.OrdinalIgnoreCase) ? 42 : (config.PaperSize.Equals("A5", StringComparison.OrdinalIgnoreCase) ? 54 : 72);
        double totalWidth = config.PaperSize.Equals("Thermal80mm", StringComparison.OrdinalIgnoreCase) ? 52 : (config.PaperSize.Equals("A5", StringComparison.OrdinalIgnoreCase) ? 75 : 96);

        // A hidden optional column gets width 0, so fixedWidth counts only the columns that are
        // shown.
        double wastWidth = config.ShowWastage ? (config.PaperSize.Equals("Thermal80mm", StringComparison.OrdinalIgnoreCase) ? 30 : (config.PaperSize.Equals("A5", StringComparison.OrdinalIgnoreCase) ? 42 : 56)) : 0;
        double mcWidth = config.ShowMakingCharges ? (config.PaperSize.Equals("Thermal80mm", StringComparison.OrdinalIgnoreCase) ? 32 : (config.PaperSize.Equals("A5", StringComparison.OrdinalIgnoreCase) ? 46 : 64)) : 0;
        double gstWidth = config.ShowGstColumn ? (config.PaperSize.Equals("Thermal80mm", StringComparison.OrdinalIgnoreCase) ? 32 : (config.PaperSize.Equals("A5", StringComparison.OrdinalIgnoreCase) ? 46 : 64)) : 0;

        // On A4 with every column shown: 32+66+62+72+96 = 328, plus 56+64+64 = 184, makes 512,
        // leaving 714 - 512 = 202 for the description. On A5: 251 + 134 = 385, leaving 126.
        double fixedWidth = snoWidth + grossWidth + netWidth + rateWidth + wastWidth + mcWidth + gstWidth + totalWidth;
        // The description column takes whatever is left. On A4 with no optional columns it gets
        // 714 - 328 = 386.
        double flexibleWidth = printableWidth - fixedWidth;
        // The description column never drops below 90. Where that would take the table past the
        // printable width, as on Thermal80mm (276, against a fixed width of 188 to 282), every
        // fixed column shrinks in proportion so the columns add up to the printable width.
        if (flexibleWidth < 90)
        {
            // Thermal with all columns: (276 - 90) / 282 ≈ 0.660, so the 52-unit total becomes
            // about 34.3. With no optional columns the factor is 186 / 188 ≈ 0.989. Hidden columns
            // stay at 0.
            double scale = (printableWidth - 90) / fixedWidth;
            snoWidth *= scale; grossWidth *= scale; netWidth *= scale; rateWidth *= scale;
            wastWidth *= scale; mcWidth *= scale; gstWidth *= scale; totalWidth *= scale;
            // After scaling, the fixed columns sum to printableWidth - 90, so adding the 90-unit
            // description column gives exactly the printable width.
            flexibleWidth = 90;
        }

        // GridLength(double) gives a fixed pixel width. The add order here must match the header
        // and data cell order.
        table.Columns.Add(new TableColumn { Width = new GridLength(snoWidth) }); // #
        table.Columns.Add(new TableColumn { Width = new GridLength(flexibleWidth) }); // Description
        table.Columns.Add(new TableColumn { Width = new GridLength(grossWidth) }); // Gross
        table.Columns.Add(new TableColumn { Width = new GridLength(netWidth) }); // Net
        table.Columns.Add(new TableColumn { Width = new GridLength(rateWidth) }); // Rate
        // These optional columns use the same flags as the header and data cells.
        if (config.ShowWastage) table.Columns.Add(new TableColumn { Width = new GridLength(wastWidth) });
        if (config.ShowMakingCharges) table.Columns.Add(new TableColumn { Width = new GridLength(mcWidth) });
        if (config.ShowGstColumn) table.Columns.Add(new TableColumn { Width = new GridLength(gstWidth) });
        table.Columns.Add(new TableColumn { Width = new GridLength(totalWidth) }); // Total Amount
    }

    /// <summary>
    /// A header cell holds bold, 9.5-size slate text in a padded paragraph.
    /// </summary>
    private static void AddHeaderCell(TableRow row, string text)
    {
        var cell = new TableCell(new Paragraph(new Bold(new Run(text)))
        {
            Margin = new Thickness(4, 5, 4, 5),
            FontSize = 9.5,
            Foreground = Brushes.DarkSlateGray
        })
        {
            // A header cell draws its left, top and bottom edges. Neighbouring cells share the
            // line between them instead of drawing it twice.
            BorderBrush = BorderColor,
            BorderThickness = new Thickness(1, 1, 0, 1)
        };
        row.Cells.Add(cell);
    }

    /// <summary>
    /// A data cell prints at size 10 whatever the paper size, so only its column widths shrink on
    /// Thermal.
    /// </summary>
    private static void AddDataCell(TableRow row, string text, bool bold = false)
    {
        // When bold is set, the Run is wrapped in Bold. Otherwise the Run is the paragraph's only
        // inline.
        var cellPara = new Paragraph(bold ? new Bold(new Run(text)) : new Run(text))
        {
            Margin = new Thickness(4, 4, 4, 4),
            FontSize = 10
        };
        // A data cell draws only its left and bottom edges. The top line comes from the header's
        // bottom edge or the previous row's.
        var cell = new TableCell(cellPara)
        {
            BorderBrush = BorderColor,
            BorderThickness = new Thickness(1, 0, 0, 1)
        };
        row.Cells.Add(cell);
    }

    /// <summary>
    /// Opens the print preview window.
    /// </summary>
    public static void ShowPrintPreview(FlowDocument document, string title)
    {
        // A new preview window is created for each call, then given the document and title.
        var previewWindow = new Views.Printing.PrintPreviewWindow();
        previewWindow.LoadDocument(document, title);
        // ShowDialog is modal, so this call blocks the caller until the preview window closes.
        previewWindow.ShowDialog();
    }
}
