using MaterialDesignThemes.Wpf;
using System.Windows;
using System.Windows.Media;
using System;

namespace JewelleryManager.UI.Services
{
    /// <summary>
    /// Service for managing application theme and resources.
    /// Bridges the gap between MaterialDesignThemes and Custom ResourceDictionaries.
    /// </summary>
    public class ThemeService : IThemeService
    {
        private readonly PaletteHelper _paletteHelper = new PaletteHelper();

        /// <summary>
        /// Starts as true, so a ToggleTheme before any ApplyTheme switches to light.
        /// </summary>
        public bool IsDarkMode { get; private set; } = true;

        public event Action<bool> ThemeChanged;

        public void ApplyTheme(bool isDark)
        {
            // Set before any resource work, so if a later step throws, the flag already reports
            // the requested mode.
            IsDarkMode = isDark;
            var theme = _paletteHelper.GetTheme();

            // 1. Apply MaterialDesign Theme Base
            theme.SetBaseTheme(isDark ? BaseTheme.Dark : BaseTheme.Light);

            // 2. Set Primary/Secondary Colors
            // These influence MaterialDesign controls like ProgressBar, Button, etc.
            if (isDark)
            {
                theme.SetPrimaryColor(Color.FromRgb(245, 158, 11)); // Amber 500 primary accent
                theme.SetSecondaryColor(Color.FromRgb(20, 184, 166)); // Teal 500
            }
            else
            {
                theme.SetPrimaryColor(Color.FromRgb(217, 119, 6)); // Gold primary
                theme.SetSecondaryColor(Color.FromRgb(15, 118, 110)); // Teal 700
            }
            // GetTheme hands back a theme that only takes effect here, so every base and colour
            // setter must run before this call.
            _paletteHelper.SetTheme(theme);

            // 3. Update Custom App Brushes
            var appResources = System.Windows.Application.Current.Resources;
            
            // Application resources belong to the UI thread; call ApplyTheme from that thread.
            if (isDark)
            {
                SetBrush(appResources, "App.Brush.WindowBackground", "#0F172A");      // Slate 900
                SetBrush(appResources, "App.Brush.CardBackground", "#1E293B");        // Slate 800
                SetBrush(appResources, "App.Brush.CardBorder", "#334155");            // Slate 700
                SetBrush(appResources, "App.Brush.HeaderBackground", "#1E293B");      // Slate 800
                SetBrush(appResources, "App.Brush.NavBackground", "#0F172A");         // Slate 900
                SetBrush(appResources, "App.Brush.TextPrimary", "#F8FAFC");           // Slate 50
                SetBrush(appResources, "App.Brush.TextSecondary", "#94A3B8");         // Slate 400
                // The surface keys the views and dialogs read.
                SetBrush(appResources, "App.Brush.Canvas", "#0F172A");                // Slate 900
                SetBrush(appResources, "App.Brush.Surface", "#1E293B");               // Slate 800
                SetBrush(appResources, "App.Brush.SurfaceAlt", "#273449");
                SetBrush(appResources, "App.Brush.Border", "#334155");                // Slate 700
                SetBrush(appResources, "App.Brush.TextMuted", "#64748B");             // Slate 500

                // Gold rate card dark
                SetBrush(appResources, "App.Brush.RateCardGold.Background", "#1C1917"); // Stone 900
                SetBrush(appResources, "App.Brush.RateCardGold.Border", "#F59E0B");     // Amber 500
                SetBrush(appResources, "App.Brush.RateCardGold.Text", "#FDE68A");       // Amber 200

                // Silver rate card dark
                SetBrush(appResources, "App.Brush.RateCardSilver.Background", "#0F172A"); // Slate 900
                SetBrush(appResources, "App.Brush.RateCardSilver.Border", "#94A3B8");     // Slate 400
                SetBrush(appResources, "App.Brush.RateCardSilver.Text", "#E0F2FE");       // Sky 100

                // Dashboard Alert cards dark
                SetBrush(appResources, "App.Brush.AlertCard.Background", "#1E293B");      // Slate 800
                SetBrush(appResources, "App.Brush.AlertCard.Border", "#475569");          // Slate 600

                // DataGrid alternating row
                SetBrush(appResources, "App.Brush.GridAltRow", "#1E293B");                // Slate 800
            }
            else
            {
                SetBrush(appResources, "App.Brush.WindowBackground", "#F1F5F9");      // Slate 100
                SetBrush(appResources, "App.Brush.CardBackground", "#FFFFFF");        // White
                SetBrush(appResources, "App.Brush.CardBorder", "#E2E8F0");            // Slate 200
                SetBrush(appResources, "App.Brush.HeaderBackground", "#FFFFFF");      // White
                // The navigation bar stays Slate 900 in both modes, so nav text styles must suit a
                // dark background either way.
                SetBrush(appResources, "App.Brush.NavBackground", "#0F172A");         // Slate 900
                SetBrush(appResources, "App.Brush.TextPrimary", "#0F172A");           // Slate 900
                SetBrush(appResources, "App.Brush.TextSecondary", "#64748B");         // Slate 500
                // The surface keys the views and dialogs read.
                SetBrush(appResources, "App.Brush.Canvas", "#F1F5F9");                // Slate 100
                SetBrush(appResources, "App.Brush.Surface", "#FFFFFF");               // White
                SetBrush(appResources, "App.Brush.SurfaceAlt", "#F8FAFC");            // Slate 50
                SetBrush(appResources, "App.Brush.Border", "#E2E8F0");                // Slate 200
                SetBrush(appResources, "App.Brush.TextMuted", "#94A3B8");             // Slate 400

                // Gold rate card light
                SetBrush(appResources, "App.Brush.RateCardGold.Background", "#FFFBEB"); // Amber 50
                // The gold and silver borders match the dark values, keeping the metal cues the
                // same across modes.
                SetBrush(appResources, "App.Brush.RateCardGold.Border", "#F59E0B");     // Amber 500
                SetBrush(appResources, "App.Brush.RateCardGold.Text", "#92400E");       // Amber 800

                // Silver rate card light
                SetBrush(appResources, "App.Brush.RateCardSilver.Background", "#F8FAFC"); // Slate 50
                SetBrush(appResources, "App.Brush.RateCardSilver.Border", "#94A3B8");     // Slate 400
                SetBrush(appResources, "App.Brush.RateCardSilver.Text", "#1E293B");       // Slate 800

                // Dashboard Alert cards light
                SetBrush(appResources, "App.Brush.AlertCard.Background", "#FFFFFF");      // White
                SetBrush(appResources, "App.Brush.AlertCard.Border", "#E2E8F0");          // Slate 200

                // DataGrid alternating row
                SetBrush(appResources, "App.Brush.GridAltRow", "#F8FAFC");                // Slate 50
            }

            // Raised only after every brush is replaced, so handlers already see the new look.
            // Handlers run synchronously on the calling thread.
            ThemeChanged?.Invoke(isDark);
        }

        public void ToggleTheme()
        {
            // Always the opposite of the current flag, so repeated calls alternate between the two
            // modes.
            ApplyTheme(!IsDarkMode);
        }

        private static void SetBrush(ResourceDictionary res, string key, string hex)
        {
            var brushConverter = new BrushConverter();
            if (brushConverter.ConvertFromString(hex) is SolidColorBrush brush)
            {
                // Freezing makes the brush immutable, so WPF skips change tracking on it and it
                // can be read from threads other than the one that created it.
                if (brush.CanFreeze) brush.Freeze();
                // Replacing the value under an existing key updates elements bound with
                // DynamicResource; StaticResource lookups keep the brush they resolved first. A
                // string that converts to anything other than a SolidColorBrush leaves the key
                // unchanged.
                res[key] = brush;
            }
        }
    }
}
