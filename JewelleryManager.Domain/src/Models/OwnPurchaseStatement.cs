/*
 * Groups purchase statement entries for a date range with a summary of totals and reconciliation.
 */
namespace JewelleryManager.Domain.Models;

public class OwnPurchaseStatement
{
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public List<OwnPurchaseStatementEntry> Entries { get; set; } = new();
    public OwnPurchaseValidationResult Summary { get; set; } = new();
}
