/*
 * Contract for toast messages. Setup takes a default timeout and colors for information, warning
 * and error. The Toast overloads add an optional timeout, a TraceEventType level and a persistence
 * flag.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;

namespace GalvoTro.WPF.Core.Toaster {
    public interface IAppToastService {
        Color ErrorColor { get; }
        Color InformationColor { get; }
        Color WarnColor { get; }

        void Setup(int defaultTimeout, Color informationColor, Color warnColor, Color errorColor);
        void Toast(string message);
        void Toast(string message, int timeout);
        void Toast(string message, TraceEventType type);
        void Toast(string message, TraceEventType level, bool persistent);
    }

}
