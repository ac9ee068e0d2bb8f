/*
 * Records one business day's opening and closing; ClosedAt and ClosedBy are nullable, and IsClosed
 * and StockValidationCompleted are separate flags.
 */
namespace JewelleryManager.Domain.Entities;

public class DayClosing : BaseEntity
{
    public DateTime BusinessDate { get; set; }
    public DateTime OpenedAt { get; set; }
    public DateTime? ClosedAt { get; set; }
    public string? ClosedBy { get; set; }
    public bool StockValidationCompleted { get; set; }
    public bool IsClosed { get; set; }
    public string? Notes { get; set; }
}
