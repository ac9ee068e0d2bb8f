/*
 * Appends metal movement entries to the StockLedger table and derives stock balances by summing
 * the in and out columns, rather than reading a stored total. Each entry carries gross and fine
 * weights; gross balances are taken per metal and purity, fine balances per metal across all
 * purities. Enums go in as integers and dates as yyyy-MM-dd text, which the date range query
 * relies on.
 */
using Dapper;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.Infrastructure.Database;

namespace JewelleryManager.Infrastructure.Repositories;

public class StockLedgerRepository : IStockLedgerRepository
{
    private readonly IDbConnectionFactory _connectionFactory;

    public StockLedgerRepository(IDbConnectionFactory connectionFactory)
    {
        _connectionFactory = connectionFactory;
    }

    public async Task<long> CreateAsync(StockLedger entry)
    {
        using var connection = _connectionFactory.CreateConnection();
        const string sql = @"INSERT INTO StockLedger (TransactionDate, Metal, Purity, TransactionType,
                    ReferenceType, ReferenceId, WeightIn, WeightOut, FineWeightIn, FineWeightOut, Remarks)
                    VALUES (@TransactionDate, @Metal, @Purity, @TransactionType,
                    @ReferenceType, @ReferenceId, @WeightIn, @WeightOut, @FineWeightIn, @FineWeightOut, @Remarks);
                    SELECT last_insert_rowid();";
        // Returns the new entry's Id from last_insert_rowid() in the same command.
        return await connection.ExecuteScalarAsync<long>(sql, new
        {
            TransactionDate = entry.TransactionDate.ToString("yyyy-MM-dd"),
            Metal = (int)entry.Metal,
            Purity = (int)entry.Purity,
            TransactionType = (int)entry.TransactionType,
            entry.ReferenceType, entry.ReferenceId,
            entry.WeightIn, entry.WeightOut,
            entry.FineWeightIn, entry.FineWeightOut,
            entry.Remarks
        });
    }

    public async Task<IEnumerable<StockLedger>> GetByDateRangeAsync(DateTime from, DateTime to)
    {
        using var connection = _connectionFactory.CreateConnection();
        // Both ends are inclusive and any time of day on from or to is dropped by the format, so
        // passing the same date twice returns that whole day, newest first.
        return await connection.QueryAsync<StockLedger>(
            @"SELECT * FROM StockLedger WHERE TransactionDate >= @From AND TransactionDate <= @To
              ORDER BY TransactionDate DESC, Id DESC;",
            new { From = from.ToString("yyyy-MM-dd"), To = to.ToString("yyyy-MM-dd") });
    }

    public async Task<decimal> GetCurrentStockAsync(Metal metal, MetalPurity purity)
    {
        using var connection = _connectionFactory.CreateConnection();
        // Gross balance for one metal and purity: entries with WeightIn 10.5 and 2.0 and one with
        // WeightOut 3.0 give 9.5. With no matching rows the sums are NULL and COALESCE turns the
        // result into 0.
        return await connection.ExecuteScalarAsync<decimal>(
            @"SELECT COALESCE(SUM(WeightIn) - SUM(WeightOut), 0) FROM StockLedger
              WHERE Metal = @Metal AND Purity = @Purity;",
            new { Metal = (int)metal, Purity = (int)purity });
    }

    public async Task<decimal> GetCurrentFineStockAsync(Metal metal)
    {
        using var connection = _connectionFactory.CreateConnection();
        // Fine balance summed over every purity of the metal; 0 when the metal has no entries.
        return await connection.ExecuteScalarAsync<decimal>(
            @"SELECT COALESCE(SUM(FineWeightIn) - SUM(FineWeightOut), 0) FROM StockLedger
              WHERE Metal = @Metal;",
            new { Metal = (int)metal });
    }

    public async Task<IEnumerable<StockLedger>> GetByReferenceAsync(string referenceType, long referenceId)
    {
        using var connection = _connectionFactory.CreateConnection();
        // Lists the entries linked to one source record, in Id order.
        return await connection.QueryAsync<StockLedger>(
            "SELECT * FROM StockLedger WHERE ReferenceType = @RefType AND ReferenceId = @RefId ORDER BY Id;",
            new { RefType = referenceType, RefId = referenceId });
    }
}
