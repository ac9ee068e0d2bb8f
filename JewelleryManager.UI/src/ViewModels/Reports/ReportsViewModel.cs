/*
 * Gathers the data for the reports screen: today's totals for estimates, sales and old gold and
 * silver purchases; the old-metal purchase statement from the statement service for the date range
 * and metal filter; and the sales in the same range with their totals. The constructor starts all
 * three loads in turn without awaiting them. After that, each part refreshes only through its own
 * command, because changing the range or the filter triggers nothing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JewelleryManager.Application.Interfaces;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.Domain.Models;
using System.Collections.ObjectModel;

namespace JewelleryManager.UI.ViewModels.Reports;

public partial class ReportsViewModel : ObservableObject
{
    private readonly IStatementValidationService _statementService;
    private readonly ISaleRepository _saleRepository;
    private readonly IEstimateRepository _estimateRepository;
    private readonly IOldMetalPurchaseRepository _oldMetalPurchaseRepository;

    [ObservableProperty] private string _statusMessage = string.Empty;
    /// <summary>
    /// The statement and the sales report share this range, which opens on the last 30 days.
    /// </summary>
    [ObservableProperty] private DateTime _fromDate = DateTime.Today.AddDays(-30);
    [ObservableProperty] private DateTime _toDate = DateTime.Today;
    /// <summary>
    /// Null lists both metals.
    /// </summary>
    [ObservableProperty] private Metal? _metalFilter;

    // Old-metal purchase statement
    [ObservableProperty] private ObservableCollection<OwnPurchaseStatementEntry> _purchaseEntries = [];
    /// <summary>
    /// Starts as an empty result so bindings have an object before the first statement arrives;
    /// after that it holds the Summary of the last statement loaded.
    /// </summary>
    [ObservableProperty] private OwnPurchaseValidationResult _purchaseSummary = new();

    // Sales report
    [ObservableProperty] private ObservableCollection<Sale> _sales = [];
    [ObservableProperty] private decimal _salesTotal;
    [ObservableProperty] private decimal _salesBalance;

    // Today's totals
    [ObservableProperty] private decimal _todayEstimatesTotal;
    [ObservableProperty] private decimal _todaySalesTotal;
    [ObservableProperty] private decimal _todayOldGoldTotal;
    [ObservableProperty] private decimal _todayOldSilverTotal;

    /// <summary>
    /// The leading null is the choice for both metals and is passed straight to the statement
    /// service.
    /// </summary>
    public IReadOnlyList<Metal?> MetalFilters { get; } = [null, Metal.Gold, Metal.Silver];

    public ReportsViewModel(
        IStatementValidationService statementService,
        ISaleRepository saleRepository,
        IEstimateRepository estimateRepository,
        IOldMetalPurchaseRepository oldMetalPurchaseRepository)
    {
        _statementService = statementService;
        _saleRepository = saleRepository;
        _estimateRepository = estimateRepository;
        _oldMetalPurchaseRepository = oldMetalPurchaseRepository;
        // Not awaited, so the constructor returns at once; LoadAllAsync reports its errors only
        // through StatusMessage.
        _ = LoadAllAsync();
    }

    /// <summary>
    /// Runs the steps in order, and each catches its own errors, so a failure does not stop the
    /// next step. StatusMessage then holds the last error, since a success never clears it.
    /// </summary>
    private async Task LoadAllAsync()
    {
        await LoadTodayTotalsAsync();
        await LoadPurchaseStatementAsync();
        await LoadSalesAsync();
    }

    [RelayCommand]
    private async Task LoadPurchaseStatementAsync()
    {
        try
        {
            // Entries and summary come from one statement, so the list and its totals always
            // describe the same range and filter.
            var statement = await _statementService.GeneratePurchaseStatementAsync(FromDate, ToDate, MetalFilter);
            PurchaseEntries = new ObservableCollection<OwnPurchaseStatementEntry>(statement.Entries);
            PurchaseSummary = statement.Summary;
        }
        catch (Exception ex) { StatusMessage = $"Error: {ex.Message}"; }
    }

    [RelayCommand]
    private async Task LoadSalesAsync()
    {
        try
        {
            Sales = new ObservableCollection<Sale>(await _saleRepository.GetByDateRangeAsync(FromDate, ToDate));
            // Cancelled sales are listed but left out of the totals, as the customer statement does.
            var counted = Sales.Where(s => s.Status != TransactionStatus.Cancelled).ToList();
            SalesTotal = counted.Sum(s => s.GrandTotal);
            SalesBalance = counted.Sum(s => s.Balance);
        }
        catch (Exception ex) { StatusMessage = $"Error: {ex.Message}"; }
    }

    [RelayCommand]
    private async Task LoadTodayTotalsAsync()
    {
        try
        {
            // These totals ignore FromDate, ToDate and MetalFilter; each repository call decides
            // what counts as today.
            TodayEstimatesTotal = await _estimateRepository.GetTodayTotalAsync();
            TodaySalesTotal = await _saleRepository.GetTodayTotalAsync();
            // Gold and silver purchases are asked for separately, one call per metal.
            TodayOldGoldTotal = await _oldMetalPurchaseRepository.GetTodayTotalAsync(Metal.Gold);
            TodayOldSilverTotal = await _oldMetalPurchaseRepository.GetTodayTotalAsync(Metal.Silver);
        }
        catch (Exception ex) { StatusMessage = $"Error: {ex.Message}"; }
    }
}
