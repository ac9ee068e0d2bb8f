/*
 * Prepares the database for use: it creates the folder for the database file, has the migrator
 * bring the schema up to date, then seeds reference data. Migration must run before seeding,
 * because seeding writes into the AppSettings, JewelleryItems and MetalRates tables. All seeding
 * happens in one transaction on one connection, so a failure leaves none of the seed rows behind.
 * Settings are inserted key by key without overwriting existing rows, while items and rates are
 * seeded only when their table is empty. This makes repeated calls to Initialize leave existing
 * data in place.
 */
using System;
using System.IO;
using Dapper;
using Serilog;
using JewelleryManager.Domain.Enums;
using JewelleryManager.Infrastructure.Database;

namespace JewelleryManager.Infrastructure.Database;

/// <summary>
/// Coordinates initial database setup: creates file, runs migrations,
/// and seeds default reference data if needed.
/// </summary>
public class DatabaseInitializer
{
    private static readonly ILogger Logger = Log.ForContext<DatabaseInitializer>();
    private readonly IDbConnectionFactory _connectionFactory;
    private readonly DatabaseMigrator _migrator;

    public DatabaseInitializer(IDbConnectionFactory connectionFactory)
    {
        _connectionFactory = connectionFactory;
        // The migrator is built from the same factory, so migrations and seeding act on the same
        // database path.
        _migrator = new DatabaseMigrator(connectionFactory);
    }

    /// <summary>
    /// Full database bootstrap: ensures directory, migrates schema, seeds defaults.
    /// </summary>
    public void Initialize()
    {
        Logger.Information("Initializing database at {Path}", _connectionFactory.DatabasePath);

        // 1. Ensure directory exists
        var dir = Path.GetDirectoryName(_connectionFactory.DatabasePath);
        // Path.GetDirectoryName gives null or empty for a bare file name or a root path, and
        // Directory.CreateDirectory throws on an empty string, so creation is skipped then; for an
        // existing folder it does nothing.
        if (!string.IsNullOrEmpty(dir))
        {
            Directory.CreateDirectory(dir);
        }

        // 2. Run Migrations
        _migrator.Migrate();

        // 3. Seed Default Data if needed
        SeedDefaults();

        Logger.Information("Database initialization complete.");
    }

    /// <summary>
    /// Can run again on an already seeded database: settings keys that already exist are left as
    /// they are, and the item and rate lists are written only into empty tables.
    /// </summary>
    private void SeedDefaults()
    {
        using var connection = _connectionFactory.CreateConnection();
        // Every insert below is passed this transaction, so the settings, items and rates are
        // committed together or not at all.
        using var transaction = connection.BeginTransaction();

        try
        {
            // Seed App Settings defaults
            var defaultSettings = new[]
            {
                ("BusinessName", "My Jewellery Shop", "Business"),
                ("BusinessAddress", "", "Business"),
                ("BusinessMobile", "", "Business"),
                ("BusinessEmail", "", "Business"),
                ("BusinessGSTIN", "", "Business"),
                
                ("DefaultGstPercent", "3", "Calculation"),
                ("DefaultWastagePercent", "0", "Calculation"),
                ("DefaultMakingChargeMethod", "1", "Calculation"), // PerGram
                ("WeightDecimalPlaces", "3", "Calculation"),
                ("CurrencyDecimalPlaces", "2", "Calculation"),
                ("CurrencySymbol", "₹", "Calculation"),
                
                ("EstimateNumberPrefix", "EST", "Numbering"),
                ("SaleNumberPrefix", "SAL", "Numbering"),
                ("PurchaseNumberPrefix", "PUR", "Numbering"),
                ("MaintenanceNumberPrefix", "MNT", "Numbering"),
                ("SchemeNumberPrefix", "SCH", "Numbering"),
                ("Format_Estimate", "EST-{YYYY}-{NUM:4}", "Numbering"),
                ("Format_Sale", "SAL-{YYYY}-{NUM:4}", "Numbering"),
                ("Format_Maintenance", "MNT-{YYYY}-{NUM:4}", "Numbering"),
                ("Format_Scheme", "SCH-{YYYY}-{NUM:4}", "Numbering"),
                ("Format_OldMetal", "OMP-{YYYY}-{NUM:4}", "Numbering"),
                ("Format_Customer", "CUST-{NUM:4}", "Numbering"),
                ("Format_ProductTag", "TAG-{YYYY}-{NUM:4}", "Numbering"),
                
                ("BackupFolder", "", "Backup"),
                ("AutoBackupOnClose", "true", "Backup"),
                ("BackupsToRetain", "30", "Backup"),
                
                ("PrintPaperSize", "A4", "Printing"),
                ("PrintCopies", "1", "Printing"),
                ("Theme", "Dark", "Application")
            };

            // INSERT OR IGNORE skips a row whose insert would break a constraint, so an existing
            // key keeps its value. Keys from this list that are missing are added each time this
            // runs.
            foreach (var (key, value, category) in defaultSettings)
            {
                connection.Execute(
                    "INSERT OR IGNORE INTO AppSettings (Key, Value, Category) VALUES (@Key, @Value, @Category);",
                    new { Key = key, Value = value, Category = category },
                    transaction: transaction);
            }

            // Seed Standard Jewellery Items if empty
            var itemCount = connection.ExecuteScalar<int>("SELECT COUNT(*) FROM JewelleryItems;", transaction: transaction);
            // The count is taken inside the transaction, so an empty table gets all ten items. A
            // table with even one row, user-made or not, gets none.
            if (itemCount == 0)
            {
                // Standard Ornaments with (Metal: 1 = Gold, 2 = Silver) and Purity
                var standardItems = new[]
                {
                    ("Ring", (int)Metal.Gold, (int)MetalPurity.Gold22K),
                    ("Chain", (int)Metal.Gold, (int)MetalPurity.Gold22K),
                    ("Necklace", (int)Metal.Gold, (int)MetalPurity.Gold22K),
                    ("Bangle", (int)Metal.Gold, (int)MetalPurity.Gold22K),
                    ("Bracelet", (int)Metal.Gold, (int)MetalPurity.Gold22K),
                    ("Earrings", (int)Metal.Gold, (int)MetalPurity.Gold22K),
                    ("Pendant", (int)Metal.Gold, (int)MetalPurity.Gold22K),
                    ("Anklet", (int)Metal.Silver, (int)MetalPurity.Silver925),
                    ("Nose Ring", (int)Metal.Gold, (int)MetalPurity.Gold22K),
                    ("Other", (int)Metal.Gold, (int)MetalPurity.Gold22K)
                };

                foreach (var (itemType, metal, purity) in standardItems)
                {
                    // Making charge method 1 and wastage 0 are written as literals here. They
                    // match the DefaultMakingChargeMethod "1" and DefaultWastagePercent "0"
                    // settings seeded above.
                    connection.Execute(
                        @"INSERT INTO JewelleryItems (ItemType, Metal, DefaultPurity, DefaultMakingChargeMethod, DefaultWastagePercent)
                          VALUES (@ItemType, @Metal, @Purity, 1, 0);",
                        new { ItemType = itemType, Metal = metal, Purity = purity },
                        transaction: transaction);
                }
            }

            // Seed Initial Metal Rates if table is empty
            var rateCount = connection.ExecuteScalar<int>("SELECT COUNT(*) FROM MetalRates;", transaction: transaction);
            // Rates are seeded only into an empty table, so rates entered later are never replaced
            // by these figures.
            if (rateCount == 0)
            {
                var initialRates = new[]
                {
                    (Metal: (int)Metal.Gold, Purity: (int)MetalPurity.Gold24K, Rate: 8650.00m),
                    (Metal: (int)Metal.Gold, Purity: (int)MetalPurity.Gold22K, Rate: 7930.00m),
                    (Metal: (int)Metal.Gold, Purity: (int)MetalPurity.Gold20K, Rate: 7210.00m),
                    (Metal: (int)Metal.Gold, Purity: (int)MetalPurity.Gold18K, Rate: 6490.00m),
                    (Metal: (int)Metal.Silver, Purity: (int)MetalPurity.Silver999, Rate: 105.00m),
                    (Metal: (int)Metal.Silver, Purity: (int)MetalPurity.Silver925, Rate: 97.00m)
                };

                // The local date is stored as text in yyyy-MM-dd form, so text order of Date
                // values matches date order.
                var today = DateTime.Today.ToString("yyyy-MM-dd");
                foreach (var (metal, purity, rate) in initialRates)
                {
                    // All six rows share today's date and have distinct metal and purity pairs.
                    // Because the table was just found empty, REPLACE would only come into play if
                    // the schema's constraints made these rows clash with each other.
                    connection.Execute(
                        @"INSERT OR REPLACE INTO MetalRates (Date, Metal, Purity, RatePerGram, Notes)
                          VALUES (@Date, @Metal, @Purity, @RatePerGram, 'Initial Standard Rate');",
                        new { Date = today, Metal = metal, Purity = purity, RatePerGram = rate },
                        transaction: transaction);
                }
            }

            // The commit comes only after settings, items and rates are all written, so a later
            // failure can still roll back the earlier steps.
            transaction.Commit();
            Logger.Information("Default data and metal rates initialized successfully.");
        }
        catch (Exception ex)
        {
            // After rolling back, the original exception is rethrown. Initialize then stops before
            // its completion log, and the caller sees the failure.
            transaction.Rollback();
            Logger.Error(ex, "Failed to seed default data.");
            throw;
        }
    }
}
