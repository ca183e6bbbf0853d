/*
 * Cancels all jobs and reports how many manufacturing orders are not finished.
 */
namespace Supervision.Management.Managers
{
    public interface ISupervisionCanceller 
    {
        long ManufacturingOrdersNotFinished { get; }
        void CancelAllJobs();
    }
}
