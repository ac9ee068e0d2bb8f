/*
 * Gathers what the shop dashboard shows: the business name, per-gram metal rates, today's activity
 * counts, total gold and silver stock and today's stock-check status. It awaits repository calls
 * one after another and writes each result into an observable property the view binds to. The
 * constructor starts this load without awaiting it, and the refresh command reruns the same load.
 * IsLoading is raised at the start and cleared in a finally block, so the busy state ends even
 * when a call throws.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.UI.Navigation;
using Serilog;
using JewelleryManager.UI.ViewModels.MetalRates;

namespace JewelleryManager.UI.ViewModels.Dashboard;

public partial class DashboardViewModel : ObservableObject
{
    /// <summary>
    /// Injected dependencies, assigned once in the constructor; all repositories are read only by
    /// LoadDataAsync, while the navigation service is used only by the rates command.
    /// </summary>
    private readonly IMetalRateRepository _metalRateRepository;
    private readonly ISettingsRepository _settingsRepository;
    private readonly IEstimateRepository _estimateRepository;
    private readonly ISaleRepository _saleRepository;
    private readonly IOldMetalPurchaseRepository _oldMetalPurchaseRepository;
    private readonly IMaintenanceRepository _maintenanceRepository;
    private readonly ISchemeRepository _schemeRepository;
    private readonly IStockLedgerRepository _stockLedgerRepository;
    private readonly IStockValidationRepository _stockValidationRepository;
    private readonly INavigationService _navigationService;

    // ── Today's Rates ──────────────────────────────────
    [ObservableProperty]
    private decimal _gold24KRate;
    [ObservableProperty]
    private decimal _gold22KRate;
    [ObservableProperty]
    private decimal _gold20KRate;
    [ObservableProperty]
    private decimal _gold18KRate;
    [ObservableProperty]
    private decimal _silver999Rate;
    [ObservableProperty]
    private decimal _silver925Rate;
    /// <summary>
    /// Starts as today's date; after a load it holds today's date, the latest stored rate's date
    /// with a "(Latest Available)" suffix, or a no-rates message.
    /// </summary>
    [ObservableProperty]
    private string _rateDate = DateTime.Today.ToString("dd MMM yyyy");
    /// <summary>
    /// True only when the last load found rate records stored for today's date.
    /// </summary>
    [ObservableProperty]
    private bool _isRatesForToday;

    // ── Today's Summary ────────────────────────────────
    [ObservableProperty]
    private int _todayEstimates;
    [ObservableProperty]
    private int _todaySales;
    [ObservableProperty]
    private int _todayOldGold;
    [ObservableProperty]
    private int _todayOldSilver;
    [ObservableProperty]
    private int _todayMaintenance;
    /// <summary>
    /// Filled from GetDueInstallmentCountAsync, which is called here with no date argument.
    /// </summary>
    [ObservableProperty]
    private int _todaySchemeCollections;

    // ── Stock Summary ──────────────────────────────────
    [ObservableProperty]
    private decimal _goldStock;
    [ObservableProperty]
    private decimal _silverStock;
    /// <summary>
    /// Stays "Pending" until a load confirms today's validation, including when the load fails
    /// before reaching that step.
    /// </summary>
    [ObservableProperty]
    private string _stockValidationStatus = "Pending";

    // ── Shop Info ──────────────────────────────────────
    [ObservableProperty]
    private string _businessName = "My Jewellery Shop";
    /// <summary>
    /// Starts true so the view shows a busy state before the first load, which the constructor
    /// starts, has written anything.
    /// </summary>
    [ObservableProperty]
    private bool _isLoading = true;

    public DashboardViewModel(
        IMetalRateRepository metalRateRepository,
        ISettingsRepository settingsRepository,
        IEstimateRepository estimateRepository,
        ISaleRepository saleRepository,
        IOldMetalPurchaseRepository oldMetalPurchaseRepository,
        IMaintenanceRepository maintenanceRepository,
        ISchemeRepository schemeRepository,
        IStockLedgerRepository stockLedgerRepository,
        IStockValidationRepository stockValidationRepository,
        INavigationService navigationService)
    {
        _metalRateRepository = metalRateRepository;
        _settingsRepository = settingsRepository;
        _estimateRepository = estimateRepository;
        _saleRepository = saleRepository;
        _oldMetalPurchaseRepository = oldMetalPurchaseRepository;
        _maintenanceRepository = maintenanceRepository;
        _schemeRepository = schemeRepository;
        _stockLedgerRepository = stockLedgerRepository;
        _stockValidationRepository = stockValidationRepository;
        _navigationService = navigationService;

        // Not awaited, so the constructor returns at once and properties fill in as each await
        // completes; exceptions are caught inside the method rather than reaching the caller.
        LoadDataAsync();
    }

    [RelayCommand]
    private void NavigateToRates()
    {
        _navigationService.NavigateTo<MetalRatesViewModel>();
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        // Awaiting lets the generated async command stay in its running state until the whole load
        // finishes.
        await LoadDataAsync();
    }

    private async Task LoadDataAsync()
    {
        try
        {
            // Set again here because a refresh starts after an earlier load has already cleared
            // it.
            IsLoading = true;

            // ── Load Business Name ─────────────────────
            var businessName = await _settingsRepository
                .GetValueAsync("BusinessName");
            // A missing or empty setting leaves the default or previously loaded name in place.
            if (!string.IsNullOrEmpty(businessName))
                BusinessName = businessName;

            // ── Load Today's Rates ─────────────────────
            var todayRates = (await _metalRateRepository
                .GetByDateAsync(DateTime.Today))
                .ToList();

            // Rates stored for today take precedence; the per-purity latest lookup below runs only
            // when today has no records at all.
            if (todayRates.Any())
            {
                IsRatesForToday = true;
                RateDate = DateTime.Today.ToString("dd MMM yyyy");

                // Records are applied in list order, so if two share a purity the later one wins;
                // purities not in the list keep whatever value the property already had.
                foreach (var rate in todayRates)
                {
                    switch (rate.Purity)
                    {
                        case MetalPurity.Gold24K:
                            Gold24KRate = rate.RatePerGram;
                            break;
                        case MetalPurity.Gold22K:
                            Gold22KRate = rate.RatePerGram;
                            break;
                        case MetalPurity.Gold20K:
                            Gold20KRate = rate.RatePerGram;
                            break;
                        case MetalPurity.Gold18K:
                            Gold18KRate = rate.RatePerGram;
                            break;
                        case MetalPurity.Silver999:
                            Silver999Rate = rate.RatePerGram;
                            break;
                        case MetalPurity.Silver925:
                            Silver925Rate = rate.RatePerGram;
                            break;
                    }
                }
            }
            else
            {
                // ── Load Latest Rates if Today Not Set ──
                IsRatesForToday = false;

                // Calls run sequentially, and each array position stands for one purity, so the
                // index-based assignments below depend on this exact order.
                var latestRates = new[]
                {
                    await _metalRateRepository.GetLatestRateAsync(Metal.Gold, MetalPurity.Gold24K),
                    await _metalRateRepository.GetLatestRateAsync(Metal.Gold, MetalPurity.Gold22K),
                    await _metalRateRepository.GetLatestRateAsync(Metal.Gold, MetalPurity.Gold20K),
                    await _metalRateRepository.GetLatestRateAsync(Metal.Gold, MetalPurity.Gold18K),
                    await _metalRateRepository.GetLatestRateAsync(Metal.Silver, MetalPurity.Silver999),
                    await _metalRateRepository.GetLatestRateAsync(Metal.Silver, MetalPurity.Silver925)
                };

                // A null result means no rate exists for that purity, and the property keeps its
                // previous value, which is 0 on the first load.
                if (latestRates[0] != null) Gold24KRate = latestRates[0]!.RatePerGram;
                if (latestRates[1] != null) Gold22KRate = latestRates[1]!.RatePerGram;
                if (latestRates[2] != null) Gold20KRate = latestRates[2]!.RatePerGram;
                if (latestRates[3] != null) Gold18KRate = latestRates[3]!.RatePerGram;
                if (latestRates[4] != null) Silver999Rate = latestRates[4]!.RatePerGram;
                if (latestRates[5] != null) Silver925Rate = latestRates[5]!.RatePerGram;

                // The displayed date comes from the 22K rate, then 24K, then Silver999; other
                // purities are not consulted, so with only a Silver925 rate stored the rate is
                // shown but the date reads "No rates recorded yet".
                var latestDate = latestRates[1]?.Date ??
                                 latestRates[0]?.Date ??
                                 latestRates[4]?.Date;

                // The date is formatted day, abbreviated month, four-digit year, matching the
                // format used for today's rates.
                RateDate = latestDate != null
                    ? $"{latestDate.Value:dd MMM yyyy} (Latest Available)"
                    : "No rates recorded yet";
            }

            // ── Load Today's Summary ───────────────────
            TodayEstimates = await _estimateRepository.GetTodayCountAsync();
            TodaySales = await _saleRepository.GetTodayCountAsync();
            // Old-metal purchases are counted separately per metal through the same repository
            // method.
            TodayOldGold = await _oldMetalPurchaseRepository
                .GetTodayCountAsync(Metal.Gold);
            TodayOldSilver = await _oldMetalPurchaseRepository
                .GetTodayCountAsync(Metal.Silver);
            TodayMaintenance = await _maintenanceRepository.GetTodayCountAsync();
            TodaySchemeCollections = await _schemeRepository
                .GetDueInstallmentCountAsync();

            // ── Load Stock Summary ─────────────────────
            var goldPurities = new[]
            {
                MetalPurity.Gold24K,
                MetalPurity.Gold22K,
                MetalPurity.Gold20K,
                MetalPurity.Gold18K
            };

            // Gold stock is the sum over the four gold purities; for example, ledger values of
            // 100, 50, 0 and 10 give a GoldStock of 160, in whatever unit the ledger returns.
            decimal totalGoldStock = 0;
            foreach (var purity in goldPurities)
            {
                var stock = await _stockLedgerRepository
                    .GetCurrentStockAsync(Metal.Gold, purity);
                totalGoldStock += stock;
            }
            GoldStock = totalGoldStock;

            var silverPurities = new[]
            {
                MetalPurity.Silver999,
                MetalPurity.Silver925
            };

            // Silver is summed the same way over its two purities.
            decimal totalSilverStock = 0;
            foreach (var purity in silverPurities)
            {
                var stock = await _stockLedgerRepository
                    .GetCurrentStockAsync(Metal.Silver, purity);
                totalSilverStock += stock;
            }
            SilverStock = totalSilverStock;

            // Check if today's stock is verified
            var isVerified = await _stockValidationRepository
                .IsValidationCompletedAsync(DateTime.Today);
            // Only a completed validation for today's date counts; a validation from an earlier
            // day still shows "Pending".
            StockValidationStatus = isVerified
                ? "Verified ✓"
                : "Pending";
        }
        catch (Exception ex)
        {
            // Any failure skips every later step, so a rate lookup that throws leaves the counts,
            // stock totals and validation status at their earlier values.
            Log.Error(ex, "Failed to load dashboard data.");
        }
        finally
        {
            // Runs whether the load succeeded or threw, so the busy indicator is always cleared.
            IsLoading = false;
        }
    }
}
