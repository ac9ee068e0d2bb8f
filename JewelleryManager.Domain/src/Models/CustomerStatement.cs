/*
 * Holds a customer's statement for a date range, with its entries and a validation result.
 */
using JewelleryManager.Domain.Entities;

namespace JewelleryManager.Domain.Models;

public class CustomerStatement
{
    public Customer Customer { get; set; } = new();
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public decimal OpeningBalance { get; set; }
    public decimal TotalDebits { get; set; }
    public decimal TotalCredits { get; set; }
    public decimal NetMovement => TotalDebits - TotalCredits;
    /// <summary>
    /// Derived on each read: opening 1,000 with debits 500 and credits 200 gives movement 300 and
    /// closing 1,300.
    /// </summary>
    public decimal ClosingBalance => OpeningBalance + NetMovement;

    public List<StatementEntry> Entries { get; set; } = new();
    public StatementValidationResult ValidationResult { get; set; } = new();
}
