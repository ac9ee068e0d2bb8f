/*
 * Reads and writes customer rows through Dapper, taking a fresh connection from the factory in
 * each method and disposing it when the method returns. Lookups return null when no row matches,
 * and the list and search results are sorted by name. CreateAsync and UpdateAsync map the Customer
 * entity's properties onto the SQL parameters by name. CreateAsync stores whatever CustomerCode
 * the entity carries, while GetNextCustomerCodeAsync is where this repository gets new codes, from
 * the shared DocumentNumberService.
 */
using Dapper;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.Infrastructure.Database;
using JewelleryManager.Infrastructure.Services;

namespace JewelleryManager.Infrastructure.Repositories;

public class CustomerRepository : ICustomerRepository
{
    private readonly IDbConnectionFactory _connectionFactory;
    private readonly DocumentNumberService _documentNumberService;

    public CustomerRepository(IDbConnectionFactory connectionFactory, DocumentNumberService documentNumberService)
    {
        _connectionFactory = connectionFactory;
        _documentNumberService = documentNumberService;
    }

    public async Task<Customer?> GetByIdAsync(long id)
    {
        using var connection = _connectionFactory.CreateConnection();
        return await connection.QueryFirstOrDefaultAsync<Customer>(
            "SELECT * FROM Customers WHERE Id = @Id;", new { Id = id });
    }

    public async Task<IEnumerable<Customer>> GetAllAsync(bool includeInactive = false)
    {
        using var connection = _connectionFactory.CreateConnection();
        var sql = includeInactive
            ? "SELECT * FROM Customers ORDER BY Name;"
            : "SELECT * FROM Customers WHERE IsActive = 1 ORDER BY Name;";
        return await connection.QueryAsync<Customer>(sql);
    }

    public async Task<IEnumerable<Customer>> SearchAsync(string searchTerm)
    {
        using var connection = _connectionFactory.CreateConnection();
        // The term is wrapped in % so it matches anywhere in the name, mobile or code. An empty or
        // null term becomes %% and returns the first 50 active customers by name, and any % or _
        // the user types acts as a LIKE wildcard.
        var term = $"%{searchTerm}%";
        return await connection.QueryAsync<Customer>(
            @"SELECT * FROM Customers
              WHERE IsActive = 1 AND (Name LIKE @Term OR Mobile LIKE @Term OR CustomerCode LIKE @Term)
              ORDER BY Name LIMIT 50;",
            new { Term = term });
    }

    /// <summary>
    /// The new row id comes from SQLite's last_insert_rowid(), which runs in the same command on
    /// the same connection as the insert.
    /// </summary>
    public async Task<long> CreateAsync(Customer customer)
    {
        using var connection = _connectionFactory.CreateConnection();
        var sql = @"INSERT INTO Customers (CustomerCode, Name, Mobile, AlternateMobile, Address, City, Email, Notes, IsActive)
                    VALUES (@CustomerCode, @Name, @Mobile, @AlternateMobile, @Address, @City, @Email, @Notes, @IsActive);
                    SELECT last_insert_rowid();";
        return await connection.ExecuteScalarAsync<long>(sql, customer);
    }

    /// <summary>
    /// CustomerCode is not in the SET list, so once a code is stored it is kept. ModifiedDate is
    /// stamped from the database clock in local time, not from the entity.
    /// </summary>
    public async Task UpdateAsync(Customer customer)
    {
        using var connection = _connectionFactory.CreateConnection();
        var sql = @"UPDATE Customers SET
                        Name = @Name, Mobile = @Mobile, AlternateMobile = @AlternateMobile,
                        Address = @Address, City = @City, Email = @Email, Notes = @Notes,
                        IsActive = @IsActive, ModifiedDate = datetime('now','localtime')
                    WHERE Id = @Id;";
        await connection.ExecuteAsync(sql, customer);
    }

    /// <summary>
    /// The table and column names, a format key and a fallback pattern go to DocumentNumberService,
    /// which builds the code itself.
    /// </summary>
    public async Task<string> GetNextCustomerCodeAsync()
    {
        return await _documentNumberService.GenerateNextNumberAsync("Customers", "CustomerCode", "Format_Customer", "CUST-{NUM:4}");
    }
}
