/*
 * Opens the embedded resource named from the runtime type's assembly name plus
 * ".WeeklyMaintenanceReportDesign.xaml", and gives null when there is none.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace GalvoTro.Icons.InstrumentGenericIcons;

public class WeeklyMaintenanceReportLoader
{
    public Stream GetDesignStream()
    {
        return GetType().Assembly.GetManifestResourceStream(GetType().Assembly.GetName().Name + ".WeeklyMaintenanceReportDesign.xaml");
    }
}
