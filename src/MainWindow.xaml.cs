using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using LordeVio.Audio;
using LordeVio.Services;
using LordeVio.ViewModels;

namespace LordeVio
{
    /// <summary>
    /// The main window of the show-control desk. Its DataContext is the MainViewModel. The code
    /// here hands the window's key presses to the live hotkeys, keeps the list tabs in step with
    /// the foyer's tab flags, plays an effect pad on a click and guards the closing.
    /// </summary>
    public partial class MainWindow : Window
    {
        private const int StagePlaylistTab = 0;
        private const int FuayeTab = 1;
        private const int ProjectionTab = 2;

        // True while a tab the operator picked writes the foyer's tab flags, so the flags do not
        // steer the tabs back on the way (clearing the foyer flag before the projection flag is
        // set would send a click from the foyer to the projection tab to the stage playlist).
        private bool _isApplyingPickedTab;

        public MainWindow()
        {
            InitializeComponent();
            var vm = new MainViewModel();
            DataContext = vm;
            vm.Fuaye.PropertyChanged += (_, e) =>
            {
                if (!_isApplyingPickedTab && e.PropertyName is nameof(FuayeService.IsFuayeTabSelected) or nameof(FuayeService.IsProjectionTabSelected))
                {
                    SelectTabFromFlags(vm.Fuaye);
                }
            };
        }

        // === TABS ===

        // The finale opens the foyer, showtime the stage playlist, the projection asks for its own
        // tab: the tabs follow FuayeService's flags. With neither flag set, a foyer or projection
        // tab gives way to the stage playlist.
        private void SelectTabFromFlags(FuayeService fuaye)
        {
            if (fuaye.IsFuayeTabSelected) MainTabs.SelectedIndex = FuayeTab;
            else if (fuaye.IsProjectionTabSelected) MainTabs.SelectedIndex = ProjectionTab;
            else if (MainTabs.SelectedIndex is FuayeTab or ProjectionTab) MainTabs.SelectedIndex = StagePlaylistTab;
        }

        // A tab the operator picks sets the flags (GO refuses to play on the foyer tab).
        private void MainTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection changes of the lists inside the tabs bubble up here too.
            if (e.OriginalSource != MainTabs || DataContext is not MainViewModel vm) return;
            _isApplyingPickedTab = true;
            try
            {
                vm.Fuaye.IsFuayeTabSelected = MainTabs.SelectedIndex == FuayeTab;
                vm.Fuaye.IsProjectionTabSelected = MainTabs.SelectedIndex == ProjectionTab;
            }
            finally
            {
                _isApplyingPickedTab = false;
            }
        }

        // === KEYS ===

        /// <summary>
        /// Every key pressed in the window goes to the live hotkeys first (so SPACE is GO even
        /// while a button has the focus), except while the operator types in a text box or the
        /// shortcut studio is open, which reads keys to assign them.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (DataContext is not MainViewModel vm || e.IsRepeat) return;
            if (Keyboard.FocusedElement is TextBoxBase or PasswordBox || vm.IsShortcutsModalOpen || vm.KeyboardStudioVM.IsCapturingAnyKey) return;

            // Alt gestures arrive as Key.System, with the real key in SystemKey.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            var modifiers = Keyboard.Modifiers;

            // The clear-channels question takes ESC as its cancel, as its button says.
            if (vm.IsClearConfirmModalOpen && key == Key.Escape)
            {
                vm.CloseClearConfirmModalCommand.Execute(null);
                e.Handled = true;
                return;
            }

            // Ctrl+Z / Ctrl+Y are kept for the playlist's undo and redo.
            if (modifiers == ModifierKeys.Control && key is Key.Z or Key.Y)
            {
                var command = key == Key.Z ? vm.PlaylistVM.UndoCommand : vm.PlaylistVM.RedoCommand;
                if (command.CanExecute(null)) command.Execute(null);
                e.Handled = true;
                return;
            }

            if (vm.HandleWindowKeyDown(key, modifiers)) e.Handled = true;
        }

        // A held effect pad stops (and plays its tail) when its key comes up.
        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (DataContext is MainViewModel vm) vm.HandleWindowKeyUp(e.Key == Key.System ? e.SystemKey : e.Key);
        }

        // === EFFECT PADS ===

        // A click plays the pad, or stops it while it sounds, as its key does.
        private void EffectPad_Click(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement { DataContext: StageEffectPadItem pad } && DataContext is MainViewModel vm)
            {
                vm.StageEffects.TriggerPad(pad.PadNumber);
            }
        }

        // === CLOSING ===

        // The live stage lock keeps the window open (Alt+F4 or ✕ during a show).
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (DataContext is MainViewModel { IsStageLocked: true })
            {
                e.Cancel = true;
                MessageBox.Show(this, LocalizationService.Get("Messages.StageLockedCloseBlocked"), LocalizationService.Get("Messages.StageLockedCloseTitle"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        // The stage windows and the mini monitor stay hidden when not in use; they would keep
        // the program running after this window.
        private void Window_Closed(object sender, EventArgs e)
        {
            (DataContext as MainViewModel)?.Projection.Dispose();
        }
    }
}
