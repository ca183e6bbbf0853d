/*
 * Marks every chip of every queued job as Failed, then recalculates the ETA once. Jobs come from
 * the priority manager and chips from the location manager. Jobs without an id are skipped.
 */
using CommonException;
using ErrorManager.Core.Data;
using Supervision.Management;
using Supervision.Management.ETA;
using Supervision.Management.Managers;

namespace ErrorManager.Strategies.Behaviours
{
    internal class CancelAllJobs : IErrorBehaviour
    {
        private ILocationManager _locationManager;
        private IPriorityManager _priorityManager;
        private IEstimTimeManager _estimatedTimeManager;

        public CancelAllJobs(ILocationManager locationManager,
            IPriorityManager priorityManager, IEstimTimeManager estimatedTimeManager)
        {
            _locationManager = locationManager;
            _priorityManager = priorityManager;
            _estimatedTimeManager = estimatedTimeManager;
        }
        public void ExecuteBehaviour(IManagedException exception, IErrorData errorData)
        {
            // The ETA is recalculated only once, after all chips are updated, not once per chip.
            // If there are no jobs, the loop does nothing but the ETA is still recalculated.
            foreach (JobToProcess jobToProcess in _priorityManager.GetJobsToProcess())
            {
                // A job with a null id cannot be looked up by job, so it is skipped and its chips
                // keep their state.
                if (jobToProcess.JobId == null)
                    continue;
                foreach (var chip in _locationManager.GetChipsByJob(jobToProcess.JobId))
                {
                    _locationManager.UpdateChipStatus(chip.BarCode, CommonDataEnumTypes.ChipState.Failed, false);
                }
            }
            _estimatedTimeManager.RecalculateETA();
        }
    }
}
