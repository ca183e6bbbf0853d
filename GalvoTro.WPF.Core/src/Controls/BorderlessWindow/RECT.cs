using System.Runtime.InteropServices;

namespace GalvoTro.WPF.Core.Controls.BorderlessWindow {
    /// <summary>
    /// Native RECT: left, top, right, bottom, in pixels.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct RECT {
        internal int left;
        internal int top;
        internal int right;
        internal int bottom;
    }
}
