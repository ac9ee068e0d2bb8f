using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Models;

namespace JewelleryManager.Application.Interfaces;

/// <summary>
/// Builds customer and old-metal purchase statements and checks each one for arithmetic consistency.
/// </summary>
public interface IStatementValidationService
{
    Task<CustomerStatement> GenerateCustomerStatementAsync(long customerId, DateTime fromDate, DateTime toDate);
    StatementValidationResult ValidateCustomerStatement(CustomerStatement statement);
    Task<OwnPurchaseStatement> GeneratePurchaseStatementAsync(DateTime fromDate, DateTime toDate, Metal? metalFilter = null);
    OwnPurchaseValidationResult ValidatePurchaseStatement(OwnPurchaseStatement statement);
}
