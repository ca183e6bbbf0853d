using CommonException;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommonException
{
    /// <summary>
    ///     Manages errors which have been already handled.
    ///     Managed exception reactions are be done locally in case an instrument has to wait
    ///     the completion of some processing. This support the use of the Aggregate exception
    /// </summary>
    public class HandledErrorException : Exception, IHandledErrorException
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="HandledErrorException" /> class
        ///     This constructor is for a normal exception
        /// </summary>
        /// <param name="exception">The inner exception to be embedded</param>
        public HandledErrorException(IManagedException exception)
        {
            ManagedException = exception;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="HandledErrorException" /> class
        ///     This constructor is for a aggregate exception. It will cast the inner exceptions to a managed Exception
        /// </summary>
        /// <param name="aggregateException">The AggregateException that contains my exceptions issued from a parallel call</param>
        public HandledErrorException(AggregateException aggregateException)
        {
            // Cast the inner exceptions to managed ones
            foreach (IManagedException exc in aggregateException.InnerExceptions.OfType<IManagedException>())
            {
                // Inner exceptions that do not implement IManagedException are dropped, so the
                // list can hold fewer entries than the AggregateException.
                _aggregateException.Add(exc);
            }

            // Only the first managed inner exception is exposed here. If none of the inner
            // exceptions implement IManagedException, the list stays empty and this is null.
            ManagedException = _aggregateException.FirstOrDefault();
        }

        /// <summary>
        ///     Embeds the inner managed exception, in its ManagedException property
        /// </summary>
        public IManagedException ManagedException { get; }

        /// <summary>
        /// The field initializer runs before either constructor body, so the list already exists
        /// when the aggregate constructor fills it. It stays empty for the single-exception
        /// constructor.
        /// </summary>
        private readonly List<IManagedException> _aggregateException = new List<IManagedException>();

        /// <summary>
        ///     Display text version for the managed exceptions
        /// </summary>
        /// <returns>The list of the managed error codes</returns>
        public override string ToString()
        {
            // A non-empty list means the aggregate constructor was used. Otherwise only the single
            // embedded exception is reported.
            if (_aggregateException.Count != 0)
            {
                // Every collected code is listed, but the message comes only from the first
                // exception.
                return $"Inner ManagedExceptions: {string.Join(", ", _aggregateException.Select(o => o.Code))}, message: {ManagedException.Message}";
            }
            return $"Inner ManagedException: {ManagedException.Code}, message: {ManagedException.Message}";
        }
    }
}
