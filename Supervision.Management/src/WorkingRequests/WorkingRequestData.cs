using CommonData.Interfaces;

using CommonDataEnumTypes;

namespace Supervision.Management.WorkingRequests
{
    /// <summary>
    /// Class WorkingRequestData
    /// </summary>
    /// <seealso cref="CommonData.Interfaces.IOrderData" />
    public class WorkingRequestData : IOrderData
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public OrderDataName Name { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the working request.
        /// </summary>
        /// <value>The working request identifier.</value>
        public int WorkingRequestId { get; set; }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            // Value may be null; interpolation then prints it as empty.
            return $"Id: {Id}, Name: {Name}, Value: {Value}, WorkingRequestId: {WorkingRequestId}";
        }
    }
}
