using System;
using System.Globalization;
using System.Windows.Data;
using LordeVio.Models;

namespace LordeVio.Themes.Templates.Projection
{
    /// <summary>
    /// Builds the parameter of the projection list's quick-setting commands (QuickSetAudioMode,
    /// QuickSetInteraction, QuickSetFitMode) from the row's item and the setting name given as
    /// ConverterParameter:
    /// CommandParameter="{Binding Converter={StaticResource ProjectionQuickSettingParameter}, ConverterParameter=Muted}".
    /// </summary>
    public sealed class ProjectionQuickSettingParameterConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return value is ProjectionMediaItem item ? Tuple.Create(item, parameter?.ToString() ?? string.Empty) : null;
        }

        /// <summary>The parameter only flows to the command, never back.</summary>
        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => Binding.DoNothing;
    }
}
