using System.Runtime.InteropServices;

namespace GalvoTro.WPF.Core.Controls.BorderlessWindow {
    /// <summary>
    /// Native POINT: x then y, in pixels.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct POINT {
        internal int x;
        internal int y;
    }
}
