namespace JewelleryManager.Domain.Enums;

/// <summary>
/// Metal type.
/// </summary>
public enum Metal
{
    /// <summary>
    /// Numbering starts at 1, so default(Metal), which is 0, is not a member.
    /// </summary>
    Gold = 1,
    Silver = 2
}

/// <summary>
/// Metal purity levels.
/// </summary>
public enum MetalPurity
{
    /// <summary>
    /// Gold purities use the 100s and silver the 200s. PurityHelper's tables are keyed by these
    /// members.
    /// </summary>
    Gold24K = 100,
    Gold22K = 101,
    Gold20K = 102,
    Gold18K = 103,
    Gold23K = 104,
    Gold21K = 105,
    Gold14K = 106,
    Gold9K = 107,
    Silver999 = 200,
    Silver925 = 201
}

/// <summary>
/// Making charge calculation method.
/// </summary>
public enum MakingChargeMethod
{
    /// <summary>
    /// CalculateMakingCharge throws for any value other than these three.
    /// </summary>
    PerGram = 1,
    Percentage = 2,
    FixedAmount = 3
}

/// <summary>
/// Payment mode for cash counter entries.
/// </summary>
public enum PaymentMode
{
    Cash = 1,
    UPI = 2,
    Card = 3,
    Bank = 4,
    Other = 5,
    Cheque = 6,
    NEFT = 7,
    RTGS = 8,
    IMPS = 9,
    Wallet = 10
}

/// <summary>
/// Transaction type for ledger entries.
/// </summary>
public enum TransactionType
{
    OpeningStock = 1,
    OldMetalPurchase = 2,
    Sale = 3,
    MetalProcessing = 4,
    MaintenanceMaterialAdd = 5,
    MaintenanceMaterialRemove = 6,
    ManualAdjustment = 7,
    StockValidationAdjustment = 8
}

/// <summary>
/// Transaction status.
/// </summary>
public enum TransactionStatus
{
    Active = 1,
    Cancelled = 2,
    Voided = 3,
    Converted = 4
}

/// <summary>
/// Maintenance service status.
/// </summary>
public enum MaintenanceStatus
{
    Received = 1,
    UnderMaintenance = 2,
    Ready = 3,
    Delivered = 4
}

/// <summary>
/// Scheme type (chit fund).
/// </summary>
public enum SchemeType
{
    AmountBased = 1,
    GoldWeightBased = 2
}

/// <summary>
/// Scheme status.
/// </summary>
public enum SchemeStatus
{
    Active = 1,
    Matured = 2,
    Redeemed = 3,
    Cancelled = 4
}

/// <summary>
/// Product tag status.
/// </summary>
public enum ProductTagStatus
{
    InStock = 1,
    Sold = 2,
    Reserved = 3,
    Cancelled = 4
}
