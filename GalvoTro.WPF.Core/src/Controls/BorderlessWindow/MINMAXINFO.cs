/*
 * Sequential layout mirrors the Win32 MINMAXINFO structure, so its five POINT fields marshal in
 * their declared order.
 */
using System.Runtime.InteropServices;

namespace GalvoTro.WPF.Core.Controls.BorderlessWindow {
    [StructLayout(LayoutKind.Sequential)]
    internal struct MINMAXINFO {
        internal POINT ptReserved;
        internal POINT ptMaxSize;
        internal POINT ptMaxPosition;
        internal POINT ptMinTrackSize;
        internal POINT ptMaxTrackSize;
    }

}
