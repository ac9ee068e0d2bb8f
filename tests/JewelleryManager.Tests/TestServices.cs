using JewelleryManager.Application.Interfaces;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.Infrastructure.Database;
using JewelleryManager.Infrastructure.Repositories;
using JewelleryManager.Infrastructure.Services;
using JewelleryManager.UI.Navigation;
using JewelleryManager.UI.Services;
using JewelleryManager.UI.ViewModels;
using JewelleryManager.UI.ViewModels.About;
using JewelleryManager.UI.ViewModels.Customers;
using JewelleryManager.UI.ViewModels.Dashboard;
using JewelleryManager.UI.ViewModels.Estimates;
using JewelleryManager.UI.ViewModels.Licensing;
using JewelleryManager.UI.ViewModels.Maintenance;
using JewelleryManager.UI.ViewModels.Masters;
using JewelleryManager.UI.ViewModels.MetalRates;
using JewelleryManager.UI.ViewModels.OldMetal;
using JewelleryManager.UI.ViewModels.Reports;
using JewelleryManager.UI.ViewModels.Sales;
using JewelleryManager.UI.ViewModels.Schemes;
using JewelleryManager.UI.ViewModels.Settings;
using JewelleryManager.UI.ViewModels.Stock;
using JewelleryManager.UI.ViewModels.Tags;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;

namespace JewelleryManager.Tests;

/// <summary>
/// A temporary database file with the repositories, services and view models registered as
/// App.ConfigureServices registers them; DatabaseInitializer has run. The theme service, which
/// needs a WPF application, is replaced by <see cref="TestThemeService"/>.
/// </summary>
public sealed class TestServices : IDisposable
{
    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "jm-tests-" + Guid.NewGuid().ToString("N"));

    public ServiceProvider Provider { get; }

    public TestServices()
    {
        Directory.CreateDirectory(Folder);
        var services = new ServiceCollection();
        services.AddSingleton<IDbConnectionFactory>(new SqliteConnectionFactory(Path.Combine(Folder, "test.db")));
        services.AddSingleton<DatabaseInitializer>();

        services.AddSingleton<ICustomerRepository, CustomerRepository>();
        services.AddSingleton<IMetalRateRepository, MetalRateRepository>();
        services.AddSingleton<ISettingsRepository, SettingsRepository>();
        services.AddSingleton<IJewelleryItemRepository, JewelleryItemRepository>();
        services.AddSingleton<IEstimateRepository, EstimateRepository>();
        services.AddSingleton<ISaleRepository, SaleRepository>();
        services.AddSingleton<IProductTagRepository, ProductTagRepository>();
        services.AddSingleton<IOldMetalPurchaseRepository, OldMetalPurchaseRepository>();
        services.AddSingleton<IMaintenanceRepository, MaintenanceRepository>();
        services.AddSingleton<ISchemeRepository, SchemeRepository>();
        services.AddSingleton<IStockLedgerRepository, StockLedgerRepository>();
        services.AddSingleton<IStockValidationRepository, StockValidationRepository>();
        services.AddSingleton<IDayClosingRepository, DayClosingRepository>();
        services.AddSingleton<IPaymentRepository, PaymentRepository>();

        services.AddSingleton<BackupService>();
        services.AddSingleton<DocumentNumberService>();
        services.AddSingleton<ILicenseService, LicenseService>();
        services.AddSingleton<IThemeService, TestThemeService>();
        services.AddSingleton<IStatementValidationService, StatementValidationService>();
        services.AddSingleton<INavigationService, NavigationService>();

        services.AddTransient<MainViewModel>();
        services.AddTransient<DashboardViewModel>();
        services.AddTransient<SettingsViewModel>();
        services.AddTransient<CustomersViewModel>();
        services.AddTransient<MetalRatesViewModel>();
        services.AddTransient<JewelleryTypesViewModel>();
        services.AddTransient<EstimatesViewModel>();
        services.AddTransient<SalesViewModel>();
        services.AddTransient<ProductTagsViewModel>();
        services.AddTransient<OldMetalViewModel>();
        services.AddTransient<MaintenanceViewModel>();
        services.AddTransient<SchemesViewModel>();
        services.AddTransient<StockViewModel>();
        services.AddTransient<ReportsViewModel>();
        services.AddTransient<AboutViewModel>();
        services.AddTransient<LicenseRegistrationViewModel>();

        Provider = services.BuildServiceProvider();
        Provider.GetRequiredService<DatabaseInitializer>().Initialize();
    }

    public T Get<T>() where T : notnull => Provider.GetRequiredService<T>();

    /// <summary>Waits until the condition holds, for view models that load without being awaited.</summary>
    public static async Task WaitUntil(Func<bool> condition, int timeoutMs = 5000)
    {
        var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (!condition())
        {
            if (DateTime.UtcNow > deadline)
            {
                throw new TimeoutException("The condition did not hold in time.");
            }

            await Task.Delay(20);
        }
    }

    public void Dispose()
    {
        Provider.Dispose();
        SqliteConnection.ClearAllPools();
        try
        {
            Directory.Delete(Folder, true);
        }
        catch (IOException)
        {
        }
    }
}

/// <summary>Stands in for ThemeService, which writes brushes into a running WPF application.</summary>
public sealed class TestThemeService : IThemeService
{
    public bool IsDarkMode { get; private set; } = true;

    public event Action<bool>? ThemeChanged;

    public void ApplyTheme(bool isDark)
    {
        IsDarkMode = isDark;
        ThemeChanged?.Invoke(isDark);
    }

    public void ToggleTheme() => ApplyTheme(!IsDarkMode);
}
