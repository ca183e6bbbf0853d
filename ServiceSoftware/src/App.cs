/*
 * Releases the application's static mutex when the app exits and shows critical errors to the
 * user. Managed exceptions are traced and shown in a dialog with their error code in hexadecimal.
 * Other exceptions go to ExceptionListener, and a null exception gets a generic traced message and
 * dialog.
 */
using System;
using System.Threading;
using System.Windows;
using ServiceSoftware.Resources.Helpers;
using Application = System.Windows.Application;

namespace ServiceSoftware
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private static Mutex _mutex;

        protected override void OnExit(ExitEventArgs e)
        {
            // The null-conditional calls let exit proceed when no mutex was ever assigned, and the
            // release comes before the dispose.
            _mutex?.ReleaseMutex();
            _mutex?.Dispose();
            base.OnExit(e);
        }

        private static void CriticalError(Exception e)
        {
            if (e != null)
            {
                if (e is CommonException.ManagedException ex)
                {
                    System.Diagnostics.Trace.TraceError("Managed Exception - Exception message: {0}{1}{2}", e.Message, Environment.NewLine, e.StackTrace);

                    // A missing stack trace becomes an empty string, so the dialog always gets
                    // non-null detail text.
                    CustomMessageBox messageBox = new CustomMessageBox("Error", $"{ex.ErrorCode:X} - {e.Message}", e.StackTrace ?? "", MessageButtons.Ok, MessageType.Error);
                    messageBox.ShowDialog();
                }
                else
                {
                    ExceptionListener.ManageException(e, null);
                }
            }
            else
            {
                System.Diagnostics.Trace.TraceError("Unhandled exception without message");
                CustomMessageBox messageBox = new CustomMessageBox("Error", "Unhandled exception without message", string.Empty, MessageButtons.Ok, MessageType.Error);
                messageBox.ShowDialog();
            }
        }
    }
}
