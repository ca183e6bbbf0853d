/*
 * Schedules the instrument's work on NCTs. It keeps a ranked list of jobs to process and uses that
 * order, plus the bookings, locations and faults reported by the location and feature managers, to
 * pick the next robotic request. Jobs are ranked with started jobs first, then pending
 * high-priority jobs, then normal-priority jobs by user start date. NCTs are then ordered within
 * each job by last chip association time. DetermineNextRequestAction makes each decision and
 * issues at most one request per call. It runs after AddJobAndStartProcess, when a feature becomes
 * available, and when supervision has no waiting manufacturing order. Robotic initialization
 * resets bookings and rebuilds the job list from chips still in the thermocyclers, and stop-all
 * clears the list and all bookings.
 */
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using DalFacade.Library.Interfaces.SupervisionPoco;
using Robotic;
using Supervision.Management.ETA;
using Supervision.Management.RequestAction;

using System.Diagnostics;

using FeaturesManagement;

namespace Supervision.Management.Managers
{
    /// <summary>
    /// Implements IPriorityManager. It holds no hardware state of its own: it reads NCT, chip and
    /// booking state through the location manager and issues robotic requests through request
    /// objects built on the manufacturing order generator.
    /// </summary>
    class PriorityManager : IPriorityManager
    {
        #region Fields

        private readonly ILocationManager                       _locationManager;
        private readonly IManufacturingOrderGenerator           _manufacturingOrderGenerator;   //Used to generate manufacturing orders.
        private readonly IModuleReference                       _moduleReference;
        private readonly IFeaturesManager                       _featuresManager;
        private readonly ISupervisionCanceller                  _supervisionCanceller;
        private readonly DalFacade.Library.Interfaces.IDalSupervisionFacade _dalSupervisionFacade;
        private readonly DalFacade.Library.Interfaces.IDalRoboticFacade     _dalRoboticFacade;
        private readonly ISupervisionCore                       _supervisionCore;
        private readonly IEstimTimeManager                      _estimTimeManager;
        private readonly IGlobalInstrument                      _globalInstrument;
        // List of runs to process.
        private List<JobToProcess> _jobsToProcess = new();

        /// <summary>
        /// Monitor object guarding the job list and the scheduling decision. C# locks are
        /// re-entrant on the same thread, so AddJobAndStartProcess can hold it while AddJob,
        /// SetJobRankInList and DetermineNextRequestAction each take it again.
        /// </summary>
        internal readonly object _lock = new object();

        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// Stores the collaborators and subscribes to five events that drive scheduling. The
        /// handlers can therefore run as soon as construction ends, on whichever thread raises each
        /// event.
        /// </summary>
        public PriorityManager(
            ILocationManager locationManager,
            IManufacturingOrderGenerator manufacturingOrderGenerator,
            IModuleReference moduleReference,
            IFeaturesManager featuresManager,
            DalFacade.Library.Interfaces.IDalSupervisionFacade dalSupervisionFacade,
            DalFacade.Library.Interfaces.IDalRoboticFacade dalRoboticFacade,
            ISupervisionCanceller supervisionCanceller,
            ISupervisionCore supervisionCore,
            IEstimTimeManager estimTimeManager,
            IGlobalInstrument globalInstrument
            )
        {
            _locationManager                      = locationManager;
            _manufacturingOrderGenerator          = manufacturingOrderGenerator;
            _moduleReference                      = moduleReference;
            _featuresManager                      = featuresManager;
            _supervisionCanceller                 = supervisionCanceller;
            _dalSupervisionFacade                 = dalSupervisionFacade;
            _dalRoboticFacade                     = dalRoboticFacade;
            _supervisionCore                      = supervisionCore;
            _estimTimeManager                     = estimTimeManager;
            _globalInstrument                     = globalInstrument;
            _featuresManager.NotifyFeatureAvailable            += FeaturesManager_NotifyFeatureAvailable;
            _supervisionCore.NotifyStopAll                     += SupervisionCore_NotifyStopAll;
            _supervisionCore.NoWaitingManufacturingOrderToExecute += OnsupervisionCore_NoWaitingManufacturingOrderToExecute;
            _moduleReference.GlobalInstrument.BeforeRoboticInitializationInUserMode += GlobalInstrument_BeforeRoboticInitializationInUserMode;
            _moduleReference.GlobalInstrument.AfterRoboticInitializationInUserMode += GlobalInstrument_AfterRoboticInitializationInUserMode; 
        }

        /// <summary>
        /// Runs before robotic initialization in user mode. It cancels running jobs and records in
        /// the database where a chip left in the pinch should go back and whether the FBF007 flag
        /// was set. It then clears faulted features and refreshes thermocycler availability for
        /// time estimates.
        /// </summary>
        private void GlobalInstrument_BeforeRoboticInitializationInUserMode()
        {
            // Re-arms the one-shot set-instrument-ready request that
            // OnsupervisionCore_NoWaitingManufacturingOrderToExecute sends.
            _OFSetInstrumentReady_AlreadyStarted = false;
            Trace.TraceInformation($"{_logSource}.GlobalInstrument_BeforeRoboticInitializationInUserMode Begin");

            _supervisionCanceller.CancelAllJobs();
            RoboticLocation? location = null;
            // The flag is read before the database update and cleared on the robot only
            // afterwards, so the update receives its value from before the reset.
            var flagFBF007Reseted    = _dalRoboticFacade.GetFlagFBF007();

            // The location stays null when no chip is in the pinch, and that null is what the
            // database update receives.
            if (_dalRoboticFacade.GetChipInPinch())
            {
                location = _dalRoboticFacade.GetChipInPinchReturnLocation();
            }

            _dalSupervisionFacade.UpdateDatabaseDuringInitialization(location, flagFBF007Reseted);

            if (flagFBF007Reseted)
            {
                _dalRoboticFacade.SetFlagFBF007(false);
            }

            // Every feature currently InFault is put back to available. ToList materializes the
            // filtered features before SetAvailable runs on each one.
            _featuresManager.GetFeatures().Where(f => f.Status == FeatureStatus.InFault).ToList().ForEach(f => f.SetAvailable());

            var thermocyclerDisabled = _dalRoboticFacade.GetDisabledThermocycler();
            // Each argument is true only for the thermocycler reported as disabled; for example, a
            // disabled TC2 gives (false, true).
            _estimTimeManager.UpdateThermocycleAvailability(thermocyclerDisabled == ThermoID.TC1, thermocyclerDisabled == ThermoID.TC2);
            Trace.TraceInformation($"{_logSource}.GlobalInstrument_BeforeRoboticInitializationInUserMode End");
        }

        /// <summary>
        /// Runs after robotic initialization. It resets bookings, rebuilds the job list from chips
        /// still in either thermocycler, ejects an NCT left in the insert position, and then starts
        /// scheduling.
        /// </summary>
        private void GlobalInstrument_AfterRoboticInitializationInUserMode()
        {
            Trace.TraceInformation($"{_logSource}.GlobalInstrument_AfterRoboticInitializationInUserMode Begin");
            _locationManager.InitializeBooking();
            var thermo1Chips = _locationManager.GetChipsByThermocycler(ThermoID.TC1);
            var thermo2Chips = _locationManager.GetChipsByThermocycler(ThermoID.TC2);
            // Union already drops duplicate job ids, so a job with chips in both thermocyclers
            // gets one entry; for example, TC1 jobs {J1, J2} and TC2 jobs {J2} give [J1, J2].
            var jobIdList = thermo1Chips.Select(e => e.JobId).Union(thermo2Chips.Select(e => e.JobId)).Distinct().ToList();

            // The list is rebuilt here directly rather than through AddJob. These entries
            // therefore keep this order, are not re-ranked, and no priority list is sent to the
            // ETA manager at this point.
            _jobsToProcess.Clear();
            foreach (var jobId in jobIdList)
            {
                _jobsToProcess.Add(new JobToProcess(jobId));
            }

            if (_locationManager.IsNctInInsertPosition())
            {
                // The eject request is issued before InsertedNctInit is raised, so subscribers see
                // the event after the request has been made.
                new StartEjectNct(_manufacturingOrderGenerator).Request(_locationManager.GetNctInInsertionLocation());
                InsertedNctInit?.Invoke();
            }

            // Reuses the idle handler, so scheduling (or the one-shot set-instrument-ready
            // request) starts as if supervision had just reported no waiting order. It does
            // nothing unless the instrument state is Ready.
            OnsupervisionCore_NoWaitingManufacturingOrderToExecute();
            Trace.TraceInformation($"{_logSource}.GlobalInstrument_AfterRoboticInitializationInUserMode End");
        }

        /// <summary>
        /// Detaches the feature-available, stop-all and both initialization handlers when the
        /// object is finalized.
        /// </summary>
        ~PriorityManager()
        {
            _featuresManager.NotifyFeatureAvailable -= FeaturesManager_NotifyFeatureAvailable;
            _supervisionCore.NotifyStopAll          -= SupervisionCore_NotifyStopAll;
            _moduleReference.GlobalInstrument.BeforeRoboticInitializationInUserMode -= GlobalInstrument_BeforeRoboticInitializationInUserMode;
            _moduleReference.GlobalInstrument.AfterRoboticInitializationInUserMode -= GlobalInstrument_AfterRoboticInitializationInUserMode;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the live list, not a copy. SetJobRankInList replaces the field with a new list,
        /// so a reference obtained before a re-rank does not see later changes.
        /// </summary>
        public List<JobToProcess> GetJobsToProcess()
        {
            return _jobsToProcess;
        }

        /// <summary>
        /// Entry point for a new job. A null job is ignored; otherwise the job is added, ranked and
        /// followed by a scheduling decision, all under one hold of _lock, so no other decision can
        /// run between the two steps.
        /// </summary>
        public void AddJobAndStartProcess(JobToProcess jobToProcess)
        {
            if (jobToProcess == null)
            {
                return;
            }

            lock (_lock)
            {
                AddJob(jobToProcess);
                DetermineNextRequestAction();
            }
        }

        /// <summary>
        /// Moves jobRef to its rank by rebuilding the list in three passes that share one read
        /// index i over the list without jobRef. A job that is not pending keeps its place.
        /// Example: [A started, B High t10, C Normal t5, D Normal t20] with E Normal pending t15
        /// gives [A, B, C, E, D].
        /// </summary>
        private void SetJobRankInList(JobToProcess jobRef)
        {
            lock (_lock)
            {
                if (jobRef.Pending)
                {
                    var jobToProcessList = new List<JobToProcess>();
                    var i = 0;

                    // jobRef must be removed first, so the passes below, which read _jobsToProcess
                    // by index, do not copy it a second time.
                    _jobsToProcess.Remove(jobRef);

                    AddJobStartedAsScheduledByTheUser(ref jobToProcessList, ref i);
                    AddJobWithHighPriority(jobRef, ref jobToProcessList, ref i); 
                    AddJobWithNormalPriority(jobRef, ref jobToProcessList, ref i);

                    // The last loop of AddJobWithNormalPriority copies whatever the earlier passes
                    // left, so each other job ends up in the new list exactly once.
                    _jobsToProcess = jobToProcessList;
                }
            }
        }

        /// <summary>
        /// Copies the leading run of non-pending (already started) jobs. It stops at the first
        /// pending job, so a started job found after a pending one is handled by the later passes
        /// instead.
        /// </summary>
        private void AddJobStartedAsScheduledByTheUser(ref List<JobToProcess> orderedList, ref int idx)
        {
            while (idx < _jobsToProcess.Count && !_jobsToProcess[idx].Pending)
            {
                orderedList.Add(_jobsToProcess[idx++]);
            }
        }

        /// <summary>
        /// Copies the high-priority block in three steps: the high jobs whose UserStartDate is
        /// earlier than jobRef's, then jobRef if it is High, then the remaining consecutive high
        /// jobs. The date comparison is strict, so an existing job with the same start date ends up
        /// after jobRef.
        /// </summary>
        private void AddJobWithHighPriority(JobToProcess jobRef, ref List<JobToProcess> orderedList, ref int idx)
        {
            while (idx < _jobsToProcess.Count &&
                  _jobsToProcess[idx].Priority == JobPriority.High &&
                  _jobsToProcess[idx].UserStartDate < jobRef.UserStartDate)
            {
                orderedList.Add(_jobsToProcess[idx++]);
            }

            if (jobRef.Priority == JobPriority.High)
            {
                orderedList.Add(jobRef);
            }

            while (idx < _jobsToProcess.Count &&
                   _jobsToProcess[idx].Priority == JobPriority.High)
            {
                orderedList.Add(_jobsToProcess[idx++]);
            }
        }

        /// <summary>
        /// Starts where the high block ended and copies jobs with an earlier UserStartDate, then
        /// inserts jobRef if it is Normal, then copies all remaining jobs. The first loop checks
        /// only the date of the job at idx, not its priority.
        /// </summary>
        private void AddJobWithNormalPriority(JobToProcess jobRef, ref List<JobToProcess> orderedList, ref int idx)
        {
            while (idx < _jobsToProcess.Count && _jobsToProcess[idx].UserStartDate < jobRef.UserStartDate)
            {
                orderedList.Add(_jobsToProcess[idx++]);
            }

            if (jobRef.Priority == JobPriority.Normal)
            {
                orderedList.Add(jobRef);
            }

            while (idx < _jobsToProcess.Count)
            {
                orderedList.Add(_jobsToProcess[idx++]);
            }
        }

        /// <summary>
        /// Changes a job's priority and re-ranks it. An unknown job id or an undefined enum value
        /// throws. Asking for a different priority on a job that is no longer pending throws
        /// JobPriorityChangeImpossible, while asking for the current priority does nothing, even
        /// for a started job.
        /// </summary>
        public void ChangeJobPriority(string jobId, JobPriority jobPriority)
        {
            lock (_lock)
            {
                var jobToProcess = _jobsToProcess.Where(j => j.JobId == jobId).FirstOrDefault();

                if (jobToProcess == null)
                {
                    throw new ManagedException(ErrorCodes.JobNotFound, "Run not found", $"Job {jobId} not found in the database");
                }

                if (!Enum.IsDefined(typeof(JobPriority), jobPriority))
                {
                    throw new ManagedException($"{nameof(ChangeJobPriority)}. Job {jobId} priority value error {jobPriority}");
                }

                if (jobPriority != jobToProcess.Priority && !jobToProcess.Pending)
                {
                    throw new ManagedException(ErrorCodes.JobPriorityChangeImpossible, "The priority of the run cannot be changed because it is already in progress and no longer pending", $"The priority of the job {jobId} cannot be changed because it is already in progress and no longer pending");
                }

                if (jobToProcess.Priority != jobPriority)
                {
                    jobToProcess.Priority = jobPriority;
                    // Re-ranking moves only pending jobs, which the check above guarantees here;
                    // the ETA manager then receives the new NCT order.
                    SetJobRankInList(jobToProcess);
                    _estimTimeManager.UpdatePriorityList(GetNctsAndJobOrderByPriority());
                }
            }
        }

        /// <summary>
        /// Adds a job whose id is not yet listed, ranks it and sends the new NCT order to the ETA
        /// manager. A job with an id already in the list is ignored, even if its priority or dates
        /// differ.
        /// </summary>
        public void AddJob(JobToProcess jobToProcess)
        {
            lock (_lock)
            {
                if (_jobsToProcess.Count(j => j.JobId == jobToProcess.JobId) == 0)
                {
                    // The job is appended first so SetJobRankInList can remove and reinsert it; a
                    // non-pending job therefore stays at the end.
                    _jobsToProcess.Add(jobToProcess);
                    SetJobRankInList(jobToProcess);
                    _estimTimeManager.UpdatePriorityList(GetNctsAndJobOrderByPriority());
                }
            }
        }

        /// <summary>
        /// Sets Pending on every listed job that the location manager says owns the NCT. The
        /// scheduler passes false once a prepare or scan request has been issued for that NCT,
        /// which blocks later priority changes and re-ranking of that job.
        /// </summary>
        public void SetJobNctPendingStatus(long nctId, bool pending)
        {
            lock (_lock)
            {
                foreach (var job in _jobsToProcess)
                {
                    if (_locationManager.NctBelongToJob(nctId, job.JobId))
                    {
                        job.Pending = pending;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false for a job id not in the list, the same answer as for a started job.
        /// </summary>
        public bool IsJobPending(string jobId)
        {
            lock (_lock)
            {
                var job = _jobsToProcess.Where(j => j.JobId == jobId).FirstOrDefault();
                
                if (job != null)
                {
                    return job.Pending;
                }
            }

            return false;          
        }

        /// <summary>
        /// Removes the first job with this id; a null, empty or unknown id leaves the list
        /// unchanged.
        /// </summary>
        public void RemoveJobFromProcessList(string jobId)
        {
            if (string.IsNullOrEmpty(jobId))
            {
                return;
            }

            lock (_lock)
            {
                var job = _jobsToProcess.FirstOrDefault(j => j.JobId == jobId);

                if (job != null)
                {
                    _jobsToProcess.Remove(job);
                }
            }
        }

        /// <summary>
        /// Clean job list
        /// </summary>
        public void CleanAllJobProcessList()
        {
            lock (_lock)
            {
                _jobsToProcess.Clear();
            }
        }

        /// <summary>
        /// Remove from _jobsToProcess the job, if no NCT chip to process are present on this job
        /// see "Ready To Execute" definition
        /// </summary>
        public void RemoveJobWithoutChipToProcess()
        {
            lock (_lock)
            {
                // Ids are collected first and removed after the loop, because removing from
                // _jobsToProcess while enumerating it would make the foreach throw.
                var jobIdToRemove = new List<string>();

                foreach (var jobToProcess in _jobsToProcess)
                {
                    bool jobWithChipToProcess = false;

                    // A job is kept as soon as one of its chips is at a known location other than
                    // out of the machine, or is in a state other than NoJobDefined, Completed or
                    // Failed. A job whose chip list is empty is removed.
                    foreach (var chip in _locationManager.GetChipsByJob(jobToProcess.JobId))
                    {
                        if (chip.CurrentLocation != null && chip.CurrentLocation != RoboticLocation.OutOfTheMachine)
                        {
                            //  Chip in a location => execute
                            jobWithChipToProcess = true;
                            break;
                        }
                        if (chip.State != ChipState.NoJobDefined && chip.State != ChipState.Completed && chip.State != ChipState.Failed)
                        {
                            //  chip not removed => execute
                            jobWithChipToProcess = true;
                            break;
                        }
                    }

                    if (!jobWithChipToProcess)
                    {
                        jobIdToRemove.Add(jobToProcess.JobId);
                    }
                }

                foreach (var jobId in jobIdToRemove)
                {
                    RemoveJobFromProcessList(jobId);
                }
            }
        }

        /// <summary>
        /// Makes one scheduling decision and returns true only when it issued a request. It waits
        /// while any listed NCT is preparing, unloading or scanning. Otherwise it picks a candidate
        /// by trying prepare, then unload, then scan, and tries to start that action or bring the
        /// NCT to the working tray. Failing that, it tries to send a different NCT back to the
        /// loader, then falls back to MoveNctToLoaderIfNothingToDo.
        /// </summary>
        public bool DetermineNextRequestAction()
        {
            lock (_lock)
            {
                string logCtx       = $"{_logSource}.DetermineNextRequestAction";
                string logLine      = "";
                var inProcessAction = InProcessNctRequestAction.NoProcess;
                INctDal? priorityNct = null;

                // Pruning runs first, so finished jobs are kept out of the priority order that
                // every lookup below uses.
                RemoveJobWithoutChipToProcess();

                // Only one prepare, unload or scan may be in progress at a time. These counts
                // cover only NCTs of jobs still in the list.
                if (GetNctsInProcess(InProcessNctRequestAction.PrepareLoadThermo).Count() > 0 || GetNctsInProcess(InProcessNctRequestAction.UnloadThermo).Count() > 0 || GetNctsInProcess(InProcessNctRequestAction.Scan).Count() > 0 )
                {
                    logLine += $"Nb InProcess : PrepareLoadThermo={GetNctsInProcess(InProcessNctRequestAction.PrepareLoadThermo).Count()}, ";
                    logLine += $"UnloadThermo ={GetNctsInProcess(InProcessNctRequestAction.UnloadThermo).Count()}, ";
                    logLine += $"Scan ={GetNctsInProcess(InProcessNctRequestAction.Scan).Count()}";
                    Trace.TraceInformation(logCtx, logLine);

                    return false;
                }

                // We need to determine if there is an NCT for which we can perform an action
                var nctIdBookingWorkingTray     = _locationManager.GetBookedWorkingTray();
                // These values are read once and reused by the decision below, so later steps
                // compare against this snapshot unless they query the location manager again.
                var nctInWorkingTray            = _locationManager.GetNct(LoaderLocation.WorkingArea);
                var isOpticalAvailable          = _locationManager.IsOpticalAvailable();
                var isThermoAvailable           = _locationManager.IsAtLeastOneThermocyclersAvailable();
                var isLidAvailable              = _locationManager.IsAtLeastOneLidFeatureAvailable();
                var nctIdBookingMoveBasket      = _locationManager.GetBookedLoadingMoveBasket();
                var areBothLidClosed            = _locationManager.AreBothLidClosed();
                var isLoadingModuleInFault      = _featuresManager.IsLoadingModuleInFault();
                var isWorkingAreaInFault        = _featuresManager.GetFeature(Features.WorkingArea).Status == FeatureStatus.InFault;

                logLine += "nctIdBookingWorkingTray" + "=" + nctIdBookingWorkingTray + ", ";
                logLine += "nctInWorkingTray" + "=" + (nctInWorkingTray == null ? "" : nctInWorkingTray.Id.ToString()) + ", ";
                logLine += "isOpticalAvailable" + "=" + isOpticalAvailable + ", ";
                logLine += "isThermoAvailable" + "=" + isThermoAvailable + ", ";
                logLine += "isLidAvailable" + "=" + isLidAvailable + ", ";
                logLine += "nctIdBookingMoveBasket" + "=" + nctIdBookingMoveBasket + ", ";
                logLine += "areBothLidClosed" + "=" + areBothLidClosed + ", ";
                logLine += "isLoadingModuleInFault" + "=" + isLoadingModuleInFault + ", ";
                logLine += "isWorkingAreaInFault" + "=" + isWorkingAreaInFault + ", ";

                // Search a preparation to do 
                if (priorityNct is null && isThermoAvailable && areBothLidClosed && !isLoadingModuleInFault && !isWorkingAreaInFault )
                {
                    // Preparation is considered only when a thermocycler is free, both lids are
                    // closed, and neither the loading module nor the working area is in fault. The
                    // first NCT in priority order whose next action is a prepare is chosen.
                    var nct = GetNextNctAction(InProcessNctRequestAction.PrepareLoadThermo);
                    if (nct != null)
                    {
                        priorityNct = nct;
                        inProcessAction = InProcessNctRequestAction.PrepareLoadThermo;

                    }
                }

                // Search an unload thermocycler to do
                if (priorityNct is null && isLidAvailable && areBothLidClosed && !isLoadingModuleInFault && !isWorkingAreaInFault )
                {
                    // Unloading is tried only when no preparation was found, so a waiting
                    // preparation takes precedence over an unload.
                    var nct = GetNextNctAction(InProcessNctRequestAction.UnloadThermo);
                    if (nct != null)
                    {
                        priorityNct = nct;
                        inProcessAction = InProcessNctRequestAction.UnloadThermo;
                    }
                }


                // We search scanning to do
                if (priorityNct is null && isOpticalAvailable)
                {
                    INctDal? nct = null;
                    //Check if the optics scanner is not in fault to use NormalCase Action.
                    if (!isLoadingModuleInFault && !isWorkingAreaInFault)
                    {
                        // With both modules healthy, any NCT whose next action is a scan can be
                        // chosen, since it can still be brought in from the loader.
                        nct = GetNextNctAction(InProcessNctRequestAction.Scan);
                    }
                    else if (!isWorkingAreaInFault && nctIdBookingWorkingTray != null && nctInWorkingTray != null &&
                        nctInWorkingTray.Id == nctIdBookingWorkingTray && _locationManager.GetNextNctChipToScan(nctInWorkingTray.Id) != null)
                    {
                        // With the loading module in fault, the only NCT that can be scanned is
                        // the one already in the working tray, booked for it and still holding a
                        // chip to scan, because no NCT can be moved in.
                        nct = nctInWorkingTray;
                    }

                    if (nct != null)
                    {
                        priorityNct = nct;
                        inProcessAction = InProcessNctRequestAction.Scan;
                    }
                }

                if (priorityNct is null)
                {
                    Trace.TraceInformation($"{logCtx}. No priority NCT ", logLine);
                }

                if (priorityNct != null)
                {
                    Trace.TraceInformation($"{logCtx}" + $". Priority NCT={priorityNct.Id}, Action to try={inProcessAction}", logLine);

                    // Start action
                    if (nctIdBookingWorkingTray == null && inProcessAction != InProcessNctRequestAction.PrepareLoadThermo && inProcessAction != InProcessNctRequestAction.UnloadThermo &&
                        _locationManager.BookWorkingTrayAndLoadingBasket(priorityNct.Id))
                    {
                        // Reached only for a scan, since prepare and unload are excluded, and only
                        // when no NCT holds the working tray. The tray and loading basket are
                        // booked together, and the NCT is first moved from the loader to the
                        // working tray; this call returns without starting the scan.
                        Trace.TraceInformation($"{logCtx}" + $". Priority NCT={priorityNct.Id}" + $" Request={nameof(StartMoveNctFromLoaderToWT)}", logLine);
                        new StartMoveNctFromLoaderToWT(_manufacturingOrderGenerator)
                        .Request(priorityNct.Id);  
                        return true;
                    }

                    // Each case starts its action only if the working tray is empty or already
                    // holds this NCT and the loading basket is not booked. When a booking fails,
                    // control falls through to the step that may clear the working tray.
                    switch (inProcessAction)
                    {
                        case InProcessNctRequestAction.PrepareLoadThermo:
                            if (nctInWorkingTray == null || nctInWorkingTray.Id == priorityNct.Id)
                            {
                                // thermocyclerNumber is used only after
                                // BookWorkingTrayAndThermocycle has returned true for this NCT.
                                if (_locationManager.GetBookedLoadingMoveBasket() == null && _locationManager.BookWorkingTrayAndThermocycle(priorityNct.Id, out ThermoID? thermocyclerNumber)) // can booking only if there is no NCT in the way to do the job
                                {
                                    _locationManager.SetNctInProcess(priorityNct.Id, InProcessNctRequestAction.PrepareLoadThermo);
                                    Trace.TraceInformation($"{logCtx}"+ $". Priority NCT={priorityNct.Id}"+$" Request={nameof(StartPrepareThermocycler)}", logLine);
                                    new StartPrepareThermocycler(_manufacturingOrderGenerator)
                                        .Request((ThermoID)thermocyclerNumber!, priorityNct.Id);
                                    // Marking the job as no longer pending freezes its rank and
                                    // priority and keeps it eligible when the internal temperature
                                    // is excessive.
                                    SetJobNctPendingStatus(priorityNct.Id, false);
                                    return true;
                                }
                            }
                          break;
                        case InProcessNctRequestAction.UnloadThermo:
                            if (nctInWorkingTray == null || nctInWorkingTray.Id == priorityNct.Id)
                            {
                                if (_locationManager.GetBookedLoadingMoveBasket() == null)
                                {
                                    // BookWorkingTray returns the id of the NCT holding the
                                    // booking, so the unload goes ahead only if that is this NCT.
                                    var bookedWorkingTray = _locationManager.BookWorkingTray(priorityNct.Id); // can booking only if there is no NCT in the way to do the job
                                    if (bookedWorkingTray == priorityNct.Id)
                                    {
                                        // The thermocycler comes from the NCT's earlier booking. A
                                        // null here is logged as a software error, and the method
                                        // continues without unloading.
                                        var thermocyclerNumber = _locationManager.GetBookedThermocyclerByNct(priorityNct.Id);

                                        if (thermocyclerNumber != null)
                                        {
                                            // Unlike prepare and scan, an unload leaves the job's
                                            // pending flag unchanged.
                                            _locationManager.SetNctInProcess(priorityNct.Id, InProcessNctRequestAction.UnloadThermo);
                                            Trace.TraceInformation($"{logCtx}" + $". Priority NCT={priorityNct.Id}" + $" Request={nameof(StartUnLoadThermocycler)}", logLine);
                                            new StartUnLoadThermocycler(_manufacturingOrderGenerator)
                                                .Request((ThermoID)thermocyclerNumber, priorityNct.Id);
                                            return true;
                                        }
                                        else
                                        {
                                            Trace.TraceError($"{logCtx}. Software error. InProcessNctRequestAction UnloadThermo but {nameof(ILocationManager.GetBookedThermocyclerByNct)} return null");
                                        }
                                    }
                                }
                            }
                          break;
                        case InProcessNctRequestAction.Scan:
                            // Re-read from the location manager instead of the snapshot, so the
                            // check below uses the current holder of the working tray.
                            nctIdBookingWorkingTray = _locationManager.GetBookedWorkingTray();
                            var chip = _locationManager.GetNextNctChipToScan(priorityNct.Id); // if no chips to scan choose the next cycle

                            if (chip == null)
                            {
                                Trace.TraceError($"{logCtx}. Software error. InProcessNctRequestAction scan but {nameof(ILocationManager.GetNextNctChipToScan)} return null");
                            }

                            // A scan starts only when this NCT both holds the working-tray booking
                            // and is physically in the working tray.
                            if (nctIdBookingWorkingTray == priorityNct.Id && nctInWorkingTray != null && nctInWorkingTray.Id == priorityNct.Id)
                            {
                                if (_locationManager.GetBookedLoadingMoveBasket() == null && chip != null &&
                                    _locationManager.BookWorkingTrayAndOptical(priorityNct.Id, chip.BarCode))
                                {
                                    _locationManager.SetNctInProcess(priorityNct.Id, InProcessNctRequestAction.Scan);
                                    Trace.TraceInformation($"{logCtx}" + $". Priority NCT={priorityNct.Id} chip={chip.BarCode}" + $" Request={nameof(StartScanChip)}", logLine);
                                    // Each scan request covers one chip, identified by its
                                    // barcode.
                                    new StartScanChip(_manufacturingOrderGenerator).Request(chip.BarCode);
                                    SetJobNctPendingStatus(priorityNct.Id, false);
                                    return true;
                                }
                            }
                            break;
                    }

                    // STEP 3 : move nct in working area to loader
                    if ( GetNctsInProcess(InProcessNctRequestAction.PrepareLoadThermo).Count() == 0 &&
                         GetNctsInProcess(InProcessNctRequestAction.UnloadThermo).Count() == 0 &&
                         GetNctsInProcess(InProcessNctRequestAction.Scan).Count() == 0 )
                    {
                        // This step runs when the candidate could not be started. If a different
                        // NCT holds the working tray and sits in it, and the loading basket is
                        // free both now and in the snapshot, that NCT is booked on the basket and
                        // sent back to the loader to make room.
                        var currentBookingMoveBasket = _locationManager.GetBookedLoadingMoveBasket();
                        if (currentBookingMoveBasket == null && nctIdBookingMoveBasket == null && nctIdBookingWorkingTray != null)
                        {
                            if (_locationManager.GetBookedWorkingTray() != null)
                            {
                                if (nctIdBookingWorkingTray != priorityNct.Id && nctInWorkingTray != null)
                                {
                                    // Move actual NCT in working area to destination
                                    nctIdBookingMoveBasket = _locationManager.BookLoadingMoveBasket((long)nctIdBookingWorkingTray);
                                    // BookLoadingMoveBasket returns the holder of the basket; only
                                    // a match means this call obtained the booking.
                                    if (nctIdBookingMoveBasket == nctIdBookingWorkingTray)
                                    {
                                        Trace.TraceInformation($"{logCtx}" + $". Priority NCT={priorityNct.Id}" + $". Actual NCT in working area={(long)nctIdBookingWorkingTray+$". Request=" + $"{nameof(StartMoveNctFromWTToLoader)}" }" , logLine);
                                        new StartMoveNctFromWTToLoader(_manufacturingOrderGenerator)
                                            .Request((long)nctIdBookingWorkingTray); 
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }

                // Even with no candidate, or a failed start, an NCT finished in the working tray
                // can still be returned to the loader, except while the loading module is in
                // fault.
                if (!isLoadingModuleInFault)
                {
                    return MoveNctToLoaderIfNothingToDo();
                }
            }
            return false;
        }

        /// <summary>
        /// Sends the NCT in the working tray back to the loader when all of these hold: it holds
        /// the working-tray booking, the loading basket is free, every chip is completed, failed or
        /// without a job, and all its chips are in the tray. Returns true only when the basket
        /// booking was obtained and the move was requested.
        /// </summary>
        public bool MoveNctToLoaderIfNothingToDo()
        {
            lock (_lock)
            {
                var nctIdBookingWorkingTray = _locationManager.GetBookedWorkingTray();
                if (nctIdBookingWorkingTray != null)
                {
                    var nctInWorkingTray        = _locationManager.GetNct(LoaderLocation.WorkingArea);
                    var nctIdBookingMoveBasket  = _locationManager.GetBookedLoadingMoveBasket();
                    
                    // The booking is read again inside the condition, so a change since the first
                    // read prevents the move.
                    if (nctInWorkingTray != null && _locationManager.GetBookedWorkingTray() == nctIdBookingWorkingTray && nctInWorkingTray.Id == nctIdBookingWorkingTray &&
                        nctIdBookingMoveBasket == null &&
                        _locationManager.IsNctChipsCompletedOrFailOrNoJob(nctInWorkingTray.Id) &&
                        _locationManager.AreAllNctChipsInWorkingTray(nctInWorkingTray.Id))
                    {
                        nctIdBookingMoveBasket = _locationManager.BookLoadingMoveBasket((long)nctIdBookingWorkingTray);
                        if (nctIdBookingMoveBasket == nctIdBookingWorkingTray)
                        {
                            Trace.TraceInformation($"{_logSource}.DetermineNextRequestAction" + $". No more thing to do for this NCT in working tray={nctIdBookingWorkingTray}" + $" Request=" + $"{nameof(StartMoveNctFromWTToLoader)}");
                            new StartMoveNctFromWTToLoader(_manufacturingOrderGenerator)
                                .Request((long)nctIdBookingWorkingTray);
                            return true; 
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first NCT in priority order that is not in process and whose next action,
        /// per the location manager, matches the requested one, or null if none does. When the
        /// internal temperature is excessive, NCTs of jobs that are still pending are skipped, so
        /// only started jobs make progress.
        /// </summary>
        public INctDal? GetNextNctAction(InProcessNctRequestAction inProcessNctRequestAction)
        {
            var isReagentTempExcessive = _featuresManager.IsInternalTemperatureExcessive();
            var priorityNcts = GetNctsAndJobOrderByPriority();
            foreach (var (nct, jobId) in priorityNcts.Where(n => n.nct.InProcess == InProcessNctRequestAction.NoProcess))
            {
                if (isReagentTempExcessive && IsJobPending(jobId))
                {
                    continue;
                }
                
                if (_locationManager.GetNextNctAction(nct.Id, jobId) == inProcessNctRequestAction)
                {
                    return nct;
                }
            }
            return null;
        }

        /// <summary>
        /// Flattens the ranked job list into NCT and job pairs: jobs in list order, and within each
        /// job its loaded NCTs by ascending last chip association time. An NCT returned for several
        /// jobs appears once per job.
        /// </summary>
        public List<(INctDal nct, string jobId)> GetNctsAndJobOrderByPriority()
        {
            var nctsOrderByPriority = new List<(INctDal nct, string jobId)>();

            foreach (var jobToProcess in _jobsToProcess)
            {
                foreach (var nct in _locationManager.GetNctLoadedByJob(jobToProcess.JobId).OrderBy(n => n.DateTimeLastChipAssociation))
                {
                    nctsOrderByPriority.Add((nct, jobToProcess.JobId));
                }
            }

            return nctsOrderByPriority;
        }

        /// <summary>
        /// Same order as GetNctsAndJobOrderByPriority, with the job ids dropped.
        /// </summary>
        public List<INctDal> GetNctsOrderByPriority()
        {
            var nctsOrderByPriority = new List<INctDal>();
            
            foreach (var (nct, _) in GetNctsAndJobOrderByPriority()) {
                nctsOrderByPriority.Add(nct);
            }

            return nctsOrderByPriority;
        }

        /// <summary>
        /// Only NCTs loaded for listed jobs are seen, so an NCT of a removed job is never counted
        /// as in process.
        /// </summary>
        public List<INctDal> GetNctsInProcess(InProcessNctRequestAction requestAction)
        {
            return GetNctsOrderByPriority().Where(n => n.InProcess == requestAction).ToList();
        }

        #endregion

        #region Events Catchers
        /// <summary>
        /// A newly available feature can unblock a waiting action, so scheduling is retried when
        /// the instrument is ready for thermocycling or scanning.
        /// </summary>
        private void FeaturesManager_NotifyFeatureAvailable()
        {
            if (_moduleReference.GlobalInstrument.IsReadyForThermocycling || _moduleReference.GlobalInstrument.IsReadyForScanning)
            {
                DetermineNextRequestAction();
            }
        }

        /// <summary>
        /// Stop-all empties the job list, then releases all bookings and in-process marks, so the
        /// next decision starts from an empty state.
        /// </summary>
        private void SupervisionCore_NotifyStopAll()
        {
            CleanAllJobProcessList();
            _locationManager.CleanUpBooking();
            _locationManager.CleanAllInProcessNctStatus();
        }

        /// <summary>
        /// Runs when supervision has nothing queued, and directly after initialization. In the
        /// Ready state it first tries to schedule work. If nothing was issued and no manufacturing
        /// order is unfinished, it requests set-instrument-ready once, until the flag is re-armed
        /// before the next initialization.
        /// </summary>
        private void OnsupervisionCore_NoWaitingManufacturingOrderToExecute()
        {
            if(_globalInstrument.InstrumentState == InstrumentState.Ready)
            {
                if (DetermineNextRequestAction())
                {
                    return;
                }

                if (!_supervisionCore.IsManufacturingOrderNotFinished() && !_OFSetInstrumentReady_AlreadyStarted)
                {
                    _OFSetInstrumentReady_AlreadyStarted = true;
                    new StartSetInstrumentReady(_manufacturingOrderGenerator).Request();
                }
            }
        }

        /// <summary>
        /// Raised after initialization once an NCT found in the insert position has been sent for
        /// ejection.
        /// </summary>
        public event Action? InsertedNctInit;

        #endregion

        #region private var

        /// <summary>
        /// Ensures the set-instrument-ready request is issued once per initialization. It is set in
        /// the idle handler and cleared in GlobalInstrument_BeforeRoboticInitializationInUserMode.
        /// </summary>
        private bool _OFSetInstrumentReady_AlreadyStarted = false;

        private const string _logSource = nameof(PriorityManager);

        #endregion

    }
}
