/*
 * Turns a manufacturing order into a job entry for the priority manager. It reads the job id and
 * its optional priority from the order data, then hands them to the priority manager as one
 * JobToProcess. That manager both queues the job and starts processing. The elapsed time is traced
 * before the method returns Success.
 */
#region namespaces

using CommonData.Interfaces;
using CommonDataEnumTypes;
using DalFacade.Library.Interfaces;
using ErrorManager.Core.Handler;
using Supervision.Management.ETA;
using Supervision.Management.Managers;
using System.Diagnostics;

#endregion namespaces

namespace Supervision.Management.WorkActions
{
    /// <summary>
    /// WorkAction Process Job
    /// </summary>
    public class ProcessJob : WorkActionBase
    {
        #region Private fields

        // Managers
        private IPriorityManager _priorityManager;

        #endregion Private fields

        #region public properties

        public override WorkActionName Name { get; } = WorkActionName.ProcessJob;

        #endregion public properties

        #region Constructor

        public ProcessJob(
            IErrorManager errorManager,
            IDalSupervisionFacade dalSupervisionFacade,
            IManufacturingOrderDatasManager manufacturingOrderDatasManager,
            IEstimTimeManager estimTimeManager,
            IPriorityManager priorityManager)
            : base(errorManager, dalSupervisionFacade, manufacturingOrderDatasManager, estimTimeManager)
        {
            _priorityManager = priorityManager;
        }

        #endregion Constructor

        #region Public methods

        /// <inheritdoc/>
        public override ManufacturingOrderEndingState ExecuteManufacturingOrder(IManufacturingOrder manufacturingOrder)
        {
            // Check.
            Trace.TraceInformation($"Execute {Name}", $"manufacturingOrder={manufacturingOrder}", $"Datas={_manufacturingOrderDatasManager.GetDatasStringForTrace(manufacturingOrder)}");

            // Init
            double startTime = _estimTimeManager.TimeRef();

            // Check
            string jobId = _manufacturingOrderDatasManager.GetJobId(manufacturingOrder);
            // The priority is nullable and is passed on unchanged, so an order without a priority
            // still creates a job entry.
            JobPriority? jobPriority = _manufacturingOrderDatasManager.GetJobPriority(manufacturingOrder);
            // Queuing and starting happen in this one call. This action does no job processing of
            // its own.
            _priorityManager.AddJobAndStartProcess(new JobToProcess(jobId, jobPriority));

            // The measured time runs from the TimeRef taken at entry until AddJobAndStartProcess
            // returns.
            _estimTimeManager.TraceWorkActionEnd($"{Name}", startTime, $"JobId={jobId}");

            // Check.
            Trace.TraceInformation($"Execute {Name}", $"return={ManufacturingOrderEndingState.Success}");
            // No path in this method returns Failed, whatever the getters returned for the job id
            // or priority.
            return ManufacturingOrderEndingState.Success;
        }

        #endregion Public methods
    }
}
