/*
 * Exercises the product CSV import and the barcode generators. One test also stores a parsed batch
 * through the repository from TestServices. CSV text goes through ProductImportService.ParseCsv,
 * which returns per-row tags, validity flags and error lists. The template from
 * GenerateSampleCsvTemplate serves as known-good input. The barcode tests check only structural
 * features of the Code128 module string and the QR matrix.
 */
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.Infrastructure.Services;

namespace JewelleryManager.Tests;

public class ImportTests
{
    [Fact]
    public void SampleTemplateParsesClean()
    {
        // The service's own sample template must parse back cleanly: three rows, no errors, and
        // the fields read into each row's Tag.
        var result = new ProductImportService().ParseCsv(ProductImportService.GenerateSampleCsvTemplate());

        Assert.Equal(3, result.TotalRows);
        Assert.Equal(0, result.ErrorCount);
        var ring = result.Rows[0].Tag;
        Assert.Equal((Metal.Gold, MetalPurity.Gold22K, 5.1m, "Floral ring, red stone"), (ring.Metal, ring.Purity, ring.NetWeight, ring.Description));
        Assert.Equal(MetalPurity.Silver925, result.Rows[2].Tag.Purity);
    }

    [Fact]
    public void BadRowsAreMarkedWithTheirReasons()
    {
        // The first data row is valid and each later row breaks exactly one rule, so each bad row
        // must carry a single error, in the same order as the expected messages below.
        const string csv = "ItemType,Metal,Purity,GrossWeight,StoneWeight\n"
            + "Ring,Gold,22K,5,0.5\n"
            + ",Gold,22K,5,0\n"
            + "Ring,Platinum,22K,5,0\n"
            + "Ring,Gold,999K,5,0\n"
            + "Ring,Gold,925,5,0\n"
            + "Ring,Gold,22K,five,0\n"
            + "Ring,Gold,22K,1,2\n";

        var rows = new ProductImportService().ParseCsv(csv).Rows;

        Assert.True(rows[0].IsValid);
        // The header counts as row 1, so the first data row reports 2.
        Assert.Equal(2, rows[0].RowIndex);
        Assert.All(rows.Skip(1), r => Assert.False(r.IsValid));
        Assert.Equal(
            new[] { "Item type is missing", "Unknown metal 'Platinum'", "Unknown purity '999K'", "Purity 925 is not a Gold purity", "GrossWeight 'five' is not a number", "Stone weight exceeds gross weight" },
            rows.Skip(1).Select(r => Assert.Single(r.Errors)));
    }

    [Fact]
    public async Task ImportedBatchGetsDistinctTagNumbers()
    {
        using var services = new TestServices();
        var tags = new ProductImportService().ParseCsv(ProductImportService.GenerateSampleCsvTemplate()).Rows.Select(r => r.Tag).ToList();
        var repository = services.Get<IProductTagRepository>();

        Assert.Equal(3, await repository.CreateBatchAsync(tags));

        var stored = (await repository.GetAllAsync()).ToList();
        Assert.Equal(3, stored.Select(t => t.TagNumber).Distinct().Count());
        // Tag numbers take the form TAG-year-NNNN; with three tags in a fresh database the third
        // gets 0003.
        Assert.Contains($"TAG-{DateTime.Today.Year}-0003", stored.Select(t => t.TagNumber));
    }

    [Fact]
    public void Code128HasStartAndStopPatterns()
    {
        var modules = BarcodeGenerator.GenerateCode128Modules("TAG-2025-0001");

        // Only the fixed leading and trailing patterns and the 0/1 alphabet are checked, not the
        // data modules between them.
        Assert.StartsWith("11010010000", modules);
        Assert.EndsWith("1100011101011", modules);
        Assert.Matches("^[01]+$", modules);
    }

    [Fact]
    public void QrMatrixIsSquareWithThreeFinderPatterns()
    {
        var matrix = BarcodeGenerator.GenerateQrMatrix("TAG-2025-0001|Ring|22K|5.100g");
        int size = matrix.GetLength(0);

        Assert.Equal(size, matrix.GetLength(1));
        // Finder patterns must sit at three 7x7 corners; the corner at (size-7, size-7) is not
        // checked.
        foreach (var (left, top) in new[] { (0, 0), (size - 7, 0), (0, size - 7) })
        {
            for (int x = 0; x < 7; x++)
            {
                for (int y = 0; y < 7; y++)
                {
                    // ring is the Chebyshev distance from the pattern centre (3,3): 0 or 1 is the
                    // dark centre block, 2 the light ring, 3 the dark border; for example x=1, y=3
                    // gives 2, so that cell must be false.
                    int ring = Math.Max(Math.Abs(x - 3), Math.Abs(y - 3));
                    Assert.Equal(ring != 2, matrix[left + x, top + y]);
                }
            }
        }
    }
}
