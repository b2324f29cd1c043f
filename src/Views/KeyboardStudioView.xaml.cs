/*
 * Code-behind for a shortcut-editing view. A row's assign button starts shortcut capture on the
 * view model, and key presses are passed to it while capture is active. A shortcut row that is not
 * reserved can be dragged onto a keycap. The drag data travels under one string format key, which
 * is set when the drag starts and read by the drag-over and drop handlers. Every action goes to
 * the view model held in DataContext, and a handler does nothing if DataContext is not that type.
 */
using LordeVio.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LordeVio.Views;

public partial class KeyboardStudioView : UserControl
{
    public KeyboardStudioView()
    {
        InitializeComponent();
    }

    private void AssignButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button btn && btn.Tag is BindableShortcutEntry entry && DataContext is KeyboardStudioViewModel vm)
        {
            vm.StartCaptureShortcutCommand.Execute(entry);
            // Focus moves from the button to the control so that its PreviewKeyDown handler
            // receives the next key presses.
            this.Focus();
            Keyboard.Focus(this);
        }
    }

    private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // The tunnelling preview event sees keys before child controls can consume them.
        if (DataContext is KeyboardStudioViewModel vm && vm.IsCapturingAnyKey)
        {
            vm.HandleCapturedKeyDown(e);
        }
    }

    private void EntryRow_PreviewMouseMove(object sender, MouseEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            if (e.OriginalSource is Button) return; // Atama butonuna tıklanırken surükle baslatma

            if (sender is FrameworkElement fe && fe.Tag is BindableShortcutEntry entry && !entry.IsReadOnlyReserved)
            {
                DataObject data = new DataObject("PlatoShortcutEntry", entry);
                // DoDragDrop blocks until the drop completes or is cancelled.
                DragDrop.DoDragDrop(fe, data, DragDropEffects.Move);
            }
        }
    }

    private void KeycapButton_DragOver(object sender, DragEventArgs e)
    {
        if (e.Data.GetDataPresent("PlatoShortcutEntry"))
        {
            if (sender is FrameworkElement fe && fe.Tag is VisualKeycapItem targetKeycap)
            {
                // Modifier and spacer keycaps refuse the drop, so the cursor shows no-drop over
                // them.
                if (targetKeycap.IsModifierKeycap || targetKeycap.IsSpacer)
                {
                    e.Effects = DragDropEffects.None;
                }
                else
                {
                    e.Effects = DragDropEffects.Move;
                }
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }
        else
        {
            e.Effects = DragDropEffects.None;
        }
        // The event is marked handled on every branch, so the Effects chosen above are not
        // overridden.
        e.Handled = true;
    }

    private void KeycapButton_Drop(object sender, DragEventArgs e)
    {
        if (e.Data.GetDataPresent("PlatoShortcutEntry") && e.Data.GetData("PlatoShortcutEntry") is BindableShortcutEntry sourceEntry)
        {
            if (sender is FrameworkElement fe && fe.Tag is VisualKeycapItem targetKeycap && DataContext is KeyboardStudioViewModel vm)
            {
                // The view model decides what dropping this entry onto the keycap does.
                vm.HandleDropEntryOntoKeycap(sourceEntry, targetKeycap);
                e.Handled = true;
            }
        }
    }
}
