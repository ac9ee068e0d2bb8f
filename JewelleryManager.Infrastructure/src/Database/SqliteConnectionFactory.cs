/*
 * Builds one SQLite connection string from a given or default file path, then opens a new
 * connection on each call. Before returning it, each connection gets WAL journaling, foreign-key
 * enforcement and a busy timeout, and the caller owns and disposes it.
 */
using System.Data;
using Microsoft.Data.Sqlite;

namespace JewelleryManager.Infrastructure.Database;

public class SqliteConnectionFactory : IDbConnectionFactory
{
    private readonly string _connectionString;

    public string DatabasePath { get; }

    public SqliteConnectionFactory(string? databasePath = null)
    {
        // A null path falls back to a per-user local application data file, whose folder is
        // created first.
        DatabasePath = databasePath ?? GetDefaultDatabasePath();

        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = DatabasePath,
            DefaultTimeout = 10,
            Mode = SqliteOpenMode.ReadWriteCreate,
        };

        _connectionString = builder.ToString();
    }

    public IDbConnection CreateConnection()
    {
        var connection = new SqliteConnection(_connectionString);
        try
        {
            connection.Open();

            // Enable foreign keys, WAL mode, and busy timeout
            using var cmd = connection.CreateCommand();
            // foreign_keys and busy_timeout apply per connection, so they are set on every open;
            // busy_timeout waits up to 10000 ms for a lock.
            cmd.CommandText = "PRAGMA journal_mode=WAL; PRAGMA foreign_keys=ON; PRAGMA busy_timeout=10000;";
            cmd.ExecuteNonQuery();
        }
        catch
        {
            // The caller never receives a connection that failed here, so it is released here.
            connection.Dispose();
            throw;
        }

        return connection;
    }

    private static string GetDefaultDatabasePath()
    {
        var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var dbFolder = Path.Combine(appData, "JewelleryManager", "Data");
        Directory.CreateDirectory(dbFolder);
        return Path.Combine(dbFolder, "JewelleryManager.db");
    }
}
