/*
 * Enumerates statement transaction kinds. OpeningBalance, listed first, has the default underlying
 * value 0.
 */
namespace JewelleryManager.Domain.Models;

public enum StatementTransactionType
{
    OpeningBalance,
    SaleInvoice,
    PaymentReceipt,
    SchemeInstallment,
    MaintenanceCharge,
    OldMetalAdjustment,
    OldMetalPurchasePayout
}
