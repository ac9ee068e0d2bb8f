/*
 * Persists sales and their line items in the Sales and SaleItems tables with Dapper over SQLite,
 * opening a fresh connection in each method. Sale dates are stored as "yyyy-MM-dd" text, and every
 * date filter formats its bounds the same way, so range checks are text comparisons over whole
 * days. CreateAsync writes the header and all items in one transaction, linking each item to the
 * header's new rowid; UpdateAsync later changes only the header's name, notes, status and totals.
 * Sale numbers come from DocumentNumberService with the "Format_Sale" key and a
 * "SAL-{YYYY}-{NUM:4}" default.
 */
using Dapper;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.Infrastructure.Database;
using JewelleryManager.Infrastructure.Services;

namespace JewelleryManager.Infrastructure.Repositories;

public class SaleRepository : ISaleRepository
{
    private readonly IDbConnectionFactory _connectionFactory;
    private readonly DocumentNumberService _documentNumberService;

    public SaleRepository(IDbConnectionFactory connectionFactory, DocumentNumberService documentNumberService)
    {
        _connectionFactory = connectionFactory;
        _documentNumberService = documentNumberService;
    }

    public async Task<Sale?> GetByIdAsync(long id)
    {
        using var connection = _connectionFactory.CreateConnection();
        // QueryFirstOrDefaultAsync returns null when no sale has this Id.
        return await connection.QueryFirstOrDefaultAsync<Sale>(
            "SELECT * FROM Sales WHERE Id = @Id;", new { Id = id });
    }

    public async Task<IEnumerable<Sale>> GetByDateRangeAsync(DateTime from, DateTime to)
    {
        using var connection = _connectionFactory.CreateConnection();
        // Both bounds are inclusive whole days; any time part of from or to is dropped by the
        // format. Sales on the same day are ordered by Id, newest first.
        const string sql = "SELECT * FROM Sales WHERE Date >= @From AND Date <= @To ORDER BY Date DESC, Id DESC;";
        return await connection.QueryAsync<Sale>(sql, new { From = from.ToString("yyyy-MM-dd"), To = to.ToString("yyyy-MM-dd") });
    }

    public async Task<IEnumerable<Sale>> GetByCustomerIdAsync(long customerId, DateTime? from = null, DateTime? to = null)
    {
        using var connection = _connectionFactory.CreateConnection();
        string sql = "SELECT * FROM Sales WHERE CustomerId = @CustomerId";
        // Each bound is appended only when present, leaving the range open on that side; results
        // run oldest first, the reverse of GetByDateRangeAsync.
        if (from.HasValue) sql += " AND Date >= @From";
        if (to.HasValue) sql += " AND Date <= @To";
        sql += " ORDER BY Date ASC, Id ASC;";

        return await connection.QueryAsync<Sale>(sql, new 
        { 
            CustomerId = customerId, 
            From = from?.ToString("yyyy-MM-dd"), 
            To = to?.ToString("yyyy-MM-dd") 
        });
    }

    public async Task<IEnumerable<SaleItem>> GetItemsAsync(long saleId)
    {
        using var connection = _connectionFactory.CreateConnection();
        // SortOrder fixes the line order; Id breaks ties in insert order.
        const string sql = "SELECT * FROM SaleItems WHERE SaleId = @SaleId ORDER BY SortOrder, Id;";
        return await connection.QueryAsync<SaleItem>(sql, new { SaleId = saleId });
    }

    public async Task<long> CreateAsync(Sale sale, IEnumerable<SaleItem> items)
    {
        using var connection = _connectionFactory.CreateConnection();
        // The header and its items share this transaction, so a failure on any item leaves no
        // partial sale behind.
        using var transaction = connection.BeginTransaction();
        try
        {
            const string saleSql = @"INSERT INTO Sales (SaleNumber, Date, CustomerId, CustomerName, EstimateId,
                              Notes, Status, TotalAmount, OldMetalAdjustment, SchemeRedemption,
                              PaymentReceived, Balance, GrandTotal)
                              VALUES (@SaleNumber, @Date, @CustomerId, @CustomerName, @EstimateId,
                              @Notes, @Status, @TotalAmount, @OldMetalAdjustment, @SchemeRedemption,
                              @PaymentReceived, @Balance, @GrandTotal);
                              SELECT last_insert_rowid();";
            // The date is cut to its day and Status stored as its integer; last_insert_rowid() on
            // the same connection gives the new sale's Id, which is returned but not set on the
            // passed Sale.
            var saleId = await connection.ExecuteScalarAsync<long>(saleSql, new
            {
                sale.SaleNumber,
                Date = sale.Date.ToString("yyyy-MM-dd"),
                sale.CustomerId,
                sale.CustomerName,
                sale.EstimateId,
                sale.Notes,
                Status = (int)sale.Status,
                sale.TotalAmount,
                sale.OldMetalAdjustment,
                sale.SchemeRedemption,
                sale.PaymentReceived,
                sale.Balance,
                sale.GrandTotal
            }, transaction);

            const string itemSql = @"INSERT INTO SaleItems (SaleId, Metal, JewelleryType, Description,
                            GrossWeight, StoneWeight, NetWeight, Purity, MetalRate,
                            WastagePercent, WastageWeight, WastageValue,
                            MakingChargeMethod, MakingChargeValue, MakingChargeAmount,
                            StoneCharge, OtherCharge, Discount,
                            MetalValue, SubTotal, GstPercent, GstAmount, FinalAmount, SortOrder)
                            VALUES (@SaleId, @Metal, @JewelleryType, @Description,
                            @GrossWeight, @StoneWeight, @NetWeight, @Purity, @MetalRate,
                            @WastagePercent, @WastageWeight, @WastageValue,
                            @MakingChargeMethod, @MakingChargeValue, @MakingChargeAmount,
                            @StoneCharge, @OtherCharge, @Discount,
                            @MetalValue, @SubTotal, @GstPercent, @GstAmount, @FinalAmount, @SortOrder);";

            // Each item is linked by the saleId just returned, not by any SaleId already on the
            // item; an empty sequence stores a sale with no items.
            foreach (var item in items)
            {
                // Metal, Purity and MakingChargeMethod are stored as their integer values.
                await connection.ExecuteAsync(itemSql, new
                {
                    SaleId = saleId,
                    Metal = (int)item.Metal,
                    item.JewelleryType,
                    item.Description,
                    item.GrossWeight,
                    item.StoneWeight,
                    item.NetWeight,
                    Purity = (int)item.Purity,
                    item.MetalRate,
                    item.WastagePercent,
                    item.WastageWeight,
                    item.WastageValue,
                    MakingChargeMethod = (int)item.MakingChargeMethod,
                    item.MakingChargeValue,
                    item.MakingChargeAmount,
                    item.StoneCharge,
                    item.OtherCharge,
                    item.Discount,
                    item.MetalValue,
                    item.SubTotal,
                    item.GstPercent,
                    item.GstAmount,
                    item.FinalAmount,
                    item.SortOrder
                }, transaction);
            }

            transaction.Commit();
            return saleId;
        }
        catch
        {
            // Rolls back the header and any items already inserted, then rethrows the original
            // exception.
            transaction.Rollback();
            throw;
        }
    }

    public async Task UpdateAsync(Sale sale)
    {
        using var connection = _connectionFactory.CreateConnection();
        // SaleNumber, Date, CustomerId and EstimateId are not in the SET list and cannot change
        // here, and rows in SaleItems are left as they are. An unknown Id updates nothing without
        // error.
        const string sql = @"UPDATE Sales SET
                    CustomerName = @CustomerName,
                    Notes = @Notes,
                    Status = @Status,
                    TotalAmount = @TotalAmount,
                    OldMetalAdjustment = @OldMetalAdjustment,
                    SchemeRedemption = @SchemeRedemption,
                    PaymentReceived = @PaymentReceived,
                    Balance = @Balance,
                    GrandTotal = @GrandTotal,
                    ModifiedDate = datetime('now','localtime')
                    WHERE Id = @Id;";
        await connection.ExecuteAsync(sql, new
        {
            sale.Id,
            sale.CustomerName,
            sale.Notes,
            Status = (int)sale.Status,
            sale.TotalAmount,
            sale.OldMetalAdjustment,
            sale.SchemeRedemption,
            sale.PaymentReceived,
            sale.Balance,
            sale.GrandTotal
        });
    }

    public async Task<string> GetNextSaleNumberAsync()
    {
        // Called without a transaction; the number appears in Sales only once CreateAsync inserts
        // a sale carrying it.
        return await _documentNumberService.GenerateNextNumberAsync("Sales", "SaleNumber", "Format_Sale", "SAL-{YYYY}-{NUM:4}");
    }

    public async Task<int> GetTodayCountAsync()
    {
        using var connection = _connectionFactory.CreateConnection();
        // Today is formatted from the local clock the same way CreateAsync writes Date, so
        // equality matches every sale of the day; only rows with Status 1 are counted.
        const string sql = "SELECT COUNT(*) FROM Sales WHERE Date = @Today AND Status = 1;";
        return await connection.ExecuteScalarAsync<int>(sql, new { Today = DateTime.Today.ToString("yyyy-MM-dd") });
    }

    public async Task<decimal> GetTodayTotalAsync()
    {
        using var connection = _connectionFactory.CreateConnection();
        // COALESCE gives 0 instead of NULL on a day with no Status 1 sales, so the decimal
        // conversion always has a value.
        const string sql = "SELECT COALESCE(SUM(GrandTotal), 0) FROM Sales WHERE Date = @Today AND Status = 1;";
        return await connection.ExecuteScalarAsync<decimal>(sql, new { Today = DateTime.Today.ToString("yyyy-MM-dd") });
    }
}
