/*
 * Turns exceptions into a trace entry and a modal error dialog. Task failures enter through the
 * Task extension, which unwraps the base exception and forwards it. The Exception overload drops
 * errors whose stack trace mentions Grpc.Core or whose message matches an ignored text. It then
 * condenses aggregate messages, traces the raw message and stack, and hands the dialog to
 * UiThreadDispatcher.Dispatch.
 */
using GalvoTro.WPF.Core.UiWorkerThread;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace ServiceSoftware.Resources.Helpers
{
    internal static class ExceptionListener
    {
        /// <summary>
        /// Any message containing one of these substrings is dropped without a trace or a dialog.
        /// </summary>
        private static readonly List<string> IgnoredExceptions = new List<string>()
        {
                "The client is not connected"
        };

        public static void ManageException(this Task task, string methodName = null)
        {
            // A task that did not fault has a null Exception, so nothing is reported.
            var ex = task.Exception?.GetBaseException();
            if (ex == null)
                return;
            ManageException(ex, methodName);
        }

        public static void ManageException(Exception e, string methodName = null)
        {
            if (e.StackTrace.Contains("Grpc.Core."))
                return;

            if (IgnoredExceptions.Any(a => e.Message.Contains(a)))
                return;

            var exceptionMessage = string.Empty;
            if (e.Message.Contains("One or more errors occurred"))
            {
                // Pulls each parenthesized part out of an aggregate message, one per line: "One or
                // more errors occurred. (A) (B)" becomes "(A)" and "(B)" on separate lines.
                var pattern = @"\(.*?\)";
                var matches = Regex.Matches(e.Message, pattern);
                foreach (var match in matches)
                {
                    exceptionMessage += $"{match}{Environment.NewLine}";
                }
                if (string.IsNullOrEmpty(exceptionMessage))
                {
                    exceptionMessage = "One or more errors occurred with no information";
                }
            }
            else
            {
                exceptionMessage = e.Message;
            }

            // The trace keeps the original message, while the dialog shows the condensed one.
            TraceError("Service software exception", e.Message, e.StackTrace, methodName);
            UiThreadDispatcher.Dispatch(() =>
            {
                var cb = new CustomMessageBox("Error", exceptionMessage, string.Empty, MessageButtons.Ok, MessageType.Error);
                cb.ShowDialog();
            }, DispatcherPriority.Normal);
        }

        private static void TraceError(string prefix, string message, string stackTrace, string methodName = null)
        {
            // With methodName "Load" the entry reads "prefix - Function: Load, Exception message:
            // ..." followed by the stack trace on the next line.
            var functionName = methodName == null ? "" : $"Function: {methodName},";
            Trace.TraceError("{0} - {1} Exception message: {2}{3}{4}", prefix, functionName, message, Environment.NewLine, stackTrace ?? "");
        }
    }
}
