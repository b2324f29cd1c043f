using System;
using System.Globalization;
using System.Windows.Data;

namespace LordeVio.Views
{
    /// <summary>
    /// Turns a keycap's width in standard keys (VisualKeycapItem.WidthUnits) into pixels; the
    /// converter parameter is the width of one standard key.
    /// </summary>
    public sealed class KeycapWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double unit = double.TryParse(parameter?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var px) ? px : 48.0;
            return value is double units ? units * unit : unit;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
