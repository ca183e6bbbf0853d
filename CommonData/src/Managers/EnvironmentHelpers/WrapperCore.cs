/*
 * Runs an action or function so that its exceptions are written with Trace.TraceError instead of
 * propagating, and an optional cleanup runs afterwards in each case. The async form runs the
 * synchronous wrapper on the thread pool.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace CommonData.Managers.EnvironmentHelpers
{
    public static class WrapperCore
    {
        public static async Task WrapAsync(Action toDo, Action? onFinally = null)
        {
            await Task.Run(() =>
            {
                WrapSync(toDo, onFinally);
            }).ConfigureAwait(false);
        }
        private static void WrapSync(Action toDo, Action? onFinally = null)
        {
            try
            {
                toDo();
            }
            catch (Exception ex)
            {
                Trace.TraceError("Wrap Error synch", ex);
            }
            finally
            {
                // An exception thrown by onFinally is not caught and propagates to the caller.
                onFinally?.Invoke();
            }
        }
        public static T? WrapSync<T>(Func<T> toDo, Action? onFinally = null)
        {
            try
            {

                return toDo();
            }
            catch (Exception ex)
            {
                Trace.TraceError("Wrap Error asynch", ex);
            }
            finally
            {
                onFinally?.Invoke();
            }
            // Reached only after an exception. It returns default(T), which for a value type such
            // as int is 0, so callers cannot tell it from a real zero result.
            return default;

        }
    }
}
