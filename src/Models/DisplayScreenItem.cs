using System;

namespace LordeVio.Models
{
    /// <summary>
    /// A connected monitor in the projection settings, with the two roles the operator gives it:
    /// audience (stage) output, or disabled. A role change made through the setters is reported to
    /// the callback given at construction; InitializeRoleSilently sets both roles without it, so
    /// rebuilding the list never counts as a user choice.
    /// </summary>
    public class DisplayScreenItem : ObservableObject
    {
        private readonly Action<DisplayScreenItem> _onRoleChangedByUser;
        private bool _isSelectedForStage;
        private bool _isDisabled;

        public DisplayScreenItem(Action<DisplayScreenItem> onRoleChangedByUser)
        {
            _onRoleChangedByUser = onRoleChangedByUser;
        }

        public int ScreenNumber { get; set; }

        /// <summary>The monitor's device id, stable across starts; saved in the settings.</summary>
        public string DeviceKey { get; set; } = string.Empty;

        public string FriendlyName { get; set; } = string.Empty;
        public bool IsPrimary { get; set; }

        // Bounds on the virtual desktop, in physical pixels.
        public int LeftPx { get; set; }
        public int TopPx { get; set; }
        public int WidthPx { get; set; }
        public int HeightPx { get; set; }

        /// <summary>"1920x1080".</summary>
        public string ResolutionText => $"{WidthPx}x{HeightPx}";

        public bool IsSelectedForStage
        {
            get => _isSelectedForStage;
            set { if (SetProperty(ref _isSelectedForStage, value)) _onRoleChangedByUser?.Invoke(this); }
        }

        public bool IsDisabled
        {
            get => _isDisabled;
            set { if (SetProperty(ref _isDisabled, value)) _onRoleChangedByUser?.Invoke(this); }
        }

        public void InitializeRoleSilently(bool isDisabled, bool isSelectedForStage)
        {
            _isDisabled = isDisabled;
            _isSelectedForStage = isSelectedForStage;
            OnPropertyChanged(nameof(IsDisabled));
            OnPropertyChanged(nameof(IsSelectedForStage));
        }
    }
}
