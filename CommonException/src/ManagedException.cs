using System;
using System.Diagnostics;
using GalvoTro.Communication.Grpc.Shared;
using CommonException.Data;

namespace CommonException
{
    /// <summary>
    ///     Class which represents the exceptions sent by a service implementation <see cref="GrpcException" />
    /// </summary>
    public class ManagedException : GrpcException, IManagedException
    {
        /// <summary>
        ///     Instantiates a new instance of the <see cref="ManagedException" /> class.
        ///     This message is currently the only one to be able to show a user message in the exception of its name
        /// </summary>
        /// <param name="code">The specific reason for the exception</param>
        /// <param name="userMessage">The message to be shown to the end user</param>
        /// <param name="logMessage">The message to be log in the diagnostics</param>
        public ManagedException(ErrorCodes code, string userMessage, string logMessage) : base((uint)code, userMessage)
        {
            // The interpolated text is passed as an argument, so braces in logMessage are printed
            // as they are. The code prints in hex, e.g. 0xA0000601.
            Trace.TraceError("{0}", $"Error: 0x{code:X} - {logMessage}", userMessage);
        }
        
        /// <summary>
        ///     Instantiates a new instance of the <see cref="ManagedException" /> class.
        ///     This message is currently the only one to be able to show a user message in the exception of its name
        /// </summary>
        /// <param name="code">The specific reason for the exception</param>
        /// <param name="userMessage">The message to be shown to the end user</param>
        public ManagedException(ErrorCodes code, string userMessage) : base((uint)code, userMessage)
        {
            Trace.TraceError($"Error: 0x{code:X} - {userMessage}");
        }

        /// <summary>
        ///     Instantiates a new instance of the <see cref="ManagedException" /> class.
        /// </summary>
        /// <param name="code">The specific reason for the exception</param>
        public ManagedException(ErrorCodes code) : base((uint)code, string.Empty)
        {
            Trace.TraceError($"Error: 0x{code:X}");
        }

        /// <summary>
        ///     Constructor for the unmanaged Exception types cast into a managed exception
        /// </summary>
        /// <param name="message">Current exception ToString message</param>
        public ManagedException(string message) : base((uint)ErrorCodes.UnknownErrorGlobalInstrument, message)
        {
            // Unmapped exceptions are all reported as UnknownErrorGlobalInstrument. The caller's
            // message and the current stack trace are passed as format arguments to the trace
            // call.
            Trace.TraceError($"Error: 0x{ErrorCodes.UnknownErrorGlobalInstrument:X} - {ErrorMessages.UNKNOWN_ERROR}", $"Message: {message}", $"StackTrace:{Environment.StackTrace}");
        }

        /// <summary>
        ///     The error code or error number
        /// </summary>
        public new ErrorCodes Code => (ErrorCodes)base.ErrorCode;

        /// <summary>
        /// Contextual information identifying the step of processing in which the issue has been raised.
        /// </summary>
        public ContextReference? ContextReference { get; set; }

        /// <summary>
        ///     Cast a normal exception to any managed exception.
        ///     If the exception is already a <see cref="IManagedException" /> casts it, otherwise create a new one and preserves cause
        /// </summary>
        /// <param name="ex">The exception to cast</param>
        /// <returns>The new managed exception</returns>
        public static IManagedException CreateManagedException(Exception ex)
        {
            // An existing managed exception is returned as is, which keeps its code and
            // ContextReference. Any other exception becomes UnknownErrorGlobalInstrument and keeps
            // only its Message; the original exception object is not attached.
            return ex is IManagedException managedException ? managedException : new ManagedException(ex.Message);
        }
    }
}
