using System.Runtime.InteropServices;

namespace GalvoTro.WPF.Core.Controls.BorderlessWindow {
    /// <summary>
    /// Native MONITORINFO; cbSize must hold the struct size before GetMonitorInfo is called.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct MONITORINFO {
        internal int cbSize;
        internal RECT rcMonitor;
        internal RECT rcWork;
        internal uint dwFlags;
    }
}
