using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using LordeVio.Models;
using LordeVio.Services;

namespace LordeVio.Views
{
    /// <summary>
    /// The projection tab. Its DataContext is the ProjectionService; the handlers here pass the
    /// list selection, dropped files and the transport scrub bar on to it.
    /// </summary>
    public partial class ProjectionPanelView : System.Windows.Controls.UserControl
    {
        private bool _isScrubbing;

        public ProjectionPanelView()
        {
            InitializeComponent();
        }

        private void MediaList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a row the user picks is handed on. The service rebuilds the filtered list after
            // every edit, search, add and move, which empties the list box's selection; passing
            // that empty selection on would drop the cued item.
            if (e.AddedItems.Count > 0 && e.AddedItems[0] is ProjectionMediaItem item
                && DataContext is ProjectionService s && s.SelectedItem != item)
            {
                s.SelectedItem = item;
            }
        }

        private void MediaList_Drop(object sender, DragEventArgs e)
        {
            // AddMediaFilesAsync keeps only existing picture and video files, so any dropped
            // files can be passed as they are.
            if (DataContext is ProjectionService s && e.Data.GetData(DataFormats.FileDrop) is string[] paths)
            {
                _ = s.AddMediaFilesAsync(paths);
            }
        }

        private void TransportScrub_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is not Slider slider || DataContext is not ProjectionService s)
            {
                return;
            }

            // The bar only shows TransportProgress. The press takes the mouse, so the slider's own
            // thumb never moves, and the service shows the scrub position until the release.
            _isScrubbing = true;
            slider.CaptureMouse();
            s.BeginUserScrub(ScrubRatioAt(slider, e));
            e.Handled = true;
        }

        private void TransportScrub_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_isScrubbing && sender is Slider slider && DataContext is ProjectionService s)
            {
                s.UpdateUserScrubPreview(ScrubRatioAt(slider, e));
            }
        }

        private void TransportScrub_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_isScrubbing || sender is not Slider slider)
            {
                return;
            }

            _isScrubbing = false;
            slider.ReleaseMouseCapture();
            if (DataContext is ProjectionService s)
            {
                s.CommitUserScrub(ScrubRatioAt(slider, e));
            }
            e.Handled = true;
        }

        private void TransportScrub_LostMouseCapture(object sender, MouseEventArgs e)
        {
            // A capture taken away mid-drag (the bar is disabled when the video leaves the stage)
            // still ends the scrub, so the service does not keep showing the scrub position.
            if (_isScrubbing && sender is Slider slider && DataContext is ProjectionService s)
            {
                _isScrubbing = false;
                s.CommitUserScrub(slider.Value);
            }
        }

        /// <summary>
        /// The 0–1 position under the mouse. The slider's track maps the point and allows for the
        /// thumb's width.
        /// </summary>
        private static double ScrubRatioAt(Slider slider, MouseEventArgs e)
        {
            if (slider.Template?.FindName("PART_Track", slider) is Track track && track.ActualWidth > 0)
            {
                return track.ValueFromPoint(e.GetPosition(track));
            }
            return slider.ActualWidth > 0 ? Math.Clamp(e.GetPosition(slider).X / slider.ActualWidth, 0.0, 1.0) : 0.0;
        }
    }
}
