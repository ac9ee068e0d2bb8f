/*
 * Builds printable WPF FlowDocuments for two outputs: an A4 customer statement of account and an
 * A5 payment receipt. Each public method creates a FlowDocument sized to its page, then appends
 * blocks in reading order, so the order of the Blocks.Add and Rows.Add calls is the order on
 * paper. Headers, paragraphs and tables are built inline, while cell and row styling goes through
 * the private helpers CreateHeaderCell, CreateCell, CreateValueCell and AddReceiptRow. The receipt
 * spells out its amount through NumberToWords. No state is kept between calls, and each call
 * returns a new document.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;
using JewelleryManager.Domain.Models;

namespace JewelleryManager.UI.Printing;

/// <summary>
/// Each returned document is a WPF DispatcherObject tied to the thread that created it, so it has
/// to be shown or printed from that same thread.
/// </summary>
public static class StatementPrintDocument
{
    private const double DipsPerMm = 3.779527559; // 1mm = 3.7795 DIPs

    /// <summary>
    /// Lays out five parts in order: shop header, customer and period table, four summary cards,
    /// the ledger with its opening and totals rows, then verification status and signature lines.
    /// All figures are printed as the statement supplies them, including opening, totals, closing
    /// and each entry's running balance. None are recomputed here, so the printout agrees with
    /// itself only if the statement does. statement, its Customer and its ValidationResult are
    /// dereferenced directly, so a null in any of them throws NullReferenceException.
    /// </summary>
    public static FlowDocument CreateCustomerStatementDocument(
        CustomerStatement statement,
        string shopName = "Lotus Gold House",
        string shopAddress = "12 Market Street, Old Town",
        string shopPhone = "+91 90000 00000",
        string? shopGst = null)
    {
        // Sizes are in device-independent pixels of 1/96 inch. For example, 210 mm / 25.4 × 96 ≈
        // 793.70 and 297 mm / 25.4 × 96 ≈ 1122.52.
        double pageWidth = 793.70078739; // A4 width in DIPs
        double pageHeight = 1122.519685023; // A4 height in DIPs

        // Setting ColumnWidth to the full page width keeps paginated output in one column;
        // otherwise a paginator splits a wide page into several narrow columns. The 36 DIP padding
        // leaves 793.70 − 72 = 721.70 DIPs of usable width. The comma-separated FontFamily is a
        // fallback chain, tried left to right.
        var fd = new FlowDocument
        {
            PageWidth = pageWidth,
            PageHeight = pageHeight,
            PagePadding = new Thickness(36, 36, 36, 36), // ~9.5mm margin
            ColumnWidth = pageWidth,
            FontFamily = new FontFamily("Segoe UI, Arial, sans-serif"),
            Background = Brushes.White,
            Foreground = Brushes.Black
        };

        // 1. HEADER
        var headerSection = new Section();
        // The invariant culture keeps the upper-casing the same whatever culture the machine uses.
        var headerPara = new Paragraph(new Run(shopName.ToUpperInvariant()))
        {
            FontSize = 18,
            FontWeight = FontWeights.Bold,
            TextAlignment = TextAlignment.Center,
            Margin = new Thickness(0, 0, 0, 2)
        };
        headerSection.Blocks.Add(headerPara);

        // The GSTIN segment is appended only when shopGst has non-whitespace text. Null, empty or
        // blank values yield just "address | Ph: phone".
        var addressPara = new Paragraph(new Run($"{shopAddress} | Ph: {shopPhone}{(string.IsNullOrWhiteSpace(shopGst) ? "" : $" | GSTIN: {shopGst}")}"))
        {
            FontSize = 10,
            Foreground = Brushes.DarkSlateGray,
            TextAlignment = TextAlignment.Center,
            Margin = new Thickness(0, 0, 0, 10)
        };
        headerSection.Blocks.Add(addressPara);

        var titlePara = new Paragraph(new Run("STATEMENT OF ACCOUNT"))
        {
            FontSize = 13,
            FontWeight = FontWeights.Bold,
            TextAlignment = TextAlignment.Center,
            Foreground = Brushes.Black,
            Margin = new Thickness(0, 0, 0, 12)
        };
        headerSection.Blocks.Add(titlePara);

        fd.Blocks.Add(headerSection);

        // 2. CUSTOMER & STATEMENT PERIOD INFO
        var infoTable = new Table
        {
            CellSpacing = 0,
            Margin = new Thickness(0, 0, 0, 14)
        };
        // Two equal star columns split the width in half: customer details go on the left, and
        // right-aligned period and timestamp go on the right.
        infoTable.Columns.Add(new TableColumn { Width = new GridLength(1, GridUnitType.Star) });
        infoTable.Columns.Add(new TableColumn { Width = new GridLength(1, GridUnitType.Star) });

        var infoGroup = new TableRowGroup();
        var infoRow = new TableRow();

        var customerPara = new Paragraph()
        {
            FontSize = 10.5
        };
        customerPara.Inlines.Add(new Bold(new Run("Customer: ")));
        customerPara.Inlines.Add(new Run($"{statement.Customer.Name} ({statement.Customer.CustomerCode})"));
        infoRow.Cells.Add(new TableCell(customerPara));

        var periodPara = new Paragraph()
        {
            FontSize = 10.5,
            TextAlignment = TextAlignment.Right
        };
        periodPara.Inlines.Add(new Bold(new Run("Statement Period: ")));
        // In a custom format '/' is replaced by the current culture's date separator, so under a
        // culture that uses '.' the dates print as dd.MM.yyyy.
        periodPara.Inlines.Add(new Run($"{statement.FromDate:dd/MM/yyyy} to {statement.ToDate:dd/MM/yyyy}"));
        infoRow.Cells.Add(new TableCell(periodPara));

        infoGroup.Rows.Add(infoRow);

        var mobileRow = new TableRow();
        var mobilePara = new Paragraph()
        {
            FontSize = 10
        };
        mobilePara.Inlines.Add(new Bold(new Run("Mobile: ")));
        mobilePara.Inlines.Add(new Run(statement.Customer.Mobile));
        mobileRow.Cells.Add(new TableCell(mobilePara));

        var generatedOnPara = new Paragraph()
        {
            FontSize = 10,
            TextAlignment = TextAlignment.Right
        };
        generatedOnPara.Inlines.Add(new Bold(new Run("Generated On: ")));
        // Stamped with the local clock when the document is built, not when it is printed. hh with
        // tt gives a 12-hour time such as "03:05 PM".
        generatedOnPara.Inlines.Add(new Run(DateTime.Now.ToString("dd/MM/yyyy hh:mm tt")));
        mobileRow.Cells.Add(new TableCell(generatedOnPara));

        infoGroup.Rows.Add(mobileRow);

        // The address row is added only for a non-blank address, so this table has either two or
        // three rows.
        if (!string.IsNullOrWhiteSpace(statement.Customer.Address))
        {
            var addressRow = new TableRow();
            var customerAddressPara = new Paragraph()
            {
                FontSize = 9.5
            };
            customerAddressPara.Inlines.Add(new Bold(new Run("Address: ")));
            customerAddressPara.Inlines.Add(new Run(statement.Customer.Address));
            addressRow.Cells.Add(new TableCell(customerAddressPara));
            // The blank second cell keeps every row at two cells, matching the two columns.
            addressRow.Cells.Add(new TableCell(new Paragraph(new Run("")))); // empty cell
            infoGroup.Rows.Add(addressRow);
        }

        infoTable.RowGroups.Add(infoGroup);
        fd.Blocks.Add(infoTable);

        // 3. SUMMARY CARDS (Opening, Debits, Credits, Closing)
        var summaryTable = new Table
        {
            CellSpacing = 0,
            Margin = new Thickness(0, 0, 0, 16)
        };
        // Four equal star columns give one card per figure, each a quarter of the width.
        for (int i = 0; i < 4; i++)
        {
            summaryTable.Columns.Add(new TableColumn { Width = new GridLength(1, GridUnitType.Star) });
        }

        var summaryGroup = new TableRowGroup();
        var summaryHeaderRow = new TableRow
        {
            Background = new SolidColorBrush(Color.FromRgb(241, 245, 249)) // Slate 100
        };
        summaryHeaderRow.Cells.Add(CreateHeaderCell("Opening Balance"));
        summaryHeaderRow.Cells.Add(CreateHeaderCell("Total Billed (Debits)"));
        summaryHeaderRow.Cells.Add(CreateHeaderCell("Total Received (Credits)"));
        summaryHeaderRow.Cells.Add(CreateHeaderCell("Closing Net Due"));
        summaryGroup.Rows.Add(summaryHeaderRow);

        var summaryValueRow = new TableRow
        {
            Background = new SolidColorBrush(Color.FromRgb(248, 250, 252)) // Slate 50
        };
        // N2 uses the current culture's grouping and two decimals. For example, 12345.5 prints as
        // "12,345.50" under en-US.
        summaryValueRow.Cells.Add(CreateValueCell($"₹{statement.OpeningBalance:N2}", Brushes.Black));
        summaryValueRow.Cells.Add(CreateValueCell($"₹{statement.TotalDebits:N2}", Brushes.DarkRed));
        summaryValueRow.Cells.Add(CreateValueCell($"₹{statement.TotalCredits:N2}", Brushes.DarkGreen));
        
        // Colour and label use different tests. Colour is crimson only for a balance above zero.
        // The label is (Dr) for zero or more, while a negative balance is shown as its absolute
        // value with (Cr). So −2500 prints "₹2,500.00 (Cr)" in green, and 0 prints "₹0.00 (Dr)",
        // also in green.
        var closingBrush = statement.ClosingBalance > 0 ? Brushes.Crimson : Brushes.ForestGreen;
        var closingText = statement.ClosingBalance >= 0 ? $"₹{statement.ClosingBalance:N2} (Dr)" : $"₹{Math.Abs(statement.ClosingBalance):N2} (Cr)";
        summaryValueRow.Cells.Add(CreateValueCell(closingText, closingBrush, true));
        summaryGroup.Rows.Add(summaryValueRow);

        summaryTable.RowGroups.Add(summaryGroup);
        fd.Blocks.Add(summaryTable);

        // 4. TRANSACTIONS TABLE
        var txTable = new Table
        {
            CellSpacing = 0,
            Margin = new Thickness(0, 0, 0, 16)
        };
        // These fixed widths total 75+90+200+85+85+95 = 630 DIPs, within the 721.70 DIP content
        // width, so the ledger is narrower than the page text area. Every row below supplies
        // exactly six cells in this column order.
        txTable.Columns.Add(new TableColumn { Width = new GridLength(75) }); // Date
        txTable.Columns.Add(new TableColumn { Width = new GridLength(90) }); // Reference
        txTable.Columns.Add(new TableColumn { Width = new GridLength(200) }); // Particulars
        txTable.Columns.Add(new TableColumn { Width = new GridLength(85) });  // Debit
        txTable.Columns.Add(new TableColumn { Width = new GridLength(85) });  // Credit
        txTable.Columns.Add(new TableColumn { Width = new GridLength(95) });  // Balance

        var txGroup = new TableRowGroup();
        
        // Headers
        var txHeaderRow = new TableRow
        {
            Background = new SolidColorBrush(Color.FromRgb(226, 232, 240)) // Slate 200
        };
        txHeaderRow.Cells.Add(CreateHeaderCell("Date"));
        txHeaderRow.Cells.Add(CreateHeaderCell("Reference"));
        txHeaderRow.Cells.Add(CreateHeaderCell("Particulars / Type"));
        txHeaderRow.Cells.Add(CreateHeaderCell("Debit (₹)", TextAlignment.Right));
        txHeaderRow.Cells.Add(CreateHeaderCell("Credit (₹)", TextAlignment.Right));
        txHeaderRow.Cells.Add(CreateHeaderCell("Balance (₹)", TextAlignment.Right));
        txGroup.Rows.Add(txHeaderRow);

        // Opening Balance Row
        var opRow = new TableRow
        {
            Background = new SolidColorBrush(Color.FromRgb(254, 243, 199)) // Amber 100 background
        };
        // The opening row is dated at the period start. It shows dashes in both amount columns and
        // the opening balance in the Balance column, so the first entry's running balance follows
        // on from it.
        opRow.Cells.Add(CreateCell(statement.FromDate.ToString("dd/MM/yyyy")));
        opRow.Cells.Add(CreateCell("OP-BAL"));
        opRow.Cells.Add(CreateCell("Opening Balance b/f", FontWeights.Bold));
        opRow.Cells.Add(CreateCell("-", align: TextAlignment.Right));
        opRow.Cells.Add(CreateCell("-", align: TextAlignment.Right));
        opRow.Cells.Add(CreateCell($"₹{statement.OpeningBalance:N2}", FontWeights.Bold, TextAlignment.Right));
        txGroup.Rows.Add(opRow);

        // Statement Transactions
        bool alt = false;
        // alt flips after each entry, so the first entry is white, the second light grey, and so
        // on. Header, opening and totals rows keep their own fixed fills regardless.
        foreach (var entry in statement.Entries)
        {
            var rowBrush = alt ? new SolidColorBrush(Color.FromRgb(248, 250, 252)) : Brushes.White;
            alt = !alt;

            var row = new TableRow { Background = rowBrush };
            row.Cells.Add(CreateCell(entry.Date.ToString("dd/MM/yyyy")));
            row.Cells.Add(CreateCell(entry.ReferenceNumber, FontWeights.SemiBold));
            row.Cells.Add(CreateCell(entry.Particulars));
            // Only positive amounts are printed, in red or green. Zero or negative amounts show a
            // grey dash, so a negative DebitAmount would appear as "-".
            row.Cells.Add(CreateCell(entry.DebitAmount > 0 ? $"₹{entry.DebitAmount:N2}" : "-", align: TextAlignment.Right, foreground: entry.DebitAmount > 0 ? Brushes.DarkRed : Brushes.Gray));
            row.Cells.Add(CreateCell(entry.CreditAmount > 0 ? $"₹{entry.CreditAmount:N2}" : "-", align: TextAlignment.Right, foreground: entry.CreditAmount > 0 ? Brushes.DarkGreen : Brushes.Gray));
            // The stored running balance is printed signed and with no Dr/Cr suffix.
            row.Cells.Add(CreateCell($"₹{entry.RunningBalance:N2}", FontWeights.Bold, TextAlignment.Right));
            txGroup.Rows.Add(row);
        }

        // Total Row
        var totalRow = new TableRow
        {
            Background = new SolidColorBrush(Color.FromRgb(226, 232, 240)) // Slate 200
        };
        // The two empty cells keep the totals row at six cells, so TOTALS falls under Particulars
        // and the sums under their amount columns.
        totalRow.Cells.Add(CreateCell("")); // Date
        totalRow.Cells.Add(CreateCell("")); // Ref
        totalRow.Cells.Add(CreateCell("TOTALS", FontWeights.Bold));
        totalRow.Cells.Add(CreateCell($"₹{statement.TotalDebits:N2}", FontWeights.Bold, TextAlignment.Right, Brushes.DarkRed));
        totalRow.Cells.Add(CreateCell($"₹{statement.TotalCredits:N2}", FontWeights.Bold, TextAlignment.Right, Brushes.DarkGreen));
        // Unlike the closing card, this figure keeps its sign and has no Dr/Cr suffix. So −2500
        // prints as "₹-2,500.00" under en-US.
        totalRow.Cells.Add(CreateCell($"₹{statement.ClosingBalance:N2}", FontWeights.Bold, TextAlignment.Right));
        txGroup.Rows.Add(totalRow);

        txTable.RowGroups.Add(txGroup);
        fd.Blocks.Add(txTable);

        // 5. RECONCILIATION & CONSTRAINT STATUS
        var reconciliationSection = new Section
        {
            Margin = new Thickness(0, 10, 0, 0)
        };

        // Colour follows IsValid, while the text is whatever ValidationStatusText holds. The 24
        // DIP bottom margin separates it from the signature table.
        var verifyPara = new Paragraph
        {
            FontSize = 9.5,
            Foreground = statement.ValidationResult.IsValid ? Brushes.DarkGreen : Brushes.Crimson,
            Margin = new Thickness(0, 0, 0, 24)
        };
        verifyPara.Inlines.Add(new Bold(new Run("Verification Status: ")));
        verifyPara.Inlines.Add(new Run(statement.ValidationResult.ValidationStatusText));
        reconciliationSection.Blocks.Add(verifyPara);

        // 6. SIGNATURES
        var sigTable = new Table
        {
            CellSpacing = 0,
            Margin = new Thickness(0, 20, 0, 0)
        };
        // The customer signs on the left and the shop on the right, each line in half the width.
        sigTable.Columns.Add(new TableColumn { Width = new GridLength(1, GridUnitType.Star) });
        sigTable.Columns.Add(new TableColumn { Width = new GridLength(1, GridUnitType.Star) });

        var sigGroup = new TableRowGroup();
        var sigRow = new TableRow();
        sigRow.Cells.Add(new TableCell(new Paragraph(new Run("Customer Signature: _______________________")) { FontSize = 9.5 }));
        sigRow.Cells.Add(new TableCell(new Paragraph(new Run($"For {shopName}: _______________________")) { FontSize = 9.5, TextAlignment = TextAlignment.Right }));
        sigGroup.Rows.Add(sigRow);
        sigTable.RowGroups.Add(sigGroup);

        reconciliationSection.Blocks.Add(sigTable);
        // The verification paragraph and signature table go in as one section, after the ledger,
        // with a 10 DIP gap above.
        fd.Blocks.Add(reconciliationSection);

        return fd;
    }

    /// <summary>
    /// Builds an A5 receipt: the upper-cased shop name and a title, then a label/value table filled
    /// row by row through AddReceiptRow, then a right-aligned signatory footer. The amount appears
    /// twice, once formatted and once in words.
    /// </summary>
    public static FlowDocument CreatePaymentReceiptDocument(
        JewelleryManager.Domain.Entities.Payment payment,
        JewelleryManager.Domain.Entities.Customer customer,
        string shopName = "Lotus Gold House")
    {
        // A5 is 148 × 210 mm: 148 / 25.4 × 96 ≈ 559.37 and 210 / 25.4 × 96 ≈ 793.70 DIPs. The
        // height is the same as the A4 width above.
        double pageWidth = 559.370078732; // A5 width in DIPs
        double pageHeight = 793.70078739; // A5 height in DIPs

        // The 28 DIP padding on each side leaves about 559.37 − 56 ≈ 503 DIPs of width for the
        // table.
        var fd = new FlowDocument
        {
            PageWidth = pageWidth,
            PageHeight = pageHeight,
            PagePadding = new Thickness(28, 28, 28, 28),
            ColumnWidth = pageWidth,
            FontFamily = new FontFamily("Segoe UI, Arial, sans-serif"),
            Background = Brushes.White
        };

        var headerPara = new Paragraph(new Run(shopName.ToUpperInvariant()))
        {
            FontSize = 16,
            FontWeight = FontWeights.Bold,
            TextAlignment = TextAlignment.Center,
            Margin = new Thickness(0, 0, 0, 2)
        };
        fd.Blocks.Add(headerPara);

        var titlePara = new Paragraph(new Run("OFFICIAL PAYMENT RECEIPT"))
        {
            FontSize = 11,
            FontWeight = FontWeights.SemiBold,
            TextAlignment = TextAlignment.Center,
            Foreground = Brushes.DarkSlateGray,
            Margin = new Thickness(0, 0, 0, 14)
        };
        fd.Blocks.Add(titlePara);

        var table = new Table
        {
            CellSpacing = 0,
            Margin = new Thickness(0, 0, 0, 16)
        };
        // The label column is fixed at 140 DIPs, and the star column takes the remaining ≈ 363
        // DIPs for values.
        table.Columns.Add(new TableColumn { Width = new GridLength(140) });
        table.Columns.Add(new TableColumn { Width = new GridLength(1, GridUnitType.Star) });

        var group = new TableRowGroup();
        
        // ?? falls back only on null. A null VoucherNumber with Id 7 prints "REC-0007", while an
        // empty string prints as empty. D4 pads to at least four digits, so larger ids print in
        // full.
        AddReceiptRow(group, "Receipt Number:", payment.VoucherNumber ?? $"REC-{payment.Id:D4}", true);
        AddReceiptRow(group, "Payment Date:", payment.PaymentDate.ToString("dd/MM/yyyy hh:mm tt"));
        AddReceiptRow(group, "Received With Thanks From:", customer.Name + " (" + customer.CustomerCode + ")", true);
        AddReceiptRow(group, "Customer Mobile:", customer.Mobile);
        AddReceiptRow(group, "Payment Mode:", payment.PaymentMode.ToString());
        // Only this row overrides the defaults, with 13 DIP bold green text.
        AddReceiptRow(group, "Amount Received:", $"₹{payment.Amount:N2}", true, 13, Brushes.DarkGreen);
        // Casting to long truncates toward zero, so fractional rupees are dropped from the words.
        // For example, 1234.75 reads "One Thousand Two Hundred Thirty Four Rupees Only", while the
        // row above still shows ₹1,234.75.
        AddReceiptRow(group, "Amount in Words:", NumberToWords((long)payment.Amount) + " Rupees Only");
        
        // The remarks row is added only when Notes has non-whitespace text, so the table has seven
        // or eight rows.
        if (!string.IsNullOrWhiteSpace(payment.Notes))
        {
            AddReceiptRow(group, "Remarks / Reference:", payment.Notes);
        }

        table.RowGroups.Add(group);
        fd.Blocks.Add(table);

        var footerPara = new Paragraph
        {
            Margin = new Thickness(0, 24, 0, 0),
            TextAlignment = TextAlignment.Right,
            FontSize = 9.5
        };
        footerPara.Inlines.Add(new Run($"Authorized Signatory\nFor {shopName}"));
        fd.Blocks.Add(footerPara);

        return fd;
    }

    /// <summary>
    /// Header cells are bold at 9.5 DIPs. The paragraph margin is zeroed because a Paragraph
    /// otherwise brings its own default spacing, which would add to the cell padding. Alignment
    /// defaults to Left, and the ledger passes Right for amount headers so they line up with their
    /// values.
    /// </summary>
    private static TableCell CreateHeaderCell(string text, TextAlignment align = TextAlignment.Left)
    {
        var paragraph = new Paragraph(new Run(text))
        {
            FontWeight = FontWeights.Bold,
            FontSize = 9.5,
            TextAlignment = align,
            Margin = new Thickness(0)
        };

        return new TableCell(paragraph)
        {
            Padding = new Thickness(6, 6, 6, 6),
            BorderThickness = new Thickness(0.5),
            BorderBrush = Brushes.Silver
        };
    }

    /// <summary>
    /// Optional arguments are applied only when supplied. A null weight leaves the weight inherited
    /// from the enclosing row and document, and a null foreground leaves the Run's colour
    /// inherited. Colour is set on the Run and weight on the Paragraph, and both reach the same
    /// text. The border uses the same light slate as the ledger header and totals fills.
    /// </summary>
    private static TableCell CreateCell(string text, FontWeight? weight = null, TextAlignment align = TextAlignment.Left, Brush? foreground = null)
    {
        var run = new Run(text);

        if (foreground is not null)
        {
            run.Foreground = foreground;
        }

        var paragraph = new Paragraph(run)
        {
            FontSize = 9,
            TextAlignment = align,
            Margin = new Thickness(0)
        };

        if (weight.HasValue)
        {
            paragraph.FontWeight = weight.Value;
        }

        return new TableCell(paragraph)
        {
            Padding = new Thickness(6, 5, 6, 5),
            BorderThickness = new Thickness(0.5),
            BorderBrush = new SolidColorBrush(Color.FromRgb(226, 232, 240))
        };
    }

    /// <summary>
    /// Summary card value: centered 12 DIP text, Bold when isBold is true, otherwise SemiBold. In
    /// this class only the closing balance card passes true.
    /// </summary>
    private static TableCell CreateValueCell(string text, Brush foreground, bool isBold = false)
    {
        var paragraph = new Paragraph(new Run(text))
        {
            FontSize = 12,
            FontWeight = isBold ? FontWeights.Bold : FontWeights.SemiBold,
            Foreground = foreground,
            TextAlignment = TextAlignment.Center,
            Margin = new Thickness(0)
        };

        return new TableCell(paragraph)
        {
            Padding = new Thickness(8, 8, 8, 8),
            BorderThickness = new Thickness(0.5),
            BorderBrush = Brushes.LightGray
        };
    }

    /// <summary>
    /// Appends one label/value row to group, so the order of calls sets the printed order. Label
    /// styling is fixed. The value defaults to 10 DIPs at Normal weight, and brush is set on the
    /// value Run only when given, so otherwise the colour is inherited.
    /// </summary>
    private static void AddReceiptRow(TableRowGroup group, string label, string value, bool isBold = false, double fontSize = 10, Brush? brush = null)
    {
        var row = new TableRow();
        
        var labelPara = new Paragraph(new Run(label))
        {
            FontSize = 9.5,
            FontWeight = FontWeights.SemiBold,
            Foreground = Brushes.DarkSlateGray,
            Margin = new Thickness(0)
        };

        var labelCell = new TableCell(labelPara)
        {
            Padding = new Thickness(4, 4, 4, 4)
        };

        var valRun = new Run(value);

        if (brush is not null)
        {
            valRun.Foreground = brush;
        }

        var valPara = new Paragraph(valRun)
        {
            FontSize = fontSize,
            FontWeight = isBold ? FontWeights.Bold : FontWeights.Normal,
            Margin = new Thickness(0)
        };

        var valCell = new TableCell(valPara)
        {
            Padding = new Thickness(4, 4, 4, 4)
        };

        row.Cells.Add(labelCell);
        row.Cells.Add(valCell);
        group.Rows.Add(row);
    }

    /// <summary>
    /// Spells a whole number in the Indian grouping of crore (10,000,000), lakh (100,000), thousand
    /// and hundred. Each step takes the quotient for its place, spells it by recursion, appends the
    /// unit word and keeps the remainder; the last 1–99 comes from the lookup tables. For example,
    /// 1234567 gives 12 Lakh, then 34567 gives 34 Thousand, then 567 gives 5 Hundred, then 67, so
    /// the result is "Twelve Lakh Thirty Four Thousand Five Hundred Sixty Seven".
    /// </summary>
    private static string NumberToWords(long number)
    {
        // "Zero" comes back only when the whole input is 0. The recursive calls below pass only
        // quotients above zero, so "Zero" never appears inside a larger number.
        if (number == 0) return "Zero";
        // Negatives get a "Minus" prefix, and the absolute value is spelled by recursion.
        if (number < 0) return "Minus " + NumberToWords(Math.Abs(number));
        string words = "";

        // Quotients of 100 or more crore are also spelled by recursion. For example, 1,500,000,000
        // gives quotient 150 and "One Hundred Fifty Crore".
        if (number / 10000000 > 0)
        {
            words += NumberToWords(number / 10000000) + " Crore ";
            number %= 10000000;
        }
        // Each earlier branch leaves a remainder below its own divisor, so each place is counted
        // once.
        if (number / 100000 > 0)
        {
            words += NumberToWords(number / 100000) + " Lakh ";
            number %= 100000;
        }
        if (number / 1000 > 0)
        {
            words += NumberToWords(number / 1000) + " Thousand ";
            number %= 1000;
        }
        if (number / 100 > 0)
        {
            words += NumberToWords(number / 100) + " Hundred ";
            number %= 100;
        }
        if (number > 0)
        {
            var unitsMap = new[] { "Zero", "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", 
                                  "Ten", "Eleven", "Twelve", "Thirteen", "Fourteen", "Fifteen", "Sixteen", "Seventeen", "Eighteen", "Nineteen" };
            var tensMap = new[] { "Zero", "Ten", "Twenty", "Thirty", "Forty", "Fifty", "Sixty", "Seventy", "Eighty", "Ninety" };

            // Below 20 the units table names the number directly. Otherwise the tens word is used,
            // plus a units word when the last digit is non-zero, with no hyphen: 40 gives "Forty"
            // and 47 gives "Forty Seven".
            if (number < 20)
                words += unitsMap[number];
            else
            {
                words += tensMap[number / 10];
                if ((number % 10) > 0)
                    words += " " + unitsMap[number % 10];
            }
        }
        // Trim removes the trailing space left after a unit word when the lower places are zero.
        // For example, 200 builds "Two Hundred " and returns "Two Hundred".
        return words.Trim();
    }
}
