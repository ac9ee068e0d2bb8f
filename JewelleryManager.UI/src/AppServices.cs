/*
 * Registers the application's object graph on an IServiceCollection. Infrastructure, repositories
 * and services are singletons, so every consumer gets the same instance for the life of the
 * provider. View models are transients, so each resolve builds a new one. The view models shown
 * start their first loads from their constructors, so each resolve runs fresh repository queries
 * against the shared singleton repositories.
 */
using Microsoft.Extensions.DependencyInjection;
using JewelleryManager.Infrastructure.Database;
using JewelleryManager.Infrastructure.Repositories;
using JewelleryManager.Infrastructure.Services;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.UI.ViewModels;
using JewelleryManager.UI.ViewModels.Dashboard;
using JewelleryManager.UI.ViewModels.Settings;
using JewelleryManager.UI.ViewModels.Customers;
using JewelleryManager.UI.ViewModels.MetalRates;
using JewelleryManager.UI.ViewModels.Masters;
using JewelleryManager.UI.ViewModels.Estimates;
using JewelleryManager.UI.ViewModels.Sales;
using JewelleryManager.UI.ViewModels.Tags;
using JewelleryManager.UI.ViewModels.OldMetal;
using JewelleryManager.UI.ViewModels.Maintenance;
using JewelleryManager.UI.ViewModels.Schemes;
using JewelleryManager.UI.ViewModels.Stock;
using JewelleryManager.UI.ViewModels.Reports;
using JewelleryManager.UI.ViewModels.About;
using JewelleryManager.UI.Navigation;
using JewelleryManager.Application.Interfaces;
using JewelleryManager.UI.Services;
using JewelleryManager.UI.ViewModels.Licensing;

namespace JewelleryManager.UI;

/// <summary>
/// The services and view models App.ConfigureServices registers before its windows; kept apart
/// from App so that they can be built where WPF does not run.
/// </summary>
public static class AppServices
{
    /// <summary>
    /// Only adds registrations; nothing is resolved or started here. The database initializer, for
    /// example, is registered but not run.
    /// </summary>
    public static void AddAppServices(this IServiceCollection services)
    {
        // Database & Infrastructure
        services.AddSingleton<IDbConnectionFactory, SqliteConnectionFactory>();
        // Registered by its own class, so a consumer must ask for DatabaseInitializer itself
        // rather than an interface.
        services.AddSingleton<DatabaseInitializer>();
        
        // Repositories
        services.AddSingleton<ICustomerRepository, CustomerRepository>();
        // Every repository is a singleton, so all view models share one instance of each, and any
        // state a repository holds lives as long as the service provider.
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
        
        // Services
        services.AddSingleton<BackupService>();
        // Registered by concrete class like BackupService above, so constructors take the class
        // itself; MaintenanceViewModel takes BackupService this way.
        services.AddSingleton<DocumentNumberService>();
        services.AddSingleton<ILicenseService, LicenseService>();
        services.AddSingleton<IThemeService, ThemeService>();
        // This single instance is what ReportsViewModel receives as IStatementValidationService.
        services.AddSingleton<IStatementValidationService, StatementValidationService>();
        
        // Navigation
        services.AddSingleton<INavigationService, NavigationService>();
        
        // ViewModels
        services.AddTransient<MainViewModel>();
        // Transient: navigating to a screen twice gives two separate view models, each with its
        // own selections and filters and each running its own constructor loads.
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
        // As a transient, LicenseRegistrationViewModel keeps no state between resolves.
        services.AddTransient<LicenseRegistrationViewModel>();
    }
}
