using CommonData.Interfaces;
using CommonDataEnumTypes;

namespace Supervision.Management.WorkingRequests;

/// <summary>
/// Class WorkingRequest
/// </summary>
/// <seealso cref="CommonData.Interfaces.IWorkingRequest" />
internal class WorkingRequest : IWorkingRequest
{
    /// <summary>
    /// Initializes a new instance of the <see cref="WorkingRequest"/> class.
    /// </summary>
    /// <param name="requestActionName">Name of the request action.</param>
    public WorkingRequest(RequestActionName requestActionName)
    {
        // PostedDate is stamped with local time at construction and cannot be changed afterwards.
        RequestActionName = requestActionName;
        PostedDate = DateTime.Now;
        // The data list starts empty and the property has no setter, so callers add items to this
        // same list.
        WorkingRequestDatas = new List<IOrderData>();
    }

    /// <summary>
    /// Gets the identifier.
    /// </summary>
    /// <value>The identifier.</value>
    public int Id { get; }

    /// <summary>
    /// Gets the posted date.
    /// </summary>
    /// <value>The posted date.</value>
    public DateTime PostedDate { get; }

    /// <summary>
    /// Gets or sets the treated date.
    /// </summary>
    /// <value>The treated date.</value>
    public DateTime TreatedDate { get; set; }

    /// <summary>
    /// Gets or sets the manufacturing order.
    /// </summary>
    /// <value>The manufacturing order.</value>
    public IManufacturingOrder ManufacturingOrder { get; set; }

    /// <summary>
    /// Gets the name of the request action.
    /// </summary>
    /// <value>The name of the request action.</value>
    public RequestActionName RequestActionName { get; }

    /// <summary>
    /// Gets the working request datas.
    /// </summary>
    /// <value>The working request datas.</value>
    public List<IOrderData> WorkingRequestDatas { get; }

    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
    public override string ToString()
    {
        // Id has no setter and is never assigned here, so it shows its default unless a subclass
        // or serializer sets it.
        return $"{nameof(WorkingRequest)} - Id:{Id} {RequestActionName}";
    }
}
