/*
 * Turns a caught exception into an MVC result, 400 or 404, whose JSON body holds ErrorCode as 0x
 * plus eight hex digits and Message.
 */
using System;
using CommonException;
using Microsoft.AspNetCore.Mvc;

namespace Controller.Errors
{
    /// <summary>
    /// Derives from BadRequestObjectResult, so returning it from an action sends status 400.
    /// </summary>
    public class RestAPIManagedException : BadRequestObjectResult
    {
        /// <summary>
        /// An ErrorCode of 255, for example, renders as 0x000000FF.
        /// </summary>
        private RestAPIManagedException(ManagedException manageException)
            : base(new
            {
                ErrorCode = $"0x{manageException.ErrorCode:X8}",
                manageException.Message
            })
        {}

        private RestAPIManagedException(Exception exception)
            : this(new ManagedException(exception.Message))
        {}

        public static RestAPIManagedException Create(Exception exception)
        {
            // Exceptions that implement IManagedException keep their own code; any other is
            // rewrapped, so only its message survives.
            return exception is IManagedException
                ? new RestAPIManagedException((ManagedException)exception)
                : new RestAPIManagedException(new ManagedException(exception.Message));
        }
    }

    public class RestAPIManagedNotFoundException : NotFoundObjectResult
    {
        private RestAPIManagedNotFoundException(ManagedException manageException)
            : base(new
            {
                ErrorCode = $"0x{manageException.ErrorCode:X8}",
                manageException.Message
            })
        { }

        private RestAPIManagedNotFoundException(Exception exception)
            : this(new ManagedException(exception.Message))
        { }

        public static RestAPIManagedNotFoundException Create(Exception exception)
        {
            // Uses the same selection as the 400 variant, but the result carries status 404.
            return exception is IManagedException
                ? new RestAPIManagedNotFoundException((ManagedException)exception)
                : new RestAPIManagedNotFoundException(new ManagedException(exception.Message));
        }
    }
}
