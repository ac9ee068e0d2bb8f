/*
 * Holds a customer's installment scheme with its terms, running totals and status, and derives
 * from the status and the installment count which actions are allowed.
 */
using JewelleryManager.Domain.Enums;

namespace JewelleryManager.Domain.Entities;

public class Scheme : BaseEntity
{
    public string SchemeNumber { get; set; } = string.Empty;
    public long CustomerId { get; set; }
    public string? CustomerName { get; set; }

    public SchemeType SchemeType { get; set; }
    public DateTime StartDate { get; set; }
    public int DurationMonths { get; set; }
    public decimal InstallmentAmount { get; set; }
    public decimal TargetAmount { get; set; }
    public decimal? TargetWeight { get; set; }
    public decimal? GoldRateBasis { get; set; }
    public DateTime MaturityDate { get; set; }

    public string? BonusRules { get; set; }
    public string? Notes { get; set; }

    public decimal TotalPaid { get; set; }
    public decimal GoldAccumulated { get; set; }
    public int PaidInstallments { get; set; }

    public SchemeStatus Status { get; set; } = SchemeStatus.Active;

    /// <summary>
    /// Payments are accepted only while Active and while fewer installments are paid than
    /// DurationMonths; with 12 months and 12 paid, no more are accepted.
    /// </summary>
    public bool CanAcceptPayment => Status == SchemeStatus.Active && PaidInstallments < DurationMonths;
    public bool CanRedeem => Status != SchemeStatus.Redeemed && Status != SchemeStatus.Cancelled;
    public bool IsRedeemed => Status == SchemeStatus.Redeemed;
    public bool IsCancelled => Status == SchemeStatus.Cancelled;
    /// <summary>
    /// Counts as matured by status or once paid installments reach the duration, even if Status is
    /// still Active.
    /// </summary>
    public bool IsMatured => Status == SchemeStatus.Matured || PaidInstallments >= DurationMonths;
}
