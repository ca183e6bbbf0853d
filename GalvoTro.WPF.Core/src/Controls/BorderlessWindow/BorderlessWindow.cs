using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Shell;

namespace GalvoTro.WPF.Core.Controls.BorderlessWindow {
    /// <summary>
    /// Window without the system frame, still movable by its top strip and resizable by its
    /// edges. Maximized, it fills the work area of its monitor instead of covering the task bar.
    /// </summary>
    public class BorderlessWindow : Window {
        private const int WM_GETMINMAXINFO = 0x0024;
        private const uint MONITOR_DEFAULTTONEAREST = 0x00000002;

        public BorderlessWindow() {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.CanResize;
            WindowChrome.SetWindowChrome(this, new WindowChrome {
                CaptionHeight = 32,
                ResizeBorderThickness = new Thickness(6),
                GlassFrameThickness = new Thickness(0),
                CornerRadius = new CornerRadius(0),
                UseAeroCaptionButtons = false
            });
        }

        protected override void OnSourceInitialized(EventArgs e) {
            base.OnSourceInitialized(e);
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle)?.AddHook(WndProc);
        }

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
            if (msg == WM_GETMINMAXINFO) {
                FitMaximizedToWorkArea(hwnd, lParam);
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Positions are relative to the monitor's corner: on a monitor whose task bar takes the
        /// bottom 40 pixels, a maximized window starts at 0,0 and is 40 pixels shorter than it.
        /// </summary>
        private static void FitMaximizedToWorkArea(IntPtr hwnd, IntPtr lParam) {
            var monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
            if (monitor == IntPtr.Zero) return;
            var info = new MONITORINFO { cbSize = Marshal.SizeOf<MONITORINFO>() };
            if (!GetMonitorInfo(monitor, ref info)) return;

            var minMaxInfo = Marshal.PtrToStructure<MINMAXINFO>(lParam);
            minMaxInfo.ptMaxPosition.x = info.rcWork.left - info.rcMonitor.left;
            minMaxInfo.ptMaxPosition.y = info.rcWork.top - info.rcMonitor.top;
            minMaxInfo.ptMaxSize.x = info.rcWork.right - info.rcWork.left;
            minMaxInfo.ptMaxSize.y = info.rcWork.bottom - info.rcWork.top;
            Marshal.StructureToPtr(minMaxInfo, lParam, true);
        }

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);
    }
}
