/*
 * Runs the SQLite infrastructure end to end through a fresh TestServices in each test, disposed
 * when the test ends. The tests cover the initializer's schema version and seed data, that running
 * Initialize again keeps a changed setting, document numbers built from the seeded formats, and
 * backups that can be opened and pruned. Checks with no repository behind them are read back with
 * Dapper on raw connections.
 */
using System.Data;
using Dapper;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.Infrastructure.Database;
using JewelleryManager.Infrastructure.Services;
using Microsoft.Data.Sqlite;

namespace JewelleryManager.Tests;

public class DatabaseTests
{
    [Fact]
    public async Task InitializerMigratesAndSeedsAndKeepsChangedSettings()
    {
        using var services = new TestServices();
        var settings = services.Get<ISettingsRepository>();
        using (var connection = services.Get<IDbConnectionFactory>().CreateConnection())
        {
            // Seeding gives schema version 3, 10 jewellery items and 6 metal rates dated today.
            Assert.Equal(3, connection.ExecuteScalar<int>("PRAGMA user_version;"));
            Assert.Equal(10, connection.ExecuteScalar<int>("SELECT COUNT(*) FROM JewelleryItems;"));
            Assert.Equal(6, connection.ExecuteScalar<int>("SELECT COUNT(*) FROM MetalRates WHERE Date = @D;", new { D = DateTime.Today.ToString("yyyy-MM-dd") }));
        }

        Assert.Equal("3", await settings.GetValueAsync("DefaultGstPercent"));
        Assert.Equal("REC-{YYYY}-{NUM:4}", await settings.GetValueAsync("Format_VoucherNumber"));

        await settings.SetValueAsync("BusinessName", "Lakshmi Jewellers", "Business");
        // Running the initializer a second time must not reseed over the value just changed.
        services.Get<DatabaseInitializer>().Initialize();
        Assert.Equal("Lakshmi Jewellers", await settings.GetValueAsync("BusinessName"));
    }

    [Fact]
    public async Task DocumentNumbersFollowTheSeededFormats()
    {
        using var services = new TestServices();
        var year = DateTime.Today.Year;
        var formats = (await services.Get<ISettingsRepository>().GetByCategoryAsync("Numbering")).Where(s => s.Key.StartsWith("Format_")).ToList();
        Assert.Equal(8, formats.Count);
        foreach (var format in formats)
        {
            // FormatSample puts the current year for {YYYY} and 0001 for {NUM:4} in every seeded
            // format.
            Assert.Equal(format.Value.Replace("{YYYY}", year.ToString()).Replace("{NUM:4}", "0001"), DocumentNumberService.FormatSample(format.Value));
        }

        await services.Get<ICustomerRepository>().CreateAsync(new Customer { CustomerCode = "CUST-0041", Name = "Asha", Mobile = "9800000000" });
        // With CUST-0041 stored, the next code is one higher, CUST-0042.
        Assert.Equal("CUST-0042", await services.Get<DocumentNumberService>().GenerateNextNumberAsync("Customers", "CustomerCode", "Format_Customer", "CUST-{NUM:4}"));
    }

    [Fact]
    public void BackupIsAReadableCopy()
    {
        using var services = new TestServices();
        var folder = Path.Combine(services.Folder, "backups");

        var file = services.Get<BackupService>().CreateBackup(folder);

        // With pooling off, the connection is closed outright on dispose rather than kept in a
        // pool.
        using var copy = new SqliteConnection($"Data Source={file};Pooling=False");
        Assert.Equal("My Jewellery Shop", copy.ExecuteScalar<string>("SELECT Value FROM AppSettings WHERE Key = 'BusinessName';"));
    }

    [Fact]
    public async Task PruneKeepsTheNewestBackups()
    {
        using var services = new TestServices();
        var folder = Path.Combine(services.Folder, "backups");
        Directory.CreateDirectory(folder);
        foreach (var name in new[] { "a", "b", "c" })
        {
            File.WriteAllText(Path.Combine(folder, $"JewelleryManager_{name}.db"), name);
            // The delay gives the three files distinct timestamps, so "newest" is well defined.
            await Task.Delay(50);
        }

        services.Get<BackupService>().PruneBackups(folder, 2);

        // Keeping 2 of a, b, c leaves b and c; the names are sorted because GetFiles gives no
        // guaranteed order.
        Assert.Equal(new[] { "JewelleryManager_b.db", "JewelleryManager_c.db" }, Directory.GetFiles(folder).Select(Path.GetFileName).Order());
    }
}
