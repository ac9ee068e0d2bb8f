/*
 * Starts the WPF application and gates the main window behind a license check. It sets up a
 * Serilog file log that rolls daily under LocalApplicationData, then builds a generic host whose
 * service provider is published through the static Services property. Next it initializes the
 * database, applies the theme stored in settings and reads the license status. Shutdown stays
 * explicit until the main window is assigned, so closing the license dialog does not end the
 * process by itself. On exit it optionally backs up and prunes according to settings, then flushes
 * the log and disposes the host.
 */
using System;
using System.Windows;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using JewelleryManager.Infrastructure.Database;
using JewelleryManager.Infrastructure.Services;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.UI.Views;
using JewelleryManager.Domain.Entities;
using JewelleryManager.UI.Services;
using JewelleryManager.UI.Views.Licensing;
using Serilog;

namespace JewelleryManager.UI;

public partial class App : System.Windows.Application
{
    /// <summary>
    /// Owns the DI container; it stays null until startup builds it and is disposed in OnExit.
    /// </summary>
    private IHost? _host;

    /// <summary>
    /// Static entry point to the container for code that resolves services directly, including
    /// OnExit; it holds null until OnStartup assigns it.
    /// </summary>
    public static IServiceProvider Services { get; private set; } = null!;

    protected override async void OnStartup(StartupEventArgs e)
    {
        // Set shutdown mode to explicit so the app stays open during licensing checks
        ShutdownMode = ShutdownMode.OnExplicitShutdown;

        // 1. Bootstrap Serilog rolling file logger
        var logFilePath = System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "JewelleryManager", "Logs", "log-.txt");

        // With a daily rolling interval Serilog adds the date to the "log-" file name, and only
        // the newest 30 files are kept.
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Information()
            .WriteTo.File(
                logFilePath,
                rollingInterval: Serilog.RollingInterval.Day,
                retainedFileCountLimit: 30,
                outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}")
            .CreateLogger();

        Log.Information("=== JewelleryManager Starting ===");

        try
        {
            // 2. Build DI Container
            _host = Host.CreateDefaultBuilder()
                .ConfigureServices(ConfigureServices)
                .Build();

            // Published before any lookup below, so every GetRequiredService call goes through the
            // built host.
            Services = _host.Services;

            // 3. Initialize Database (Seeding + Schema)
            var dbInitializer = Services.GetRequiredService<DatabaseInitializer>();
            // Runs before the settings and license reads below, so those reads happen only after
            // initialization.
            dbInitializer.Initialize();
            
            var settingsRepo = Services.GetRequiredService<ISettingsRepository>();
            var themeService = Services.GetRequiredService<IThemeService>();
            var themeStr = await settingsRepo.GetValueAsync("AppTheme");
            // A missing or empty setting defaults to dark, and only "Dark" in any casing counts as
            // dark: "dark" gives true, "Light" gives false.
            bool isDark = string.IsNullOrEmpty(themeStr) || themeStr.Equals("Dark", StringComparison.OrdinalIgnoreCase);
            themeService.ApplyTheme(isDark);

            // 5. License Validation Check Gate
            var licenseService = Services.GetRequiredService<ILicenseService>();
            var info = await licenseService.GetLicenseInfoAsync();
            Log.Information("License Check Result: {Status} | {DisplayMessage}", info.Status, info.DisplayMessage);

            // Only these four statuses force the registration window; any other status goes
            // straight on to the main window.
            if (info.Status == LicenseStatus.TrialExpired || 
                info.Status == LicenseStatus.LicenseExpired || 
                info.Status == LicenseStatus.InvalidMachine || 
                info.Status == LicenseStatus.Tampered)
            {
                var regWindow = Services.GetRequiredService<LicenseRegistrationWindow>();
                // Blocks until the registration window closes; because shutdown is explicit,
                // closing it does not end the app.
                regWindow.ShowDialog();

                // The status is read again because the dialog may have changed it, e.g.
                // TrialExpired before and Licensed after lets startup continue.
                info = await licenseService.GetLicenseInfoAsync();
                if (info.Status != LicenseStatus.Licensed && info.Status != LicenseStatus.TrialActive)
                {
                    Log.Information("User exited license registration window without active license or trial.");
                    // Exit code 0 marks a normal exit after declined licensing, unlike the 1 used
                    // for a startup failure.
                    Shutdown(0);
                    return;
                }
            }

            // 6. Show Main Window
            var mainWindow = Services.GetRequiredService<MainWindow>();
            MainWindow = mainWindow;
            // Switched only after MainWindow is assigned, so from now on closing the main window
            // ends the app.
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            mainWindow.Show();

            // Base startup runs only on the success path; the licensing return and the catch both
            // skip it.
            base.OnStartup(e);
        }
        catch (Exception ex)
        {
            Log.Fatal(ex, "Application startup failed.");
            MessageBox.Show($"Application failed to start:\n{ex.Message}", "Startup Error", MessageBoxButton.OK, MessageBoxImage.Error);
            Shutdown(1);
        }
    }

    /// <summary>
    /// Apart from what AddAppServices registers, the main window is a singleton, one per host,
    /// while each resolve of the registration window creates a new one.
    /// </summary>
    private void ConfigureServices(HostBuilderContext context, IServiceCollection services)
    {
        
        services.AddAppServices();

        // Views
        services.AddSingleton<MainWindow>();
        services.AddTransient<LicenseRegistrationWindow>();
        
    }

    protected override void OnExit(ExitEventArgs e)
    {
        Log.Information("=== JewelleryManager Shutting Down ===");

        // Auto-backup on close if enabled in settings
        try
        {
            var settingsRepo = Services.GetService<ISettingsRepository>();
            // Blocks on the async read because OnExit is synchronous; if the repository cannot be
            // resolved the value is null and auto-backup stays off.
            var autoBackupStr = settingsRepo?.GetValueAsync("AutoBackupOnClose").GetAwaiter().GetResult();
            // Only "true" in any casing enables it: "True" does, but "1" or "yes" do not.
            bool autoBackup = string.Equals(autoBackupStr, "true", StringComparison.OrdinalIgnoreCase);

            if (autoBackup)
            {
                var backupService = Services.GetService<BackupService>();
                var backupFolder = settingsRepo?.GetValueAsync("BackupFolder").GetAwaiter().GetResult();
                // A missing folder setting is passed on as an empty string.
                backupService?.CreateBackup(backupFolder ?? string.Empty);

                var retentionStr = settingsRepo?.GetValueAsync("BackupsToRetain").GetAwaiter().GetResult();
                // Pruning needs a positive integer: "5" prunes down to 5 backups, while "0", "-3"
                // or "abc" skip pruning.
                if (int.TryParse(retentionStr, out int retention) && retention > 0)
                {
                    backupService?.PruneBackups(backupFolder ?? string.Empty, retention);
                }

                Log.Information("Auto-backup completed on application exit.");
            }
        }
        catch (Exception ex)
        {
            // A failed backup is only logged, so the log flush and host disposal below still run.
            Log.Error(ex, "Auto-backup on exit failed.");
        }

        // Null-safe disposal check with Serilog flush
        Log.CloseAndFlush();
        _host?.Dispose();
        base.OnExit(e);
    }
}
