/*
 * Entry point that builds the bootstrapper and the WPF application, then wires error dialogs and
 * the exit hook. It then runs the application with the window that the bootstrapper returns. If an
 * exception is thrown while this setup is running, it is shown in a dialog, and Main then returns.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using LogExplorer.Helpers;

namespace LogExplorer;

internal static class Startup
{
    [STAThread]
    internal static void Main()
    {
        try
        {
            var bootStrapper = new LogExplorerBoot();
            var application = new App();
            // The dispatcher handler covers exceptions raised on the UI thread, while the
            // app-domain handler covers exceptions from any thread. Both handlers only show a
            // dialog.
            application.DispatcherUnhandledException += OnUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += AppDomainOnUnhandledException;
            application.Exit += bootStrapper.OnExit;
            application.InitializeComponent();
            // bootStrapper.Run() is evaluated first, and Application.Run then blocks until the
            // application shuts down.
            application.Run(bootStrapper.Run());
        }
        catch (Exception exception)
        {
            // Catching startup exceptions
            new CustomMessageBox("Error", $"Unhandled Exception (will exit after close): {exception} ", exception.StackTrace ?? "", MessageButtons.Ok, MessageType.Error)
                .ShowDialog();
        }
    }

    private static void AppDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        // Only the exception object from the event arguments is shown, and an empty string is
        // passed as the detail text.
        new CustomMessageBox("Error", $"AppDomainOnUnhandledException error in {sender}: Exception - {e.ExceptionObject}", string.Empty, MessageButtons.Ok, MessageType.Error)
            .ShowDialog();
    }

    private static void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        new CustomMessageBox("Error", $"OnUnhandledException error: {e.Exception}", string.Empty, MessageButtons.Ok, MessageType.Error)
            .ShowDialog();
    }
}
