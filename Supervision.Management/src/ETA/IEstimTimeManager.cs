/*
 * Contract for chip timing estimation. Callers read a time reference with TimeRef and pass it back
 * to TraceWorkActionEnd when a work action finishes. Real start and end times of each TaskStep are
 * reported either for one chip by barcode or for all chips of an NCT. Per-chip ETA and ETD come
 * back as nullable dates.
 */
using DalFacade.Library.Interfaces.SupervisionPoco;

namespace Supervision.Management.ETA
{
    public interface IEstimTimeManager
    {
        double TimeRef();
        void TraceWorkActionEnd(string workActionName, double timeRefBegin);
        void TraceWorkActionEnd(string workActionName, double timeRefBegin, params object[] additionalArgs);
        void UpdatePriorityList(List<(INctDal nctDal, string jobId)> priorityList);
        void UpdateChipStepRealTimeStart(string chipBarCode, TaskStep numEstimTimeStep);
        void UpdateNctChipsStepRealTimeStart(long? nctId, TaskStep numEstimTimeStep);
        void UpdateChipStepRealTimeEnd(string chipBarCode, TaskStep numEstimTimeStep);
        void UpdateNctChipsStepRealTimeEnd(long? nctId, TaskStep numEstimTimeStep);
        List<EstimResource> ChipResources { get; }
        DateTime? GetChipETA(string barcode);
        DateTime? GetChipETD(string barcode);
        void RecalculateETA();

        /// <summary>
        /// Receives a disabled flag for each of the two thermocyclers.
        /// </summary>
        void UpdateThermocycleAvailability(bool tc1Disabled, bool tc2Disabled);
    }
}
