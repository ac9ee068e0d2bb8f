/*
 * Supplies derived entities an Id and two timestamps set to local time at construction.
 */
namespace JewelleryManager.Domain.Entities;

public abstract class BaseEntity
{
    public long Id { get; set; }
    public DateTime CreatedDate { get; set; } = DateTime.Now;
    public DateTime ModifiedDate { get; set; } = DateTime.Now;
}
