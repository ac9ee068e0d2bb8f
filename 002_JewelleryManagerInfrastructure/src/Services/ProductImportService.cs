using System;
using System.Collections.Generic;
using System.Linq;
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
    public int ValidCount => Rows.Count(r => r.IsValid);
    public int ErrorCount => Rows.Count(r => !r.IsValid);

    public decimal TotalGoldWeight => Rows.Where(r => r.IsValid && r.Tag.Metal == Metal.Gold).Sum(r => r.Tag.GrossWeight);
    public decimal TotalSilverWeight => Rows.Where(r => r.IsValid && r.Tag.Metal == Metal.Silver).Sum(r => r.Tag.GrossWeight);
}

public class ProductImportService
{
    public ProductImportResult ParseCsv(string csv) => throw new NotImplementedException();

    public static string GenerateSampleCsvTemplate() => throw new NotImplementedException();
}
