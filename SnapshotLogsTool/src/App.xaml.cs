/*
 * Application class for the WPF program; Startup.Main creates and runs it.
 */
using System.Windows;

namespace SnapshotLogsTool
{
    public partial class App : Application
    {
        public App()
        {
        }
    }
}
