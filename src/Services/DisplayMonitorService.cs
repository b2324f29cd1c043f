using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using LordeVio.Models;

namespace LordeVio.Services
{
    /// <summary>
    /// The connected monitors as Windows reports them, and the placing of borderless stage windows
    /// on them in physical pixels (Win32: EnumDisplayMonitors, GetMonitorInfo, EnumDisplayDevices,
    /// SetWindowPos).
    /// </summary>
    public static class DisplayMonitorService
    {
        public sealed class MonitorSnapshot
        {
            public int ScreenNumber { get; init; }
            /// <summary>The monitor's device interface id: stable across starts, saved in the settings.</summary>
            public string DeviceKey { get; init; } = string.Empty;
            public string FriendlyName { get; init; } = string.Empty;
            public bool IsPrimary { get; init; }
            public int LeftPx { get; init; }
            public int TopPx { get; init; }
            public int WidthPx { get; init; }
            public int HeightPx { get; init; }
        }

        /// <summary>
        /// Every attached monitor, ordered by its Windows display number (DISPLAY1, DISPLAY2 …).
        /// Empty where there is no Win32 desktop.
        /// </summary>
        public static List<MonitorSnapshot> EnumerateMonitors()
        {
            var list = new List<MonitorSnapshot>();
            // Off Windows there is no user32, so the caller gets an empty list and no P/Invoke is
            // attempted.
            if (!OperatingSystem.IsWindows()) return list;

            // EnumDisplayMonitors runs this once per monitor, synchronously, before it returns.
            // Returning true keeps the enumeration going, so a monitor whose info cannot be read
            // is skipped and does not end the walk.
            MonitorEnumProc callback = (IntPtr hMonitor, IntPtr hdc, ref RECT rect, IntPtr data) =>
            {
                // cbSize must be the size of the extended struct, or Windows fills only the basic
                // MONITORINFO and leaves szDevice empty.
                var info = new MONITORINFOEX { cbSize = Marshal.SizeOf<MONITORINFOEX>() };
                if (!GetMonitorInfo(hMonitor, ref info)) return true;

                // The adapter output name ("\\.\DISPLAY2") names the monitor attached to it; the
                // interface id of that monitor stays the same across starts and re-plugs.
                var device = new DISPLAY_DEVICE { cb = Marshal.SizeOf<DISPLAY_DEVICE>() };
                bool hasDevice = EnumDisplayDevices(info.szDevice, 0, ref device, EDD_GET_DEVICE_INTERFACE_NAME);
                // Takes the trailing digits of the device name: "\\.\DISPLAY2" gives "2". With no
                // digits, the monitor gets its position in enumeration order instead.
                string digits = new string(info.szDevice.Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());

                // With no device entry, DeviceKey falls back to the adapter output name, and
                // FriendlyName to that name without its leading "\\.\" ("DISPLAY2"). Width and
                // height come from the edges: Left 1920 and Right 3840 give 1920 px.
                list.Add(new MonitorSnapshot
                {
                    ScreenNumber = int.TryParse(digits, out int n) ? n : list.Count + 1,
                    DeviceKey = hasDevice && !string.IsNullOrWhiteSpace(device.DeviceID) ? device.DeviceID : info.szDevice,
                    FriendlyName = hasDevice && !string.IsNullOrWhiteSpace(device.DeviceString) ? device.DeviceString : info.szDevice.TrimStart('\\', '.'),
                    IsPrimary = (info.dwFlags & MONITORINFOF_PRIMARY) != 0,
                    LeftPx = info.rcMonitor.Left,
                    TopPx = info.rcMonitor.Top,
                    WidthPx = info.rcMonitor.Right - info.rcMonitor.Left,
                    HeightPx = info.rcMonitor.Bottom - info.rcMonitor.Top
                });
                return true;
            };
            // The return value is not checked. Whatever the callback added before a failure is
            // still returned.
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, callback, IntPtr.Zero);
            // Holds the delegate until here so it cannot be collected while native code may still
            // call it.
            GC.KeepAlive(callback);

            // OrderBy is stable, so monitors with the same number keep their enumeration order.
            return list.OrderBy(m => m.ScreenNumber).ToList();
        }

        /// <summary>
        /// Shows the screen number, name, resolution and role in the corner of every screen for
        /// three seconds, without taking focus from the operator window.
        /// </summary>
        public static void ShowScreenIdentifyOverlays(IEnumerable<DisplayScreenItem> screens)
        {
            // The language is read once per call. Overlays already shown keep their language.
            bool en = LocalizationService.Instance.IsEnglish;
            var overlays = new List<Window>();
            foreach (var screen in screens)
            {
                // Primary wins over everything, so the operator screen is never labelled as stage
                // even when selected. Disabled wins over stage selection.
                string role = screen.IsPrimary ? (en ? "Operator screen (primary)" : "Operatör ekranı (ana ekran)")
                    : screen.IsDisabled ? (en ? "Disabled" : "Devre dışı")
                    : screen.IsSelectedForStage ? (en ? "STAGE / AUDIENCE" : "SAHNE / SEYİRCİ")
                    : (en ? "Not used" : "Kullanılmıyor");

                var panel = new StackPanel { Margin = new Thickness(24) };
                panel.Children.Add(new TextBlock { Text = screen.ScreenNumber.ToString(), FontSize = 120, FontWeight = FontWeights.Bold, Foreground = Brushes.White });
                panel.Children.Add(new TextBlock { Text = $"{screen.FriendlyName} • {screen.ResolutionText}", FontSize = 20, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap });
                // Green exactly when the role text is the stage role.
                panel.Children.Add(new TextBlock { Text = role, FontSize = 22, FontWeight = FontWeights.SemiBold, Foreground = screen.IsSelectedForStage && !screen.IsDisabled && !screen.IsPrimary ? Brushes.LimeGreen : Brushes.Orange });

                var overlay = new Window
                {
                    WindowStyle = WindowStyle.None,
                    ResizeMode = ResizeMode.NoResize,
                    ShowInTaskbar = false,
                    ShowActivated = false,
                    Topmost = true,
                    Background = new SolidColorBrush(Color.FromArgb(0xE6, 0x10, 0x10, 0x14)),
                    Content = panel
                };
                // Placed 60 px inside the screen's top-left corner, in physical pixels.
                int left = screen.LeftPx + 60, top = screen.TopPx + 60;
                // Without a handle yet, this sets WPF units so the window opens on the right
                // screen. It must come before Show.
                ApplyNonActivatingTopmostBounds(overlay, left, top, 460, 300);
                // Subscribed before Show, because Show creates the handle and raises
                // SourceInitialized. Then the exact physical pixels are set.
                overlay.SourceInitialized += (_, _) => ApplyNonActivatingTopmostBounds(overlay, left, top, 460, 300);
                overlay.Show();
                overlays.Add(overlay);
            }

            // One timer closes all overlays together. With no screens it still runs once and
            // closes nothing.
            var closeTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
            closeTimer.Tick += (_, _) =>
            {
                // Stopped first so the tick runs only once.
                closeTimer.Stop();
                foreach (var overlay in overlays) overlay.Close();
            };
            closeTimer.Start();
        }

        /// <summary>
        /// Puts the window on top of everything at the given physical-pixel bounds without
        /// activating it. Before the window has a handle the bounds are set as WPF units, so it
        /// opens on the right screen; the call from SourceInitialized then sets the exact pixels.
        /// </summary>
        public static void ApplyNonActivatingTopmostBounds(Window window, int leftPx, int topPx, int widthPx, int heightPx)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            // Before SourceInitialized the handle is zero. One WPF unit is one pixel only at 100%
            // scaling, so on scaled screens these bounds get the window near its target until the
            // pixel call.
            if (hwnd == IntPtr.Zero || !OperatingSystem.IsWindows())
            {
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Left = leftPx;
                window.Top = topPx;
                window.Width = widthPx;
                window.Height = heightPx;
                return;
            }

            // HWND_TOPMOST lifts the window above all non-topmost windows. NOACTIVATE leaves focus
            // with the operator window, and NOOWNERZORDER leaves the owner's place in the z-order
            // untouched. The result is not checked.
            SetWindowPos(hwnd, HWND_TOPMOST, leftPx, topPx, widthPx, heightPx, SWP_NOACTIVATE | SWP_NOOWNERZORDER);
        }

        private const uint MONITORINFOF_PRIMARY = 1;
        private const uint EDD_GET_DEVICE_INTERFACE_NAME = 1;
        private const uint SWP_NOACTIVATE = 0x0010;
        private const uint SWP_NOOWNERZORDER = 0x0200;
        private static readonly IntPtr HWND_TOPMOST = new(-1);

        private delegate bool MonitorEnumProc(IntPtr hMonitor, IntPtr hdcMonitor, ref RECT lprcMonitor, IntPtr dwData);

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        /// <summary>
        /// Layout and sizes must match the native struct exactly, since cbSize is taken from
        /// Marshal.SizeOf. SizeConst counts UTF-16 characters because of CharSet.Unicode and the W
        /// entry points.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct MONITORINFOEX
        {
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public uint dwFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szDevice;
        }

        /// <summary>
        /// cb must equal the marshalled size of this layout, or EnumDisplayDevicesW fails.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DISPLAY_DEVICE
        {
            public int cb;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceString;
            public int StateFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceKey;
        }

        [DllImport("user32.dll")]
        private static extern bool EnumDisplayMonitors(IntPtr hdc, IntPtr lprcClip, MonitorEnumProc lpfnEnum, IntPtr dwData);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetMonitorInfoW")]
        private static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFOEX lpmi);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "EnumDisplayDevicesW")]
        private static extern bool EnumDisplayDevices(string lpDevice, uint iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, uint dwFlags);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);
    }
}
