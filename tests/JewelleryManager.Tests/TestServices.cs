using JewelleryManager.Infrastructure.Database;
using JewelleryManager.UI;
using JewelleryManager.UI.Services;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;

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

    /// <param name="replace">Runs after the program's registrations, to put a service in front of one.</param>
    public TestServices(Action<IServiceCollection>? replace = null)
    {
        Directory.CreateDirectory(Folder);
        var services = new ServiceCollection();
        services.AddAppServices();
        services.AddSingleton<IDbConnectionFactory>(new SqliteConnectionFactory(Path.Combine(Folder, "test.db")));
        services.AddSingleton<IThemeService, TestThemeService>();
        replace?.Invoke(services);

        Provider = services.BuildServiceProvider();
        Provider.GetRequiredService<DatabaseInitializer>().Initialize();
    }

    public T Get<T>() where T : notnull => Provider.GetRequiredService<T>();

    /// <summary>
    /// Registers TService so that the first call of the named method throws, as when the database
    /// is locked; every other call reaches the program's TImplementation.
    /// </summary>
    public static Action<IServiceCollection> FailOnce<TService, TImplementation>(string method)
        where TService : class where TImplementation : class, TService => services =>
    {
        services.AddSingleton<TImplementation>();
        services.AddSingleton<TService>(p => FailOnceProxy<TService>.Wrap(p.GetRequiredService<TImplementation>(), method));
    };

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

public class FailOnceProxy<T> : DispatchProxy where T : class
{
    private T _inner = null!;
    private string? _method;

    public static T Wrap(T inner, string method)
    {
        var proxy = Create<T, FailOnceProxy<T>>();
        var self = (FailOnceProxy<T>)(object)proxy;
        (self._inner, self._method) = (inner, method);
        return proxy;
    }

    protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
    {
        if (targetMethod!.Name != _method) return targetMethod.Invoke(_inner, args);
        _method = null;
        throw new InvalidOperationException("database is locked");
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
