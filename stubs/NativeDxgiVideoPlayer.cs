// STAND-IN for the native DXGI/Direct3D video renderer that ProjectionMiniMonitorWindow hosts in a
// child window (a native component that is not part of this source). Compiled into the app from
// src/LordeVio.csproj. It creates the real Win32 child window and runs the real playback clock of
// the file it is given: start offset, pause, resume, seek, native loop, the length read through
// StageVideoOptimizerService (ffprobe), MediaEnded at the end and MediaError when the file cannot
// be opened. It decodes and draws nothing and plays no sound: the child window stays black.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace LordeVio.Services
{
    public sealed class NativeDxgiVideoPlayer : IDisposable
    {
        public static class NativeWin32
        {
            private const uint WS_CHILD = 0x40000000;
            private const uint WS_CLIPSIBLINGS = 0x04000000;
            private const uint SS_BLACKRECT = 0x00000004;

            /// <summary>
            /// A black child window of the given parent, hidden until the player shows it.
            /// </summary>
            public static IntPtr CreateChildVideoWindow(IntPtr parentHwnd, int width, int height)
                => CreateWindowEx(0, "STATIC", string.Empty, WS_CHILD | WS_CLIPSIBLINGS | SS_BLACKRECT, 0, 0, width, height, parentHwnd, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);

            [DllImport("user32.dll", SetLastError = true)]
            public static extern bool DestroyWindow(IntPtr hwnd);

            [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CreateWindowExW")]
            private static extern IntPtr CreateWindowEx(uint exStyle, string className, string windowName, uint style, int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

            [DllImport("user32.dll")]
            internal static extern bool ShowWindow(IntPtr hwnd, int nCmdShow);

            [DllImport("user32.dll")]
            internal static extern bool SetWindowPos(IntPtr hwnd, IntPtr insertAfter, int x, int y, int cx, int cy, uint flags);
        }

        private const int SW_HIDE = 0;
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOACTIVATE = 0x0010;
        private const uint SWP_SHOWWINDOW = 0x0040;

        private readonly IntPtr _hwnd;
        private readonly object _sync = new();
        private readonly Stopwatch _clock = new();
        private readonly Timer _endWatch;
        private double _clockBaseSeconds;
        private double _durationSeconds;
        private bool _loop;
        private bool _playing;

        public event EventHandler? MediaEnded;
        public event EventHandler<int>? MediaError;

        public string? LoadedFilePath { get; private set; }

        public NativeDxgiVideoPlayer(IntPtr hwnd, int width, int height, bool startVisible)
        {
            _hwnd = hwnd;
            _endWatch = new Timer(_ => CheckForEnd(), null, Timeout.Infinite, Timeout.Infinite);
            if (startVisible) ShowHwndTop();
            else HideHwnd();
        }

        public void PlayNow(string filePath, bool loop, bool muted, double targetVolume, double startAtSeconds, string fitMode, double scalePercent, double offsetX, double offsetY, bool playFromBeginning)
        {
            StopAndReset();
            try
            {
                // Opening the file is the first thing a decoder does; a file that cannot be read
                // is reported with the HRESULT of the failure.
                using (File.OpenRead(filePath)) { }
            }
            catch (Exception ex)
            {
                MediaError?.Invoke(this, ex.HResult);
                return;
            }

            lock (_sync)
            {
                LoadedFilePath = filePath;
                _loop = loop;
                _clockBaseSeconds = playFromBeginning ? 0 : Math.Max(0, startAtSeconds);
                _playing = true;
                _clock.Restart();
            }
            _endWatch.Change(100, 100);

            // The length is read off the UI thread and applies only while the same file is loaded.
            Task.Run(() =>
            {
                double seconds = StageVideoOptimizerService.ProbeVideoMetadataSafe(filePath).Duration.TotalSeconds;
                lock (_sync)
                {
                    if (LoadedFilePath == filePath) _durationSeconds = seconds;
                }
            });
        }

        public void UpdateViewportAndCalibration(int pixelWidth, int pixelHeight, string fitMode, double scalePercent, double offsetX, double offsetY)
        {
            // The hosting HwndHost sizes the child window itself; a picture-less renderer has no
            // swap chain to resize.
        }

        public void Pause()
        {
            lock (_sync)
            {
                if (!_playing) return;
                _clockBaseSeconds = PositionLocked();
                _playing = false;
                _clock.Reset();
            }
        }

        public void Resume()
        {
            lock (_sync)
            {
                if (_playing || LoadedFilePath == null) return;
                _playing = true;
                _clock.Restart();
            }
        }

        public void SeekSeconds(double seconds)
        {
            lock (_sync)
            {
                if (LoadedFilePath == null) return;
                _clockBaseSeconds = _durationSeconds > 0 ? Math.Clamp(seconds, 0, _durationSeconds) : Math.Max(0, seconds);
                if (_playing) _clock.Restart();
            }
        }

        public void StopAndReset()
        {
            lock (_sync)
            {
                _playing = false;
                _clock.Reset();
                _clockBaseSeconds = 0;
                _durationSeconds = 0;
                LoadedFilePath = null;
            }
            _endWatch.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void HideHwnd()
        {
            if (_hwnd != IntPtr.Zero) NativeWin32.ShowWindow(_hwnd, SW_HIDE);
        }

        public void ShowHwndTop()
        {
            if (_hwnd != IntPtr.Zero) NativeWin32.SetWindowPos(_hwnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOACTIVATE | SWP_SHOWWINDOW);
        }

        public double GetCurrentTimeSeconds()
        {
            lock (_sync) return PositionLocked();
        }

        public double GetDurationSeconds()
        {
            lock (_sync) return _durationSeconds;
        }

        public void SetVolume(double volume, bool muted)
        {
            // No sound is played, so there is no level to set.
        }

        /// <summary>
        /// A looping file wraps at its length; any other stops at it.
        /// </summary>
        private double PositionLocked()
        {
            double position = _clockBaseSeconds + (_playing ? _clock.Elapsed.TotalSeconds : 0);
            if (_durationSeconds <= 0) return position;
            return _loop ? position % _durationSeconds : Math.Min(position, _durationSeconds);
        }

        private void CheckForEnd()
        {
            lock (_sync)
            {
                if (!_playing || _loop || _durationSeconds <= 0 || PositionLocked() < _durationSeconds) return;
                _clockBaseSeconds = _durationSeconds;
                _playing = false;
                _clock.Reset();
            }
            MediaEnded?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            StopAndReset();
            _endWatch.Dispose();
        }
    }
}
