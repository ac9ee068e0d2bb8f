/*
 * Stores and looks up product tags in the ProductTags table through Dapper over SQLite, with a new
 * connection per method. Tag numbers left blank on create are filled from DocumentNumberService
 * using the "Format_ProductTag" key and a "TAG-{YYYY}-{NUM:4}" default, and a blank barcode falls
 * back to the tag number, so every stored tag can be found by one or the other. Single creates and
 * updates run without a transaction, while CreateBatchAsync wraps its number generation and
 * inserts in one transaction that it commits at the end or rolls back on any error. Lookups by tag
 * number and barcode ignore ASCII case.
 */
using System.Text;
using Dapper;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.Infrastructure.Database;
using JewelleryManager.Infrastructure.Services;

namespace JewelleryManager.Infrastructure.Repositories;

public class ProductTagRepository : IProductTagRepository
{
    private readonly IDbConnectionFactory _connectionFactory;
    /// <summary>
    /// Shared by GetNextTagNumberAsync and CreateBatchAsync; only the batch path hands it an open
    /// transaction.
    /// </summary>
    private readonly DocumentNumberService _documentNumberService;

    public ProductTagRepository(IDbConnectionFactory connectionFactory, DocumentNumberService documentNumberService)
    {
        _connectionFactory = connectionFactory;
        _documentNumberService = documentNumberService;
    }

    public async Task<ProductTag?> GetByIdAsync(long id)
    {
        using var connection = _connectionFactory.CreateConnection();
        return await connection.QuerySingleOrDefaultAsync<ProductTag>(
            "SELECT * FROM ProductTags WHERE Id = @Id;", new { Id = id });
    }

    public async Task<ProductTag?> GetByTagNumberAsync(string tagNumber)
    {
        using var connection = _connectionFactory.CreateConnection();
        // COLLATE NOCASE makes the match ignore ASCII case; if two stored tag numbers differ only
        // in case, both match and QuerySingleOrDefaultAsync throws rather than picking one.
        return await connection.QuerySingleOrDefaultAsync<ProductTag>(
            "SELECT * FROM ProductTags WHERE TagNumber = @TagNumber COLLATE NOCASE;", new { TagNumber = tagNumber });
    }

    public async Task<ProductTag?> GetByBarcodeAsync(string barcode)
    {
        using var connection = _connectionFactory.CreateConnection();
        // The scanned code is trimmed and tried against both Barcode and TagNumber, so a tag
        // labelled with its tag number still resolves; LIMIT 1 keeps the result to one row, though
        // with no ORDER BY which row is not fixed. A null barcode fails on Trim before the query
        // runs.
        return await connection.QuerySingleOrDefaultAsync<ProductTag>(
            "SELECT * FROM ProductTags WHERE Barcode = @Barcode COLLATE NOCASE OR TagNumber = @Barcode COLLATE NOCASE LIMIT 1;", new { Barcode = barcode.Trim() });
    }

    public async Task<IEnumerable<ProductTag>> GetAllAsync(ProductTagStatus? status = null)
    {
        using var connection = _connectionFactory.CreateConnection();
        // The status filter is passed as the enum's integer value; with no status every tag is
        // returned. Both paths list the newest inserts first by Id.
        if (status.HasValue)
        {
            return await connection.QueryAsync<ProductTag>(
                "SELECT * FROM ProductTags WHERE Status = @Status ORDER BY Id DESC;", new { Status = (int)status.Value });
        }
        return await connection.QueryAsync<ProductTag>("SELECT * FROM ProductTags ORDER BY Id DESC;");
    }

    public async Task<IEnumerable<ProductTag>> SearchAsync(string? query, ProductTagStatus? status = null, Metal? metal = null)
    {
        using var connection = _connectionFactory.CreateConnection();
        // 1=1 lets each optional filter below be appended with a leading AND, whichever filters
        // came before it.
        var sql = new StringBuilder("SELECT * FROM ProductTags WHERE 1=1 ");
        var parameters = new DynamicParameters();

        if (status.HasValue)
        {
            sql.Append(" AND Status = @Status");
            parameters.Add("Status", (int)status.Value);
        }

        if (metal.HasValue)
        {
            sql.Append(" AND Metal = @Metal");
            parameters.Add("Metal", (int)metal.Value);
        }

        if (!string.IsNullOrWhiteSpace(query))
        {
            sql.Append(" AND (TagNumber LIKE @Q OR Barcode LIKE @Q OR ItemType LIKE @Q OR Huid LIKE @Q OR Description LIKE @Q)");
            // The trimmed text is wrapped in % for a substring match across five columns, so "
            // ring " becomes "%ring%". A null or blank query adds no text filter.
            parameters.Add("Q", $"%{query.Trim()}%");
        }

        sql.Append(" ORDER BY Id DESC;");

        return await connection.QueryAsync<ProductTag>(sql.ToString(), parameters);
    }

    public async Task<long> CreateAsync(ProductTag tag)
    {
        // The tag number is generated before this method opens its own connection, through a
        // separate call into the numbering service. The passed tag is changed in place: TagNumber,
        // Barcode and finally Id are set on it.
        if (string.IsNullOrWhiteSpace(tag.TagNumber))
        {
            tag.TagNumber = await GetNextTagNumberAsync();
        }
        if (string.IsNullOrWhiteSpace(tag.Barcode))
        {
            tag.Barcode = tag.TagNumber;
        }

        using var connection = _connectionFactory.CreateConnection();
        const string sql = @"
INSERT INTO ProductTags (
    TagNumber, Barcode, ItemType, Metal, Purity, GrossWeight, StoneWeight, NetWeight,
    WastagePercent, MakingChargeMethod, MakingChargeValue, StoneCharge, OtherCharge,
    Huid, Size, Description, CostPrice, Status, SaleId, EstimateId
) VALUES (
    @TagNumber, @Barcode, @ItemType, @Metal, @Purity, @GrossWeight, @StoneWeight, @NetWeight,
    @WastagePercent, @MakingChargeMethod, @MakingChargeValue, @StoneCharge, @OtherCharge,
    @Huid, @Size, @Description, @CostPrice, @Status, @SaleId, @EstimateId
);
SELECT last_insert_rowid();";

        // The tag object itself supplies the parameters, matched to the @ names by property name;
        // the trailing SELECT returns the new rowid.
        var id = await connection.ExecuteScalarAsync<long>(sql, tag);
        tag.Id = id;
        return id;
    }

    public async Task<int> CreateBatchAsync(IEnumerable<ProductTag> tags)
    {
        using var connection = _connectionFactory.CreateConnection();
        // One transaction covers every insert, so either all tags in the batch are stored or none
        // are.
        using var transaction = connection.BeginTransaction();
        try
        {
            // Counts rows sent; an empty sequence commits nothing and returns 0.
            int count = 0;
            const string sql = @"
INSERT INTO ProductTags (
    TagNumber, Barcode, ItemType, Metal, Purity, GrossWeight, StoneWeight, NetWeight,
    WastagePercent, MakingChargeMethod, MakingChargeValue, StoneCharge, OtherCharge,
    Huid, Size, Description, CostPrice, Status, SaleId, EstimateId
) VALUES (
    @TagNumber, @Barcode, @ItemType, @Metal, @Purity, @GrossWeight, @StoneWeight, @NetWeight,
    @WastagePercent, @MakingChargeMethod, @MakingChargeValue, @StoneCharge, @OtherCharge,
    @Huid, @Size, @Description, @CostPrice, @Status, @SaleId, @EstimateId
);";

            foreach (var tag in tags)
            {
                // Tag numbers here are generated one by one inside the loop; the service reads the
                // last number through this transaction, so it sees the numbers already inserted in
                // this batch.
                if (string.IsNullOrWhiteSpace(tag.TagNumber))
                {
                    tag.TagNumber = await _documentNumberService.GenerateNextNumberAsync("ProductTags", "TagNumber", "Format_ProductTag", "TAG-{YYYY}-{NUM:4}", transaction);
                }
                if (string.IsNullOrWhiteSpace(tag.Barcode))
                {
                    tag.Barcode = tag.TagNumber;
                }

                // Generated numbers and barcodes stay on the tag objects even if a later insert
                // fails and the batch is rolled back.
                await connection.ExecuteAsync(sql, tag, transaction);
                count++;
            }

            transaction.Commit();
            return count;
        }
        catch
        {
            // Rollback undoes every insert made so far, then the exception is rethrown unchanged.
            transaction.Rollback();
            throw;
        }
    }

    public async Task UpdateAsync(ProductTag tag)
    {
        using var connection = _connectionFactory.CreateConnection();
        // Every editable column is overwritten from the tag, so fields left unset on the object
        // are written as their defaults; ModifiedDate comes from SQLite's local clock. An Id with
        // no row updates nothing and raises no error.
        const string sql = @"
UPDATE ProductTags SET
    TagNumber = @TagNumber,
    Barcode = @Barcode,
    ItemType = @ItemType,
    Metal = @Metal,
    Purity = @Purity,
    GrossWeight = @GrossWeight,
    StoneWeight = @StoneWeight,
    NetWeight = @NetWeight,
    WastagePercent = @WastagePercent,
    MakingChargeMethod = @MakingChargeMethod,
    MakingChargeValue = @MakingChargeValue,
    StoneCharge = @StoneCharge,
    OtherCharge = @OtherCharge,
    Huid = @Huid,
    Size = @Size,
    Description = @Description,
    CostPrice = @CostPrice,
    Status = @Status,
    SaleId = @SaleId,
    EstimateId = @EstimateId,
    ModifiedDate = datetime('now','localtime')
WHERE Id = @Id;";

        await connection.ExecuteAsync(sql, tag);
    }

    public async Task DeleteAsync(long id)
    {
        using var connection = _connectionFactory.CreateConnection();
        // An Id with no row deletes nothing and is not reported.
        await connection.ExecuteAsync("DELETE FROM ProductTags WHERE Id = @Id;", new { Id = id });
    }

    public async Task MarkAsSoldAsync(long tagId, long saleId)
    {
        using var connection = _connectionFactory.CreateConnection();
        const string sql = @"
UPDATE ProductTags SET
    Status = @Status,
    SaleId = @SaleId,
    ModifiedDate = datetime('now','localtime')
WHERE Id = @Id;";

        // Only status, the sale link and ModifiedDate change; the other columns keep their values.
        await connection.ExecuteAsync(sql, new { Id = tagId, Status = (int)ProductTagStatus.Sold, SaleId = saleId });
    }

    public async Task<string> GetNextTagNumberAsync()
    {
        // Called with no transaction; CreateBatchAsync calls the service directly with its own
        // transaction instead of using this method.
        return await _documentNumberService.GenerateNextNumberAsync("ProductTags", "TagNumber", "Format_ProductTag", "TAG-{YYYY}-{NUM:4}");
    }

    /// <summary>Returns (ItemCount, TotalGrossWeight) for all InStock tags of a given metal.</summary>
    public async Task<(int Count, decimal TotalWeight)> GetInStockSummaryAsync(Metal metal)
    {
        using var connection = _connectionFactory.CreateConnection();
        // Status 1 is written as a literal rather than through the enum. An aggregate without
        // GROUP BY always yields one row and COALESCE makes the weight 0 when no tag matches, so
        // QuerySingleAsync always has a row to read, giving (0, 0) when nothing qualifies.
        const string sql = @"
SELECT COUNT(*) as ItemCount, COALESCE(SUM(GrossWeight), 0) as TotalWeight
FROM ProductTags
WHERE Status = 1 AND Metal = @Metal;";

        var result = await connection.QuerySingleAsync<(int ItemCount, decimal TotalWeight)>(sql, new { Metal = (int)metal });
        return (result.ItemCount, result.TotalWeight);
    }
}
