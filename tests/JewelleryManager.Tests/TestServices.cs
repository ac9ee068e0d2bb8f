using JewelleryManager.Infrastructure.Database;
using JewelleryManager.UI;
using JewelleryManager.UI.Services;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;

namespace JewelleryManager.Tests;

/// <summary>
/// A temporary database file with the repositories, services and view models that
/// App.ConfigureServices registers (AddAppServices); DatabaseInitializer has run. The theme
/// service, which needs a WPF application, is replaced by <see cref="TestThemeService"/>.
/// </summary>
public sealed class TestServices : IDisposable
{
    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "jm-tests-" + Guid.NewGuid().ToString("N"));

    public ServiceProvider Provider { get; }

    public TestServices()
    {
        Directory.CreateDirectory(Folder);
        var services = new ServiceCollection();
        services.AddAppServices();
        services.AddSingleton<IDbConnectionFactory>(new SqliteConnectionFactory(Path.Combine(Folder, "test.db")));
        services.AddSingleton<IThemeService, TestThemeService>();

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
        // Only this database's pool is cleared: clearing every pool would close, and so checkpoint,
        // idle connections of tests running alongside, which can make their backups find the
        // database busy.
        using (var connection = (SqliteConnection)Get<IDbConnectionFactory>().CreateConnection())
        {
            SqliteConnection.ClearPool(connection);
        }
        Provider.Dispose();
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
