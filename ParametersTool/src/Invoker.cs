/*
 * Runs an action under one of two error policies: show the message in a message box and carry on,
 * or print it to the console and rethrow. Both policies build the text the same way.
 */
using System;
using System.Windows;

namespace ParametersTool
{
    static class Invoker
    {
        public static void HandleToMessageBox(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception ex)
            {
                MessageBox.Show(BuildExceptionMessage(ex));
            }
        }

        public static void HandleToConsole(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception exception)
            {
                Console.WriteLine(BuildExceptionMessage(exception));
                throw;
            }
        }

        private static string BuildExceptionMessage(Exception exception)
        {
            var message = exception.Message;
            // Only one level of inner exception is added; for example, "Load failed" with inner
            // "File locked" gives "Load failed\nFile locked".
            if (exception.InnerException != null)
                message += $"\n{exception.InnerException.Message}";
            return message;
        }
    }
}
