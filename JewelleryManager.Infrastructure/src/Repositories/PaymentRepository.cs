/*
 * Reads and writes rows of the Payments table with Dapper over SQLite, opening a fresh connection
 * from the factory in each method and disposing it when the method returns. Payment dates are
 * written as "yyyy-MM-dd HH:mm:ss" text, and the range queries compare against strings of the same
 * shape, so date filtering is plain text comparison. Voucher numbers are worked out from the rows
 * already stored, and a number handed out is only written when a payment carrying it is created.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dapper;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.Infrastructure.Database;

namespace JewelleryManager.Infrastructure.Repositories;

public class PaymentRepository : IPaymentRepository
{
    private readonly IDbConnectionFactory _connectionFactory;

    public PaymentRepository(IDbConnectionFactory connectionFactory)
    {
        _connectionFactory = connectionFactory;
    }

    public async Task<long> CreateAsync(Payment payment)
    {
        using var connection = _connectionFactory.CreateConnection();
        // last_insert_rowid() runs in the same command and on the same connection as the INSERT,
        // so the scalar returned is the new row's Id.
        const string sql = @"INSERT INTO Payments (TransactionRefType, ReferenceId, CustomerId, VoucherNumber, ReceivedFromOrPaidTo, PaymentMode, Amount, Notes, PaymentDate)
                    VALUES (@TransactionRefType, @ReferenceId, @CustomerId, @VoucherNumber, @ReceivedFromOrPaidTo, @PaymentMode, @Amount, @Notes, @PaymentDate);
                    SELECT last_insert_rowid();";
        
        // PaymentMode goes in as its integer value, and the date as sortable text so that the ">="
        // and "<=" comparisons in the range queries order it correctly.
        return await connection.ExecuteScalarAsync<long>(sql, new
        {
            payment.TransactionRefType,
            payment.ReferenceId,
            payment.CustomerId,
            payment.VoucherNumber,
            payment.ReceivedFromOrPaidTo,
            PaymentMode = (int)payment.PaymentMode,
            payment.Amount,
            payment.Notes,
            PaymentDate = payment.PaymentDate.ToString("yyyy-MM-dd HH:mm:ss")
        });
    }

    public async Task<IEnumerable<Payment>> GetByReferenceAsync(string referenceType, long referenceId)
    {
        using var connection = _connectionFactory.CreateConnection();
        const string sql = @"SELECT * FROM Payments WHERE TransactionRefType = @RefType AND ReferenceId = @RefId ORDER BY PaymentDate;";
        return await connection.QueryAsync<Payment>(sql, new { RefType = referenceType, RefId = referenceId });
    }

    public async Task<IEnumerable<Payment>> GetByCustomerIdAsync(long customerId, DateTime? from = null, DateTime? to = null)
    {
        using var connection = _connectionFactory.CreateConnection();
        string sql = "SELECT * FROM Payments WHERE CustomerId = @CustomerId";
        // Each bound is added only when given; the unused parameter is still sent, as null, but
        // nothing in the SQL refers to it.
        if (from.HasValue) sql += " AND PaymentDate >= @FromDate";
        if (to.HasValue) sql += " AND PaymentDate <= @ToDate";
        sql += " ORDER BY PaymentDate ASC;";

        // Bounds are widened to whole days, the start to midnight and the end to 23:59:59 of its
        // day, so a payment at 18:30 on the end day passes because "… 18:30:00" sorts before "…
        // 23:59:59"; any time part in from or to is dropped.
        return await connection.QueryAsync<Payment>(sql, new 
        { 
            CustomerId = customerId, 
            FromDate = from?.ToString("yyyy-MM-dd 00:00:00"), 
            ToDate = to?.ToString("yyyy-MM-dd 23:59:59") 
        });
    }

    public async Task<IEnumerable<Payment>> GetByDateRangeAsync(DateTime from, DateTime to, string? transactionRefType = null)
    {
        using var connection = _connectionFactory.CreateConnection();
        string sql = "SELECT * FROM Payments WHERE PaymentDate >= @FromDate AND PaymentDate <= @ToDate";
        // A null, empty or blank type leaves the query across all reference types.
        if (!string.IsNullOrWhiteSpace(transactionRefType)) sql += " AND TransactionRefType = @RefType";
        sql += " ORDER BY PaymentDate ASC;";

        return await connection.QueryAsync<Payment>(sql, new 
        { 
            FromDate = from.ToString("yyyy-MM-dd 00:00:00"), 
            ToDate = to.ToString("yyyy-MM-dd 23:59:59"),
            RefType = transactionRefType
        });
    }

    public async Task<string> GetNextVoucherNumberAsync(string prefix = "REC")
    {
        using var connection = _connectionFactory.CreateConnection();
        // The year comes from the local clock, so in a new year the count of matches is 0 and
        // numbering begins again at 0001.
        int year = DateTime.Now.Year;
        string pattern = $"{prefix}-{year}-%";
        
        // The next number starts from the count of existing matches plus one, and steps over any
        // number already in use, as one typed by hand or left above the count by a deleted voucher.
        int count = await connection.ExecuteScalarAsync<int>(
            "SELECT COUNT(*) FROM Payments WHERE VoucherNumber LIKE @Pattern;", 
            new { Pattern = pattern });

        // Example: with 12 vouchers matching the prefix and year, next starts at 13; if
        // "REC-<year>-0013" is already stored, the loop tries 0014, and so on. D4 pads to at least
        // four digits, so 10000 prints as five.
        int next = count + 1;
        while (await connection.ExecuteScalarAsync<int>(
            "SELECT COUNT(*) FROM Payments WHERE VoucherNumber = @Number;",
            new { Number = $"{prefix}-{year}-{next:D4}" }) > 0)
        {
            next++;
        }

        return $"{prefix}-{year}-{next:D4}";
    }

    public async Task<decimal> GetTotalCustomerPaymentsAsync(long customerId)
    {
        using var connection = _connectionFactory.CreateConnection();
        // COALESCE turns the NULL that SUM gives over no rows into 0; every payment of the
        // customer is added, whatever its TransactionRefType.
        const string sql = @"SELECT COALESCE(SUM(Amount), 0) FROM Payments WHERE CustomerId = @CustomerId;";
        return await connection.ExecuteScalarAsync<decimal>(sql, new { CustomerId = customerId });
    }
}
