/*
 * Do-nothing implementation of IEstimTimeManager. Every update and trace method is empty, TimeRef
 * returns 0, and ETA and ETD lookups return null for any barcode.
 */
using DalFacade.Library.Interfaces.SupervisionPoco;

namespace Supervision.Management.ETA
{
    internal class WithoutETA : IEstimTimeManager
    {
        /// <summary>
        /// A new empty list is built on each read, so items a caller adds are never kept and two
        /// reads never return the same instance.
        /// </summary>
        public List<EstimResource> ChipResources => new();
        public DateTime? GetChipETA(string barcode) => null;
        public void UpdateThermocycleAvailability(bool tc1Disabled, bool tc2Disabled)
        {

        }
        /// <summary>
        /// A constant 0 means the begin time later passed to TraceWorkActionEnd carries no
        /// information, and the empty trace methods ignore it anyway.
        /// </summary>
        public double TimeRef() => 0;
        public void TraceWorkActionEnd(string workActionName, double timeRefBegin)
        {
        }
        public void TraceWorkActionEnd(string workActionName, double timeRefBegin, params object[] additionalArgs)
        {
        }
        public void UpdateChipStepRealTimeEnd(string chipBarCode, TaskStep numEstimTimeStep)
        {
        }
        public void UpdateChipStepRealTimeStart(string chipBarCode, TaskStep numEstimTimeStep)
        {
        }
        public void UpdateNctChipsStepRealTimeEnd(long? nctId, TaskStep numEstimTimeStep)
        {
        }
        public void UpdateNctChipsStepRealTimeStart(long? nctId, TaskStep numEstimTimeStep)
        {
        }
        public void UpdatePriorityList(List<(INctDal nctDal, string jobId)> priorityList)
        {
        }

        public void RecalculateETA()
        {
        }

        public DateTime? GetChipETD(string barcode) => null;
    }
}
