/*
 * Runs one thermocycler's full job for a manufacturing order: partition, then amplification, then
 * release, for the chips sitting in its three heating-plate slots. ExecuteManufacturingOrder
 * builds a slot-ordered chip list and reads the programs from the chips and their NCT record. It
 * parses them into a RoboticPoco, pushes that to the instrument, and then drives each phase
 * through a preheat wait (ManagePreheatingPressureCycle) and a polling loop (ManageCycle) until
 * the phase ends. Both loops stop failed plates through ManageFailedChipStatus on every pass.
 * Nested finally blocks make sure release is attempted and the log file is closed before
 * EndExecuteManufacturingOrder sets the final chip states and frees the NCT.
 */
using CommonData.Interfaces;
using CommonData.Managers.XMLParser;
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using CommunicationPocos;
using DalFacade.Library.Interfaces;
using DalFacade.Library.Interfaces.SupervisionPoco;
using ErrorManager.Core.Data;
using ErrorManager.Core.Handler;
using GalvoTro.Injection.Containers;
using Robotic;
using Robotic.InputOutputSensors;
using Robotic.Pressure;
using Supervision.Management.ETA;
using Supervision.Management.Managers;
using static Supervision.Management.ETA.ETAManager;
using Supervision.Management.WorkActions.Helpers;
using System.Diagnostics;
using Step = CommonData.Managers.XMLParser.Step;

namespace Supervision.Management.WorkActions
{
    public class RunThermocyclingProgram : WorkActionBase
    {
        /// <summary>
        /// Instrument, sensor, location and priority services used by the phases; the container is
        /// only used to resolve a fresh IThermoLogFile for each run.
        /// </summary>
        private readonly IPressure _pressure;
        private readonly IGlobalInstrument _globalInstrument;
        private readonly IInputOutputSensors _inputOutputSensors;
        private readonly ILocationManager _locationManager;
        private readonly IInjectionContainer _container;

        private readonly IPriorityManager _priorityManager;

        /// <summary>
        /// Four dependencies go to WorkActionBase, which exposes _errorManager and
        /// _manufacturingOrderDatasManager; the other six are kept here.
        /// </summary>
        public RunThermocyclingProgram(IErrorManager errorManager,
            IManufacturingOrderDatasManager manufacturingOrderDatasManager,
            IEstimTimeManager estimTimeManager,
            IDalSupervisionFacade dalSupervisionFacade,
            ILocationManager locationManager,
            IInjectionContainer container,
            IGlobalInstrument globalInstrument,
            IPressure pressure,
            IInputOutputSensors inputOutputSensors,
            IPriorityManager priorityManager) : base(errorManager, dalSupervisionFacade, manufacturingOrderDatasManager, estimTimeManager)
        {
            _pressure = pressure;
            _globalInstrument = globalInstrument;
            _inputOutputSensors = inputOutputSensors;
            _locationManager = locationManager;
            _container = container;
            _priorityManager = priorityManager;
        }

        public override WorkActionName Name { get; } = WorkActionName.RunThermocyclingProgram;

        public override ManufacturingOrderEndingState ExecuteManufacturingOrder(IManufacturingOrder manufacturingOrder)
        {
            Trace.TraceInformation($"Execute {Name}", $"manufacturingOrder={manufacturingOrder}", $"Datas={_manufacturingOrderDatasManager.GetDatasStringForTrace(manufacturingOrder)}");

            // Start reference for the duration traced by TraceWorkActionEnd once the order
            // succeeds.
            var startTimeMs = EstimTimeManager.TimeRef();

            // .Value throws when the order carries no thermocycler id; Prerequisite returns false
            // in that case.
            var thermocyclerId = _manufacturingOrderDatasManager.GetThermocyclerId(manufacturingOrder).Value;

            // useful to trigger close lid on closeLid timeout
            _globalInstrument.SetLastThermocyclerLaunched(thermocyclerId);

            // Chips waiting for thermocycling on this thermocycler must all share one JobId. For
            // example, waiting chips from jobs 5, 5 and 7 give two distinct ids and the order
            // fails here, before the log file is started or any program is sent.
            if (_locationManager.GetChipsByThermocycler(thermocyclerId).Where(c => c.State == ChipState.WaitForThermocycling).Select(c => c.JobId).Distinct().Count() > 1)
                return ManufacturingOrderEndingState.Failed;

            // Always three entries, indexed by heating-plate number, with null for an empty slot.
            List<IChipDal> orderedChipList = GetOrderedChipList(thermocyclerId);

            //Get nctId
            long? nctId = null;
            // The NCT id comes from the first occupied slot; it stays null when all three slots
            // are empty, and then the partition and release programs stay empty.
            if (orderedChipList != null && orderedChipList.Count() > 0)
                nctId = orderedChipList
                    .Where(c => c is not null)
                    .FirstOrDefault()?.NctId;

            //Get chips cusotm programs, and create thermocycleprogram
            var partitionProgram = string.Empty;
            var releaseProgram = string.Empty;
            INctDal nct;
            if (nctId is not null)
            {
                nct = _locationManager.GetNct(nctId.Value);
                partitionProgram = nct.PartitionProgram;
                releaseProgram = nct.ReleaseProgram;
            }
            // Barcodes of occupied slots only, joined with '+'; for example, chips in slots 0 and
            // 2 give "A1+C3". Used only for the end-of-action trace.
            string chipList = "";
            if (orderedChipList != null)
                chipList = string.Join('+', orderedChipList.Where(a => a is not null).Select(z => z.BarCode));

            // One amplification program string per slot, in slot order, so
            // amplificationList[(int)heatingPlate] lines up with orderedChipList.
            List<string> amplificationList = new List<string>()
            {
                (orderedChipList[0] == null) ? string.Empty : orderedChipList[0].AmplificationProgram,
                (orderedChipList[1] == null) ? string.Empty : orderedChipList[1].AmplificationProgram,
                (orderedChipList[2] == null) ? string.Empty : orderedChipList[2].AmplificationProgram,
            };

            // One parser is reused for every program, so each result property is read right after
            // its own parse call and before the next parse.
            var parser = new ParserXML();
            PressureCycle partitionCycle = null;
            PressureCycle releaseCycle = null;
            var thermoCycles = new List<ThermoCycle>();
            var thermoCyclesStepLists = new List<List<Step>>();

            // A new log file is started per run; the outer finally always calls StopAndSave on it.
            var thermoLogFile = _container.Resolve<IThermoLogFile>();
            thermoLogFile.Start(thermocyclerId);
            try
            {
                if (!string.IsNullOrEmpty(partitionProgram))
                {
                    parser.ParseXMLContentToPressureProgram(partitionProgram);
                    partitionCycle = parser.PressureProgram;
                }

                if (!string.IsNullOrEmpty(releaseProgram))
                {
                    parser.ParseXMLContentToPressureProgram(releaseProgram);
                    releaseCycle = parser.PressureProgram;
                }

                // Adds exactly one entry per heating plate, with null and an empty step list for a
                // slot without a program, so thermoCycles[i] and thermoCyclesStepLists[i] keep the
                // plate index used later, for example in the trace at thermoCycles[2].
                foreach (HeatingPlateID heatingPlate in Enum.GetValues(typeof(HeatingPlateID)))
                    if (!string.IsNullOrEmpty(amplificationList[(int)heatingPlate]))
                    {
                        parser.ParseXMLContentToThermocyclingProgram(amplificationList[(int)heatingPlate]);
                        thermoCycles.Add(parser.ThermocyclingProgram);
                        thermoCyclesStepLists.Add(parser.ConvertThermocyclingProgramToListOfStep());
                    }
                    else
                    {
                        thermoCycles.Add(null);
                        thermoCyclesStepLists.Add(new List<Step>());
                    }

                // Bundles every parsed program for the instrument; partition and release cycles
                // are null when their program string was empty.
                var thermoProgram = new RoboticPoco()
                {
                    ThermoId = thermocyclerId,
                    PartitionCycle = partitionCycle,
                    ReleaseCycle = releaseCycle,
                    ThermoCycles = thermoCycles,
                    ThermoCyclesStepLists = thermoCyclesStepLists
                };

                // The release step sits in the finally block, so it runs whether the
                // partition/amplification block completes or an exception leaves it, for example
                // the Stop All ManagedException thrown from the polling loops.
                try
                {
                    _errorManager.Handle(() =>
                    {
                        _globalInstrument.SetThermocyclePrograms(thermoProgram);
                        // A plate counts as needed when a chip sits in its slot. If this differs
                        // from the instrument's managed-plate flags on any of the three plates,
                        // the instrument recomputes them from the program and these flags.
                        bool[] isHeatingPlateManaged = { (orderedChipList[0] != null), (orderedChipList[1] != null), (orderedChipList[2] != null) };
                        if (isHeatingPlateManaged[0] != _globalInstrument.GetManagedHeatingPlates(thermocyclerId)[0]
                            || isHeatingPlateManaged[1] != _globalInstrument.GetManagedHeatingPlates(thermocyclerId)[1]
                            || isHeatingPlateManaged[2] != _globalInstrument.GetManagedHeatingPlates(thermocyclerId)[2])
                        {
                            _globalInstrument.UpdateManagedHeatingPlateFromChipsLocationInCaseOfNoAmplification(thermoProgram, isHeatingPlateManaged);
                        }

                        Trace.TraceInformation($"RunThermocyclingProgram Start thermocycle on thermocycler {thermocyclerId}",
                                                $" Partition: {partitionCycle != null} ",
                                                $" Release: {releaseCycle != null} ",
                                                $" Amplification HP1: {thermoCycles[0] != null}",
                                                $" Amplification HP2: {thermoCycles[1] != null}",
                                                $" Amplification HP3: {thermoCycles[2] != null}",
                                                $" GetManagedHeatingPlates({thermocyclerId})[0]:{_globalInstrument.GetManagedHeatingPlates(thermocyclerId)[0]}",
                                                $" GetManagedHeatingPlates({thermocyclerId})[1]:{_globalInstrument.GetManagedHeatingPlates(thermocyclerId)[1]}",
                                                $" GetManagedHeatingPlates({thermocyclerId})[2]:{_globalInstrument.GetManagedHeatingPlates(thermocyclerId)[2]}"
                                               );

                        //Partition (preheating+ chip partition)
                        EstimTimeManager.UpdateNctChipsStepRealTimeStart(nctId, TaskStep.Partitioning);
                        // Partition timing is recorded even when no partition program exists; only
                        // the hardware work below is skipped.
                        if (!string.IsNullOrEmpty(partitionProgram))
                        {
                            thermoLogFile.StartPartitionStep();

                            _globalInstrument.SetThermocyclingStatus(thermocyclerId, JobStep.Partition);

                            // Only plates that are both managed and occupied move to Partitioning.
                            foreach (HeatingPlateID heatingPlate in Enum.GetValues(typeof(HeatingPlateID)))
                                if (_globalInstrument.GetManagedHeatingPlates(thermocyclerId)[(int)heatingPlate] && orderedChipList[(int)heatingPlate] != null)
                                    _locationManager.UpdateChipStatus(orderedChipList[(int)heatingPlate].BarCode, ChipState.Partitioning, false);

                            // Order matters: preheating starts, the forced preheat duration is
                            // waited out while plates are watched, then the pressure program is
                            // sent and polled until it finishes.
                            _globalInstrument.StartPreHeatingForPressureProgram(JobStep.Partition, thermocyclerId);
                            ManagePreheatingPressureCycle(partitionCycle, JobStep.Partition, thermocyclerId, manufacturingOrder, orderedChipList);
                            _globalInstrument.SendAndStartPressureProgram(JobStep.Partition, thermocyclerId);

                            ManageCycle(JobStep.Partition, thermocyclerId, manufacturingOrder, orderedChipList);

                            // The chip list is re-read so that states changed while the cycle ran,
                            // such as Failed, are seen. A chip gets the OK flag only if its plate
                            // is still managed and it is not Failed; any other occupied slot gets
                            // KO.
                            var chipsUpdated = GetOrderedChipList(thermocyclerId);
                            foreach (HeatingPlateID heatingPlate in Enum.GetValues(typeof(HeatingPlateID)))
                                if (orderedChipList[(int)heatingPlate] != null)
                                {
                                    if (_globalInstrument.GetManagedHeatingPlates(thermocyclerId)[(int)heatingPlate] && chipsUpdated[(int)heatingPlate].State != ChipState.Failed)
                                        _locationManager.UpdateChipFlagStatus(orderedChipList[(int)heatingPlate].BarCode, JobStep.Partition, ChipFlags.OK);
                                    else
                                        _locationManager.UpdateChipFlagStatus(orderedChipList[(int)heatingPlate].BarCode, JobStep.Partition, ChipFlags.KO);
                                }

                            thermoLogFile.EndPartitionStep();
                        }
                        EstimTimeManager.UpdateNctChipsStepRealTimeEnd(nctId, TaskStep.Partitioning);


                        // Amplification (preheating+ amplification !!must be at the same time for several chips)
                        if (amplificationList.Any(a => !string.IsNullOrEmpty(a)))
                        {
                            EstimTimeManager.UpdateNctChipsStepRealTimeStart(nctId, TaskStep.Amplifying);
                            // The log file records which of the three plates are managed when
                            // amplification begins.
                            thermoLogFile.StartAmplifyingStep(
                                _globalInstrument.GetManagedHeatingPlates(thermocyclerId)[0],
                                _globalInstrument.GetManagedHeatingPlates(thermocyclerId)[1],
                                _globalInstrument.GetManagedHeatingPlates(thermocyclerId)[2]
                            );

                            _globalInstrument.SetThermocyclingStatus(thermocyclerId, JobStep.Amplification);

                            foreach (HeatingPlateID heatingPlate in Enum.GetValues(typeof(HeatingPlateID)))
                                if (_globalInstrument.GetManagedHeatingPlates(thermocyclerId)[(int)heatingPlate] && orderedChipList[(int)heatingPlate] != null)
                                    _locationManager.UpdateChipStatus(orderedChipList[(int)heatingPlate].BarCode, ChipState.Amplifying, false);

                            _globalInstrument.SendAndStartAmplificationProgram(thermocyclerId);
                            ManageCycle(JobStep.Amplification, thermocyclerId, manufacturingOrder, orderedChipList);

                            // Unlike partition, there is no KO branch: only managed, occupied
                            // slots are flagged, and all of them get OK.
                            foreach (HeatingPlateID heatingPlate in Enum.GetValues(typeof(HeatingPlateID)))
                                if (_globalInstrument.GetManagedHeatingPlates(thermocyclerId)[(int)heatingPlate] && orderedChipList[(int)heatingPlate] != null)
                                    _locationManager.UpdateChipFlagStatus(orderedChipList[(int)heatingPlate].BarCode, JobStep.Amplification, ChipFlags.OK);
                        }

                    }, new ErrorContext(ContextReference.Thermocycling, manufacturingOrder));

                    // Reached only when the handled block returns normally, and recorded even if
                    // no amplification ran.
                    EstimTimeManager.UpdateNctChipsStepRealTimeEnd(nctId, TaskStep.Amplifying);
                }
                finally
                {
                    // Release (preheating+ release)
                    EstimTimeManager.UpdateNctChipsStepRealTimeStart(nctId, TaskStep.Releasing);
                    // Release runs only when the NCT has a release program; its timing start and
                    // end are recorded either way.
                    if (!string.IsNullOrEmpty(releaseProgram))
                        PerformRelease(manufacturingOrder, thermocyclerId, orderedChipList, releaseCycle, thermoLogFile);

                    EstimTimeManager.UpdateNctChipsStepRealTimeEnd(nctId, TaskStep.Releasing);
                }
            }
            finally
            {
                // Always runs: the log is saved, regulation is stopped if the thermocycler reports
                // a stop, and the status is reset to NotDefined.
                thermoLogFile.StopAndSave();

                if (_globalInstrument.ThermoFactory.Thermo(thermocyclerId).IsStopped)
                    _globalInstrument.StopThermocyclerRegulation(thermocyclerId);

                _globalInstrument.SetThermocyclingStatus(thermocyclerId, JobStep.NotDefined);
            }

            // Reached only when no exception escapes the blocks above; this path always returns
            // Success.
            EndExecuteManufacturingOrder(manufacturingOrder);

            EstimTimeManager.TraceWorkActionEnd($"{Name}", startTimeMs, $"ThermocyclerId={thermocyclerId}", $"Chips=" + chipList);
            Trace.TraceInformation($"Execute {Name}", $"return={ManufacturingOrderEndingState.Success}");
            return ManufacturingOrderEndingState.Success;
        }


        /// <summary>
        /// Do the release. manage it to try it again if error...
        /// </summary>
        private void PerformRelease(IManufacturingOrder manufacturingOrder, ThermoID thermocyclerId, List<IChipDal> orderedChipList, PressureCycle releaseCycle, IThermoLogFile thermoLogFile)
        {
            // Unlike partition, every occupied slot is set to Releasing and later flagged OK,
            // whether or not its plate is managed. The whole sequence runs inside one
            // _errorManager.Handle call with the Thermocycling context.
            _errorManager.Handle(() =>
            {
                thermoLogFile.StartReleaseStep();

                _globalInstrument.SetThermocyclingStatus(thermocyclerId, JobStep.Release);

                foreach (HeatingPlateID heatingPlate in Enum.GetValues(typeof(HeatingPlateID)))
                    if (orderedChipList[(int)heatingPlate] != null)
                        _locationManager.UpdateChipStatus(orderedChipList[(int)heatingPlate].BarCode, ChipState.Releasing, false);

                // Same sequence as partition: preheat, wait the forced duration, send the pressure
                // program, then poll until it ends.
                _globalInstrument.StartPreHeatingForPressureProgram(JobStep.Release, thermocyclerId);
                ManagePreheatingPressureCycle(releaseCycle, JobStep.Release, thermocyclerId, manufacturingOrder, orderedChipList);
                _globalInstrument.SendAndStartPressureProgram(JobStep.Release, thermocyclerId);

                ManageCycle(JobStep.Release, thermocyclerId, manufacturingOrder, orderedChipList);

                foreach (HeatingPlateID heatingPlate in Enum.GetValues(typeof(HeatingPlateID)))
                    if (orderedChipList[(int)heatingPlate] != null)
                        _locationManager.UpdateChipFlagStatus(orderedChipList[(int)heatingPlate].BarCode, JobStep.Release, ChipFlags.OK);

                thermoLogFile.EndReleaseStep();
            }, new ErrorContext(ContextReference.Thermocycling, manufacturingOrder));
        }

        /// <summary>
        /// Maps the thermocycler's chips to slots 0, 1 and 2 by current location; any ThermoID
        /// other than TC1 uses the TC2 locations. If two chips report the same location, the first
        /// one wins; an empty location gives null.
        /// </summary>
        private List<IChipDal> GetOrderedChipList(ThermoID thermocyclerId)
        {
            List<IChipDal> chipList = _locationManager.GetChipsByThermocycler(thermocyclerId);
            List<IChipDal> orderedChipList = new List<IChipDal> { null, null, null };
            if (thermocyclerId == ThermoID.TC1)
            {
                orderedChipList[0] = chipList.FirstOrDefault(c => c.CurrentLocation == RoboticLocation.TC1_1);
                orderedChipList[1] = chipList.FirstOrDefault(c => c.CurrentLocation == RoboticLocation.TC1_2);
                orderedChipList[2] = chipList.FirstOrDefault(c => c.CurrentLocation == RoboticLocation.TC1_3);
            }
            else
            {
                orderedChipList[0] = chipList.FirstOrDefault(c => c.CurrentLocation == RoboticLocation.TC2_1);
                orderedChipList[1] = chipList.FirstOrDefault(c => c.CurrentLocation == RoboticLocation.TC2_2);
                orderedChipList[2] = chipList.FirstOrDefault(c => c.CurrentLocation == RoboticLocation.TC2_3);
            }

            return orderedChipList;
        }
        /// <summary>
        /// If there are already failures, remove heating plates
        /// </summary>
        private void ManageFailedChipStatus(ThermoID thermocyclerId)
        {
            List<IChipDal> orderedChipList = GetOrderedChipList(thermocyclerId);

            // For each plate that is still managed and holds a Failed chip, plate regulation is
            // stopped, followed by a 500 ms pause, so one pass can take up to 1.5 s with three
            // failed plates.
            foreach (HeatingPlateID heatingPlate in Enum.GetValues(typeof(HeatingPlateID)))
                if (_globalInstrument.GetManagedHeatingPlates(thermocyclerId)[(int)heatingPlate] && orderedChipList[(int)heatingPlate] != null && orderedChipList[(int)heatingPlate].State == ChipState.Failed)
                {
                    // send pump stop and bypass, release heating plate
                    _globalInstrument.StopHeatingPlateRegulation(heatingPlate, thermocyclerId);
                    // wait end of heating plate stop
                    Thread.Sleep(500);
                }
        }

        /// <summary>
        /// Manage pressure cycle duration = manage preheating !!!!
        /// </summary>
        private void ManagePreheatingPressureCycle(PressureCycle pressureCycle, JobStep jobStep, ThermoID thermoID, IManufacturingOrder manufacturingOrder, List<IChipDal> orderedChipList)
        {
            // Preheat duration in seconds, taken from the cycle's temperature setting; the caller
            // passes the partition or release cycle matching the program it found.
            var durationForcedInSec = pressureCycle.Temperature.Duration;
            var startTickCount = Environment.TickCount;
            TimeSpan timeElapsed = TimeSpan.Zero;

            var thermocycler = _globalInstrument.ThermoFactory.Thermo(thermoID);

            // Elapsed time is measured at the top of each pass, before the 500 ms sleep. With a 30
            // s duration, a pass that reads 29.9 s still runs its checks and sleeps once more, and
            // the next pass (about 30.4 s) also runs before the loop ends.
            while (timeElapsed.TotalSeconds < durationForcedInSec)
            {
                timeElapsed = TimeSpan.FromMilliseconds(Environment.TickCount - startTickCount);

                // Leaves early once no plate on this thermocycler is managed, since there is
                // nothing left to preheat.
                if (!_globalInstrument.GetManagedHeatingPlates(thermoID).Any(t => t))
                    break;

                _errorManager.Handle(() => _globalInstrument.CheckHeatingPlates(jobStep, thermoID), new ErrorContext(ContextReference.Thermocycling, manufacturingOrder));
                ManageFailedChipStatus(thermoID);

                // A stop aborts partition and amplification with StopAllRequestedByUser. During
                // release it marks every occupied chip Failed and keeps waiting out the preheat.
                if (thermocycler.IsStopped)
                {
                    if (jobStep != JobStep.Release)
                        throw new ManagedException(ErrorCodes.StopAllRequestedByUser, $"The Stop All is requested");

                    foreach (HeatingPlateID heatingPlate in Enum.GetValues(typeof(HeatingPlateID)))
                        if (orderedChipList[(int)heatingPlate] != null)
                            _locationManager.UpdateChipStatus(orderedChipList[(int)heatingPlate].BarCode, ChipState.Failed, false);
                }
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Manage pressure / amplification ongoingcycle
        /// </summary>
        private void ManageCycle(JobStep jobStep, ThermoID thermoID, IManufacturingOrder manufacturingOrder, List<IChipDal> orderedChipList)
        {
            // Starts true so the status is checked at least once. If the status call does not
            // complete inside Handle, the flag keeps its last value and polling continues.
            var isOngoingCycle = true;
            var thermocycler = _globalInstrument.ThermoFactory.Thermo(thermoID);

            while (isOngoingCycle)
            {
                _errorManager.Handle(() => isOngoingCycle = _globalInstrument.CheckThermocycleStatus(jobStep, thermoID), new ErrorContext(ContextReference.Thermocycling, manufacturingOrder));
                ManageFailedChipStatus(thermoID);

                // Same stop rule as the preheat loop: only release keeps going after a stop,
                // marking occupied chips Failed until the status check reports the cycle over.
                if (thermocycler.IsStopped)
                {
                    if (jobStep != JobStep.Release)
                        throw new ManagedException(ErrorCodes.StopAllRequestedByUser, $"The Stop All is requested");

                    foreach (HeatingPlateID heatingPlate in Enum.GetValues(typeof(HeatingPlateID)))
                        if (orderedChipList[(int)heatingPlate] != null)
                            _locationManager.UpdateChipStatus(orderedChipList[(int)heatingPlate].BarCode, ChipState.Failed, false);
                }
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Called after a successful run. It gives each chip on the thermocycler its final state,
        /// marks the NCT as not in process, and lets the priority manager choose the next request.
        /// </summary>
        public override void EndExecuteManufacturingOrder(IManufacturingOrder manufacturingOrder)
        {
            var thermoID = _manufacturingOrderDatasManager.GetThermocyclerId(manufacturingOrder).Value;

            foreach (var chip in _locationManager.GetChipsByThermocycler(thermoID))
            {
                // The final state depends only on the chip's JobSteps value: if it has the
                // NotDefined flag, the chip becomes Thermocycled; otherwise it becomes Failed.
                if (chip.JobSteps.Value.HasFlag(JobStep.NotDefined))
                    _locationManager.UpdateChipStatus(chip.BarCode, ChipState.Thermocycled, false);
                else
                    _locationManager.UpdateChipStatus(chip.BarCode, ChipState.Failed, false);
            }

            var nctId = _manufacturingOrderDatasManager.GetNctId(manufacturingOrder);
            _locationManager.SetNctInProcess(nctId.Value, InProcessNctRequestAction.NoProcess);
            _priorityManager.DetermineNextRequestAction();
        }
        /// <summary>
        /// The order can start only when it names a thermocycler and that thermocycler's lid
        /// sensors read Locked on the lock sensor and Unlocked on the unlock sensor.
        /// </summary>
        public override bool Prerequisite(IManufacturingOrder manufacturingOrder)
        {
            ThermoID? thermoID = _manufacturingOrderDatasManager.GetThermocyclerId(manufacturingOrder);
            if (!thermoID.HasValue)
                return false;

            // Sensors are read first so the lid properties below hold current values for this
            // thermocycler. TC1 uses the Lid1 sensors and any other id uses the Lid2 sensors.
            _inputOutputSensors.ReadThermoSensors(thermoID.Value);
            LidLockStatus lidLockStatus = thermoID == ThermoID.TC1 ?
                _inputOutputSensors.LockedLid1Sensor : _inputOutputSensors.LockedLid2Sensor;
            LidUnlockStatus lidUnlockStatus = thermoID == ThermoID.TC1 ?
                _inputOutputSensors.UnlockedLid1Sensor : _inputOutputSensors.UnlockedLid2Sensor;

            return (lidLockStatus == LidLockStatus.Locked && lidUnlockStatus == LidUnlockStatus.Unlocked);
        }
    }
}
