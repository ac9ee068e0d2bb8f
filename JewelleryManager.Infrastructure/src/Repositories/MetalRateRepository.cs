/*
 * Stores and looks up per-gram metal rates keyed by date, metal and purity, with Dapper over a
 * connection opened and disposed inside each method. Dates go in as yyyy-MM-dd text, so ordering
 * by Date and comparing with >= follow calendar order.
 */
using Dapper;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.Infrastructure.Database;

namespace JewelleryManager.Infrastructure.Repositories;

public class MetalRateRepository : IMetalRateRepository
{
    private readonly IDbConnectionFactory _connectionFactory;

    public MetalRateRepository(IDbConnectionFactory connectionFactory)
    {
        _connectionFactory = connectionFactory;
    }

    public async Task<MetalRate?> GetByIdAsync(long id)
    {
        using var connection = _connectionFactory.CreateConnection();
        return await connection.QueryFirstOrDefaultAsync<MetalRate>(
            "SELECT * FROM MetalRates WHERE Id = @Id;", new { Id = id });
    }

    public async Task<IEnumerable<MetalRate>> GetByDateAsync(DateTime date)
    {
        using var connection = _connectionFactory.CreateConnection();
        return await connection.QueryAsync<MetalRate>(
            "SELECT * FROM MetalRates WHERE Date = @Date ORDER BY Metal, Purity;",
            new { Date = date.ToString("yyyy-MM-dd") });
    }

    /// <summary>
    /// Sorting the date strings descending and taking one row yields the rate from the most recent
    /// day on record for this metal and purity, or null if none exists.
    /// </summary>
    public async Task<MetalRate?> GetLatestRateAsync(Metal metal, MetalPurity purity)
    {
        using var connection = _connectionFactory.CreateConnection();
        return await connection.QueryFirstOrDefaultAsync<MetalRate>(
            @"SELECT * FROM MetalRates WHERE Metal = @Metal AND Purity = @Purity ORDER BY Date DESC LIMIT 1;",
            new { Metal = (int)metal, Purity = (int)purity });
    }

    /// <summary>
    /// The cutoff is today minus days and is inclusive: with the default 30, a rate dated exactly
    /// thirty days ago is returned. There is no upper bound, so rows dated after today come back as
    /// well.
    /// </summary>
    public async Task<IEnumerable<MetalRate>> GetRateHistoryAsync(Metal metal, MetalPurity purity, int days = 30)
    {
        using var connection = _connectionFactory.CreateConnection();
        var fromDate = DateTime.Today.AddDays(-days).ToString("yyyy-MM-dd");
        return await connection.QueryAsync<MetalRate>(
            @"SELECT * FROM MetalRates
              WHERE Metal = @Metal AND Purity = @Purity AND Date >= @FromDate
              ORDER BY Date DESC;",
            new { Metal = (int)metal, Purity = (int)purity, FromDate = fromDate });
    }

    /// <summary>
    /// INSERT OR REPLACE deletes and re-inserts any existing row that would break a unique or
    /// primary-key constraint, so the Id returned by last_insert_rowid() can differ from the Id the
    /// replaced rate had.
    /// </summary>
    public async Task<long> CreateAsync(MetalRate rate)
    {
        using var connection = _connectionFactory.CreateConnection();
        const string sql = @"INSERT OR REPLACE INTO MetalRates (Date, Metal, Purity, RatePerGram, Notes)
                    VALUES (@Date, @Metal, @Purity, @RatePerGram, @Notes);
                    SELECT last_insert_rowid();";
        return await connection.ExecuteScalarAsync<long>(sql, new
        {
            Date = rate.Date.ToString("yyyy-MM-dd"), Metal = (int)rate.Metal,
            Purity = (int)rate.Purity, rate.RatePerGram, rate.Notes
        });
    }

    /// <summary>
    /// Changes only the rate and notes; the row's date, metal and purity stay fixed.
    /// </summary>
    public async Task UpdateAsync(MetalRate rate)
    {
        using var connection = _connectionFactory.CreateConnection();
        const string sql = @"UPDATE MetalRates SET RatePerGram = @RatePerGram, Notes = @Notes,
              ModifiedDate = datetime('now','localtime') WHERE Id = @Id;";
        await connection.ExecuteAsync(sql, new { rate.Id, rate.RatePerGram, rate.Notes });
    }

    /// <summary>
    /// Deleting an Id that does not exist affects no rows and raises no error.
    /// </summary>
    public async Task DeleteAsync(long id)
    {
        using var connection = _connectionFactory.CreateConnection();
        await connection.ExecuteAsync("DELETE FROM MetalRates WHERE Id = @Id;", new { Id = id });
    }
}
