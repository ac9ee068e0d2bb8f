/*
 * Picks the foreground brush for a navigation item from a bool binding value: true gives
 * ActiveBrush, and false, null or any non-bool value gives InactiveBrush.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace JewelleryManager.UI.Converters;

public class BooleanToNavForegroundConverter : IValueConverter
{
    private static readonly SolidColorBrush ActiveBrush = new(Color.FromRgb(248, 250, 252));
    private static readonly SolidColorBrush InactiveBrush = new(Color.FromRgb(148, 163, 184));

    /// <summary>
    /// Freezing makes the two static brushes immutable, so one instance can be shared by every
    /// binding and used from any thread.
    /// </summary>
    static BooleanToNavForegroundConverter()
    {
        ActiveBrush.Freeze();
        InactiveBrush.Freeze();
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is bool isSelected && isSelected)
            return ActiveBrush;
        return InactiveBrush;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
