/*
 * Summarizes a purchase statement: the purchase count, gold and silver fine-weight totals,
 * valuation and payout totals. It starts valid and reconciled with a matching status text, so
 * adding to Discrepancies alone changes neither flag; the code building it has to clear them and
 * change the text.
 */
using JewelleryManager.Domain.Enums;

namespace JewelleryManager.Domain.Models;

public class OwnPurchaseValidationResult
{
    public bool IsValid { get; set; } = true;
    public bool IsReconciled { get; set; } = true;
    public List<string> Discrepancies { get; set; } = new();
    public string ValidationStatusText { get; set; } = "Purchase Accounts Reconciled";

    public int TotalPurchasesCount { get; set; }
    public decimal TotalGoldFineWeight { get; set; }
    public decimal TotalSilverFineWeight { get; set; }
    public decimal TotalPurchaseValuation { get; set; }
    public decimal TotalCashPaid { get; set; }
    public decimal TotalBankPaid { get; set; }
    public decimal TotalSaleAdjusted { get; set; }
    public decimal TotalDisbursed { get; set; }
    public decimal TotalPendingPayable { get; set; }
}
