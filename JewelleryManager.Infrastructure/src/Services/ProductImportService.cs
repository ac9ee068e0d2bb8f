/*
 * Turns product catalogue CSV text into ProductTag rows, each carrying its own validation errors,
 * so they can be previewed before import. ParseCsv reads the first line as the header, maps each
 * data line's fields by column name, fills a tag, and records every problem it finds on that row
 * instead of stopping. ProductImportResult then totals valid and invalid rows and sums gold and
 * silver weights over the valid ones. GenerateSampleCsvTemplate writes a header with example rows
 * that ParseCsv can read back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using JewelleryManager.Application.Interfaces;
using JewelleryManager.Domain.Calculators;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;

namespace JewelleryManager.Infrastructure.Services;

public class ProductImportItemRow
{
    public int RowIndex { get; set; }
    public ProductTag Tag { get; set; } = new ProductTag();
    public bool IsValid { get; set; } = true;
    public List<string> Errors { get; set; } = new List<string>();
    public List<string> Warnings { get; set; } = new List<string>();

    /// <summary>
    /// The invalid text lists every error joined by "; ", for display in a grid.
    /// </summary>
    public string StatusDisplay => IsValid 
        ? "✓ Valid" 
        : "❌ " + string.Join("; ", Errors);

    public string MetalDisplay => Tag.Metal.ToString();
    
    public string PurityDisplay => PurityHelper.GetDisplayName(Tag.Purity);

    public string GrossWeightDisplay => Tag.GrossWeight.ToString("N3") + "g";

    public string NetWeightDisplay => Tag.NetWeight.ToString("N3") + "g";
}

public class ProductImportResult
{
    public List<ProductImportItemRow> Rows { get; set; } = new List<ProductImportItemRow>();
    public int TotalRows => Rows.Count;
    /// <summary>
    /// These counts and the weight totals below are recomputed on each access.
    /// </summary>
    public int ValidCount => Rows.Count(r => r.IsValid);
    public int ErrorCount => Rows.Count(r => !r.IsValid);

    /// <summary>
    /// Sums gross weight, not net weight, and counts valid rows only.
    /// </summary>
    public decimal TotalGoldWeight => Rows.Where(r => r.IsValid && r.Tag.Metal == Metal.Gold).Sum(r => r.Tag.GrossWeight);
    public decimal TotalSilverWeight => Rows.Where(r => r.IsValid && r.Tag.Metal == Metal.Silver).Sum(r => r.Tag.GrossWeight);
}

/// <summary>
/// Reads a product catalogue CSV into tags for a batch import. Columns are found by their header
/// name; tag numbers are left blank for the repository to assign.
/// </summary>
public class ProductImportService
{
    /// <summary>
    /// Sets the column order only for the template; ParseCsv finds columns by header name, so any
    /// order works in an imported file.
    /// </summary>
    private static readonly string[] Columns =
    {
        "ItemType", "Metal", "Purity", "GrossWeight", "StoneWeight", "WastagePercent", "MakingChargeMethod",
        "MakingChargeValue", "StoneCharge", "OtherCharge", "Huid", "Size", "Description", "CostPrice"
    };

    public static string GenerateSampleCsvTemplate()
    {
        return string.Join(",", Columns) + Environment.NewLine
            + "Ring,Gold,22K,5.250,0.150,8,PerGram,450,1200,0,AB1234,12,\"Floral ring, red stone\",32000" + Environment.NewLine
            + "Chain,Gold,22K,12.400,0,6,Percentage,12,0,0,,20 in,Rope chain,78000" + Environment.NewLine
            + "Anklet,Silver,925,45.000,0,0,FixedAmount,600,0,50,,,Pair of anklets,4200" + Environment.NewLine;
    }

    /// <summary>
    /// One row per non-blank data line; a row with any error is marked invalid with its reasons.
    /// RowIndex is the line number in the file, the header being line 1.
    /// </summary>
    public ProductImportResult ParseCsv(string csv)
    {
        var result = new ProductImportResult();
        // Splitting on '\n' and trimming '\r' lets both Windows and Unix line endings parse the
        // same way.
        var lines = csv.Split('\n').Select(l => l.TrimEnd('\r')).ToList();
        var header = lines.Count > 0 ? SplitCsvLine(lines[0]) : new List<string>();

        for (int i = 1; i < lines.Count; i++)
        {
            // Skipped blank lines still advance i, so RowIndex keeps matching the real line
            // number.
            if (string.IsNullOrWhiteSpace(lines[i])) continue;

            var fields = SplitCsvLine(lines[i]);
            // The header lookup ignores case, and the first matching column wins. A missing
            // column, or a row shorter than the header, yields an empty string.
            string Field(string name)
            {
                int index = header.FindIndex(h => h.Equals(name, StringComparison.OrdinalIgnoreCase));
                return index >= 0 && index < fields.Count ? fields[index] : string.Empty;
            }

            // Example: the third line of the file has i = 2, so RowIndex is 3.
            var row = new ProductImportItemRow { RowIndex = i + 1 };
            var tag = row.Tag;

            tag.ItemType = Field("ItemType");
            if (string.IsNullOrEmpty(tag.ItemType)) row.Errors.Add("Item type is missing");

            var metalText = Field("Metal");
            // The IsDefined check rejects numeric text such as "7" that TryParse would otherwise
            // accept.
            bool metalKnown = Enum.TryParse<Metal>(metalText, true, out var metal) && Enum.IsDefined(metal);
            if (metalKnown)
                tag.Metal = metal;
            else
                row.Errors.Add($"Unknown metal '{metalText}'");

            // A purity is written as shown in the program ("22K", "925") or by its enum name.
            var purityText = Field("Purity");
            // A value matches by either its display name or its enum name. When several values
            // match, the first one is used.
            var purities = Enum.GetValues<MetalPurity>().Where(p =>
                PurityHelper.GetDisplayName(p).Equals(purityText, StringComparison.OrdinalIgnoreCase)
                || p.ToString().Equals(purityText, StringComparison.OrdinalIgnoreCase)).ToList();
            if (purities.Count == 0)
                row.Errors.Add($"Unknown purity '{purityText}'");
            else if (metalKnown && !PurityHelper.IsMetalPurity(purities[0], tag.Metal))
                row.Errors.Add($"Purity {purityText} is not a {tag.Metal} purity");
            else
                tag.Purity = purities[0];

            var methodText = Field("MakingChargeMethod");
            // An empty method keeps the tag's default. Only non-empty unknown text counts as an
            // error.
            if (Enum.TryParse<MakingChargeMethod>(methodText, true, out var method) && Enum.IsDefined(method))
                tag.MakingChargeMethod = method;
            else if (methodText.Length > 0)
                row.Errors.Add($"Unknown making charge method '{methodText}'");

            // Optional blank fields become 0, while a required blank fails to parse and adds an
            // error. The invariant culture means "5.250" reads as 5.25.
            decimal Number(string name, bool required = false)
            {
                var text = Field(name);
                if (text.Length == 0 && !required) return 0m;
                if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var value)) return value;
                row.Errors.Add($"{name} '{text}' is not a number");
                return 0m;
            }

            tag.GrossWeight = Number("GrossWeight", true);
            tag.StoneWeight = Number("StoneWeight");
            tag.WastagePercent = Number("WastagePercent");
            tag.MakingChargeValue = Number("MakingChargeValue");
            tag.StoneCharge = Number("StoneCharge");
            tag.OtherCharge = Number("OtherCharge");
            tag.CostPrice = Number("CostPrice");
            tag.Huid = NullIfEmpty(Field("Huid"));
            tag.Size = NullIfEmpty(Field("Size"));
            tag.Description = NullIfEmpty(Field("Description"));

            try
            {
                // An ArgumentException from the calculator becomes a row error, and NetWeight
                // keeps its default. The message is chosen by comparing the two weights.
                tag.NetWeight = MetalCalculator.CalculateNetWeight(tag.GrossWeight, tag.StoneWeight);
            }
            catch (ArgumentException)
            {
                row.Errors.Add(tag.StoneWeight > tag.GrossWeight ? "Stone weight exceeds gross weight" : "Weights cannot be negative");
            }

            // Set only after every check, so one row can report several errors at once.
            row.IsValid = row.Errors.Count == 0;
            result.Rows.Add(row);
        }

        return result;
    }

    private static string? NullIfEmpty(string value) => value.Length == 0 ? null : value;

    /// <summary>Splits one CSV line; a quoted field may hold commas and doubled quotes.</summary>
    private static List<string> SplitCsvLine(string line)
    {
        var fields = new List<string>();
        var current = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < line.Length; i++)
        {
            char c = line[i];
            // Inside quotes, a doubled quote adds one literal quote, and commas stay in the field:
            // "Floral ring, red stone" is one field.
            if (quoted && c == '"' && i + 1 < line.Length && line[i + 1] == '"') { current.Append('"'); i++; }
            else if (c == '"') quoted = !quoted;
            else if (c == ',' && !quoted) { fields.Add(current.ToString().Trim()); current.Clear(); }
            else current.Append(c);
        }

        // The last field is added after the loop, so "a," gives two fields and an empty line gives
        // one empty field.
        fields.Add(current.ToString().Trim());
        return fields;
    }
}
