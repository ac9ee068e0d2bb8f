// Stand-in for the MaterialDesignThemes package (not served by the package registry): only the
// members this program calls. SetTheme puts the theme's brushes into the application's resources;
// PackIcon draws no glyph, it only holds its Kind.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf;

public enum BaseTheme
{
    Light,
    Dark
}

public class Theme
{
    public Color Background { get; set; } = Colors.White;
    public Color Foreground { get; set; } = Colors.Black;
    public Color PrimaryColor { get; set; } = Colors.SteelBlue;
    public Color SecondaryColor { get; set; } = Colors.Teal;

    public void SetBaseTheme(BaseTheme baseTheme)
    {
        Background = baseTheme == BaseTheme.Dark ? Color.FromRgb(0x30, 0x30, 0x30) : Colors.White;
        Foreground = baseTheme == BaseTheme.Dark ? Colors.White : Color.FromRgb(0x21, 0x21, 0x21);
    }

    public void SetPrimaryColor(Color color) => PrimaryColor = color;

    public void SetSecondaryColor(Color color) => SecondaryColor = color;
}

public class PaletteHelper
{
    public const string BackgroundKey = "MaterialDesign.Brush.Background";
    public const string ForegroundKey = "MaterialDesign.Brush.Foreground";
    public const string PrimaryKey = "MaterialDesign.Brush.Primary";
    public const string SecondaryKey = "MaterialDesign.Brush.Secondary";

    public Theme GetTheme()
    {
        var resources = Application.Current.Resources;
        return new Theme
        {
            Background = ColorOf(resources[BackgroundKey]) ?? Colors.White,
            Foreground = ColorOf(resources[ForegroundKey]) ?? Colors.Black,
            PrimaryColor = ColorOf(resources[PrimaryKey]) ?? Colors.SteelBlue,
            SecondaryColor = ColorOf(resources[SecondaryKey]) ?? Colors.Teal
        };
    }

    public void SetTheme(Theme theme)
    {
        var resources = Application.Current.Resources;
        resources[BackgroundKey] = new SolidColorBrush(theme.Background);
        resources[ForegroundKey] = new SolidColorBrush(theme.Foreground);
        resources[PrimaryKey] = new SolidColorBrush(theme.PrimaryColor);
        resources[SecondaryKey] = new SolidColorBrush(theme.SecondaryColor);
    }

    private static Color? ColorOf(object? resource) => (resource as SolidColorBrush)?.Color;
}

public enum PackIconKind
{
    ShieldCheck,
    ShieldAlert
}

/// <summary>
/// This stub's PackIcon has no template or path data, so it draws nothing and only stores Kind. In
/// MaterialDesignThemes, PackIcon renders the glyph of its Kind.
/// </summary>
public class PackIcon : Control
{
    public static readonly DependencyProperty KindProperty =
        DependencyProperty.Register(nameof(Kind), typeof(PackIconKind), typeof(PackIcon));

    public PackIconKind Kind
    {
        get => (PackIconKind)GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }
}

public static class HintAssist
{
    public static readonly DependencyProperty HintProperty =
        DependencyProperty.RegisterAttached("Hint", typeof(object), typeof(HintAssist));

    public static object? GetHint(DependencyObject element) => element.GetValue(HintProperty);

    public static void SetHint(DependencyObject element, object? value) => element.SetValue(HintProperty, value);
}
