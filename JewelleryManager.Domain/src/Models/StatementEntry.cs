/*
 * Describes one statement line with its debit, credit and running balance; Status defaults to
 * Settled.
 */
using JewelleryManager.Domain.Entities;

namespace JewelleryManager.Domain.Models;

public class StatementEntry
{
    public DateTime Date { get; set; }
    public StatementTransactionType TransactionType { get; set; }
    public string ReferenceNumber { get; set; } = string.Empty;
    public string Particulars { get; set; } = string.Empty;
    public decimal DebitAmount { get; set; }
    public decimal CreditAmount { get; set; }
    public decimal RunningBalance { get; set; }
    public string Status { get; set; } = "Settled";
    public string? PaymentMode { get; set; }
    public string? Notes { get; set; }
    public long ReferenceId { get; set; }

    /// <summary>
    /// With both amounts zero an entry is neither debit nor credit, and with both positive it
    /// counts as both.
    /// </summary>
    public bool IsDebit => DebitAmount > 0;
    public bool IsCredit => CreditAmount > 0;
}
