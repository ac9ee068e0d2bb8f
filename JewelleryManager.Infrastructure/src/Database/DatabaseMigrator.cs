using System.Data;
using Dapper;
using Serilog;

namespace JewelleryManager.Infrastructure.Database;

public class DatabaseMigrator
{
    /// <summary>
    /// Shared by all instances; every entry carries the DatabaseMigrator source context.
    /// </summary>
    private static readonly ILogger Logger = Log.ForContext<DatabaseMigrator>();
    /// <summary>
    /// Source of opened connections; Migrate uses a single connection for the whole run.
    /// </summary>
    private readonly IDbConnectionFactory _connectionFactory;
    /// <summary>
    /// Target schema version and the highest case handled in ApplyMigration; raising it without
    /// adding a matching case makes that migration throw and roll back.
    /// </summary>
    private const int CurrentVersion = 3;

    /// <summary>
    /// Only stores the factory; no database work happens until Migrate is called.
    /// </summary>
    public DatabaseMigrator(IDbConnectionFactory connectionFactory)
    {
        _connectionFactory = connectionFactory;
    }

    /// <summary>
    /// Does nothing when the file is already at or past the target. Example: a file at version 1
    /// gets versions 2 and 3, each committed separately.
    /// </summary>
    public void Migrate()
    {
        // The factory returns an already opened connection with foreign keys enabled; it is
        // disposed when Migrate returns or throws.
        using var connection = _connectionFactory.CreateConnection();

        // Check current version using user_version pragma
        int currentVersion = connection.ExecuteScalar<int>("PRAGMA user_version;");
        // A newly created database file reports user_version 0, so it runs every migration
        // starting with version 1.
        Logger.Information("Database at version {CurrentVersion}, target version {TargetVersion}", currentVersion, CurrentVersion);

        // A file whose version is higher than this code knows is also left untouched rather than
        // treated as an error.
        if (currentVersion >= CurrentVersion)
        {
            Logger.Information("Database is up to date.");
            return;
        }

        // Steps one version at a time from the stored number plus one up to the target, so
        // recorded versions are never rerun; starting from 0 this runs 1, 2, 3.
        for (int version = currentVersion + 1; version <= CurrentVersion; version++)
        {
            Logger.Information("Applying migration to version {Version}...", version);
            // One transaction per version rather than one for the whole run, so a failure at
            // version 3 leaves versions 1 and 2 committed.
            using var transaction = connection.BeginTransaction();
            try
            {
                // The schema change runs before the version bump, and both run on this
                // transaction.
                ApplyMigration(connection, transaction, version);
                connection.Execute($"PRAGMA user_version = {version};", transaction: transaction);
                // Commit makes this version's schema and its user_version durable together before
                // the next version starts.
                transaction.Commit();
                // Logged only after commit, so this message means the version is stored.
                Logger.Information("Migration to version {Version} completed.", version);
            }
            catch (Exception ex)
            {
                // Undoes any partial schema changes and the version bump from this step only;
                // earlier committed versions stay.
                transaction.Rollback();
                Logger.Error(ex, "Migration to version {Version} failed. Rolled back.", version);
                // Rethrows so the loop stops at the failed version; the next call to Migrate reads
                // the last committed version and retries from the one that failed.
                throw;
            }
        }
    }

    /// <summary>
    /// Dispatches one version number to its migration method, passing the shared connection and
    /// transaction so every statement joins the open transaction.
    /// </summary>
    private void ApplyMigration(IDbConnection connection, IDbTransaction transaction, int version)
    {
        switch (version)
        {
            // Case numbers must cover every value the loop in Migrate produces, 1 through
            // CurrentVersion.
            case 1:
                MigrateV1(connection, transaction);
                break;
            case 2:
                MigrateV2(connection, transaction);
                break;
            case 3:
                MigrateV3(connection, transaction);
                break;
            default:
                // Reached only if CurrentVersion is raised without a matching case; the exception
                // propagates to Migrate, which rolls back and rethrows.
                throw new InvalidOperationException($"Unknown migration version: {version}");
        }
    }

    /// <summary>
    /// Creates the base schema in a single script. Every table and index uses IF NOT EXISTS, so
    /// running it against a file that already has some of these objects skips them instead of
    /// failing; an existing table is not altered to match.
    /// </summary>
    private void MigrateV1(IDbConnection connection, IDbTransaction transaction)
    {
        // Rules kept by this schema: codes and numbers such as CustomerCode, EstimateNumber,
        // SaleNumber and PurchaseNumber are UNIQUE, so inserting a duplicate fails; MetalRates
        // allows one row per Date, Metal and Purity through its unique index; CreatedDate and
        // ModifiedDate default to local-time text from datetime('now','localtime'); item
        // GstPercent defaults to 3; customer links are nullable except on Schemes, and with
        // foreign keys enabled by the connection factory a non-null CustomerId must match an
        // existing Customers row.
        var sql = """
            -- Customers
            CREATE TABLE IF NOT EXISTS Customers (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                CustomerCode TEXT NOT NULL UNIQUE,
                Name TEXT NOT NULL,
                Mobile TEXT NOT NULL,
                AlternateMobile TEXT,
                Address TEXT,
                City TEXT,
                Email TEXT,
                Notes TEXT,
                IsActive INTEGER NOT NULL DEFAULT 1,
                CreatedDate TEXT NOT NULL DEFAULT (datetime('now','localtime')),
                ModifiedDate TEXT NOT NULL DEFAULT (datetime('now','localtime'))
            );
            CREATE INDEX IF NOT EXISTS IX_Customers_Name ON Customers(Name);
            CREATE INDEX IF NOT EXISTS IX_Customers_Mobile ON Customers(Mobile);
            CREATE INDEX IF NOT EXISTS IX_Customers_CustomerCode ON Customers(CustomerCode);

            -- Metal Rates
            CREATE TABLE IF NOT EXISTS MetalRates (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                Date TEXT NOT NULL,
                Metal INTEGER NOT NULL,
                Purity INTEGER NOT NULL,
                RatePerGram REAL NOT NULL,
                Notes TEXT,
                CreatedDate TEXT NOT NULL DEFAULT (datetime('now','localtime')),
                ModifiedDate TEXT NOT NULL DEFAULT (datetime('now','localtime'))
            );
            CREATE INDEX IF NOT EXISTS IX_MetalRates_Date ON MetalRates(Date);
            CREATE UNIQUE INDEX IF NOT EXISTS IX_MetalRates_DateMetalPurity ON MetalRates(Date, Metal, Purity);

            -- Jewellery Items (master)
            CREATE TABLE IF NOT EXISTS JewelleryItems (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                ItemType TEXT NOT NULL,
                Metal INTEGER NOT NULL,
                DefaultPurity INTEGER NOT NULL,
                DefaultMakingChargeMethod INTEGER NOT NULL DEFAULT 1,
                DefaultWastagePercent REAL NOT NULL DEFAULT 0,
                IsActive INTEGER NOT NULL DEFAULT 1,
                CreatedDate TEXT NOT NULL DEFAULT (datetime('now','localtime')),
                ModifiedDate TEXT NOT NULL DEFAULT (datetime('now','localtime'))
            );

            -- Estimates
            CREATE TABLE IF NOT EXISTS Estimates (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                EstimateNumber TEXT NOT NULL UNIQUE,
                Date TEXT NOT NULL,
                CustomerId INTEGER,
                CustomerName TEXT,
                GoldRate REAL NOT NULL DEFAULT 0,
                SilverRate REAL NOT NULL DEFAULT 0,
                Notes TEXT,
                Status INTEGER NOT NULL DEFAULT 1,
                TotalMetalValue REAL NOT NULL DEFAULT 0,
                TotalWastageValue REAL NOT NULL DEFAULT 0,
                TotalMakingCharge REAL NOT NULL DEFAULT 0,
                TotalStoneCharge REAL NOT NULL DEFAULT 0,
                TotalOtherCharge REAL NOT NULL DEFAULT 0,
                TotalDiscount REAL NOT NULL DEFAULT 0,
                TotalGst REAL NOT NULL DEFAULT 0,
                GrandTotal REAL NOT NULL DEFAULT 0,
                CreatedDate TEXT NOT NULL DEFAULT (datetime('now','localtime')),
                ModifiedDate TEXT NOT NULL DEFAULT (datetime('now','localtime')),
                FOREIGN KEY (CustomerId) REFERENCES Customers(Id)
            );
            CREATE INDEX IF NOT EXISTS IX_Estimates_Date ON Estimates(Date);
            CREATE INDEX IF NOT EXISTS IX_Estimates_CustomerId ON Estimates(CustomerId);

            -- Estimate Items
            CREATE TABLE IF NOT EXISTS EstimateItems (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                EstimateId INTEGER NOT NULL,
                Metal INTEGER NOT NULL,
                JewelleryType TEXT NOT NULL,
                Description TEXT,
                GrossWeight REAL NOT NULL DEFAULT 0,
                StoneWeight REAL NOT NULL DEFAULT 0,
                NetWeight REAL NOT NULL DEFAULT 0,
                Purity INTEGER NOT NULL,
                MetalRate REAL NOT NULL DEFAULT 0,
                WastagePercent REAL NOT NULL DEFAULT 0,
                WastageWeight REAL NOT NULL DEFAULT 0,
                WastageValue REAL NOT NULL DEFAULT 0,
                MakingChargeMethod INTEGER NOT NULL DEFAULT 1,
                MakingChargeValue REAL NOT NULL DEFAULT 0,
                MakingChargeAmount REAL NOT NULL DEFAULT 0,
                StoneCharge REAL NOT NULL DEFAULT 0,
                OtherCharge REAL NOT NULL DEFAULT 0,
                Discount REAL NOT NULL DEFAULT 0,
                MetalValue REAL NOT NULL DEFAULT 0,
                SubTotal REAL NOT NULL DEFAULT 0,
                GstPercent REAL NOT NULL DEFAULT 3,
                GstAmount REAL NOT NULL DEFAULT 0,
                FinalAmount REAL NOT NULL DEFAULT 0,
                SortOrder INTEGER NOT NULL DEFAULT 0,
                CreatedDate TEXT NOT NULL DEFAULT (datetime('now','localtime')),
                ModifiedDate TEXT NOT NULL DEFAULT (datetime('now','localtime')),
                FOREIGN KEY (EstimateId) REFERENCES Estimates(Id)
            );
            CREATE INDEX IF NOT EXISTS IX_EstimateItems_EstimateId ON EstimateItems(EstimateId);

            -- Sales
            CREATE TABLE IF NOT EXISTS Sales (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                SaleNumber TEXT NOT NULL UNIQUE,
                Date TEXT NOT NULL,
                CustomerId INTEGER,
                CustomerName TEXT,
                EstimateId INTEGER,
                Notes TEXT,
                Status INTEGER NOT NULL DEFAULT 1,
                TotalAmount REAL NOT NULL DEFAULT 0,
                OldMetalAdjustment REAL NOT NULL DEFAULT 0,
                SchemeRedemption REAL NOT NULL DEFAULT 0,
                PaymentReceived REAL NOT NULL DEFAULT 0,
                Balance REAL NOT NULL DEFAULT 0,
                GrandTotal REAL NOT NULL DEFAULT 0,
                CreatedDate TEXT NOT NULL DEFAULT (datetime('now','localtime')),
                ModifiedDate TEXT NOT NULL DEFAULT (datetime('now','localtime')),
                FOREIGN KEY (CustomerId) REFERENCES Customers(Id),
                FOREIGN KEY (EstimateId) REFERENCES Estimates(Id)
            );
            CREATE INDEX IF NOT EXISTS IX_Sales_Date ON Sales(Date);

            -- Sale Items
            CREATE TABLE IF NOT EXISTS SaleItems (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                SaleId INTEGER NOT NULL,
                Metal INTEGER NOT NULL,
                JewelleryType TEXT NOT NULL,
                Description TEXT,
                GrossWeight REAL NOT NULL DEFAULT 0,
                StoneWeight REAL NOT NULL DEFAULT 0,
                NetWeight REAL NOT NULL DEFAULT 0,
                Purity INTEGER NOT NULL,
                MetalRate REAL NOT NULL DEFAULT 0,
                WastagePercent REAL NOT NULL DEFAULT 0,
                WastageWeight REAL NOT NULL DEFAULT 0,
                WastageValue REAL NOT NULL DEFAULT 0,
                MakingChargeMethod INTEGER NOT NULL DEFAULT 1,
                MakingChargeValue REAL NOT NULL DEFAULT 0,
                MakingChargeAmount REAL NOT NULL DEFAULT 0,
                StoneCharge REAL NOT NULL DEFAULT 0,
                OtherCharge REAL NOT NULL DEFAULT 0,
                Discount REAL NOT NULL DEFAULT 0,
                MetalValue REAL NOT NULL DEFAULT 0,
                SubTotal REAL NOT NULL DEFAULT 0,
                GstPercent REAL NOT NULL DEFAULT 3,
                GstAmount REAL NOT NULL DEFAULT 0,
                FinalAmount REAL NOT NULL DEFAULT 0,
                SortOrder INTEGER NOT NULL DEFAULT 0,
                CreatedDate TEXT NOT NULL DEFAULT (datetime('now','localtime')),
                ModifiedDate TEXT NOT NULL DEFAULT (datetime('now','localtime')),
                FOREIGN KEY (SaleId) REFERENCES Sales(Id)
            );

            -- Old Metal Purchases
            CREATE TABLE IF NOT EXISTS OldMetalPurchases (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                PurchaseNumber TEXT NOT NULL UNIQUE,
                Date TEXT NOT NULL,
                CustomerId INTEGER,
                CustomerName TEXT,
                Metal INTEGER NOT NULL,
                ItemDescription TEXT,
                GrossWeight REAL NOT NULL DEFAULT 0,
                StoneWeight REAL NOT NULL DEFAULT 0,
                NetWeight REAL NOT NULL DEFAULT 0,
                Purity INTEGER NOT NULL,
                PurityFactor REAL NOT NULL DEFAULT 0,
                FineWeight REAL NOT NULL DEFAULT 0,
                MetalRate REAL NOT NULL DEFAULT 0,
                DeductionPercent REAL NOT NULL DEFAULT 0,
                DeductionAmount REAL NOT NULL DEFAULT 0,
                GrossValue REAL NOT NULL DEFAULT 0,
                FinalValue REAL NOT NULL DEFAULT 0,
                PaymentAmount REAL NOT NULL DEFAULT 0,
                AdjustedAgainstSaleId INTEGER,
                AdjustedAmount REAL NOT NULL DEFAULT 0,
                Status INTEGER NOT NULL DEFAULT 1,
                Notes TEXT,
                CreatedDate TEXT NOT NULL DEFAULT (datetime('now','localtime')),
                ModifiedDate TEXT NOT NULL DEFAULT (datetime('now','localtime')),
                FOREIGN KEY (CustomerId) REFERENCES Customers(Id),
                FOREIGN KEY (AdjustedAgainstSaleId) REFERENCES Sales(Id)
            );
            CREATE INDEX IF NOT EXISTS IX_OldMetalPurchases_Date ON OldMetalPurchases(Date);

            -- Metal Processing
            CREATE TABLE IF NOT EXISTS MetalProcessing (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                ProcessingDate TEXT NOT NULL,
                InputMetal INTEGER NOT NULL,
                InputWeight REAL NOT NULL DEFAULT 0,
                InputPurity INTEGER NOT NULL,
                OutputMetal INTEGER NOT NULL,
                OutputWeight REAL NOT NULL DEFAULT 0,
                OutputPurity INTEGER NOT NULL,
                LossWastage REAL NOT NULL DEFAULT 0,
                Notes TEXT,
                CreatedDate TEXT NOT NULL DEFAULT (datetime('now','localtime')),
                ModifiedDate TEXT NOT NULL DEFAULT (datetime('now','localtime'))
            );

            -- Maintenance
            CREATE TABLE IF NOT EXISTS Maintenance (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                MaintenanceNumber TEXT NOT NULL UNIQUE,
                CustomerId INTEGER,
                CustomerName TEXT,
                ReceivedDate TEXT NOT NULL,
                ExpectedDeliveryDate TEXT,
                ActualDeliveryDate TEXT,
                JewelleryDescription TEXT NOT NULL,
                Metal INTEGER NOT NULL,
                Purity INTEGER NOT NULL,
                Weight REAL NOT NULL DEFAULT 0,
                ProblemDescription TEXT,
                WorkRequired TEXT,
                LabourCharge REAL NOT NULL DEFAULT 0,
                MaterialAddedWeight REAL NOT NULL DEFAULT 0,
                MaterialRemovedWeight REAL NOT NULL DEFAULT 0,
                OtherCharges REAL NOT NULL DEFAULT 0,
                TotalCharge REAL NOT NULL DEFAULT 0,
                Advance REAL NOT NULL DEFAULT 0,
                Balance REAL NOT NULL DEFAULT 0,
                Status INTEGER NOT NULL DEFAULT 1,
                Notes TEXT,
                CreatedDate TEXT NOT NULL DEFAULT (datetime('now','localtime')),
                ModifiedDate TEXT NOT NULL DEFAULT (datetime('now','localtime')),
                FOREIGN KEY (CustomerId) REFERENCES Customers(Id)
            );
            CREATE INDEX IF NOT EXISTS IX_Maintenance_Status ON Maintenance(Status);

            -- Schemes
            CREATE TABLE IF NOT EXISTS Schemes (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                SchemeNumber TEXT NOT NULL UNIQUE,
                CustomerId INTEGER NOT NULL,
                CustomerName TEXT,
                SchemeType INTEGER NOT NULL,
                StartDate TEXT NOT NULL,
                DurationMonths INTEGER NOT NULL,
                InstallmentAmount REAL NOT NULL DEFAULT 0,
                TargetAmount REAL NOT NULL DEFAULT 0,
                TargetWeight REAL,
                GoldRateBasis REAL,
                MaturityDate TEXT NOT NULL,
                BonusRules TEXT,
                Notes TEXT,
                Status INTEGER NOT NULL DEFAULT 1,
                TotalPaid REAL NOT NULL DEFAULT 0,
                GoldAccumulated REAL NOT NULL DEFAULT 0,
                PaidInstallments INTEGER NOT NULL DEFAULT 0,
                CreatedDate TEXT NOT NULL DEFAULT (datetime('now','localtime')),
                ModifiedDate TEXT NOT NULL DEFAULT (datetime('now','localtime')),
                FOREIGN KEY (CustomerId) REFERENCES Customers(Id)
            );
            CREATE INDEX IF NOT EXISTS IX_Schemes_CustomerId ON Schemes(CustomerId);
            CREATE INDEX IF NOT EXISTS IX_Schemes_Status ON Schemes(Status);

            -- Scheme Installments
            CREATE TABLE IF NOT EXISTS SchemeInstallments (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                SchemeId INTEGER NOT NULL,
                InstallmentNumber INTEGER NOT NULL,
                DueDate TEXT NOT NULL,
                PaidDate TEXT,
                AmountReceived REAL NOT NULL DEFAULT 0,
                PaymentMode INTEGER NOT NULL DEFAULT 1,
                GoldRate REAL NOT NULL DEFAULT 0,
                GoldWeightEarned REAL NOT NULL DEFAULT 0,
                ReceiptNumber TEXT,
                CreatedDate TEXT NOT NULL DEFAULT (datetime('now','localtime')),
                ModifiedDate TEXT NOT NULL DEFAULT (datetime('now','localtime')),
                FOREIGN KEY (SchemeId) REFERENCES Schemes(Id)
            );
            CREATE INDEX IF NOT EXISTS IX_SchemeInstallments_SchemeId ON SchemeInstallments(SchemeId);

            -- Stock Ledger
            CREATE TABLE IF NOT EXISTS StockLedger (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                TransactionDate TEXT NOT NULL,
                Metal INTEGER NOT NULL,
                Purity INTEGER NOT NULL,
                TransactionType INTEGER NOT NULL,
                ReferenceType TEXT,
                ReferenceId INTEGER,
                WeightIn REAL NOT NULL DEFAULT 0,
                WeightOut REAL NOT NULL DEFAULT 0,
                FineWeightIn REAL NOT NULL DEFAULT 0,
                FineWeightOut REAL NOT NULL DEFAULT 0,
                Remarks TEXT,
                CreatedDate TEXT NOT NULL DEFAULT (datetime('now','localtime')),
                ModifiedDate TEXT NOT NULL DEFAULT (datetime('now','localtime'))
            );
            CREATE INDEX IF NOT EXISTS IX_StockLedger_Date ON StockLedger(TransactionDate);
            CREATE INDEX IF NOT EXISTS IX_StockLedger_MetalPurity ON StockLedger(Metal, Purity);

            -- Stock Validation
            CREATE TABLE IF NOT EXISTS StockValidations (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                ValidationDate TEXT NOT NULL,
                Metal INTEGER NOT NULL,
                Purity INTEGER NOT NULL,
                SystemWeight REAL NOT NULL DEFAULT 0,
                PhysicalWeight REAL NOT NULL DEFAULT 0,
                Difference REAL NOT NULL DEFAULT 0,
                Reason TEXT,
                AdjustmentCreated INTEGER NOT NULL DEFAULT 0,
                AdjustmentLedgerId INTEGER,
                CreatedDate TEXT NOT NULL DEFAULT (datetime('now','localtime')),
                ModifiedDate TEXT NOT NULL DEFAULT (datetime('now','localtime')),
                FOREIGN KEY (AdjustmentLedgerId) REFERENCES StockLedger(Id)
            );
            CREATE INDEX IF NOT EXISTS IX_StockValidations_Date ON StockValidations(ValidationDate);

            -- Day Closing
            CREATE TABLE IF NOT EXISTS DayClosings (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                BusinessDate TEXT NOT NULL UNIQUE,
                OpenedAt TEXT NOT NULL,
                ClosedAt TEXT,
                ClosedBy TEXT,
                StockValidationCompleted INTEGER NOT NULL DEFAULT 0,
                IsClosed INTEGER NOT NULL DEFAULT 0,
                Notes TEXT,
                CreatedDate TEXT NOT NULL DEFAULT (datetime('now','localtime')),
                ModifiedDate TEXT NOT NULL DEFAULT (datetime('now','localtime'))
            );
            CREATE INDEX IF NOT EXISTS IX_DayClosings_Date ON DayClosings(BusinessDate);

            -- Payments
            CREATE TABLE IF NOT EXISTS Payments (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                TransactionRefType TEXT NOT NULL,
                ReferenceId INTEGER NOT NULL,
                PaymentMode INTEGER NOT NULL,
                Amount REAL NOT NULL DEFAULT 0,
                Notes TEXT,
                PaymentDate TEXT NOT NULL,
                CreatedDate TEXT NOT NULL DEFAULT (datetime('now','localtime')),
                ModifiedDate TEXT NOT NULL DEFAULT (datetime('now','localtime'))
            );
            CREATE INDEX IF NOT EXISTS IX_Payments_Reference ON Payments(TransactionRefType, ReferenceId);

            -- Application Settings
            CREATE TABLE IF NOT EXISTS AppSettings (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                Key TEXT NOT NULL UNIQUE,
                Value TEXT NOT NULL,
                Category TEXT NOT NULL DEFAULT 'General',
                CreatedDate TEXT NOT NULL DEFAULT (datetime('now','localtime')),
                ModifiedDate TEXT NOT NULL DEFAULT (datetime('now','localtime'))
            );
            """;

        // Sent as one command on the migration transaction, so if any statement fails every table
        // from this script is rolled back in Migrate. Payments and StockLedger point at their
        // source records through a reference type text and id with no foreign key, so the database
        // does not check those links.
        connection.Execute(sql, transaction: transaction);
    }

    /// <summary>
    /// Adds the ProductTags table and default settings for tag numbering, barcodes and tag
    /// printing. It must run after version 1, because it inserts into AppSettings and its SaleId
    /// and EstimateId reference Sales and Estimates.
    /// </summary>
    private void MigrateV2(IDbConnection connection, IDbTransaction transaction)
    {
        // TagNumber is UNIQUE while Barcode is only indexed, so two tags may share a barcode
        // value. INSERT OR IGNORE skips any key already present in AppSettings, whose Key column
        // is UNIQUE, so an existing row keeps its value and a rerun adds only the missing keys.
        var sql = """
            -- Product Tags
            CREATE TABLE IF NOT EXISTS ProductTags (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                TagNumber TEXT NOT NULL UNIQUE,
                Barcode TEXT NOT NULL,
                ItemType TEXT NOT NULL,
                Metal INTEGER NOT NULL,
                Purity INTEGER NOT NULL,
                GrossWeight REAL NOT NULL DEFAULT 0,
                StoneWeight REAL NOT NULL DEFAULT 0,
                NetWeight REAL NOT NULL DEFAULT 0,
                WastagePercent REAL NOT NULL DEFAULT 0,
                MakingChargeMethod INTEGER NOT NULL DEFAULT 1,
                MakingChargeValue REAL NOT NULL DEFAULT 0,
                StoneCharge REAL NOT NULL DEFAULT 0,
                OtherCharge REAL NOT NULL DEFAULT 0,
                Huid TEXT,
                Size TEXT,
                Description TEXT,
                CostPrice REAL NOT NULL DEFAULT 0,
                Status INTEGER NOT NULL DEFAULT 1,
                SaleId INTEGER,
                EstimateId INTEGER,
                CreatedDate TEXT NOT NULL DEFAULT (datetime('now','localtime')),
                ModifiedDate TEXT NOT NULL DEFAULT (datetime('now','localtime')),
                FOREIGN KEY (SaleId) REFERENCES Sales(Id),
                FOREIGN KEY (EstimateId) REFERENCES Estimates(Id)
            );
            CREATE INDEX IF NOT EXISTS IX_ProductTags_TagNumber ON ProductTags(TagNumber);
            CREATE INDEX IF NOT EXISTS IX_ProductTags_Barcode ON ProductTags(Barcode);
            CREATE INDEX IF NOT EXISTS IX_ProductTags_Status ON ProductTags(Status);
            CREATE INDEX IF NOT EXISTS IX_ProductTags_MetalPurity ON ProductTags(Metal, Purity);
            CREATE INDEX IF NOT EXISTS IX_ProductTags_ItemType ON ProductTags(ItemType);

            -- Default settings for Product Tags & Barcodes
            INSERT OR IGNORE INTO AppSettings (Key, Value, Category) VALUES ('Format_ProductTag', 'TAG-{YYYY}-{NUM:4}', 'Numbering');
            INSERT OR IGNORE INTO AppSettings (Key, Value, Category) VALUES ('Barcode_Type', 'Code128', 'Barcode');
            INSERT OR IGNORE INTO AppSettings (Key, Value, Category) VALUES ('Barcode_AutoAddOnScan', 'true', 'Barcode');
            INSERT OR IGNORE INTO AppSettings (Key, Value, Category) VALUES ('Barcode_PlaySoundOnScan', 'true', 'Barcode');
            INSERT OR IGNORE INTO AppSettings (Key, Value, Category) VALUES ('Tag_Template', 'Thermal50x15', 'TagPrinting');
            INSERT OR IGNORE INTO AppSettings (Key, Value, Category) VALUES ('Tag_WidthMm', '50', 'TagPrinting');
            INSERT OR IGNORE INTO AppSettings (Key, Value, Category) VALUES ('Tag_HeightMm', '15', 'TagPrinting');
            INSERT OR IGNORE INTO AppSettings (Key, Value, Category) VALUES ('Tag_ShowShopName', 'true', 'TagPrinting');
            INSERT OR IGNORE INTO AppSettings (Key, Value, Category) VALUES ('Tag_ShowHuid', 'true', 'TagPrinting');
            INSERT OR IGNORE INTO AppSettings (Key, Value, Category) VALUES ('Tag_ShowNetWeight', 'true', 'TagPrinting');
            INSERT OR IGNORE INTO AppSettings (Key, Value, Category) VALUES ('Tag_ShowGrossWeight', 'true', 'TagPrinting');
            INSERT OR IGNORE INTO AppSettings (Key, Value, Category) VALUES ('Tag_ShowPurity', 'true', 'TagPrinting');
            INSERT OR IGNORE INTO AppSettings (Key, Value, Category) VALUES ('Tag_ShowMakingWastage', 'true', 'TagPrinting');
            """;

        // Tables, indexes and settings commit together with user_version 2 on the caller's
        // transaction.
        connection.Execute(sql, transaction: transaction);
    }

    /// <summary>
    /// Extends Payments with CustomerId, VoucherNumber and ReceivedFromOrPaidTo, then indexes them
    /// and adds the voucher numbering default. Each column is added only when absent, so the step
    /// also succeeds on a file whose Payments table already has some of them.
    /// </summary>
    private void MigrateV3(IDbConnection connection, IDbTransaction transaction)
    {
        // 1. Add columns to Payments table with PRAGMA check
        var columns = connection.Query<string>("SELECT name FROM pragma_table_info('Payments');", transaction: transaction).ToHashSet(StringComparer.OrdinalIgnoreCase);

        if (!columns.Contains("CustomerId"))
        {
            // No default is given, so existing Payments rows get NULL in this column, as they do
            // in the two columns below.
            connection.Execute("ALTER TABLE Payments ADD COLUMN CustomerId INTEGER;", transaction: transaction);
        }

        if (!columns.Contains("VoucherNumber"))
        {
            connection.Execute("ALTER TABLE Payments ADD COLUMN VoucherNumber TEXT;", transaction: transaction);
        }

        if (!columns.Contains("ReceivedFromOrPaidTo"))
        {
            connection.Execute("ALTER TABLE Payments ADD COLUMN ReceivedFromOrPaidTo TEXT;", transaction: transaction);
        }

        // 2. Add indexes and default settings (idempotent)
        var sql = """
            CREATE INDEX IF NOT EXISTS IX_Payments_CustomerId ON Payments(CustomerId);
            CREATE INDEX IF NOT EXISTS IX_Payments_PaymentDate ON Payments(PaymentDate);
            CREATE INDEX IF NOT EXISTS IX_Payments_VoucherNumber ON Payments(VoucherNumber);
            INSERT OR IGNORE INTO AppSettings (Key, Value, Category) VALUES ('Format_VoucherNumber', 'REC-{YYYY}-{NUM:4}', 'Numbering');
            """;
        // Must run after the column checks, because the CustomerId and VoucherNumber indexes need
        // those columns to exist; IF NOT EXISTS and INSERT OR IGNORE let a rerun pass without
        // changes.
        connection.Execute(sql, transaction: transaction);
    }
}
