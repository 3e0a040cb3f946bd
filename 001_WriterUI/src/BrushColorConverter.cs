/*
 * Converts a solid brush to its Color for a binding, and turns a Color back into a new solid
 * brush. Any other input gives null.
 */
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Media;
using System;
using System.Globalization;

namespace Writer.UI
{
    public class BrushColorConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is ISolidColorBrush brush)
            {
                return brush.Color;
            }
            return null;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is Color color)
            {
                // Brush opacity 1 adds no extra transparency, so the color's own alpha is kept.
                return new SolidColorBrush(color, 1);
            }
            return null;
        }
    }
}
