/*
 * Maps a bound value to Visibility for one-way XAML bindings, so that only a non-empty string
 * shows the element. Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace JewelleryManager.UI.Converters;

public class StringNotEmptyToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Null, a non-string value or an empty string collapses the element.
        if (value is string text && text.Length > 0)
            return Visibility.Visible;
        return Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A TwoWay binding that pushes a value back from the target would hit this throw.
        throw new NotImplementedException();
    }
}
