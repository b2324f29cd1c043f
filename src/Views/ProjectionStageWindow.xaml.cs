/*
 * Shows a projection stage in a borderless area given in physical pixels, either by hosting the
 * shared master canvas control itself or by painting a scaled live mirror of another visual. The
 * bounds are kept in fields and pushed through DisplayMonitorService whenever they change and
 * again once the native window handle exists. The user cannot close the window; Closing is
 * cancelled unless CloseProgrammatically sets the flag first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using LordeVio.Services;

namespace LordeVio.Views
{
    public partial class ProjectionStageWindow : Window
    {
        private int _leftPx;
        private int _topPx;
        private int _widthPx = 1920;
        private int _heightPx = 1080;
        private bool _allowProgrammaticClose;

        public string AssignedDeviceKey { get; private set; } = string.Empty;

        public ProjectionStageWindow(string deviceKey, int leftPx, int topPx, int widthPx, int heightPx)
        {
            InitializeComponent();
            AssignedDeviceKey = deviceKey;
            UpdatePhysicalBounds(leftPx, topPx, widthPx, heightPx);

            // Pencere tanıtıcısı oluştuktan sonra fiziksel konum yeniden uygulanır.
            this.SourceInitialized += (_, _) => ApplyPhysicalPosition();

            // Yalnızca MainWindow istediğinde kapatır; kullanıcı pencereyi kendisi kapatamaz.
            this.Closing += (_, e) =>
            {
                if (!_allowProgrammaticClose)
                    e.Cancel = true;
            };
        }

        public void AttachMasterCanvas(ProjectionStageCanvasControl masterCanvas)
        {
            // Hides the mirror so the window shows the hosted canvas rather than a mirrored copy.
            CloneMirrorRect.Fill = null;
            CloneMirrorRect.Visibility = Visibility.Collapsed;

            // A WPF element can have only one parent, so the canvas is removed from another panel
            // before it is added here.
            if (masterCanvas.Parent is Panel existingParent && existingParent != HostGrid)
                existingParent.Children.Remove(masterCanvas);

            // Repeated attaches are ignored instead of adding the same child twice.
            if (!HostGrid.Children.Contains(masterCanvas))
                HostGrid.Children.Add(masterCanvas);
        }

        public void DetachMasterCanvas(ProjectionStageCanvasControl masterCanvas)
        {
            if (HostGrid.Children.Contains(masterCanvas))
                HostGrid.Children.Remove(masterCanvas);
        }

        public void AttachCloneMirror(Visual sourceVisual)
        {
            // Uniform stretch keeps the source's aspect ratio, centred with bars on the spare
            // sides.
            var mirrorBrush = new VisualBrush(sourceVisual) { Stretch = Stretch.Uniform, AlignmentX = AlignmentX.Center, AlignmentY = AlignmentY.Center };
            CloneMirrorRect.Fill = mirrorBrush;
            CloneMirrorRect.Visibility = Visibility.Visible;
        }

        public void UpdatePhysicalBounds(int leftPx, int topPx, int widthPx, int heightPx)
        {
            _leftPx   = leftPx;
            _topPx    = topPx;
            // A width of 100 becomes 320 and a height of 0 becomes 240; left and top are stored as
            // given.
            _widthPx  = Math.Max(320, widthPx);
            _heightPx = Math.Max(240, heightPx);
            ApplyPhysicalPosition();
        }

        public void ApplyPhysicalPosition()
            => DisplayMonitorService.ApplyNonActivatingTopmostBounds(this, _leftPx, _topPx, _widthPx, _heightPx);

        public void CloseProgrammatically()
        {
            // The flag must be set before Close so the Closing handler lets it through; any
            // exception from Close is swallowed.
            _allowProgrammaticClose = true;
            try { Close(); } catch { /* shutdown */ }
        }
    }
}
