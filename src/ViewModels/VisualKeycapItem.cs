using System.Windows.Input;
using LordeVio.Models;

namespace LordeVio.ViewModels
{
    /// <summary>
    /// One keycap of the studio's on-screen keyboard. The keycaps are made once; each refresh only
    /// repaints them (colours as "#RRGGBB" text) for the active modifier layer.
    /// </summary>
    public sealed class VisualKeycapItem : ObservableObject
    {
        public Key Key { get; init; } = Key.None;
        public string PrimaryLabel { get; init; } = string.Empty;
        /// <summary>Width in standard keys (1.0 = one letter key).</summary>
        public double WidthUnits { get; init; } = 1.0;
        /// <summary>A Shift / Ctrl / Alt keycap: it switches the layer instead of taking a binding.</summary>
        public bool IsModifierKeycap { get; init; }
        public ModifierKeys ToggleModifierValue { get; init; } = ModifierKeys.None;
        /// <summary>Empty room between key groups.</summary>
        public bool IsSpacer { get; init; }

        private bool _isSelected;
        public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }

        private string _backgroundHex = "#1B1D24";
        public string BackgroundHex { get => _backgroundHex; set => SetProperty(ref _backgroundHex, value); }

        private string _borderHex = "#2C2F3A";
        public string BorderHex { get => _borderHex; set => SetProperty(ref _borderHex, value); }

        private string _foregroundHex = "#9CA3AF";
        public string ForegroundHex { get => _foregroundHex; set => SetProperty(ref _foregroundHex, value); }

        private string _subForegroundHex = "#6B7280";
        public string SubForegroundHex { get => _subForegroundHex; set => SetProperty(ref _subForegroundHex, value); }

        private string _assignedTitle = string.Empty;
        /// <summary>What the key does on the active layer (or the conflict count).</summary>
        public string AssignedTitle { get => _assignedTitle; set => SetProperty(ref _assignedTitle, value); }

        private string _assignedCategoryBadge = string.Empty;
        public string AssignedCategoryBadge { get => _assignedCategoryBadge; set => SetProperty(ref _assignedCategoryBadge, value); }

        private bool _isAssigned;
        public bool IsAssigned { get => _isAssigned; set => SetProperty(ref _isAssigned, value); }

        private bool _hasConflict;
        public bool HasConflict { get => _hasConflict; set => SetProperty(ref _hasConflict, value); }

        private string _tooltipText = string.Empty;
        public string TooltipText { get => _tooltipText; set => SetProperty(ref _tooltipText, value); }
    }
}
