/*
 * Persists estimates as a header row in Estimates plus line rows in EstimateItems, and answers
 * lookups, date-range and text searches, and today's figures. CreateAsync and UpdateAsync each run
 * inside one transaction on a single connection, and both use InsertItemsAsync to write the lines,
 * so a header commits only together with its lines. An update replaces the whole item set:
 * existing lines are deleted and the supplied ones reinserted. Dates are stored as yyyy-MM-dd text
 * and enums as integers, and the read queries compare against those same forms.
 */
using Dapper;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.Infrastructure.Database;
using JewelleryManager.Infrastructure.Services;

namespace JewelleryManager.Infrastructure.Repositories;

public class EstimateRepository : IEstimateRepository
{
    private readonly IDbConnectionFactory _connectionFactory;
    private readonly DocumentNumberService _documentNumberService;

    public EstimateRepository(IDbConnectionFactory connectionFactory, DocumentNumberService documentNumberService)
    {
        _connectionFactory = connectionFactory;
        _documentNumberService = documentNumberService;
    }

    public async Task<Estimate?> GetByIdAsync(long id)
    {
        using var connection = _connectionFactory.CreateConnection();
        return await connection.QueryFirstOrDefaultAsync<Estimate>(
            "SELECT * FROM Estimates WHERE Id = @Id;", new { Id = id });
    }

    public async Task<Estimate?> GetByNumberAsync(string estimateNumber)
    {
        using var connection = _connectionFactory.CreateConnection();
        return await connection.QueryFirstOrDefaultAsync<Estimate>(
            "SELECT * FROM Estimates WHERE EstimateNumber = @Number;", new { Number = estimateNumber });
    }

    /// <summary>
    /// Both bounds are cut to yyyy-MM-dd and compared as text, which sorts the same way as the
    /// dates, so the range includes both end days whatever the time of day. Passing the same day as
    /// from and to returns that day's estimates. Results are newest first, with Id breaking ties
    /// within a day.
    /// </summary>
    public async Task<IEnumerable<Estimate>> GetByDateRangeAsync(DateTime from, DateTime to)
    {
        using var connection = _connectionFactory.CreateConnection();
        return await connection.QueryAsync<Estimate>(
            "SELECT * FROM Estimates WHERE Date >= @From AND Date <= @To ORDER BY Date DESC, Id DESC;",
            new { From = from.ToString("yyyy-MM-dd"), To = to.ToString("yyyy-MM-dd") });
    }

    public async Task<IEnumerable<Estimate>> SearchAsync(string searchTerm)
    {
        using var connection = _connectionFactory.CreateConnection();
        // An empty or null term becomes %% and returns the latest 100 estimates. Status is not
        // filtered, so an estimate in any status can match.
        var term = $"%{searchTerm}%";
        return await connection.QueryAsync<Estimate>(
            @"SELECT * FROM Estimates
              WHERE EstimateNumber LIKE @Term OR CustomerName LIKE @Term
              ORDER BY Date DESC, Id DESC LIMIT 100;",
            new { Term = term });
    }

    public async Task<long> CreateAsync(Estimate estimate, IEnumerable<EstimateItem> items)
    {
        using var connection = _connectionFactory.CreateConnection();
        // The transaction is disposed with the method. If an exception escapes before Commit, the
        // catch rolls back the header and any lines already inserted.
        using var transaction = connection.BeginTransaction();
        try
        {
            var sql = @"INSERT INTO Estimates (EstimateNumber, Date, CustomerId, CustomerName, GoldRate, SilverRate,
                              Notes, Status, TotalMetalValue, TotalWastageValue, TotalMakingCharge, TotalStoneCharge,
                              TotalOtherCharge, TotalDiscount, TotalGst, GrandTotal)
                              VALUES (@EstimateNumber, @Date, @CustomerId, @CustomerName, @GoldRate, @SilverRate,
                              @Notes, @Status, @TotalMetalValue, @TotalWastageValue, @TotalMakingCharge, @TotalStoneCharge,
                              @TotalOtherCharge, @TotalDiscount, @TotalGst, @GrandTotal);
                              SELECT last_insert_rowid();";

            // last_insert_rowid() returns the header's new id inside the transaction, and
            // InsertItemsAsync writes that id onto every line.
            var estimateId = await connection.ExecuteScalarAsync<long>(sql, new
            {
                estimate.EstimateNumber,
                Date = estimate.Date.ToString("yyyy-MM-dd"),
                estimate.CustomerId,
                estimate.CustomerName,
                estimate.GoldRate,
                estimate.SilverRate,
                estimate.Notes,
                Status = (int)estimate.Status,
                estimate.TotalMetalValue,
                estimate.TotalWastageValue,
                estimate.TotalMakingCharge,
                estimate.TotalStoneCharge,
                estimate.TotalOtherCharge,
                estimate.TotalDiscount,
                estimate.TotalGst,
                estimate.GrandTotal
            }, transaction);

            // An empty items sequence commits an estimate with no lines.
            await InsertItemsAsync(connection, transaction, estimateId, items);

            transaction.Commit();
            return estimateId;
        }
        catch
        {
            // The rollback comes before the rethrow, so the caller sees the original exception and
            // no partial estimate is left stored.
            transaction.Rollback();
            throw;
        }
    }

    public async Task UpdateAsync(Estimate estimate, IEnumerable<EstimateItem> items)
    {
        using var connection = _connectionFactory.CreateConnection();
        using var transaction = connection.BeginTransaction();
        try
        {
            // EstimateNumber and Date are not in the SET list, so they keep their stored values.
            // Every other header field, including all the totals, is overwritten from the entity.
            var updateSql = @"UPDATE Estimates SET
                              CustomerId = @CustomerId, CustomerName = @CustomerName,
                              GoldRate = @GoldRate, SilverRate = @SilverRate,
                              Notes = @Notes, Status = @Status,
                              TotalMetalValue = @TotalMetalValue, TotalWastageValue = @TotalWastageValue,
                              TotalMakingCharge = @TotalMakingCharge, TotalStoneCharge = @TotalStoneCharge,
                              TotalOtherCharge = @TotalOtherCharge, TotalDiscount = @TotalDiscount,
                              TotalGst = @TotalGst, GrandTotal = @GrandTotal,
                              ModifiedDate = datetime('now','localtime')
                              WHERE Id = @Id;";

            await connection.ExecuteAsync(updateSql, new
            {
                estimate.Id,
                estimate.CustomerId,
                estimate.CustomerName,
                estimate.GoldRate,
                estimate.SilverRate,
                estimate.Notes,
                Status = (int)estimate.Status,
                estimate.TotalMetalValue,
                estimate.TotalWastageValue,
                estimate.TotalMakingCharge,
                estimate.TotalStoneCharge,
                estimate.TotalOtherCharge,
                estimate.TotalDiscount,
                estimate.TotalGst,
                estimate.GrandTotal
            }, transaction);

            // Deleting every line for this estimate before reinserting keeps the stored lines
            // equal to the supplied list, and a line the caller dropped is removed. If the
            // reinsert fails, the rollback restores the old lines.
            await connection.ExecuteAsync("DELETE FROM EstimateItems WHERE EstimateId = @Id;",
                new { estimate.Id }, transaction);

            // estimate.Id is reused for the new lines because the header row keeps its id on
            // update.
            await InsertItemsAsync(connection, transaction, estimate.Id, items);

            transaction.Commit();
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Lines come back ordered by the SortOrder value stored for each item when it was saved.
    /// </summary>
    public async Task<IEnumerable<EstimateItem>> GetItemsAsync(long estimateId)
    {
        using var connection = _connectionFactory.CreateConnection();
        return await connection.QueryAsync<EstimateItem>(
            "SELECT * FROM EstimateItems WHERE EstimateId = @EstimateId ORDER BY SortOrder;",
            new { EstimateId = estimateId });
    }

    public async Task<string> GetNextEstimateNumberAsync()
    {
        return await _documentNumberService.GenerateNextNumberAsync("Estimates", "EstimateNumber", "Format_Estimate", "EST-{YYYY}-{NUM:4}");
    }

    /// <summary>
    /// Counts only estimates dated with today's local date whose Status column holds 1.
    /// </summary>
    public async Task<int> GetTodayCountAsync()
    {
        using var connection = _connectionFactory.CreateConnection();
        return await connection.ExecuteScalarAsync<int>(
            "SELECT COUNT(*) FROM Estimates WHERE Date = @Today AND Status = 1;",
            new { Today = DateTime.Today.ToString("yyyy-MM-dd") });
    }

    public async Task<decimal> GetTodayTotalAsync()
    {
        using var connection = _connectionFactory.CreateConnection();
        // COALESCE makes a day with no matching estimates return 0 instead of NULL.
        return await connection.ExecuteScalarAsync<decimal>(
            "SELECT COALESCE(SUM(GrandTotal), 0) FROM Estimates WHERE Date = @Today AND Status = 1;",
            new { Today = DateTime.Today.ToString("yyyy-MM-dd") });
    }

    /// <summary>
    /// Inserts one row per item, one command at a time on the caller's connection and transaction,
    /// so the lines commit or roll back together with the header. EstimateId comes from the
    /// argument, and the caller's SortOrder is stored unchanged. Metal, Purity and
    /// MakingChargeMethod are cast to int, the same stored form the other queries use for enums.
    /// </summary>
    private static async Task InsertItemsAsync(
        System.Data.IDbConnection connection,
        System.Data.IDbTransaction transaction,
        long estimateId,
        IEnumerable<EstimateItem> items)
    {
        var itemSql = @"INSERT INTO EstimateItems (EstimateId, Metal, JewelleryType, Description,
                        GrossWeight, StoneWeight, NetWeight, Purity, MetalRate,
                        WastagePercent, WastageWeight, WastageValue,
                        MakingChargeMethod, MakingChargeValue, MakingChargeAmount,
                        StoneCharge, OtherCharge, Discount,
                        MetalValue, SubTotal, GstPercent, GstAmount, FinalAmount, SortOrder)
                        VALUES (@EstimateId, @Metal, @JewelleryType, @Description,
                        @GrossWeight, @StoneWeight, @NetWeight, @Purity, @MetalRate,
                        @WastagePercent, @WastageWeight, @WastageValue,
                        @MakingChargeMethod, @MakingChargeValue, @MakingChargeAmount,
                        @StoneCharge, @OtherCharge, @Discount,
                        @MetalValue, @SubTotal, @GstPercent, @GstAmount, @FinalAmount, @SortOrder);";

        foreach (var item in items)
        {
            await connection.ExecuteAsync(itemSql, new
            {
                EstimateId = estimateId,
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
    }
}
