/*
 * Enumerations for the estimation code: step boundaries, task progress states, resource kinds, and
 * the task steps whose real start and end times are reported per chip or per NCT.
 */
namespace Supervision.Management.ETA
{
    public enum Step
    {
        Start,
        End
    }
    public enum EstimTaskState
    {
        NotStarted,
        OnGoing,
        Completed
    }

    public enum EstimResourceType
    {
        NotDefined,
        TC,
        Chip,
        Optical,
        Robot,
    }

    public enum TaskStep
    {
        ThermocyclingLoad,
        Partitioning,
        Amplifying,
        Releasing,
        ThermocyclingUnload,
        Scanning,
        ThermocyclingGlobal,
        T0_Job
    }
}
