/*
 * Builds two kinds of statement from repository data and then checks each one's arithmetic. The
 * customer statement combines an opening balance from earlier activity with dated debit entries
 * (sales, maintenance) and credit entries (payments, old-metal trade-ins), and gives each entry a
 * running balance. The purchase statement lists old-metal purchase vouchers with their cash and
 * bank payouts. Each Generate method finishes by calling its matching Validate method, which
 * recomputes totals, records discrepancies and sets a status text. The only state is the
 * repositories injected here, so calls can come in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JewelleryManager.Application.Interfaces;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.Domain.Models;

namespace JewelleryManager.Infrastructure.Services;

public class StatementValidationService : IStatementValidationService
{
    /// <summary>
    /// Repositories supplying customers, sales, payments, old-metal purchases and maintenance jobs;
    /// the scheme repository is stored but none of these methods read it.
    /// </summary>
    private readonly ICustomerRepository _customerRepository;
    private readonly ISaleRepository _saleRepository;
    private readonly IPaymentRepository _paymentRepository;
    private readonly IOldMetalPurchaseRepository _oldMetalPurchaseRepository;
    private readonly IMaintenanceRepository _maintenanceRepository;
    private readonly ISchemeRepository _schemeRepository;

    public StatementValidationService(
        ICustomerRepository customerRepository,
        ISaleRepository saleRepository,
        IPaymentRepository paymentRepository,
        IOldMetalPurchaseRepository oldMetalPurchaseRepository,
        IMaintenanceRepository maintenanceRepository,
        ISchemeRepository schemeRepository)
    {
        _customerRepository = customerRepository;
        _saleRepository = saleRepository;
        _paymentRepository = paymentRepository;
        _oldMetalPurchaseRepository = oldMetalPurchaseRepository;
        _maintenanceRepository = maintenanceRepository;
        _schemeRepository = schemeRepository;
    }

    public async Task<CustomerStatement> GenerateCustomerStatementAsync(long customerId, DateTime fromDate, DateTime toDate)
    {
        // If no customer is found, a placeholder with the requested id is used, so a statement is
        // still built instead of failing.
        var customer = await _customerRepository.GetByIdAsync(customerId) ?? new Customer { Id = customerId, Name = "Unknown Customer" };

        // ToDate is pushed to the last tick of the given day, so a time of day passed in with
        // toDate never cuts off entries later that day.
        var statement = new CustomerStatement
        {
            Customer = customer,
            FromDate = fromDate.Date,
            ToDate = toDate.Date.AddDays(1).AddTicks(-1)
        };

        decimal openingDebits = 0m;
        decimal openingCredits = 0m;

        // 1. Calculate Opening Balance (transactions before fromDate)
        var priorSales = (await _saleRepository.GetByCustomerIdAsync(customerId, null, fromDate.Date.AddDays(-1)))
            .Where(s => s.Status != TransactionStatus.Cancelled);
        foreach (var s in priorSales)
        {
            openingDebits += s.GrandTotal;
        }

        // Maintenance charges and payments have no status filter, so every record returned counts
        // towards the opening balance.
        var priorMaints = await _maintenanceRepository.GetByCustomerIdAsync(customerId, null, fromDate.Date.AddDays(-1));
        foreach (var m in priorMaints)
        {
            openingDebits += m.TotalCharge;
        }

        var priorPayments = await _paymentRepository.GetByCustomerIdAsync(customerId, null, fromDate.Date.AddDays(-1));
        foreach (var p in priorPayments)
        {
            openingCredits += p.Amount;
        }

        // Trade-ins only reduce the balance when they are not cancelled and part of their value
        // was set against a sale (AdjustedAmount above zero). A purchase paid out fully in cash
        // adds nothing.
        var priorOldMetal = (await _oldMetalPurchaseRepository.GetByCustomerIdAsync(customerId, null, fromDate.Date.AddDays(-1)))
            .Where(o => o.Status != TransactionStatus.Cancelled && o.AdjustedAmount > 0);
        foreach (var o in priorOldMetal)
        {
            openingCredits += o.AdjustedAmount;
        }

        // A positive balance means the customer owes money. For example, 50,000 of prior sales and
        // charges less 30,000 of payments and adjustments gives 20,000.
        statement.OpeningBalance = openingDebits - openingCredits;

        // 2. Fetch Transactions in Period
        var entries = new List<StatementEntry>();

        var sales = (await _saleRepository.GetByCustomerIdAsync(customerId, fromDate.Date, toDate.Date))
            .Where(s => s.Status != TransactionStatus.Cancelled);
        foreach (var s in sales)
        {
            entries.Add(new StatementEntry
            {
                Date = s.Date,
                ReferenceNumber = s.SaleNumber,
                TransactionType = StatementTransactionType.SaleInvoice,
                Particulars = $"Jewellery Sale Invoice ({s.SaleNumber})",
                DebitAmount = s.GrandTotal,
                CreditAmount = 0m,
                Status = s.Balance <= 0 ? "Settled" : (s.PaymentReceived > 0 ? "Partial" : "Unpaid"),
                ReferenceId = s.Id,
                Notes = s.Notes
            });
        }

        var maints = await _maintenanceRepository.GetByCustomerIdAsync(customerId, fromDate.Date, toDate.Date);
        foreach (var m in maints)
        {
            entries.Add(new StatementEntry
            {
                Date = m.ReceivedDate,
                ReferenceNumber = m.MaintenanceNumber,
                TransactionType = StatementTransactionType.MaintenanceCharge,
                Particulars = $"Maintenance / Repair Service: {m.JewelleryDescription}",
                DebitAmount = m.TotalCharge,
                CreditAmount = 0m,
                Status = m.Status.ToString(),
                ReferenceId = m.Id,
                Notes = m.ProblemDescription
            });
        }

        var payments = await _paymentRepository.GetByCustomerIdAsync(customerId, fromDate.Date, toDate.Date);
        foreach (var p in payments)
        {
            entries.Add(new StatementEntry
            {
                Date = p.PaymentDate,
                ReferenceNumber = !string.IsNullOrWhiteSpace(p.VoucherNumber) ? p.VoucherNumber : $"PAY-{p.Id}",
                TransactionType = StatementTransactionType.PaymentReceipt,
                Particulars = $"Payment Received via {p.PaymentMode}" + (string.IsNullOrWhiteSpace(p.Notes) ? "" : $" ({p.Notes})"),
                DebitAmount = 0m,
                CreditAmount = p.Amount,
                PaymentMode = p.PaymentMode.ToString(),
                Status = "Received",
                ReferenceId = p.Id,
                Notes = p.Notes
            });
        }

        var oldMetals = (await _oldMetalPurchaseRepository.GetByCustomerIdAsync(customerId, fromDate.Date, toDate.Date))
            .Where(o => o.Status != TransactionStatus.Cancelled && o.AdjustedAmount > 0);
        foreach (var o in oldMetals)
        {
            entries.Add(new StatementEntry
            {
                Date = o.Date,
                ReferenceNumber = o.PurchaseNumber,
                TransactionType = StatementTransactionType.OldMetalAdjustment,
                Particulars = $"Old {o.Metal} Trade-in Credit ({o.GrossWeight:N3}g {o.Purity})",
                DebitAmount = 0m,
                CreditAmount = o.AdjustedAmount,
                PaymentMode = "Metal Adjustment",
                Status = "Adjusted",
                ReferenceId = o.Id,
                Notes = o.ItemDescription
            });
        }

        // Sort entries chronologically (Date ASC, then Sales before other entries)
        entries = entries
            .OrderBy(e => e.Date)
            .ThenBy(e => e.TransactionType == StatementTransactionType.SaleInvoice ? 0 : 1)
            .ToList();

        // 3. Calculate Running Balance Step-by-Step
        decimal runningBalance = statement.OpeningBalance;
        decimal totalDebits = 0m;
        decimal totalCredits = 0m;

        // Starting from the opening balance, each entry adds debit minus credit. With opening
        // 20,000, a 10,000 sale gives 30,000, then a 5,000 payment gives 25,000.
        foreach (var entry in entries)
        {
            totalDebits += entry.DebitAmount;
            totalCredits += entry.CreditAmount;
            runningBalance += (entry.DebitAmount - entry.CreditAmount);
            entry.RunningBalance = runningBalance;
        }

        statement.Entries = entries;
        statement.TotalDebits = totalDebits;
        statement.TotalCredits = totalCredits;

        // Perform internal cross-validation of mathematical balance
        statement.ValidationResult = ValidateCustomerStatement(statement);

        return statement;
    }

    /// <summary>
    /// Checks a statement in three passes: the closing-balance identity, each recorded running
    /// balance, and invoice settlement counts. It then chooses one of three status texts.
    /// </summary>
    public StatementValidationResult ValidateCustomerStatement(CustomerStatement statement)
    {
        var result = new StatementValidationResult
        {
            OpeningBalance = statement.OpeningBalance,
            TotalDebits = statement.TotalDebits,
            TotalCredits = statement.TotalCredits,
            ExpectedClosingBalance = statement.OpeningBalance + statement.TotalDebits - statement.TotalCredits,
            ActualClosingBalance = statement.ClosingBalance,
            TotalTransactionsCount = statement.Entries.Count
        };

        decimal diff = Math.Abs(result.ExpectedClosingBalance - result.ActualClosingBalance);
        if (diff > 0.01m)
        {
            // IsValid is only ever set to false in this method, so its starting value comes from
            // the result type.
            result.IsValid = false;
            result.IsMathematicallyBalanced = false;
            result.Discrepancies.Add($"Mathematical balance mismatch: Expected ₹{result.ExpectedClosingBalance:N2} but calculated ₹{result.ActualClosingBalance:N2} (Diff: ₹{diff:N2}).");
        }

        // Check running balances sequence
        decimal currentSum = statement.OpeningBalance;
        for (int i = 0; i < statement.Entries.Count; i++)
        {
            var entry = statement.Entries[i];
            currentSum += (entry.DebitAmount - entry.CreditAmount);
            if (Math.Abs(entry.RunningBalance - currentSum) > 0.01m)
            {
                result.IsValid = false;
                result.Discrepancies.Add($"Running balance anomaly at entry #{i + 1} ({entry.ReferenceNumber}): recorded ₹{entry.RunningBalance:N2} vs expected ₹{currentSum:N2}.");
            }
        }

        // Verify Invoice Settlement completeness
        var saleEntries = statement.Entries.Where(e => e.TransactionType == StatementTransactionType.SaleInvoice).ToList();
        result.TotalInvoicesCount = saleEntries.Count;
        result.SettledInvoicesCount = saleEntries.Count(e => e.Status == "Settled");
        // Any status other than "Settled", including Partial and Unpaid, counts as pending.
        result.PendingInvoicesCount = saleEntries.Count(e => e.Status != "Settled");

        // A closing balance below -0.01 means the customer has paid in advance. This adds a
        // notation but leaves IsValid unchanged, so the status becomes "Verified with Notations".
        // UnallocatedPaymentsCount is set to 1 as a flag rather than counted.
        if (statement.ClosingBalance < -0.01m)
        {
            result.UnallocatedPaymentsCount = 1;
            result.Discrepancies.Add($"Customer has an advance / credit balance of ₹{Math.Abs(statement.ClosingBalance):N2}.");
        }

        // Full reconciliation needs both validity and no notes at all, so an advance balance alone
        // is enough to drop to the second text.
        if (result.IsValid && result.Discrepancies.Count == 0)
        {
            result.ValidationStatusText = "Statement Mathematically Verified & Balanced (100% Reconciled)";
        }
        else if (result.IsValid)
        {
            result.ValidationStatusText = "Statement Verified with Notations";
        }
        else
        {
            result.ValidationStatusText = "⚠️ Statement Reconciliation Discrepancy Found";
        }

        return result;
    }

    /// <summary>
    /// Unlike the customer statement, purchases are not filtered by status, so cancelled vouchers
    /// appear here. ToDate is kept as the bare date, without extending to the end of the day.
    /// </summary>
    public async Task<OwnPurchaseStatement> GeneratePurchaseStatementAsync(DateTime fromDate, DateTime toDate, Metal? metalFilter = null)
    {
        var purchasesQuery = await _oldMetalPurchaseRepository.GetByDateRangeAsync(fromDate.Date, toDate.Date);
        if (metalFilter.HasValue)
        {
            purchasesQuery = purchasesQuery.Where(p => p.Metal == metalFilter.Value);
        }

        var entries = new List<OwnPurchaseStatementEntry>();

        // Entries are sorted by date with the id as a tie-break, which keeps the order fixed for
        // same-day vouchers. Payments are looked up separately for each voucher.
        foreach (var p in purchasesQuery.OrderBy(p => p.Date).ThenBy(p => p.Id))
        {
            // Retrieve associated cash/bank payment records for the Old Metal purchase voucher
            var paymentsForVoucher = (await _paymentRepository.GetByReferenceAsync("OldMetalPurchase", p.Id)).ToList();

            // Payouts are split by mode: Cash goes to the cash column and every other mode goes to
            // the bank column.
            decimal cashPayout = paymentsForVoucher.Where(pm => pm.PaymentMode == PaymentMode.Cash).Sum(pm => pm.Amount);
            decimal bankPayout = paymentsForVoucher.Where(pm => pm.PaymentMode != PaymentMode.Cash).Sum(pm => pm.Amount);

            // If no explicit payment record is found but the payment amount was positive, treat it as a cash payout.
            if (paymentsForVoucher.Count == 0 && p.PaymentAmount > 0)
            {
                // This fallback applies only when there are no payment records at all. If records
                // exist but total less than PaymentAmount, the recorded figures are used.
                cashPayout = p.PaymentAmount;
            }

            var entry = new OwnPurchaseStatementEntry
            {
                Date = p.Date,
                PurchaseNumber = p.PurchaseNumber,
                PartyName = !string.IsNullOrWhiteSpace(p.CustomerName) ? p.CustomerName : "Walk-in Seller",
                CustomerId = p.CustomerId,
                Metal = p.Metal,
                Purity = p.Purity,
                ItemDescription = p.ItemDescription,
                GrossWeight = p.GrossWeight,
                StoneWeight = p.StoneWeight,
                NetWeight = p.NetWeight,
                FineWeight = p.FineWeight,
                MetalRate = p.MetalRate,
                GrossValue = p.GrossValue,
                DeductionAmount = p.DeductionAmount,
                NetPurchaseValue = p.FinalValue,
                CashPayout = cashPayout,
                BankPayout = bankPayout,
                SaleAdjustment = p.AdjustedAmount,
                Status = p.Status,
                Notes = p.Notes
            };

            entries.Add(entry);
        }

        var statement = new OwnPurchaseStatement
        {
            FromDate = fromDate.Date,
            ToDate = toDate.Date,
            Entries = entries
        };

        statement.Summary = ValidatePurchaseStatement(statement);
        return statement;
    }

    /// <summary>
    /// Totals the purchase entries and checks that the total valuation equals amount disbursed plus
    /// amount still payable, within 0.01. It uses the per-entry TotalDisbursed and PendingPayable
    /// values.
    /// </summary>
    public OwnPurchaseValidationResult ValidatePurchaseStatement(OwnPurchaseStatement statement)
    {
        var result = new OwnPurchaseValidationResult
        {
            TotalPurchasesCount = statement.Entries.Count,
            TotalGoldFineWeight = statement.Entries.Where(e => e.Metal == Metal.Gold).Sum(e => e.FineWeight),
            TotalSilverFineWeight = statement.Entries.Where(e => e.Metal == Metal.Silver).Sum(e => e.FineWeight),
            TotalPurchaseValuation = statement.Entries.Sum(e => e.NetPurchaseValue),
            TotalCashPaid = statement.Entries.Sum(e => e.CashPayout),
            TotalBankPaid = statement.Entries.Sum(e => e.BankPayout),
            TotalSaleAdjusted = statement.Entries.Sum(e => e.SaleAdjustment),
            TotalDisbursed = statement.Entries.Sum(e => e.TotalDisbursed),
            TotalPendingPayable = statement.Entries.Sum(e => e.PendingPayable)
        };

        decimal valuationDiff = Math.Abs(result.TotalPurchaseValuation - (result.TotalDisbursed + result.TotalPendingPayable));
        if (valuationDiff > 0.01m)
        {
            result.IsValid = false;
            result.IsReconciled = false;
            result.Discrepancies.Add($"Valuation vs Payout discrepancy: Valuation ₹{result.TotalPurchaseValuation:N2} != Disbursed ₹{result.TotalDisbursed:N2} + Pending ₹{result.TotalPendingPayable:N2} (Diff: ₹{valuationDiff:N2}).");
        }

        // An outstanding payable is reported as a notation with the number of vouchers concerned,
        // but on its own it does not make the result invalid.
        if (result.TotalPendingPayable > 0)
        {
            result.Discrepancies.Add($"Pending unreleased payout amount: ₹{result.TotalPendingPayable:N2} across {statement.Entries.Count(e => e.PendingPayable > 0)} purchase vouchers.");
        }

        // A valid result with nothing pending is fully reconciled. A valid result with a pending
        // amount shows that amount in the status text. Any valuation mismatch gives the
        // discrepancy text.
        if (result.IsValid && result.TotalPendingPayable == 0)
        {
            result.ValidationStatusText = "All Purchase Accounts 100% Reconciled & Disbursed";
        }
        else if (result.IsValid)
        {
            result.ValidationStatusText = $"Purchase Accounts Reconciled (Pending Payout: ₹{result.TotalPendingPayable:N2})";
        }
        else
        {
            result.ValidationStatusText = "⚠️ Purchase Reconciliation Discrepancy Found";
        }

        return result;
    }
}
