/*
 * Prepares a thermocycler's partition step for one manufacturing order. It reads the thermocycler
 * id and NCT id from the order data, loads that NCT and its chips, and returns Failed if any of
 * these is missing or if the chips waiting for thermocycling belong to more than one job. If the
 * NCT carries a partition program, the program is parsed as a pressure program inside the error
 * manager. The thermocycler is then given the program's temperature, and its activation states are
 * set from which NCT slots still hold waiting chips. The end-of-action time trace and the Success
 * return follow.
 */
#region namespaces

using CommonData.Interfaces;
using CommonData.Managers.XMLParser;
using CommonDataEnumTypes;
using DalFacade.Library.Interfaces;
using DalFacade.Library.Interfaces.SupervisionPoco;
using ErrorManager.Core.Data;
using ErrorManager.Core.Handler;
using Robotic;
using Robotic.Thermocycler;
using Supervision.Management.ETA;
using Supervision.Management.Managers;
using System;
using System.Diagnostics;
using System.Linq;

#endregion namespaces

namespace Supervision.Management.WorkActions
{
    public class PreparePartition : WorkActionBase
    {
        #region Private fields

        // Robotic library
        private readonly IGlobalInstrument _robotic;

        // Managers
        private readonly ILocationManager _locationManager;

        #endregion Private fields

        public override WorkActionName Name { get; } = WorkActionName.PreparePartition;

        #region Constructor

        public PreparePartition(
            IErrorManager errorManager,
            IDalSupervisionFacade dalSupervisionFacade,
            IManufacturingOrderDatasManager manufacturingOrderDatasManager,
            IEstimTimeManager estimTimeManager,
            IGlobalInstrument robotic, // Library
            ILocationManager locationManager)
            : base(
                errorManager,
                dalSupervisionFacade,
                manufacturingOrderDatasManager,
                estimTimeManager)
        {
            // Libraries
            _robotic = robotic;

            // Managers
            _locationManager = locationManager;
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
            ThermoID? thermocyclerId = _manufacturingOrderDatasManager.GetThermocyclerId(manufacturingOrder);
            // A missing thermocycler id fails the order before any time trace or hardware call.
            if (!thermocyclerId.HasValue) { return ManufacturingOrderEndingState.Failed; }

            // NctId from ManufacturingOrder
            long? nctId = _manufacturingOrderDatasManager.GetNctId(manufacturingOrder);
            if (!nctId.HasValue) { return ManufacturingOrderEndingState.Failed; }

            // Nct
            INctDal? currentNct = _dalSupervisionFacade.GetNct(nctId.Value);
            if (currentNct == null) { return ManufacturingOrderEndingState.Failed; }
            // The chip list is loaded once and reused for the multi-job check and the slot flags.
            // Only chips waiting for thermocycling are counted: waiting chips with job ids A, A
            // and B give two distinct jobs, so the order fails.
            var chips = _dalSupervisionFacade.GetChipsByNct(nctId.Value);
            // Check multi job
            if (chips.Where(c => c.State == ChipState.WaitForThermocycling).Select(c => c.JobId).Distinct().Count() > 1) { return ManufacturingOrderEndingState.Failed; }

            // Partition cycle
            string partitionProgram = currentNct.PartitionProgram == null ? string.Empty : currentNct.PartitionProgram;
            // A null program is turned into an empty string just above. An empty program skips
            // every thermocycler call, and the order still returns Success.
            if (!string.IsNullOrEmpty(partitionProgram))
            {
                // The parsing and hardware calls run through the error manager under the
                // PreparePartition context.
                _errorManager.Handle(() =>
                {
                    // Pressure Cycle

                    ParserXML parserXML = new();
                    parserXML.ParseXMLContentToPressureProgram(partitionProgram);
                    var programme = parserXML.PressureProgram;
                    // The id was checked for a value at the start, so reading Value here cannot
                    // hit an empty nullable.
                    IThermo th = _robotic.ThermoFactory.Thermo(thermocyclerId.Value);
                    // Applies the temperature from the parsed pressure program, with the '0'
                    // argument as given.
                    th.SetTemperature('0', programme.Temperature.Value);
                    // Each flag is true when at least one chip whose original location is that NCT
                    // slot is still waiting for thermocycling.
                    bool c0A4 = chips.Any(c => c.OriginalLocation == RoboticLocation.NCT_1 && c.State == ChipState.WaitForThermocycling);
                    bool c0B4 = chips.Any(c => c.OriginalLocation == RoboticLocation.NCT_2 && c.State == ChipState.WaitForThermocycling);
                    bool c1A4 = chips.Any(c => c.OriginalLocation == RoboticLocation.NCT_3 && c.State == ChipState.WaitForThermocycling);
                    // The first two states are always true. Each slot flag is passed twice in a
                    // row, so a slot with no waiting chip leaves both of its states off.
                    th.SetActivationStates(true, true, c0A4, c0A4, c0B4, c0B4, c1A4, c1A4);

                }, new ErrorContext(CommonException.Data.ContextReference.PreparePartition));
            }

            // Trace
            _estimTimeManager.TraceWorkActionEnd($"{Name}", startTime, $"ThermocyclerId={thermocyclerId}", $"NctId={nctId ?? 0}");

            // Check.
            Trace.TraceInformation($"Execute {Name}", $"return={ManufacturingOrderEndingState.Success}");
            // Reached once all the checks above pass, whether or not a partition program was
            // present.
            return ManufacturingOrderEndingState.Success;
        }

        #endregion Public methods
    }
}
