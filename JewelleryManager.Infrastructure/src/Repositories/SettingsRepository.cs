/*
 * Stores application settings as key/value rows with a category in the AppSettings table, opening
 * a new connection per call. Reads return raw strings or AppSetting rows, and SetValueAsync
 * chooses between update and insert by first counting rows with the key.
 */
using Dapper;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.Infrastructure.Database;

namespace JewelleryManager.Infrastructure.Repositories;

public class SettingsRepository : ISettingsRepository
{
    private readonly IDbConnectionFactory _connectionFactory;

    public SettingsRepository(IDbConnectionFactory connectionFactory)
    {
        _connectionFactory = connectionFactory;
    }

    public async Task<string?> GetValueAsync(string key)
    {
        using var connection = _connectionFactory.CreateConnection();
        // Returns null when the key is absent.
        return await connection.QueryFirstOrDefaultAsync<string>(
            "SELECT Value FROM AppSettings WHERE Key = @Key;", new { Key = key });
    }

    public async Task SetValueAsync(string key, string value, string category)
    {
        using var connection = _connectionFactory.CreateConnection();
        // Check if exists
        var exists = await connection.ExecuteScalarAsync<int>(
            "SELECT COUNT(*) FROM AppSettings WHERE Key = @Key;", new { Key = key });

        // An existing key keeps its stored Category; the category argument is used only when the
        // row is inserted.
        if (exists > 0)
        {
            await connection.ExecuteAsync(
                "UPDATE AppSettings SET Value = @Value, ModifiedDate = datetime('now','localtime') WHERE Key = @Key;",
                new { Key = key, Value = value });
        }
        else
        {
            await connection.ExecuteAsync(
                "INSERT INTO AppSettings (Key, Value, Category) VALUES (@Key, @Value, @Category);",
                new { Key = key, Value = value, Category = category });
        }
    }

    public async Task<IEnumerable<AppSetting>> GetByCategoryAsync(string category)
    {
        using var connection = _connectionFactory.CreateConnection();
        // Matches the category exactly; an unknown category yields an empty sequence.
        return await connection.QueryAsync<AppSetting>(
            "SELECT * FROM AppSettings WHERE Category = @Category;", new { Category = category });
    }

    public async Task<IEnumerable<AppSetting>> GetAllAsync()
    {
        using var connection = _connectionFactory.CreateConnection();
        return await connection.QueryAsync<AppSetting>("SELECT * FROM AppSettings;");
    }
}
