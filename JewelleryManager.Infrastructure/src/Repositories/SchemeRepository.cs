/*
 * Reads and writes scheme rows and their instalment rows in the Schemes and SchemeInstallments
 * tables, using Dapper over a fresh connection from the factory in each query method. Enums are
 * written as their integer values and dates as yyyy-MM-dd text, so the date filters here compare
 * strings that sort in calendar order. Inserts return the new row id, read with
 * last_insert_rowid() in the same command. The overdue and due counts join instalments back to
 * their scheme and count only unpaid instalments of schemes in the active status.
 */
using Dapper;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.Infrastructure.Database;
using JewelleryManager.Infrastructure.Services;

namespace JewelleryManager.Infrastructure.Repositories;

public class SchemeRepository : ISchemeRepository
{
    /// <summary>
    /// Integer form of the active status, bound as a parameter in GetActiveAsync and both
    /// instalment counts so their SQL matches the integer CreateAsync and UpdateAsync store.
    /// </summary>
    private const int ActiveStatus = (int)SchemeStatus.Active;

    private readonly IDbConnectionFactory _connectionFactory;
    /// <summary>
    /// Used only to produce scheme numbers in GetNextSchemeNumberAsync.
    /// </summary>
    private readonly DocumentNumberService _documentNumberService;

    public SchemeRepository(IDbConnectionFactory connectionFactory, DocumentNumberService documentNumberService)
    {
        _connectionFactory = connectionFactory;
        _documentNumberService = documentNumberService;
    }

    public async Task<Scheme?> GetByIdAsync(long id)
    {
        using var connection = _connectionFactory.CreateConnection();
        // Returns null when no scheme has this id.
        return await connection.QueryFirstOrDefaultAsync<Scheme>(
            "SELECT * FROM Schemes WHERE Id = @Id;", new { Id = id });
    }

    public async Task<IEnumerable<Scheme>> GetAllAsync()
    {
        using var connection = _connectionFactory.CreateConnection();
        return await connection.QueryAsync<Scheme>(
            "SELECT * FROM Schemes ORDER BY Id DESC;");
    }

    public async Task<IEnumerable<Scheme>> GetActiveAsync()
    {
        using var connection = _connectionFactory.CreateConnection();
        // A scheme whose PaidInstallments has reached DurationMonths drops out here even while its
        // status is still active; GetMaturingAsync picks those up instead.
        return await connection.QueryAsync<Scheme>(
            @"SELECT * FROM Schemes WHERE Status = @Active AND PaidInstallments < DurationMonths ORDER BY Id DESC;",
            new { Active = ActiveStatus });
    }

    public async Task<IEnumerable<Scheme>> GetMaturingAsync(int withinDays = 30)
    {
        using var connection = _connectionFactory.CreateConnection();
        // Today plus the window, as yyyy-MM-dd text. With the default 30, a scheme maturing 30
        // days from today matches and one maturing 31 days out does not, unless its status code is
        // 2 or every instalment is paid. Maturity dates already past also match, since the test is
        // <=.
        var toDate = DateTime.Today.AddDays(withinDays).ToString("yyyy-MM-dd");
        // Only rows with status code 1 or 2 are considered, and code 2 rows are listed regardless
        // of date or payments; results come earliest maturity first.
        return await connection.QueryAsync<Scheme>(
            @"SELECT * FROM Schemes 
              WHERE Status IN (1, 2) 
                AND (Status = 2 OR PaidInstallments >= DurationMonths OR MaturityDate <= @ToDate)
              ORDER BY MaturityDate, Id DESC;",
            new { ToDate = toDate });
    }

    public async Task<IEnumerable<Scheme>> GetByCustomerAsync(long customerId)
    {
        using var connection = _connectionFactory.CreateConnection();
        return await connection.QueryAsync<Scheme>(
            "SELECT * FROM Schemes WHERE CustomerId = @CustomerId ORDER BY StartDate DESC;",
            new { CustomerId = customerId });
    }

    public async Task<long> CreateAsync(Scheme scheme)
    {
        using var connection = _connectionFactory.CreateConnection();
        // The scheme number is inserted as given on the entity; this method does not generate one.
        const string sql = @"INSERT INTO Schemes (SchemeNumber, CustomerId, CustomerName, SchemeType, StartDate,
                    DurationMonths, InstallmentAmount, TargetAmount, TargetWeight, GoldRateBasis,
                    MaturityDate, BonusRules, Notes, Status, TotalPaid, GoldAccumulated, PaidInstallments)
                    VALUES (@SchemeNumber, @CustomerId, @CustomerName, @SchemeType, @StartDate,
                    @DurationMonths, @InstallmentAmount, @TargetAmount, @TargetWeight, @GoldRateBasis,
                    @MaturityDate, @BonusRules, @Notes, @Status, @TotalPaid, @GoldAccumulated, @PaidInstallments);
                    SELECT last_insert_rowid();";
        // The trailing SELECT runs on the same connection right after the insert, so the scalar
        // returned is the new scheme's Id.
        return await connection.ExecuteScalarAsync<long>(sql, new
        {
            scheme.SchemeNumber, scheme.CustomerId, scheme.CustomerName,
            SchemeType = (int)scheme.SchemeType,
            StartDate = scheme.StartDate.ToString("yyyy-MM-dd"),
            scheme.DurationMonths, scheme.InstallmentAmount, scheme.TargetAmount,
            scheme.TargetWeight, scheme.GoldRateBasis,
            MaturityDate = scheme.MaturityDate.ToString("yyyy-MM-dd"),
            scheme.BonusRules, scheme.Notes, Status = (int)scheme.Status,
            scheme.TotalPaid, scheme.GoldAccumulated, scheme.PaidInstallments
        });
    }

    public async Task UpdateAsync(Scheme scheme)
    {
        using var connection = _connectionFactory.CreateConnection();
        // Only name, bonus rules, notes, status, totals and paid count are written; changes on the
        // entity to the number, customer id, type, dates, duration, amounts, target or rate basis
        // are not saved. ModifiedDate comes from the database clock in local time. An Id with no
        // row updates nothing and raises no error.
        const string sql = @"UPDATE Schemes SET
                    CustomerName = @CustomerName, BonusRules = @BonusRules, Notes = @Notes,
                    Status = @Status, TotalPaid = @TotalPaid, GoldAccumulated = @GoldAccumulated,
                    PaidInstallments = @PaidInstallments, ModifiedDate = datetime('now','localtime')
                    WHERE Id = @Id;";
        await connection.ExecuteAsync(sql, new
        {
            scheme.Id, scheme.CustomerName, scheme.BonusRules, scheme.Notes,
            Status = (int)scheme.Status, scheme.TotalPaid, scheme.GoldAccumulated,
            scheme.PaidInstallments
        });
    }

    public async Task<string> GetNextSchemeNumberAsync()
    {
        // Passes the table and column to number, the settings key for the format and a format
        // pattern; how the number is built is left to DocumentNumberService.
        return await _documentNumberService.GenerateNextNumberAsync("Schemes", "SchemeNumber", "Format_Scheme", "SCH-{YYYY}-{NUM:4}");
    }

    public async Task<IEnumerable<SchemeInstallment>> GetInstallmentsAsync(long schemeId)
    {
        using var connection = _connectionFactory.CreateConnection();
        // Ordered by InstallmentNumber so the schedule reads in sequence rather than in insert
        // order.
        return await connection.QueryAsync<SchemeInstallment>(
            "SELECT * FROM SchemeInstallments WHERE SchemeId = @SchemeId ORDER BY InstallmentNumber;",
            new { SchemeId = schemeId });
    }

    public async Task<long> CreateInstallmentAsync(SchemeInstallment installment)
    {
        using var connection = _connectionFactory.CreateConnection();
        const string sql = @"INSERT INTO SchemeInstallments (SchemeId, InstallmentNumber, DueDate, PaidDate,
                    AmountReceived, PaymentMode, GoldRate, GoldWeightEarned, ReceiptNumber)
                    VALUES (@SchemeId, @InstallmentNumber, @DueDate, @PaidDate,
                    @AmountReceived, @PaymentMode, @GoldRate, @GoldWeightEarned, @ReceiptNumber);
                    SELECT last_insert_rowid();";
        // A null PaidDate is stored as NULL, which is how the overdue and due counts recognise an
        // unpaid instalment.
        return await connection.ExecuteScalarAsync<long>(sql, new
        {
            installment.SchemeId, installment.InstallmentNumber,
            DueDate = installment.DueDate.ToString("yyyy-MM-dd"),
            PaidDate = installment.PaidDate?.ToString("yyyy-MM-dd"),
            installment.AmountReceived, PaymentMode = (int)installment.PaymentMode,
            installment.GoldRate, installment.GoldWeightEarned, installment.ReceiptNumber
        });
    }

    /// <summary>
    /// Records a payment on a scheduled instalment; the scheme, number and due date stay as first
    /// inserted.
    /// </summary>
    public async Task UpdateInstallmentAsync(SchemeInstallment installment)
    {
        using var connection = _connectionFactory.CreateConnection();
        const string sql = @"UPDATE SchemeInstallments SET
                    PaidDate = @PaidDate, AmountReceived = @AmountReceived, PaymentMode = @PaymentMode,
                    GoldRate = @GoldRate, GoldWeightEarned = @GoldWeightEarned, ReceiptNumber = @ReceiptNumber,
                    ModifiedDate = datetime('now','localtime')
                    WHERE Id = @Id;";
        // A null PaidDate writes NULL back, so the instalment counts as unpaid again in the
        // overdue and due queries.
        await connection.ExecuteAsync(sql, new
        {
            installment.Id,
            PaidDate = installment.PaidDate?.ToString("yyyy-MM-dd"),
            installment.AmountReceived, PaymentMode = (int)installment.PaymentMode,
            installment.GoldRate, installment.GoldWeightEarned, installment.ReceiptNumber
        });
    }

    public async Task<int> GetOverdueInstallmentCountAsync()
    {
        using var connection = _connectionFactory.CreateConnection();
        var today = DateTime.Today.ToString("yyyy-MM-dd");
        // Counts unpaid instalments due strictly before today, for active schemes only; one due
        // today is left to GetDueInstallmentCountAsync, so the two counts never overlap.
        return await connection.ExecuteScalarAsync<int>(
            @"SELECT COUNT(*) FROM SchemeInstallments si
              INNER JOIN Schemes s ON si.SchemeId = s.Id
              WHERE si.PaidDate IS NULL AND si.DueDate < @Today AND s.Status = @Status;",
            new { Today = today, Status = ActiveStatus });
    }

    public async Task<int> GetDueInstallmentCountAsync()
    {
        using var connection = _connectionFactory.CreateConnection();
        var today = DateTime.Today.ToString("yyyy-MM-dd");
        // Same join and filters as the overdue count, but with DueDate equal to today.
        return await connection.ExecuteScalarAsync<int>(
            @"SELECT COUNT(*) FROM SchemeInstallments si
              INNER JOIN Schemes s ON si.SchemeId = s.Id
              WHERE si.PaidDate IS NULL AND si.DueDate = @Today AND s.Status = @Status;",
            new { Today = today, Status = ActiveStatus });
    }
}
