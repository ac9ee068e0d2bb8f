/*
 * Manages the JewelleryItems catalogue: each entry has an item type, a metal and defaults for
 * purity, making-charge method and wastage percent. Every method takes its own connection from the
 * factory. The enums are written as integers and IsActive as 1 or 0, which are the forms
 * GetByMetalAsync and the active-only list filter on. Inactive entries stay in the table;
 * GetAllAsync hides them unless asked, and GetByMetalAsync always hides them.
 */
using Dapper;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.Infrastructure.Database;

namespace JewelleryManager.Infrastructure.Repositories;

public class JewelleryItemRepository : IJewelleryItemRepository
{
    private readonly IDbConnectionFactory _connectionFactory;
    public JewelleryItemRepository(IDbConnectionFactory connectionFactory) => _connectionFactory = connectionFactory;

    public async Task<JewelleryItem?> GetByIdAsync(long id)
    {
        using var connection = _connectionFactory.CreateConnection();
        return await connection.QueryFirstOrDefaultAsync<JewelleryItem>(
            "SELECT * FROM JewelleryItems WHERE Id = @Id;", new { Id = id });
    }

    /// <summary>
    /// Inactive entries appear only when includeInactive is true, and both variants are ordered by
    /// ItemType.
    /// </summary>
    public async Task<IEnumerable<JewelleryItem>> GetAllAsync(bool includeInactive = false)
    {
        using var connection = _connectionFactory.CreateConnection();
        var sql = includeInactive
            ? "SELECT * FROM JewelleryItems ORDER BY ItemType;"
            : "SELECT * FROM JewelleryItems WHERE IsActive = 1 ORDER BY ItemType;";
        return await connection.QueryAsync<JewelleryItem>(sql);
    }

    /// <summary>
    /// The enum is cast to int to match the stored column value. Only active items are returned,
    /// and there is no option to include inactive ones.
    /// </summary>
    public async Task<IEnumerable<JewelleryItem>> GetByMetalAsync(Metal metal)
    {
        using var connection = _connectionFactory.CreateConnection();
        return await connection.QueryAsync<JewelleryItem>(
            "SELECT * FROM JewelleryItems WHERE Metal = @Metal AND IsActive = 1 ORDER BY ItemType;",
            new { Metal = (int)metal });
    }

    /// <summary>
    /// The new id comes from last_insert_rowid(), evaluated on the same connection right after the
    /// insert.
    /// </summary>
    public async Task<long> CreateAsync(JewelleryItem item)
    {
        using var connection = _connectionFactory.CreateConnection();
        var sql = @"INSERT INTO JewelleryItems (ItemType, Metal, DefaultPurity, DefaultMakingChargeMethod, DefaultWastagePercent, IsActive)
                    VALUES (@ItemType, @Metal, @DefaultPurity, @DefaultMakingChargeMethod, @DefaultWastagePercent, @IsActive);
                    SELECT last_insert_rowid();";
        return await connection.ExecuteScalarAsync<long>(sql, new
        {
            item.ItemType,
            Metal = (int)item.Metal,
            DefaultPurity = (int)item.DefaultPurity,
            DefaultMakingChargeMethod = (int)item.DefaultMakingChargeMethod,
            item.DefaultWastagePercent,
            IsActive = item.IsActive ? 1 : 0
        });
    }

    /// <summary>
    /// Every column, including Metal and IsActive, is overwritten from the entity. Setting IsActive
    /// to false hides the item from the active lists without deleting the row, and ModifiedDate is
    /// taken from the database's local clock.
    /// </summary>
    public async Task UpdateAsync(JewelleryItem item)
    {
        using var connection = _connectionFactory.CreateConnection();
        var sql = @"UPDATE JewelleryItems SET
                        ItemType = @ItemType, Metal = @Metal, DefaultPurity = @DefaultPurity,
                        DefaultMakingChargeMethod = @DefaultMakingChargeMethod,
                        DefaultWastagePercent = @DefaultWastagePercent,
                        IsActive = @IsActive, ModifiedDate = datetime('now','localtime')
                    WHERE Id = @Id;";
        await connection.ExecuteAsync(sql, new
        {
            item.Id,
            item.ItemType,
            Metal = (int)item.Metal,
            DefaultPurity = (int)item.DefaultPurity,
            DefaultMakingChargeMethod = (int)item.DefaultMakingChargeMethod,
            item.DefaultWastagePercent,
            IsActive = item.IsActive ? 1 : 0
        });
    }
}
