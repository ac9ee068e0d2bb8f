/*
 * Records stock count checks in the StockValidations table, each comparing a system weight with a
 * physical weight for one metal and purity on a date. Dates are stored as yyyy-MM-dd text so the
 * per-day queries match by exact string equality, and the adjustment flag is stored as 1 or 0.
 */
using Dapper;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.Infrastructure.Database;

namespace JewelleryManager.Infrastructure.Repositories;

public class StockValidationRepository : IStockValidationRepository
{
    private readonly IDbConnectionFactory _connectionFactory;

    public StockValidationRepository(IDbConnectionFactory connectionFactory)
    {
        _connectionFactory = connectionFactory;
    }

    public async Task<long> CreateAsync(StockValidation validation)
    {
        using var connection = _connectionFactory.CreateConnection();
        const string sql = @"INSERT INTO StockValidations (ValidationDate, Metal, Purity, SystemWeight, PhysicalWeight,
                    Difference, Reason, AdjustmentCreated, AdjustmentLedgerId)
                    VALUES (@ValidationDate, @Metal, @Purity, @SystemWeight, @PhysicalWeight,
                    @Difference, @Reason, @AdjustmentCreated, @AdjustmentLedgerId);
                    SELECT last_insert_rowid();";
        // Difference is stored as given on the entity rather than computed here from the two
        // weights; the new row's Id is returned.
        return await connection.ExecuteScalarAsync<long>(sql, new
        {
            ValidationDate = validation.ValidationDate.ToString("yyyy-MM-dd"),
            Metal = (int)validation.Metal,
            Purity = (int)validation.Purity,
            validation.SystemWeight, validation.PhysicalWeight, validation.Difference,
            validation.Reason,
            AdjustmentCreated = validation.AdjustmentCreated ? 1 : 0,
            validation.AdjustmentLedgerId
        });
    }

    public async Task<IEnumerable<StockValidation>> GetByDateAsync(DateTime date)
    {
        using var connection = _connectionFactory.CreateConnection();
        // Any time of day on date is ignored, since only the formatted day is compared.
        return await connection.QueryAsync<StockValidation>(
            "SELECT * FROM StockValidations WHERE ValidationDate = @Date ORDER BY Metal, Purity;",
            new { Date = date.ToString("yyyy-MM-dd") });
    }

    public async Task<bool> IsValidationCompletedAsync(DateTime date)
    {
        using var connection = _connectionFactory.CreateConnection();
        // True once at least one validation row exists for the day, whichever metals or purities
        // it covers.
        var count = await connection.ExecuteScalarAsync<int>(
            "SELECT COUNT(*) FROM StockValidations WHERE ValidationDate = @Date;",
            new { Date = date.ToString("yyyy-MM-dd") });
        return count > 0;
    }
}
