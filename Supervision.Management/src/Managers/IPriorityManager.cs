/*
 * Holds the jobs to process with their priorities, and lets callers add and start, reprioritise,
 * remove or clear them. DetermineNextRequestAction returns a bool.
 */
using CommonDataEnumTypes;

namespace Supervision.Management.Managers
{
    public interface IPriorityManager
    {
        List<JobToProcess> GetJobsToProcess();
        void AddJobAndStartProcess(JobToProcess jobToProcess);
        void ChangeJobPriority(string jobId, JobPriority jobPriority);
        void RemoveJobFromProcessList(string jobId);
        void CleanAllJobProcessList();
        bool DetermineNextRequestAction();
        event Action InsertedNctInit;
    }
}
