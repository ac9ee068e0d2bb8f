/*
 * Persists old-metal purchase records in the OldMetalPurchases table, using Dapper with a new
 * connection opened and disposed in each method. Weights, purity factor, deductions and values
 * arrive already computed on the entity and are stored as given. CreateAsync inserts whatever
 * PurchaseNumber the entity carries, so it has to be fetched through GetNextPurchaseNumberAsync
 * and set first. The two today queries only consider rows whose Status is stored as 1.
 */
using Dapper;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.Infrastructure.Database;
using JewelleryManager.Infrastructure.Services;

namespace JewelleryManager.Infrastructure.Repositories;

public class OldMetalPurchaseRepository : IOldMetalPurchaseRepository
{
    private readonly IDbConnectionFactory _connectionFactory;
    private readonly DocumentNumberService _documentNumberService;

    public OldMetalPurchaseRepository(IDbConnectionFactory connectionFactory, DocumentNumberService documentNumberService)
    {
        _connectionFactory = connectionFactory;
        _documentNumberService = documentNumberService;
    }

    public async Task<OldMetalPurchase?> GetByIdAsync(long id)
    {
        using var connection = _connectionFactory.CreateConnection();
        return await connection.QueryFirstOrDefaultAsync<OldMetalPurchase>(
            "SELECT * FROM OldMetalPurchases WHERE Id = @Id;", new { Id = id });
    }

    /// <summary>
    /// Date-only strings make both ends inclusive whole days; same-day rows come latest insert
    /// first.
    /// </summary>
    public async Task<IEnumerable<OldMetalPurchase>> GetByDateRangeAsync(DateTime from, DateTime to)
    {
        using var connection = _connectionFactory.CreateConnection();
        return await connection.QueryAsync<OldMetalPurchase>(
            "SELECT * FROM OldMetalPurchases WHERE Date >= @From AND Date <= @To ORDER BY Date DESC, Id DESC;",
            new { From = from.ToString("yyyy-MM-dd"), To = to.ToString("yyyy-MM-dd") });
    }

    /// <summary>
    /// Each optional bound adds its clause only when supplied; results run oldest first, with Id
    /// breaking ties within a day.
    /// </summary>
    public async Task<IEnumerable<OldMetalPurchase>> GetByCustomerIdAsync(long customerId, DateTime? from = null, DateTime? to = null)
    {
        using var connection = _connectionFactory.CreateConnection();
        var sql = "SELECT * FROM OldMetalPurchases WHERE CustomerId = @CustomerId";
        if (from.HasValue) sql += " AND Date >= @From";
        if (to.HasValue) sql += " AND Date <= @To";
        sql += " ORDER BY Date ASC, Id ASC;";

        return await connection.QueryAsync<OldMetalPurchase>(sql, new
        {
            CustomerId = customerId,
            From = from?.ToString("yyyy-MM-dd"),
            To = to?.ToString("yyyy-MM-dd")
        });
    }

    /// <summary>
    /// Same inclusive date window as GetByDateRangeAsync, narrowed to one metal by its integer
    /// value.
    /// </summary>
    public async Task<IEnumerable<OldMetalPurchase>> GetByMetalAsync(Metal metal, DateTime from, DateTime to)
    {
        using var connection = _connectionFactory.CreateConnection();
        return await connection.QueryAsync<OldMetalPurchase>(
            @"SELECT * FROM OldMetalPurchases WHERE Metal = @Metal AND Date >= @From AND Date <= @To
              ORDER BY Date DESC, Id DESC;",
            new { Metal = (int)metal, From = from.ToString("yyyy-MM-dd"), To = to.ToString("yyyy-MM-dd") });
    }

    /// <summary>
    /// Returns the new Id via last_insert_rowid() in the same command. Metal, Purity and Status are
    /// written as integers and Date as yyyy-MM-dd, the forms the query methods filter on.
    /// </summary>
    public async Task<long> CreateAsync(OldMetalPurchase purchase)
    {
        using var connection = _connectionFactory.CreateConnection();
        const string sql = @"INSERT INTO OldMetalPurchases (PurchaseNumber, Date, CustomerId, CustomerName, Metal,
                    ItemDescription, GrossWeight, StoneWeight, NetWeight, Purity, PurityFactor, FineWeight,
                    MetalRate, DeductionPercent, DeductionAmount, GrossValue, FinalValue,
                    PaymentAmount, AdjustedAgainstSaleId, AdjustedAmount, Status, Notes)
                    VALUES (@PurchaseNumber, @Date, @CustomerId, @CustomerName, @Metal,
                    @ItemDescription, @GrossWeight, @StoneWeight, @NetWeight, @Purity, @PurityFactor, @FineWeight,
                    @MetalRate, @DeductionPercent, @DeductionAmount, @GrossValue, @FinalValue,
                    @PaymentAmount, @AdjustedAgainstSaleId, @AdjustedAmount, @Status, @Notes);
                    SELECT last_insert_rowid();";
        return await connection.ExecuteScalarAsync<long>(sql, new
        {
            purchase.PurchaseNumber,
            Date = purchase.Date.ToString("yyyy-MM-dd"),
            purchase.CustomerId, purchase.CustomerName, Metal = (int)purchase.Metal,
            purchase.ItemDescription, purchase.GrossWeight, purchase.StoneWeight, purchase.NetWeight,
            Purity = (int)purchase.Purity, purchase.PurityFactor, purchase.FineWeight,
            purchase.MetalRate, purchase.DeductionPercent, purchase.DeductionAmount,
            purchase.GrossValue, purchase.FinalValue, purchase.PaymentAmount,
            purchase.AdjustedAgainstSaleId, purchase.AdjustedAmount, Status = (int)purchase.Status, purchase.Notes
        });
    }

    /// <summary>
    /// After insert only customer name, payment, sale adjustment, status and notes can change;
    /// weights, rates and computed values keep their first stored values. SQLite sets ModifiedDate
    /// in local time, and an unknown Id updates nothing without an error.
    /// </summary>
    public async Task UpdateAsync(OldMetalPurchase purchase)
    {
        using var connection = _connectionFactory.CreateConnection();
        const string sql = @"UPDATE OldMetalPurchases SET
                    CustomerName = @CustomerName, PaymentAmount = @PaymentAmount,
                    AdjustedAgainstSaleId = @AdjustedAgainstSaleId, AdjustedAmount = @AdjustedAmount,
                    Status = @Status, Notes = @Notes, ModifiedDate = datetime('now','localtime')
                    WHERE Id = @Id;";
        await connection.ExecuteAsync(sql, new
        {
            purchase.Id, purchase.CustomerName, purchase.PaymentAmount,
            purchase.AdjustedAgainstSaleId, purchase.AdjustedAmount,
            Status = (int)purchase.Status, purchase.Notes
        });
    }

    /// <summary>
    /// Delegates to DocumentNumberService with this table, its number column, a key name and a
    /// pattern, and returns the generated string without storing it.
    /// </summary>
    public async Task<string> GetNextPurchaseNumberAsync() =>
        await _documentNumberService.GenerateNextNumberAsync("OldMetalPurchases", "PurchaseNumber",
            "Format_OldMetal", "OMP-{YYYY}-{NUM:4}");

    /// <summary>
    /// Counts rows for this metal dated today by the local clock and stored with Status 1; rows in
    /// any other status are left out.
    /// </summary>
    public async Task<int> GetTodayCountAsync(Metal metal)
    {
        using var connection = _connectionFactory.CreateConnection();
        return await connection.ExecuteScalarAsync<int>(
            @"SELECT COUNT(*) FROM OldMetalPurchases WHERE Date = @Today AND Metal = @Metal AND Status = 1;",
            new { Today = DateTime.Today.ToString("yyyy-MM-dd"), Metal = (int)metal });
    }

    /// <summary>
    /// SUM over no matching rows yields NULL, so COALESCE turns it into 0: a day with no purchases
    /// of this metal returns 0 rather than failing the decimal conversion.
    /// </summary>
    public async Task<decimal> GetTodayTotalAsync(Metal metal)
    {
        using var connection = _connectionFactory.CreateConnection();
        return await connection.ExecuteScalarAsync<decimal>(
            @"SELECT COALESCE(SUM(FinalValue), 0) FROM OldMetalPurchases WHERE Date = @Today AND Metal = @Metal AND Status = 1;",
            new { Today = DateTime.Today.ToString("yyyy-MM-dd"), Metal = (int)metal });
    }
}
