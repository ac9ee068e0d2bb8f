/*
 * Holds the checks made on a customer statement: balances, invoice and payment counts, and
 * discrepancies. It starts valid and balanced with the verified status text, and nothing ties the
 * flags to the Discrepancies list, so IsValid can be false while the list is empty.
 */
using JewelleryManager.Domain.Entities;

namespace JewelleryManager.Domain.Models;

public class StatementValidationResult
{
    public bool IsValid { get; set; } = true;
    public decimal OpeningBalance { get; set; }
    public decimal TotalDebits { get; set; }
    public decimal TotalCredits { get; set; }
    public decimal ExpectedClosingBalance { get; set; }
    public decimal ActualClosingBalance { get; set; }
    public bool IsMathematicallyBalanced { get; set; } = true;
    
    // Integrity verification attributes
    public int TotalTransactionsCount { get; set; }
    public int TotalInvoicesCount { get; set; }
    public int SettledInvoicesCount { get; set; }
    public int PendingInvoicesCount { get; set; }
    public int UnallocatedPaymentsCount { get; set; }

    public List<string> Discrepancies { get; set; } = new();
    public string ValidationStatusText { get; set; } = "Statement Verified & Balanced";
}
