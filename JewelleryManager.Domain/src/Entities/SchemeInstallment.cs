/*
 * Records one scheme installment: its number, due date, nullable paid date, amount, mode, the gold
 * rate applied and the gold weight earned.
 */
using JewelleryManager.Domain.Enums;

namespace JewelleryManager.Domain.Entities;

public class SchemeInstallment : BaseEntity
{
    public long SchemeId { get; set; }
    public int InstallmentNumber { get; set; }
    public DateTime DueDate { get; set; }
    public DateTime? PaidDate { get; set; }
    public decimal AmountReceived { get; set; }
    public PaymentMode PaymentMode { get; set; }
    public decimal GoldRate { get; set; }
    public decimal GoldWeightEarned { get; set; }
    public string? ReceiptNumber { get; set; }
}
