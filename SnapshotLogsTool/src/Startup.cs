/*
 * Entry point of the program. It creates the bootstrapper and the application, hooks dispatcher
 * and AppDomain exception handlers that each show an error dialog, and runs the app with the
 * window the bootstrapper supplies. An exception that escapes startup or the run loop is caught
 * and shown before Main returns.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using GalvoTro.CoreComponents.Extensions;
using SnapshotLogsTool.Helpers;

namespace SnapshotLogsTool
{
    internal static class Startup
    {
        /// <summary>
        /// WPF requires the UI thread to be a single-threaded apartment.
        /// </summary>
        [STAThread]
        internal static void Main()
        {
            try {
                var d = new SnapshotLogsBoot();
                var application = new App();

                // The handlers are attached before Run, so exceptions raised while the first
                // window is built are already reported.
                application.DispatcherUnhandledException += (s, ee) => OnUnhandledException(s, ee);
                AppDomain.CurrentDomain.UnhandledException += (s, ee) => AppDomainOnUnhandledException(s, ee);
                application.Exit += d.OnExit;

                // Loads the resources declared in App.xaml before any window is created.
                application.InitializeComponent();
                // The bootstrapper's Run result becomes the main window, and Application.Run
                // blocks here until the application shuts down.
                application.Run(d.Run());
            }
            catch (Exception ex) {
                new CustomMessageBox("Error", $"Unhandled Exception (will exit after close): {ex} ", ex.StackTrace ?? "",
                    MessageButtons.Ok, MessageType.Error).ShowDialog();
            }
        }
        
        private static void AppDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            new CustomMessageBox("Error", $"AppDomainOnUnhandledException error in {sender}: Exception - {e.ExceptionObject}", string.Empty,
                MessageButtons.Ok, MessageType.Error).ShowDialog();
        }

        private static void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            new CustomMessageBox("Error", $"OnUnhandledException error: {e.Exception}", string.Empty,
                MessageButtons.Ok, MessageType.Error).ShowDialog();
        }
    }
}
