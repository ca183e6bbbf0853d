namespace CommunicationRestApi
{
    /// <summary>
    /// REST contract of the jobs resource (route "jobs/{job_id}": start, cancel, priority).
    /// The controller addresses a job by its id alone and hands it to the business services, so
    /// no member is called through this contract; <see cref="Jobs"/> takes everything from it.
    /// </summary>
    public interface IJobs
    {
    }
}
