/*
 * Reads and writes rows of the Maintenance table with Dapper, opening a fresh connection from the
 * injected factory in every method and disposing it when the method returns, so no connection or
 * transaction is shared between calls. Dates are sent as yyyy-MM-dd text and enums as their
 * integer values, and the date filters compare those strings, which sort in calendar order.
 * CreateAsync inserts whatever MaintenanceNumber the entity carries, so the caller has to fetch
 * one with GetNextMaintenanceNumberAsync and set it before inserting.
 */
using Dapper;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.Infrastructure.Database;
using JewelleryManager.Infrastructure.Services;

namespace JewelleryManager.Infrastructure.Repositories;

public class MaintenanceRepository : IMaintenanceRepository
{
    private readonly IDbConnectionFactory _connectionFactory;
    private readonly DocumentNumberService _documentNumberService;

    public MaintenanceRepository(IDbConnectionFactory connectionFactory, DocumentNumberService documentNumberService)
    {
        _connectionFactory = connectionFactory;
        _documentNumberService = documentNumberService;
    }

    /// <summary>
    /// Returns null when no row has this Id; SELECT * relies on Dapper matching column names to
    /// Maintenance properties.
    /// </summary>
    public async Task<Maintenance?> GetByIdAsync(long id)
    {
        using var connection = _connectionFactory.CreateConnection();
        return await connection.QueryFirstOrDefaultAsync<Maintenance>(
            "SELECT * FROM Maintenance WHERE Id = @Id;", new { Id = id });
    }

    /// <summary>
    /// Status is stored as the enum's integer, hence the cast; results come newest received first.
    /// </summary>
    public async Task<IEnumerable<Maintenance>> GetByStatusAsync(MaintenanceStatus status)
    {
        using var connection = _connectionFactory.CreateConnection();
        return await connection.QueryAsync<Maintenance>(
            "SELECT * FROM Maintenance WHERE Status = @Status ORDER BY ReceivedDate DESC;",
            new { Status = (int)status });
    }

    /// <summary>
    /// Both bounds are cut to date-only strings, so any time of day on from or to is dropped and
    /// both end days are included: a to value late in the evening still matches every row received
    /// that day. Id DESC gives same-day rows a fixed order, latest insert first.
    /// </summary>
    public async Task<IEnumerable<Maintenance>> GetByDateRangeAsync(DateTime from, DateTime to)
    {
        using var connection = _connectionFactory.CreateConnection();
        return await connection.QueryAsync<Maintenance>(
            @"SELECT * FROM Maintenance WHERE ReceivedDate >= @From AND ReceivedDate <= @To
              ORDER BY ReceivedDate DESC, Id DESC;",
            new { From = from.ToString("yyyy-MM-dd"), To = to.ToString("yyyy-MM-dd") });
    }

    /// <summary>
    /// Each bound is optional and its clause is appended only when it has a value, so the SQL is
    /// built from fixed fragments while the values still travel as parameters. Unlike the date
    /// range query, rows come oldest first, with Id breaking ties.
    /// </summary>
    public async Task<IEnumerable<Maintenance>> GetByCustomerIdAsync(long customerId, DateTime? from = null, DateTime? to = null)
    {
        using var connection = _connectionFactory.CreateConnection();
        var sql = "SELECT * FROM Maintenance WHERE CustomerId = @CustomerId";
        if (from.HasValue) sql += " AND ReceivedDate >= @From";
        if (to.HasValue) sql += " AND ReceivedDate <= @To";
        sql += " ORDER BY ReceivedDate ASC, Id ASC;";

        // From and To are null when their bound was not given; they are still passed but are then
        // not referenced by the SQL.
        return await connection.QueryAsync<Maintenance>(sql, new
        {
            CustomerId = customerId,
            From = from?.ToString("yyyy-MM-dd"),
            To = to?.ToString("yyyy-MM-dd")
        });
    }

    /// <summary>
    /// Inserts every column except Id and ModifiedDate and returns the new row's Id from SQLite's
    /// last_insert_rowid(), run in the same command on the same connection. TotalCharge and Balance
    /// are stored as given; nothing here derives them from the charges or the advance.
    /// </summary>
    public async Task<long> CreateAsync(Maintenance maintenance)
    {
        using var connection = _connectionFactory.CreateConnection();
        const string sql = @"INSERT INTO Maintenance (MaintenanceNumber, CustomerId, CustomerName, ReceivedDate,
                    ExpectedDeliveryDate, ActualDeliveryDate, JewelleryDescription, Metal, Purity, Weight,
                    ProblemDescription, WorkRequired, LabourCharge, MaterialAddedWeight, MaterialRemovedWeight,
                    OtherCharges, TotalCharge, Advance, Balance, Status, Notes)
                    VALUES (@MaintenanceNumber, @CustomerId, @CustomerName, @ReceivedDate,
                    @ExpectedDeliveryDate, @ActualDeliveryDate, @JewelleryDescription, @Metal, @Purity, @Weight,
                    @ProblemDescription, @WorkRequired, @LabourCharge, @MaterialAddedWeight, @MaterialRemovedWeight,
                    @OtherCharges, @TotalCharge, @Advance, @Balance, @Status, @Notes);
                    SELECT last_insert_rowid();";
        return await connection.ExecuteScalarAsync<long>(sql, new
        {
            maintenance.MaintenanceNumber, maintenance.CustomerId, maintenance.CustomerName,
            ReceivedDate = maintenance.ReceivedDate.ToString("yyyy-MM-dd"),
            ExpectedDeliveryDate = maintenance.ExpectedDeliveryDate?.ToString("yyyy-MM-dd"),
            ActualDeliveryDate = maintenance.ActualDeliveryDate?.ToString("yyyy-MM-dd"),
            maintenance.JewelleryDescription, Metal = (int)maintenance.Metal,
            Purity = (int)maintenance.Purity, maintenance.Weight, maintenance.ProblemDescription,
            maintenance.WorkRequired, maintenance.LabourCharge, maintenance.MaterialAddedWeight,
            maintenance.MaterialRemovedWeight, maintenance.OtherCharges, maintenance.TotalCharge,
            maintenance.Advance, maintenance.Balance, Status = (int)maintenance.Status, maintenance.Notes
        });
    }

    /// <summary>
    /// Overwrites the editable columns of the row with this Id; MaintenanceNumber, CustomerId and
    /// ReceivedDate are not in the SET list, so they keep their inserted values. SQLite stamps
    /// ModifiedDate in local time, and an unknown Id changes nothing without an error because the
    /// affected-row count is discarded.
    /// </summary>
    public async Task UpdateAsync(Maintenance maintenance)
    {
        using var connection = _connectionFactory.CreateConnection();
        const string sql = @"UPDATE Maintenance SET
                    CustomerName = @CustomerName,
                    ExpectedDeliveryDate = @ExpectedDeliveryDate,
                    ActualDeliveryDate = @ActualDeliveryDate,
                    JewelleryDescription = @JewelleryDescription,
                    Metal = @Metal, Purity = @Purity, Weight = @Weight,
                    ProblemDescription = @ProblemDescription, WorkRequired = @WorkRequired,
                    LabourCharge = @LabourCharge, MaterialAddedWeight = @MaterialAddedWeight,
                    MaterialRemovedWeight = @MaterialRemovedWeight, OtherCharges = @OtherCharges,
                    TotalCharge = @TotalCharge, Advance = @Advance, Balance = @Balance,
                    Status = @Status, Notes = @Notes, ModifiedDate = datetime('now','localtime')
                    WHERE Id = @Id;";
        await connection.ExecuteAsync(sql, new
        {
            maintenance.Id, maintenance.CustomerName,
            ExpectedDeliveryDate = maintenance.ExpectedDeliveryDate?.ToString("yyyy-MM-dd"),
            ActualDeliveryDate = maintenance.ActualDeliveryDate?.ToString("yyyy-MM-dd"),
            maintenance.JewelleryDescription, Metal = (int)maintenance.Metal,
            Purity = (int)maintenance.Purity, maintenance.Weight, maintenance.ProblemDescription,
            maintenance.WorkRequired, maintenance.LabourCharge, maintenance.MaterialAddedWeight,
            maintenance.MaterialRemovedWeight, maintenance.OtherCharges, maintenance.TotalCharge,
            maintenance.Advance, maintenance.Balance, Status = (int)maintenance.Status, maintenance.Notes
        });
    }

    /// <summary>
    /// Passes the table, its number column, a key name and a pattern to DocumentNumberService and
    /// returns the string it produces; nothing is written here.
    /// </summary>
    public async Task<string> GetNextMaintenanceNumberAsync() =>
        await _documentNumberService.GenerateNextNumberAsync("Maintenance", "MaintenanceNumber",
            "Format_Maintenance", "MNT-{YYYY}-{NUM:4}");

    /// <summary>
    /// Matches ReceivedDate exactly against today by the local machine clock, so it counts jobs
    /// received today whatever their status.
    /// </summary>
    public async Task<int> GetTodayCountAsync()
    {
        using var connection = _connectionFactory.CreateConnection();
        return await connection.ExecuteScalarAsync<int>(
            "SELECT COUNT(*) FROM Maintenance WHERE ReceivedDate = @Today;",
            new { Today = DateTime.Today.ToString("yyyy-MM-dd") });
    }

    /// <summary>
    /// Counts every job currently in the Ready status, with no date limit.
    /// </summary>
    public async Task<int> GetReadyForDeliveryCountAsync()
    {
        using var connection = _connectionFactory.CreateConnection();
        return await connection.ExecuteScalarAsync<int>(
            "SELECT COUNT(*) FROM Maintenance WHERE Status = @Status;",
            new { Status = (int)MaintenanceStatus.Ready });
    }
}
