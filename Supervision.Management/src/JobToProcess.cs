using CommonDataEnumTypes;

namespace Supervision.Management;

/// <summary>
/// Class JobToProcess
/// </summary>
public class JobToProcess
{
    /// <summary>
    /// Initializes a new instance of the <see cref="JobToProcess"/> class.
    /// </summary>
    /// <param name="jobId">The job identifier.</param>
    public JobToProcess(string jobId)
    {
        // Pending starts true and the start date is taken from the local clock when the object is
        // built, not when the job actually runs.
        JobId = jobId;
        // Priority falls back to the enum default when no priority is given; the second
        // constructor overrides it only when one is supplied.
        Priority = default;
        Pending = true;
        UserStartDate = DateTime.Now;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="JobToProcess"/> class.
    /// </summary>
    /// <param name="jobId">The job identifier.</param>
    /// <param name="priority">The priority.</param>
    public JobToProcess(string jobId, JobPriority? priority) : this(jobId)
    {
        // A null priority keeps the default set by the chained constructor.
        if (priority.HasValue)
        {
            Priority = priority.Value;
        }
    }

    /// <summary>
    /// Gets or sets the job identifier.
    /// </summary>
    /// <value>The job identifier.</value>
    public string JobId { get; set; }

    /// <summary>
    /// Gets or sets the priority.
    /// </summary>
    /// <value>The priority.</value>
    public JobPriority Priority { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the job is pending.
    /// </summary>
    /// <value><c>true</c> if pending; otherwise, <c>false</c>.</value>
    public bool Pending { get; set; }

    /// <summary>
    /// Gets or sets the user start date.
    /// </summary>
    /// <value>The user start date.</value>
    public DateTime UserStartDate { get; set; }
}
