/*
 * Stores one closing record per business day in DayClosings, converting values to text or integers
 * before they reach SQL. Business dates become yyyy-MM-dd, timestamps become yyyy-MM-dd HH:mm:ss,
 * and booleans become 1 or 0. Reads look a day up by that date string, so the time part of any
 * DateTime passed in is ignored.
 */
using Dapper;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.Infrastructure.Database;

namespace JewelleryManager.Infrastructure.Repositories;

public class DayClosingRepository : IDayClosingRepository
{
    private readonly IDbConnectionFactory _connectionFactory;
    public DayClosingRepository(IDbConnectionFactory connectionFactory) => _connectionFactory = connectionFactory;

    public async Task<DayClosing?> GetByDateAsync(DateTime date)
    {
        using var connection = _connectionFactory.CreateConnection();
        return await connection.QueryFirstOrDefaultAsync<DayClosing>(
            "SELECT * FROM DayClosings WHERE BusinessDate = @Date;", new { Date = date.ToString("yyyy-MM-dd") });
    }

    public async Task<long> CreateAsync(DayClosing closing)
    {
        using var connection = _connectionFactory.CreateConnection();
        var sql = @"INSERT INTO DayClosings (BusinessDate, OpenedAt, ClosedAt, ClosedBy,
                    StockValidationCompleted, IsClosed, Notes)
                    VALUES (@BusinessDate, @OpenedAt, @ClosedAt, @ClosedBy,
                    @StockValidationCompleted, @IsClosed, @Notes);
                    SELECT last_insert_rowid();";
        // Explicit formatting writes the same text form that GetByDateAsync and IsDayClosedAsync
        // compare against. A null ClosedAt stays null and is written as NULL.
        return await connection.ExecuteScalarAsync<long>(sql, new
        {
            BusinessDate = closing.BusinessDate.ToString("yyyy-MM-dd"),
            OpenedAt = closing.OpenedAt.ToString("yyyy-MM-dd HH:mm:ss"),
            ClosedAt = closing.ClosedAt?.ToString("yyyy-MM-dd HH:mm:ss"),
            closing.ClosedBy,
            StockValidationCompleted = closing.StockValidationCompleted ? 1 : 0,
            IsClosed = closing.IsClosed ? 1 : 0,
            closing.Notes
        });
    }

    /// <summary>
    /// Only the closing fields change, so BusinessDate and OpenedAt keep the values written by
    /// CreateAsync.
    /// </summary>
    public async Task UpdateAsync(DayClosing closing)
    {
        using var connection = _connectionFactory.CreateConnection();
        var sql = @"UPDATE DayClosings SET
                    ClosedAt = @ClosedAt, ClosedBy = @ClosedBy,
                    StockValidationCompleted = @StockValidationCompleted,
                    IsClosed = @IsClosed, Notes = @Notes,
                    ModifiedDate = datetime('now','localtime')
                    WHERE Id = @Id;";
        // The booleans are converted to 1 or 0 here as well, so an updated row matches the
        // `IsClosed == 1` test below.
        await connection.ExecuteAsync(sql, new
        {
            closing.Id,
            ClosedAt = closing.ClosedAt?.ToString("yyyy-MM-dd HH:mm:ss"),
            closing.ClosedBy,
            StockValidationCompleted = closing.StockValidationCompleted ? 1 : 0,
            IsClosed = closing.IsClosed ? 1 : 0,
            closing.Notes
        });
    }

    public async Task<bool> IsDayClosedAsync(DateTime date)
    {
        using var connection = _connectionFactory.CreateConnection();
        // A missing row makes Dapper return default(int), which is 0, and COALESCE turns a NULL
        // IsClosed into 0, so both read as an open day. Only a stored 1 reports the day as closed;
        // any other value reports it open.
        var isClosed = await connection.ExecuteScalarAsync<int>(
            "SELECT COALESCE(IsClosed, 0) FROM DayClosings WHERE BusinessDate = @Date;",
            new { Date = date.ToString("yyyy-MM-dd") });
        return isClosed == 1;
    }
}
