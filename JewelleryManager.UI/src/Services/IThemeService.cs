/*
 * Contract for setting or toggling dark mode, with an event that carries a bool flag.
 */
namespace JewelleryManager.UI.Services;

public interface IThemeService
{
    bool IsDarkMode { get; }
    void ApplyTheme(bool isDark);
    void ToggleTheme();
    event Action<bool> ThemeChanged;
}
