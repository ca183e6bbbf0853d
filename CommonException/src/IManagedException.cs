using CommonException.Data;

namespace CommonException
{
    /// <summary>
    ///     Interface to be implemented by the services managed exceptions
    /// </summary>
    public interface IManagedException
    {
        /// <summary>
        ///     Contextual information identifying the step of processing in which the issue has been raised.
        /// </summary>
        public ContextReference? ContextReference { get; set; }

        /// <summary>
        ///     The error code or error number
        ///     The code is enumerated reflecting the core/intewrface interface errors.
        ///     It has to match exactly the IDL
        /// </summary>
        public ErrorCodes Code { get; }

        /// <summary>
        ///     Error message like :TypeFailedException
        /// </summary>
        public string Message { get; }
    }
}
