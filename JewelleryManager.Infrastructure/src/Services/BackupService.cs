using System.Data.Common;
using JewelleryManager.Infrastructure.Database;
using Microsoft.Data.Sqlite;
using Serilog;

namespace JewelleryManager.Infrastructure.Services;

public class BackupService
{
    private readonly IDbConnectionFactory _connectionFactory;
    private static readonly ILogger Logger = Log.ForContext<BackupService>();

    public BackupService(IDbConnectionFactory connectionFactory)
    {
        _connectionFactory = connectionFactory;
    }

    /// <summary>
    /// Creates a safe backup of the SQLite database using the native SQLite BACKUP API.
    /// </summary>
    /// <param name="backupFolder">Optional custom destination folder. Default is the AppData backup folder.</param>
    /// <returns>The full path to the newly created backup file.</returns>
    public string CreateBackup(string backupFolder)
    {
        if (string.IsNullOrWhiteSpace(backupFolder))
        {
            backupFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JewelleryManager", "Backups");
        }

        Directory.CreateDirectory(backupFolder);

        // Names are unique only to the second. A second backup made in the same second targets the
        // same file.
        var timestamp = DateTime.Now.ToString("yyyy-MM-dd_HHmmss");
        var destFile = Path.Combine(backupFolder, $"JewelleryManager_{timestamp}.db");

        Logger.Information("Creating backup to {BackupPath}", destFile);

        // A separate connection is opened to the database path here, independent of the factory's
        // other connections.
        using var sourceConnection = new SqliteConnection($"Data Source={_connectionFactory.DatabasePath}");
        sourceConnection.Open();

        // Unpooled, so the backup file is closed on dispose and can be pruned or moved.
        using var destConnection = new SqliteConnection($"Data Source={destFile};Pooling=False");
        destConnection.Open();

        // The SQLite backup API copies a consistent snapshot page by page even while the source is
        // open elsewhere, which a plain file copy does not guarantee.
        sourceConnection.BackupDatabase(destConnection);

        Logger.Information("Backup created successfully: {BackupPath}", destFile);
        return destFile;
    }

    /// <summary>
    /// Replaces the current database file with the contents of the specified backup file.
    /// Keep in mind, the app connections MUST be restarted/re-initialized after this.
    /// </summary>
    public void Restore(string backupPath)
    {
        if (!File.Exists(backupPath))
        {
            throw new FileNotFoundException("Backup file not found.", backupPath);
        }

        Logger.Information("Restoring from {BackupPath}", backupPath);

        // Move current DB to a safety pre-restore folder
        var dbDirectory = Path.GetDirectoryName(_connectionFactory.DatabasePath)!;
        var preRestoreDir = Path.Combine(dbDirectory, "PreRestore");
        Directory.CreateDirectory(preRestoreDir);
        // The current database is copied aside before it is overwritten, so the data present
        // before the restore can be recovered. The copy lives under the database directory with a
        // "PreRestore_" name, so neither GetBackupHistory nor PruneBackups ever lists or deletes
        // it.
        var safetyBackup = Path.Combine(preRestoreDir, $"PreRestore_{DateTime.Now:yyyy-MM-dd_HHmmss}.db");
        // Both copies go through the SQLite backup API, as CreateBackup does: the database runs in
        // WAL mode with pooled connections open, so a plain file copy would miss changes still in
        // the -wal file, and that file would be replayed over the restored pages.
        using var liveConnection = new SqliteConnection($"Data Source={_connectionFactory.DatabasePath}");
        liveConnection.Open();
        using (var safetyConnection = new SqliteConnection($"Data Source={safetyBackup};Pooling=False"))
        {
            safetyConnection.Open();
            liveConnection.BackupDatabase(safetyConnection);
        }

        // Restore from backup
        using var backupConnection = new SqliteConnection($"Data Source={backupPath};Pooling=False");
        backupConnection.Open();
        backupConnection.BackupDatabase(liveConnection);

        Logger.Information("Database restored from {BackupPath}. Safety backup at {SafetyPath}", backupPath, safetyBackup);
    }

    public IReadOnlyList<BackupInfo> GetBackupHistory(string backupFolder)
    {
        // A blank folder means the default one, as in CreateBackup and PruneBackups. A missing
        // folder yields an empty list.
        if (string.IsNullOrWhiteSpace(backupFolder))
        {
            backupFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JewelleryManager", "Backups");
        }

        if (!Directory.Exists(backupFolder))
            return Array.Empty<BackupInfo>();

        return Directory.GetFiles(backupFolder, "JewelleryManager_*.db")
            .Select(f => new FileInfo(f))
            .OrderByDescending(f => f.CreationTime)
            .Select(f => new BackupInfo
            {
                FileName = f.Name,
                FullPath = f.FullName,
                CreatedDate = f.CreationTime,
                SizeBytes = f.Length
            })
            .ToList()
            .AsReadOnly();
    }

    public void PruneBackups(string backupFolder, int keepCount)
    {
        if (string.IsNullOrWhiteSpace(backupFolder))
        {
            backupFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JewelleryManager", "Backups");
        }

        if (!Directory.Exists(backupFolder))
            return;

        var backups = Directory.GetFiles(backupFolder, "JewelleryManager_*.db")
            .Select(f => new FileInfo(f))
            .OrderByDescending(f => f.CreationTime)
            .Skip(keepCount)
            .ToList();

        foreach (var backup in backups)
        {
            Logger.Information("Pruning old backup: {FileName}", backup.Name);
            backup.Delete();
        }
    }
}

public class BackupInfo
{
    public string FileName { get; set; } = string.Empty;
    public string FullPath { get; set; } = string.Empty;
    public DateTime CreatedDate { get; set; }
    public long SizeBytes { get; set; }

    public string SizeDisplay
    {
        get
        {
            // Sizes use binary units with one decimal, so 1536 bytes shows as "1.5 KB" and 3145728
            // bytes as "3.0 MB".
            if (SizeBytes < 1024) return $"{SizeBytes} B";
            if (SizeBytes < 1024 * 1024) return $"{SizeBytes / 1024.0:F1} KB";
            return $"{SizeBytes / (1024.0 * 1024.0):F1} MB";
        }
    }
}
