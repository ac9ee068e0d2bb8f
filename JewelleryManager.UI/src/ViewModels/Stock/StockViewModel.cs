/*
 * Loads the metal stock screen: the current weight for each purity, the fine stock of gold and of
 * silver, and the ledger entries in a date range, and it owns the day's stock validation. The
 * constructor starts RefreshAsync without awaiting it. That call loads the stock rows and hands
 * them to the validation model, then loads the ledger. The validation model gets
 * LoadStockAndValidationAsync as a callback so it can reload both. StockItems must be assigned
 * before Validation.LoadAsync runs, because that call reads it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JewelleryManager.Domain.Calculators;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;
using System.Collections.ObjectModel;

namespace JewelleryManager.UI.ViewModels.Stock;

public partial class StockViewModel : ObservableObject
{
    private readonly IStockLedgerRepository _stockLedgerRepository;

    /// <summary>
    /// Starts true because the constructor begins a refresh at once, before the view has any data.
    /// </summary>
    [ObservableProperty] private bool _isLoading = true;
    [ObservableProperty] private string _statusMessage = string.Empty;
    [ObservableProperty] private ObservableCollection<StockSummaryItem> _stockItems = [];
    [ObservableProperty] private decimal _goldFineStock;
    [ObservableProperty] private decimal _silverFineStock;
    [ObservableProperty] private ObservableCollection<StockLedger> _ledgerEntries = [];
    /// <summary>
    /// The ledger opens on the last 30 days up to today.
    /// </summary>
    [ObservableProperty] private DateTime _filterFrom = DateTime.Today.AddDays(-30);
    [ObservableProperty] private DateTime _filterTo = DateTime.Today;

    public DailyStockValidationViewModel Validation { get; }

    public StockViewModel(
        IStockLedgerRepository stockLedgerRepository,
        IStockValidationRepository stockValidationRepository,
        IDayClosingRepository dayClosingRepository)
    {
        _stockLedgerRepository = stockLedgerRepository;
        // A saved validation posts adjustments, so the stock figures and its entries are reloaded after it.
        Validation = new DailyStockValidationViewModel(stockLedgerRepository, stockValidationRepository, dayClosingRepository, LoadStockAndValidationAsync);
        // Not awaited, so the constructor returns at once; RefreshAsync catches its own errors
        // into StatusMessage.
        _ = RefreshAsync();
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        IsLoading = true;
        try
        {
            await LoadStockAndValidationAsync();
            await LoadLedgerAsync();
        }
        catch (Exception ex) { StatusMessage = $"Error: {ex.Message}"; }
        finally { IsLoading = false; }
    }

    /// <summary>
    /// One row for every purity, each under the metal PurityHelper gives it.
    /// </summary>
    private async Task LoadStockAsync()
    {
        // The rows are built in a fresh collection and assigned whole, so the view gets one
        // property change rather than one per row.
        var items = new ObservableCollection<StockSummaryItem>();
        foreach (var purity in Enum.GetValues<MetalPurity>())
        {
            var metal = PurityHelper.GetMetal(purity);
            items.Add(new StockSummaryItem
            {
                Metal = metal,
                Purity = purity,
                PurityName = PurityHelper.GetDisplayName(purity),
                CurrentWeight = await _stockLedgerRepository.GetCurrentStockAsync(metal, purity),
            });
        }
        StockItems = items;
        GoldFineStock = await _stockLedgerRepository.GetCurrentFineStockAsync(Metal.Gold);
        SilverFineStock = await _stockLedgerRepository.GetCurrentFineStockAsync(Metal.Silver);
    }

    /// <summary>
    /// The day's validation entries are taken from the stock rows just loaded.
    /// </summary>
    private async Task LoadStockAndValidationAsync()
    {
        await LoadStockAsync();
        await Validation.LoadAsync(StockItems);
    }

    [RelayCommand]
    private async Task LoadLedgerAsync()
    {
        try
        {
            // This is a command on its own as well as a step of RefreshAsync, so it catches its
            // own errors. A ledger failure therefore never reaches RefreshAsync's catch, and the
            // stock figures stay loaded.
            var rows = await _stockLedgerRepository.GetByDateRangeAsync(FilterFrom, FilterTo);
            LedgerEntries = new ObservableCollection<StockLedger>(rows);
        }
        catch (Exception ex) { StatusMessage = $"Error: {ex.Message}"; }
    }
}
