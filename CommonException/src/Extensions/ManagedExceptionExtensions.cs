using System;
using CommonException.Data;

namespace CommonException.Extensions
{
    /// <summary>
    ///     Extensions for exceptions
    /// </summary>
    public static class ManagedExceptionExtensions
    {
        /// <summary>
        ///     Returns the <see cref="ErrorCodes" /> stored in the <see cref="IManagedException" />
        ///     issued from an <see cref="Exception" />.
        /// </summary>
        /// <param name="exception">The <see cref="Exception" /></param>
        /// <returns>The matching <see cref="ErrorCodes" /></returns>
        public static ErrorCodes GetManagedExceptionErrorCode(this Exception exception)
        {
            // Only the concrete ManagedException type is matched, so other IManagedException
            // implementations also yield 0. No ErrorCodes member has the value 0.
            return exception is not ManagedException managedEx ? 0 : managedEx.Code;
        }
    }
}
