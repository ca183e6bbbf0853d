/*
 * Builds and maintains a time-based plan of the instrument's work, using a `TaskPlanner`, and
 * derives from it each chip's estimated departure (ETD) and arrival (ETA) times. A new priority
 * list or a recalculation runs a fixed rebuild: it snapshots and deletes all planner tasks,
 * refreshes chip states from the DAL, and recreates per-NCT/job tasks. These are a T0 marker,
 * thermocycler load, run and unload, and optical scans. The rebuild then adds ordering links to
 * remove robot overlaps and recomputes ETD and ETA as `_taskPlanner.Start` plus task offsets in
 * seconds. Real start and end reports move tasks forward, and a finished task is deleted and
 * conflicts are re-solved. Public mutating calls take `_lock`, and nested calls re-enter that same
 * lock. In debug mode, JSON snapshots of the plan are appended to a daily log file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Castle.Core.Internal;
using CommonData.Managers.EnvironmentHelpers;
using DalFacade.Library.Interfaces;
using DalFacade.Library.Interfaces.SupervisionPoco;
using GalvoTro.TaskPlanner;

namespace Supervision.Management.ETA
{
    /// <summary>
    /// Callers drive the plan through `UpdatePriorityList`, `RecalculateETA` and the
    /// `Update…RealTime…` methods, and read results through `GetChipETA` and `GetChipETD`. All task
    /// times are `TimeSpan` offsets from `_taskPlanner.Start`.
    /// </summary>
    public class InstrumentTaskPlanner : IEstimTimeManager
    {
        private readonly IDalSupervisionFacade _dalSupervisionFacade;
        private readonly TaskPlanner _taskPlanner;
        /// <summary>
        /// Snapshot of the planner's tasks taken just before a rebuild. `CreateNewTask` copies
        /// start, duration, completion and subtask progress from a matching entry, so progress
        /// survives the delete-and-recreate cycle.
        /// </summary>
        private List<EstimTask> _previousTasks;
        /// <summary>
        /// One resource per chip barcode, kept across rebuilds. Tasks are assigned to these
        /// resources so that a chip's ETD and ETA can be read from the tasks it owns.
        /// </summary>
        private readonly List<EstimResource> _chipsResource;
        /// <summary>
        /// `Environment.TickCount64` value (ms) at the time reference. `TimeRef` counts seconds
        /// from here, and `_taskPlanner.Start` is the wall-clock time captured at the same moment.
        /// </summary>
        private double _t0;
        /// <summary>
        /// Counter handed out as `CreationTime` by `CreateNewTask`. It breaks ordering ties between
        /// tasks with equal start and orders two scans against each other.
        /// </summary>
        private long _tick;
        public List<EstimResource> ChipResources { get { return _chipsResource;} }
        /// <summary>
        /// Indexed by thermocycler (0 or 1): the unload task last created for it. The next NCT's
        /// load and scans on that thermocycler wait on this task.
        /// </summary>
        private readonly EstimTask[] _lastUnloadTCTask = new EstimTask[2];
        private readonly EstimTask[] _lastLoadTCTask = new EstimTask[2];
        /// <summary>
        /// `_tc1` and `_tc2` become null when their thermocycler is disabled. `_tcSelected` keeps
        /// both objects, so a later re-enable restores the same resource.
        /// </summary>
        private EstimResource _tc1 = new EstimResource { ResourceType = EstimResourceType.TC, Name = "TC1" };
        private EstimResource _tc2 = new EstimResource { ResourceType = EstimResourceType.TC, Name = "TC2" };
        private readonly EstimResource _robot = new EstimResource { ResourceType = EstimResourceType.Robot, Name = "Robot" };
        private readonly EstimResource _optical = new EstimResource { ResourceType = EstimResourceType.Optical, Name = "Optical" };
        /// <summary>
        /// Holds both thermocycler resources permanently. The thermocycling task is assigned
        /// through the index chosen by `SelectAvailableThermocycler`.
        /// </summary>
        private readonly EstimResource[] _tcSelected = new EstimResource[2];
        /// <summary>
        /// Keys "{nctId}_{jobId}" of NCTs planned at least once. For these, `CreateNewTask` returns
        /// null unless a previous task matches, so steps already gone from the plan are not created
        /// again.
        /// </summary>
        private readonly List<string> _nctAlreadyPlanned = new List<string>();
        /// <summary>
        /// Day of month at which `_LogTaskFileName` was chosen. A different day makes `LogTasks`
        /// start a new file.
        /// </summary>
        private int _LogTaskDay;
        private string _LogTaskFileName = string.Empty;
        /// <summary>
        /// Copy of the last non-empty priority list. Its order is the order in which NCTs are added
        /// to the plan.
        /// </summary>
        private List<(INctDal NctDal, string JobId)> _priorityList;
        private readonly object _lock = new object();

        public InstrumentTaskPlanner(IDalSupervisionFacade dalSupervisionFacade)
        {
            _dalSupervisionFacade = dalSupervisionFacade;
            _taskPlanner = new TaskPlanner();
            // Both thermocyclers start enabled, and the same objects are kept here for index-based
            // assignment.
            _tcSelected = new[] { _tc1, _tc2 };
            _chipsResource = new List<EstimResource>();
            _lastUnloadTCTask = new EstimTask[2];
            _lastLoadTCTask = new EstimTask[2];
            _nctAlreadyPlanned.Clear();
            // In a new instance `_t0` is still 0, so the time reference and `_taskPlanner.Start`
            // are always set here.
            if (_t0 == 0)
            {
                SetT0Reference();
                _tick = 0;
            }
        }

        /// <summary>
        /// Does not replan and takes no lock. The change is seen at the next rebuild, when
        /// `SelectAvailableThermocycler` skips a null thermocycler.
        /// </summary>
        public void UpdateThermocycleAvailability(bool tc1Disabled, bool tc2Disabled)
        {
            _tc1 = tc1Disabled ? null : _tcSelected[0];
            _tc2 = tc2Disabled ? null : _tcSelected[1];
        }

        /// <summary>
        /// A null or empty list is ignored and the current plan and list stay as they were. A
        /// non-empty list is copied, then the whole plan is rebuilt under the lock.
        /// </summary>
        public void UpdatePriorityList(List<(INctDal nctDal, string jobId)> priorityList)
        {
            lock (_lock)
            {
                if (priorityList.IsNullOrEmpty())
                {
                    return;
                }

                _priorityList = priorityList.ToList();
                ReschedulePlanification();
            }
        }

        /// <summary>
        /// Rebuilds the plan from the stored priority list, with fresh real times. It does nothing
        /// until a non-empty list has been given.
        /// </summary>
        public void RecalculateETA()
        {
            lock (_lock)
            {
                if (_priorityList.IsNullOrEmpty())
                {
                    return;
                }

                ReschedulePlanification();
            }
        }

        /// <summary>
        /// Order matters: tasks must be snapshotted and deleted before they are recreated, and
        /// conflicts must be resolved before ETD/ETA are read, because the added ordering links
        /// move task start and end times. The final log is forced.
        /// </summary>
        private void ReschedulePlanification()
        {
            CopyAndCleanAllPreviousTasks();
            UpdateChipResourceState();
            CreatePlanification();
            ManageConflictBetweenTasks();
            UpdateChipsETD();
            UpdateChipsETA();
            LogTasks(100, true);
        }

        /// <summary>
        /// `AddNctToPlanification` runs before the NCT's key is recorded, so on its first planning
        /// every step is created fresh. `FirstEstimTime` is filled only where it is still null and
        /// serves as the baseline for the Gap traced in `UpdateChipsETA`.
        /// </summary>
        private void CreatePlanification()
        {
            foreach (var (nctDal, jobId) in _priorityList)
            {
                AddNctToPlanification(nctDal, jobId);
                var nameNCT = $"{nctDal.Id}_{jobId}";
                if (_nctAlreadyPlanned.All(a => a != nameNCT))
                {
                    _nctAlreadyPlanned.Add(nameNCT);
                }
            }

            foreach (var chipResource in _chipsResource)
            {
                if (chipResource.FirstEstimTime == null)
                {
                    chipResource.FirstEstimTime = GetChipEtaDateTime(chipResource.Name);
                }
            }
            LogPlanification();
        }

        private void LogPlanification()
        {
            // Task `Start`/`End` are offsets, so they are added to `_taskPlanner.Start` to print
            // clock times.
            var tasks = _taskPlanner.Tasks.Cast<EstimTask>().OrderBy(a => a.Start);

            Trace.TraceInformation("ETA.Planification", "List Tasks:\n" + string.Join("\n", tasks.Select(a =>
                $"Name: {a.Name} |Start: {(_taskPlanner.Start.Add(a.Start)):HH:mm:ss} |End: {(_taskPlanner.Start.Add(a.End)):HH:mm:ss} |Duration: {a.Duration.ToString()} |State: {a.TaskState}").ToArray()));
        }

        /// <summary>
        /// Seconds since `_t0`, rounded with `Math.Round`'s default to-even rule. Example:
        /// `_t0`=5000 ms, now=130600 ms → 125.6 → 126.
        /// </summary>
        public double TimeRef()
        {
            return Math.Round((Environment.TickCount64 - _t0) / 1000);
        }

        public void TraceWorkActionEnd(string workActionName, double timeRefBegin)
        {
            // Same trace with no extra arguments.
            TraceWorkActionEnd(workActionName, timeRefBegin, null);
        }

        /// <summary>
        /// Traces only in debug mode. `RealDuration` is now minus `timeRefBegin`, both in `TimeRef`
        /// seconds, and any extra arguments are appended after the three fixed ones.
        /// </summary>
        public void TraceWorkActionEnd(string workActionName, double timeRefBegin, params object[] additionalArgs)
        {
            if (EnvironmentManager.DebugModeUsed())
            {
                var timeRef = TimeRef();
                var args = new object[] { 
                    "RealDuration(s)=" + (timeRef - timeRefBegin).ToString("0", CultureInfo.InvariantCulture), 
                    "", 
                    "Ref(s)=" + timeRef.ToString("0", CultureInfo.InvariantCulture) };
                if (additionalArgs != null)
                {
                    args = args.Concat(additionalArgs).ToArray();
                }
                Trace.TraceInformation("ETA.WA." + workActionName + ".End",
                    args
                );
            }
        }

        /// <summary>
        /// Reports that a chip's step has really ended now. It acts on the chip's latest unfinished
        /// task of that step and is ignored when the chip has no such task.
        /// </summary>
        public void UpdateChipStepRealTimeEnd(string chipBarCode, TaskStep numEstimTimeStep)
        {
            lock (_lock)
            {
                var task = FindTask(chipBarCode, numEstimTimeStep);
                if (task == null)
                {
                    return;
                }

                UpdateTask(task, Step.End);
            }
        }

        /// <summary>
        /// Reports that a chip's step has really started now. Unknown chips or steps are ignored.
        /// </summary>
        public void UpdateChipStepRealTimeStart(string chipBarCode, TaskStep numEstimTimeStep)
        {
            lock (_lock)
            {
                var task = FindTask(chipBarCode, numEstimTimeStep);
                if (task == null)
                {
                    return;
                }

                UpdateTask(task, Step.Start);
            }
        }

        /// <summary>
        /// NCT-level variant: the NCT's first non-failed chip stands for all its chips, since NCT
        /// steps are shared tasks that carry every chip's barcode.
        /// </summary>
        public void UpdateNctChipsStepRealTimeEnd(long? nctId, TaskStep numEstimTimeStep)
        {
            lock (_lock)
            {
                var task = FindTask(nctId, numEstimTimeStep);
                if (task == null)
                {
                    return;
                }

                UpdateTask(task, Step.End);
            }
        }

        public void UpdateNctChipsStepRealTimeStart(long? nctId, TaskStep numEstimTimeStep)
        {
            lock (_lock)
            {
                var task = FindTask(nctId, numEstimTimeStep);
                if (task == null)
                {
                    return;
                }

                UpdateTask(task, Step.Start);
            }
        }

        /// <summary>
        /// Returns the ETA stored by the last update, or null for an unknown barcode or a chip with
        /// no estimate. It reads without taking `_lock`.
        /// </summary>
        public DateTime? GetChipETA(string barcode)
        {
            var chipTask = _chipsResource.FirstOrDefault(a => a.Name == barcode);

            return chipTask?.ETA;
        }

        public DateTime? GetChipETD(string barcode)
        {
            var chipTask = _chipsResource.FirstOrDefault(a => a.Name == barcode);

            return chipTask?.ETD;
        }

        /// <summary>
        /// A chip's ETD is overwritten only when a new value exists. Once the chip leaves its
        /// waiting states, `GetChipEtdDateTime` gives null and the last ETD is kept.
        /// </summary>
        private void UpdateChipsETD()
        {
            if (_chipsResource == null)
            {
                return;
            }

            foreach (var chipResource in _chipsResource)
            {
                var chipETD = GetChipEtdDateTime(chipResource.Name);
                if (chipETD.HasValue)
                {
                    chipResource.ETD = chipETD;
                    Trace.TraceInformation($"ETD.Chip.EstimStart.{chipResource.Name}", $"ChipState={chipResource.ChipState}",
                        $"CurrentEstimstart={(chipETD.HasValue ? chipETD.Value.ToString("HH:mm:ss") : null)}");
                }
            }
        }

        /// <summary>
        /// Completed chips are skipped, so their ETA stays at its last estimate. For others, the
        /// ETA can become null when no estimate exists. Gap example: first estimate 10:00:00,
        /// current 10:12:30 → 00:12:30.
        /// </summary>
        private void UpdateChipsETA()
        {
            if (_chipsResource == null)
                return;

            foreach (var chipResource in _chipsResource)
            {
                if (chipResource.ChipState != CommonDataEnumTypes.ChipState.Completed)
                {
                    var timeSpanStart = GetChipEtaDateTime(chipResource.Name);
                    chipResource.ETA = timeSpanStart;
                    Trace.TraceInformation("ETA.Chip.EstimEnd." + chipResource.Name,
                        $"ChipState={chipResource.ChipState}",
                        $"CurrentEstimEnd={(timeSpanStart.HasValue ? timeSpanStart.Value.ToString("HH:mm:ss") : null)}",
                        $"FirstEstimEnd={(chipResource.FirstEstimTime.HasValue ? chipResource.FirstEstimTime.Value.ToString("HH:mm:ss") : null)}",
                        $"Gap={(timeSpanStart.HasValue && chipResource.FirstEstimTime.HasValue ? (timeSpanStart.Value - chipResource.FirstEstimTime.Value).ToString(@"hh\:mm\:ss") : null)}"
                    );
                }
            }
        }

        private void CopyAndCleanAllPreviousTasks()
        {
            // Tasks are copied into a list first, so deletion runs over that list and not over the
            // planner's own collection.
            _previousTasks = _taskPlanner.Tasks.Cast<EstimTask>().ToList();
            _previousTasks.ForEach(t => { _taskPlanner.Delete(t); });
        }

        /// <summary>
        /// Removes finished tasks and re-solves robot overlaps among the rest. When the planner
        /// becomes empty, the time reference restarts so new offsets begin near zero.
        /// </summary>
        private void AdaptPlanification(List<EstimTask> allChipTasks)
        {
            allChipTasks.ForEach(t => { _taskPlanner.Delete(t); });
            LogTasks(4);
            ManageConflictBetweenTasks();
            LogTasks(5);

            if (_taskPlanner.Tasks.Count() == 0)
            {
                SetT0Reference();
            }
        }

        private void SetT0Reference()
        {
            // The tick count and local clock time are taken together, so an offset of N seconds
            // from `TimeRef` maps to `_taskPlanner.Start` plus N seconds.
            _t0 = Environment.TickCount64;
            var utc = DateTime.UtcNow;
            TimeZoneInfo zone = TimeZoneInfo.Local;
            _taskPlanner.Start = TimeZoneInfo.ConvertTimeFromUtc(utc, zone);
            Trace.TraceInformation($"ETA.TaskPlanner.Start T0: {_taskPlanner.Start}");
        }

        /// <summary>
        /// A null `nctId` is looked up as 0. Partitioning, amplifying and releasing have no tasks
        /// of their own; they fall inside the single `ThermocyclingGlobal` task, so they are
        /// redirected to it.
        /// </summary>
        private EstimTask FindTask(long? nctId, TaskStep numEstimTimeStep)
        {
            var chips = _dalSupervisionFacade.GetChipsByNct(nctId.GetValueOrDefault());
            if (chips.Count == 0)
            {
                return null;
            }

            // Failed chips are skipped because their ETA/ETD are cleared and they no longer
            // represent the NCT's progress.
            var chip = chips.FirstOrDefault(a => a.State != CommonDataEnumTypes.ChipState.Failed);
            if (chip == null)
            {
                return null;
            }

            if (numEstimTimeStep is TaskStep.Partitioning or TaskStep.Amplifying or TaskStep.Releasing)
            {
                numEstimTimeStep = TaskStep.ThermocyclingGlobal;
            }

            return FindTask(chip.BarCode, numEstimTimeStep);
        }

        /// <summary>
        /// Among the chip's unfinished tasks, the last one of the requested step is taken.
        /// </summary>
        private EstimTask FindTask(string chipBarcode, TaskStep numEstimTimeStep)
        {
            var chipTasks = GetTasksByChipBarCode(chipBarcode, true);
            if (chipTasks == null)
            {
                return null;
            }

            return chipTasks.LastOrDefault(a => a.TaskType == numEstimTimeStep);
        }

        /// <summary>
        /// Matches the T0 marker by substring of its name "T0_{nctId}_{jobId}", taking the first
        /// such task.
        /// </summary>
        private EstimTask FindTask(string jobName)
        {
            return _taskPlanner.Tasks.Cast<EstimTask>().FirstOrDefault(a => a.Name.Contains(jobName) && a.TaskType == TaskStep.T0_Job);
        }

        /// <summary>
        /// Completed tasks are ignored. On `Step.Start` the task is marked as started at the
        /// current time and ETD/ETA are refreshed. On `Step.End` its progress is updated. If that
        /// completes it, ETA is refreshed and the task is deleted through `AdaptPlanification`;
        /// otherwise only the plan is logged. Log levels are 2, 3 and 4, plus 100 for high-level
        /// calls.
        /// </summary>
        private void UpdateTask(EstimTask task, Step step, bool highLevelLogTask = true)
        {
            // Overwritten in both branches with the estimate held before this update, which is
            // used for the traced Gap.
            var start = TimeSpan.MaxValue;

            var timeRef = TimeRef();
            var endUpdate = TimeSpan.FromSeconds(timeRef);

            var offSet = highLevelLogTask ? 100 : 0;

            // A task reported again after it has finished would be moved or deleted a second time,
            // so it is left alone.
            if (task.TaskState == EstimTaskState.Completed)
            {
                return;
            }

            if (step == Step.Start)
            {
                start = task.Start;
                task.StartProgression(endUpdate);
                UpdateChipsETD();
                UpdateChipsETA();
            }
            else
            {
                start = task.End;
                task.UpdateProgression(endUpdate);
                if (task.TaskState == EstimTaskState.Completed)
                {
                    UpdateChipsETA();
                    LogTasks(3 + offSet, highLevelLogTask);
                    AdaptPlanification(new List<EstimTask> { task });
                    LogTasks(4 + offSet, highLevelLogTask);
                }
                else
                {
                    LogTasks(2 + offSet, highLevelLogTask);
                }
            }

            // Gap = real time minus the previous estimate. Example: end estimated at 300 s,
            // reported at 330 s → 00:00:30.
            Trace.TraceInformation($"ETA.Task.{step}.{task.Name}",
                "RealTime=" + (_taskPlanner.Start + endUpdate).ToString("HH:mm:ss"),
                "LastEstimedTime=" + (_taskPlanner.Start + start).ToString("HH:mm:ss"),
                "Gap=" + (endUpdate - start)
            );
            // Chip states are re-read from the DAL after every update, so ETD's state rules see
            // the current state.
            UpdateChipResourceState();
        }

        private void AddNctToPlanification(INctDal nctDal, string jobId)
        {
            lock (_lock)
            {
                // Only chips that are neither completed nor failed are planned.
                var chips = _dalSupervisionFacade.GetChipsByJobAndNct(jobId, nctDal.Id).Where(c =>
                    c.State != CommonDataEnumTypes.ChipState.Completed &&
                    c.State != CommonDataEnumTypes.ChipState.Failed);

                var barCodeList = new List<string>();
                if (chips == null)
                {
                    return;
                }

                foreach (var chip in chips)
                {
                    var chipResource = new EstimResource
                        { ResourceType = EstimResourceType.Chip, Name = chip.BarCode };

                    chipResource.ChipState = chip.State;
                    // An existing resource is replaced by a fresh one for the current chip state.
                    // Only its ETD is carried over to the new object.
                    var indexChipResource = _chipsResource.FindIndex(s => s.Name == chipResource.Name);
                    if (indexChipResource != -1)
                    {
                        var ETD = _chipsResource[indexChipResource].ETD;
                        _chipsResource[indexChipResource] = chipResource;
                        _chipsResource[indexChipResource].ETD = ETD;
                    }
                    else
                    {
                        _chipsResource.Add(chipResource);
                    }
                    barCodeList.Add(chip.BarCode);
                }

                //Set T0 Task
                var T0Task = CreateT0Task(nctDal, jobId, barCodeList);

                // Index 0 or 1 into `_tcSelected` and the last-load/unload arrays.
                var currentTCIndexForManageTask = SelectAvailableThermocycler(_tc1, _tc2);
                double maxCycle;
                double maxPartitioning;
                double maxAmplifying;
                double maxReleasingBeforeAmplification;

                //Thermocycling
                maxCycle = 0;
                maxPartitioning = 0;
                maxAmplifying = 0;
                maxReleasingBeforeAmplification = 0;
                // The NCT's chips run together in one thermocycling run, so each phase takes the
                // longest chip. Example: chips with (partition 600, amplify 1800) and (600, 2400)
                // give `maxCycle`=600+2400+0=3000 s and `nbEstimStep`=2.
                foreach (var chip in chips)
                {
                    EstimTimeProgram.ComputeThermocyclingDuration(
                        nctDal.PartitionProgram, chip.AmplificationProgram, nctDal.ReleaseProgram,
                        out var durationPartitioning, out var durationAmplifying,
                        out var durationReleasingBeforeAmplification);

                    if (durationPartitioning > maxPartitioning)
                    {
                        maxPartitioning = durationPartitioning;
                    }
                    if (durationAmplifying > maxAmplifying)
                    {
                        maxAmplifying = durationAmplifying;
                    }
                    if (durationReleasingBeforeAmplification > maxReleasingBeforeAmplification)
                    {
                        maxReleasingBeforeAmplification = durationReleasingBeforeAmplification;
                    }
                }

                maxCycle = maxPartitioning + maxAmplifying + maxReleasingBeforeAmplification;
                var nbEstimStep = (maxPartitioning > 0 ? 1 : 0) + (maxAmplifying > 0 ? 1 : 0) + (maxReleasingBeforeAmplification > 0 ? 1 : 0);

                // Thermocycling is planned only when some phase has a duration. Chain: load
                // (robot) waits for T0 and the thermocycler's previous unload, the run
                // (thermocycler) waits for load, and unload (robot) waits for the run.
                if (maxCycle > 0)
                {
                    var ThermocyclingLoadTask = CreateNewTask(jobId, nctDal.Id, barCodeList, TaskStep.ThermocyclingLoad, EstimTimeProgram.ComputeLoadingDuration(chips.Count()));
                    if (ThermocyclingLoadTask != null)
                    {
                        RelateToPrecedentsTasks(ThermocyclingLoadTask, new List<EstimTask> { T0Task, _lastUnloadTCTask[currentTCIndexForManageTask] });
                        _taskPlanner.Assign(ThermocyclingLoadTask, _robot);
                    }

                    var ThermocyclingGlobalTask = CreateNewTask(jobId, nctDal.Id, barCodeList, TaskStep.ThermocyclingGlobal, maxCycle);
                    if (ThermocyclingGlobalTask != null)
                    {
                        ThermocyclingGlobalTask.NumberOfSubTask = nbEstimStep;
                        RelateToPrecedentsTasks(ThermocyclingGlobalTask, new List<EstimTask> { T0Task, ThermocyclingLoadTask });
                        _taskPlanner.Assign(ThermocyclingGlobalTask, _tcSelected[currentTCIndexForManageTask]);
                    }

                    var ThermocyclingUnloadTask = CreateNewTask(jobId, nctDal.Id, barCodeList, TaskStep.ThermocyclingUnload, EstimTimeProgram.ComputeUnloadingDuration(chips.Count()));
                    if (ThermocyclingUnloadTask != null)
                    {
                        RelateToPrecedentsTasks(ThermocyclingUnloadTask, new List<EstimTask> { T0Task, ThermocyclingGlobalTask });
                        _taskPlanner.Assign(ThermocyclingUnloadTask, _robot);
                    }

                    // Recorded even when `CreateNewTask` returned null, in which case the next
                    // NCT's load on this thermocycler has no unload to wait for.
                    _lastUnloadTCTask[currentTCIndexForManageTask] = ThermocyclingUnloadTask;
                    _lastLoadTCTask[currentTCIndexForManageTask] = ThermocyclingLoadTask;
                }


                //Scanning
                EstimTask previousOpticalTask = null;
                // Each chip with a scan program and a chamber mask gets its own scan, chained
                // after the previous scan of this NCT.
                foreach (var chip in chips)
                {
                    if (!chip.ScanProgram.IsNullOrEmpty() && chip.ChambersMaskToScan != null)
                    {
                        var opticalEstimTask = CreateNewTask(jobId, chip.NctId.Value, new List<string>() { chip.BarCode }, TaskStep.Scanning,
                            EstimTimeProgram.ComputeScanningChipDuration(chip.ScanProgram,
                                chip.ChambersMaskToScan.Value, chip.Kind, false));
                        if (opticalEstimTask != null)
                        {
                            if (maxCycle > 0)
                            {
                                RelateToPrecedentsTasks(opticalEstimTask, new List<EstimTask> { T0Task, _lastUnloadTCTask[currentTCIndexForManageTask], previousOpticalTask });
                                // The current scan is assigned to `_optical` only below, so this
                                // finds the scan that ends last among those already planned and
                                // puts the new scan after it.
                                var lastOpticalTask = _taskPlanner.TasksOf(_optical).OrderBy(a => a.End).LastOrDefault();
                                _taskPlanner.Relate(lastOpticalTask, opticalEstimTask);
                            }
                            else
                            {
                                RelateToPrecedentsTasks(opticalEstimTask, new List<EstimTask> { T0Task, previousOpticalTask });
                                // Without thermocycling the chip only needs scanning. `ScanOnly`
                                // lets `GetChipEtdTimeSpan` still give an ETD while the chip waits
                                // for scanning.
                                var indexChipResource = _chipsResource.FindIndex(s => s.Name == chip.BarCode);
                                if (indexChipResource != -1)
                                {
                                    _chipsResource[indexChipResource].ScanOnly = true;
                                }
                            }

                            // Scans are also assigned to the robot, so they take part in the robot
                            // overlap resolution.
                            _taskPlanner.Assign(opticalEstimTask, _robot);
                            _taskPlanner.Assign(opticalEstimTask, _optical);
                            previousOpticalTask = opticalEstimTask;
                        }
                    }
                }

                // Ends the T0 marker at the current time. If this completes it, it is deleted and
                // conflicts are re-solved.
                UpdateTask(T0Task, Step.End, false);
            }
        }

        /// <summary>
        /// Ongoing tasks get no links, and null predecessors (steps `CreateNewTask` did not create,
        /// empty thermocycler slots) are skipped.
        /// </summary>
        private void RelateToPrecedentsTasks(EstimTask currentTask, List<EstimTask> precedentsTasks)
        {
            if (currentTask.TaskState == EstimTaskState.OnGoing)
            {
                // if task is ongoing all precedent task is already completed, don't need to link the task
                return;
            }

            foreach (var precedentTask in precedentsTasks)
            {
                if (precedentTask != null)
                {
                    _taskPlanner.Relate(precedentTask, currentTask);
                }
            }
        }

        /// <summary>
        /// Gives one marker per NCT/job named "T0_{nctId}_{jobId}". A new one starts at the current
        /// time and lasts 1 s; an existing one is reused. It is assigned to each chip so other
        /// steps can wait on it, then marked as started.
        /// </summary>
        private EstimTask CreateT0Task(INctDal nctDal, string jobId, List<string> chipsBarCode)
        {
            var jobName = $"T0_{nctDal.Id}_{jobId}";
            EstimTask T0Task;
            if (!_taskPlanner.Tasks.Any(a => a.Name == jobName))
            {

                T0Task = new EstimTask(_taskPlanner)
                {
                    Name = jobName,
                    TaskType = TaskStep.T0_Job,
                    NctId = nctDal.Id,
                    ChipsBarCode = chipsBarCode
                };
                var finish = TimeRef();
                var end = TimeSpan.FromSeconds(finish);

                _taskPlanner.Add(T0Task);
                _taskPlanner.SetStart(T0Task, end);
                _taskPlanner.SetDuration(T0Task, TimeSpan.FromSeconds(1));

                Trace.TraceInformation("ETA.Task.Create." + T0Task.Name
                    , "Duration: " + T0Task.Duration);
            }
            else
            {
                T0Task = FindTask(jobName);
            }

            foreach (var barCode in chipsBarCode)
            {
                var chipResource = _chipsResource.Find(c => c.ResourceType == EstimResourceType.Chip && c.Name == barCode);
                if (chipResource != null)
                {
                    _taskPlanner.Assign(T0Task, chipResource);
                }
            }
            UpdateTask(T0Task, Step.Start, false);

            return T0Task;
        }

        /// <summary>
        /// True when the intervals overlap: task1 contains task2, task1 starts inside task2, or
        /// task1 ends inside task2. Touching ends do not count. Example: [0,10) and [10,20) →
        /// false; [0,10) and [5,20) → true by the third test.
        /// </summary>
        private static bool IsConflictBetweenTwoTasks(EstimTask task1, EstimTask task2)
        {
            if ((task1.Start <= task2.Start && task1.End >= task2.End) ||
                (task1.Start >= task2.Start && task1.Start < task2.End) ||
                (task1.End > task2.Start && task1.End <= task2.End))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A started task cannot move, so it is placed first. True means a link was added and the
        /// overlap scan must restart.
        /// </summary>
        private static bool IsOneTaskAlreadyStarted(EstimTask task1, EstimTask task2)
        {
            if (task1.TaskState == EstimTaskState.OnGoing)
            {
                task1.Before(task2);
                return true;
            }

            if (task2.TaskState == EstimTaskState.OnGoing)
            {
                task2.Before(task1);
                return true;
            }
            return false;
        }

        /// <summary>
        /// When task1 is a T0 marker: T0 goes before loads and unloads, and against a scan the
        /// earlier start goes first (ties favour T0). When task1 is an unload: a load goes before
        /// it, task1 goes before another unload, and against a scan the earlier start goes first.
        /// Returns true as soon as task1 has one of these two types.
        /// </summary>
        private static bool Task1_IsLoadOrUnload(EstimTask task1, EstimTask task2)
        {
            if (task1.TaskType == TaskStep.T0_Job)
            {
                switch (task2.TaskType)
                {
                    case TaskStep.ThermocyclingLoad:
                    case TaskStep.ThermocyclingUnload:
                        task1.Before(task2);
                        break;
                    case TaskStep.Scanning:
                        if (task1.Start <= task2.Start)
                        {
                            task1.Before(task2);
                        }
                        else
                        {
                            task2.Before(task1);
                        }
                        break;
                }
                return true;
            }
            else if (task1.TaskType == TaskStep.ThermocyclingUnload)
            {
                switch (task2.TaskType)
                {
                    case TaskStep.ThermocyclingLoad:
                        task2.Before(task1);
                        break;
                    case TaskStep.ThermocyclingUnload:
                        task1.Before(task2);
                        break;
                    case TaskStep.Scanning:
                        if (task1.Start <= task2.Start)
                        {
                            task1.Before(task2);
                        }
                        else
                        {
                            task2.Before(task1);
                        }
                        break;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// When task1 is a scan: against a load or unload the earlier start goes first (ties favour
        /// the load/unload), and between two scans the one created first goes first.
        /// </summary>
        private static bool Task1_IsScanning(EstimTask task1, EstimTask task2)
        {
            if (task1.TaskType == TaskStep.Scanning)
            {
                switch (task2.TaskType)
                {
                    case TaskStep.ThermocyclingLoad:
                    case TaskStep.ThermocyclingUnload:
                        if (task1.Start >= task2.Start)
                        {
                            task2.Before(task1);
                        }
                        else
                        {
                            task1.Before(task2);
                        }
                        break;
                    case TaskStep.Scanning:
                        if (task1.CreationTime <= task2.CreationTime)
                        {
                            task1.Before(task2);
                        }
                        else
                        {
                            task2.Before(task1);
                        }
                        break;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears earlier ordering links, then repeats passes over the robot's tasks sorted by
        /// start. Each pass handles only the first overlapping pair with one `Before` link and
        /// restarts, since the link shifts times. It stops when a pass finds no handled overlap or
        /// after 1000 passes. A pair whose task1 is a load is left to the reversed pair.
        /// </summary>
        private void ManageConflictBetweenTasks()
        {
            lock(_lock)
            {
                bool resourceConflict = true;
                var robotTasks = _taskPlanner.TasksOf(_robot);
                var safeGuard = 1000;
                RemoveAllConflictLinks();
                while (resourceConflict && safeGuard > 0)
                {
                    safeGuard--;
                    resourceConflict = false;
                    // Re-sorted each pass because the last link moved start times. `CreationTime`
                    // orders tasks with equal start.
                    var tasks = robotTasks.Cast<EstimTask>().OrderBy(a => a.Start).ThenBy(b => b.CreationTime).ToList();
                    foreach (var task1 in tasks)
                    {
                        foreach (var task2 in tasks)
                        {
                            if (task2.Name != task1.Name)
                            {
                                if (IsConflictBetweenTwoTasks(task1, task2))
                                {
                                    resourceConflict = IsOneTaskAlreadyStarted(task1, task2);
                                    if (resourceConflict) { break; }

                                    resourceConflict = Task1_IsLoadOrUnload(task1, task2);
                                    if (resourceConflict) { break; }

                                    resourceConflict = Task1_IsScanning(task1, task2);
                                    if (resourceConflict) { break; }
                                }
                            }
                        }

                        if (resourceConflict)
                        {
                            break;
                        }
                    }

                    if (resourceConflict)
                    {
                        LogTasks(106);
                    }
                }
                if (safeGuard <= 0)
                {
                    Trace.TraceInformation("ETA.ManageConflictBetweenTasks. Infinite loop in conflict resolution", "");
                }
            }
        }

        /// <summary>
        /// Links added by earlier conflict passes are dropped only for tasks not yet started or
        /// failed. Ongoing and completed tasks keep their order.
        /// </summary>
        private void RemoveAllConflictLinks()
        {
            foreach (var task in _taskPlanner.Tasks.Cast<EstimTask>().Where(a => a.TaskState == EstimTaskState.NotStarted || a.IsTaskFailed()))
            {
                task.ConflictLinks.ForEach(link => { _taskPlanner.Unrelate(link, task); });
            }
        }

        /// <summary>
        /// Name encodes step, job, NCT and barcodes. A previous task of the same step sharing a
        /// barcode provides start, duration, completion and subtask progress. Without one, an
        /// already planned NCT gets null (the step had finished and been deleted), while a new NCT
        /// gets a fresh task with the computed duration.
        /// </summary>
        private EstimTask CreateNewTask(string jobID, long nctId, List<string> chipsBarCode, TaskStep estimTaskType, double time)
        {
            var name = $"{Enum.GetName(typeof(TaskStep), estimTaskType)}_Job_{jobID}_NCT_{nctId}" +
                       $"_Chips_{string.Join("_", chipsBarCode)}";

            var offset = 0f; // for Task Recovery Algo
            var duration = TimeSpan.FromSeconds(time);
            var startTime = TimeSpan.Zero;

            var task = new EstimTask(_taskPlanner)
            {
                Name = name,
                TaskType = estimTaskType,
                NctId = nctId,
                ChipsBarCode = chipsBarCode,
                CreationTime = _tick++,
            };
            var previousTask = _previousTasks.FirstOrDefault(task => task.TaskType == estimTaskType &&
                task.ChipsBarCode.Intersect(chipsBarCode).Any());
            if (previousTask != null)
            {
                startTime = previousTask.Start;
                duration = previousTask.Duration;
                offset = previousTask.Complete;
                task.ProgressionSubTask = previousTask.ProgressionSubTask;
            }
            else if (_nctAlreadyPlanned.Any(a => a == $"{nctId}_{jobID}"))
            {
                return null;
            }

            _taskPlanner.Add(task);
            _taskPlanner.SetDuration(task, duration);
            _taskPlanner.SetComplete(task, offset);
            // Only a task that is under way is pinned to its earlier start. Others are placed by
            // the planner from their links.
            if (task.TaskState == EstimTaskState.OnGoing)
            {
                _taskPlanner.SetStart(task, startTime);
            }

            Trace.TraceInformation("ETA.Task.Create." + name
                , "Duration: " + task.Duration);

            // The task is assigned to each listed chip, so the chips' ETD/ETA include it.
            foreach (var barCode in chipsBarCode)
            {
                var chipResource = _chipsResource.Find(c => c.ResourceType == EstimResourceType.Chip && c.Name == barCode);
                if (chipResource != null)
                {
                    _taskPlanner.Assign(task, chipResource);
                }
            }
            return task;
        }

        /// <summary>
        /// Tasks assigned to the chip's resource, optionally without completed ones.
        /// </summary>
        private List<EstimTask> GetTasksByChipBarCode(string barCode, bool withoutCompletedTasks = false)
        {
            if (_taskPlanner == null)
            {
                return new List<EstimTask>();
            }

            var chipResource = _chipsResource.Find(c => c.ResourceType == EstimResourceType.Chip && c.Name == barCode);
            var tasksbjects = _taskPlanner.TasksOf(chipResource).Cast<EstimTask>();
            if (withoutCompletedTasks)
            {
                tasksbjects = tasksbjects.Where(a => a.TaskState != EstimTaskState.Completed);
            }
            return tasksbjects.ToList();
        }

        /// <summary>
        /// Zero means no estimate: unknown chip, failed chip or no tasks. When every task is
        /// complete the ETA is now; otherwise it is the latest task end.
        /// </summary>
        private TimeSpan GetChipEtaTimeSpan(string chipBarcode)
        {
            var chipResource = _chipsResource.Find(c => c.ResourceType == EstimResourceType.Chip && c.Name == chipBarcode);

            if (chipResource == null)
            {
                return TimeSpan.Zero;
            }

            if (chipResource.ChipState == CommonDataEnumTypes.ChipState.Failed)
            {
                return TimeSpan.Zero;
            }

            var allTasks = _taskPlanner.TasksOf(chipResource);
            if (!allTasks.Any())
            {
                return TimeSpan.Zero;
            }

            if (allTasks.All(a => a.Complete >= 1))
            {
                return TimeSpan.FromSeconds(TimeRef());
            }

            return allTasks.Max(t => t.End);
        }

        private DateTime? GetChipEtaDateTime(string chipBarCode)
        {
            var time = GetChipEtaTimeSpan(chipBarCode);
            // Zero becomes null, otherwise the offset is added to the plan's clock start. Example:
            // Start 09:00:00 plus 5400 s → 10:30:00.
            return time == TimeSpan.Zero ? default(DateTime?) : _taskPlanner.Start.Add(time);
        }

        /// <summary>
        /// Gives an ETD only while the chip is not started, waiting for thermocycling, or waiting
        /// for scanning as scan-only. It is the earliest start among the chip's tasks.
        /// </summary>
        private TimeSpan GetChipEtdTimeSpan(string chipBarcode)
        {
            var chipResource = _chipsResource.Find(c => c.ResourceType == EstimResourceType.Chip && c.Name == chipBarcode);

            if (chipResource == null)
            {
                return TimeSpan.Zero;
            }

            if (chipResource.ChipState != CommonDataEnumTypes.ChipState.NotStarted &&
                chipResource.ChipState != CommonDataEnumTypes.ChipState.WaitForThermocycling &&
                !(chipResource.ChipState == CommonDataEnumTypes.ChipState.WaitForScanning && chipResource.ScanOnly))
            {
                return TimeSpan.Zero;
            }

            var allTasks = _taskPlanner.TasksOf(chipResource);
            if (!allTasks.Any())
            {
                return TimeSpan.Zero;
            }

            return allTasks.Min(t => t.Start);
        }

        private DateTime? GetChipEtdDateTime(string chipBarCode)
        {
            var time = GetChipEtdTimeSpan(chipBarCode);
            return time == TimeSpan.Zero ? default(DateTime?) : _taskPlanner.Start.Add(time);
        }

        /// <summary>
        /// Returns an index into `_tcSelected`. A null (disabled) thermocycler yields the other
        /// one, and `tc1` is checked first. Otherwise the one whose latest task ends sooner wins,
        /// ties going to 0. Example: ends 3600 s vs 1200 s → 1; no tasks counts as zero.
        /// </summary>
        private int SelectAvailableThermocycler(EstimResource tc1, EstimResource tc2)
        {
            var endTCtask1 = TimeSpan.Zero;
            var endTCtask2 = TimeSpan.Zero;
            //Selected first available TC
            if (tc1 == null)
            {
                return 1;
            }
            if (tc2 == null)
            {
                return 0;
            }
            if (_taskPlanner.TasksOf(tc1).Count() > 0)
            {
                endTCtask1 = _taskPlanner.TasksOf(tc1).Select(a => a.End).Max();
            }

            if (_taskPlanner.TasksOf(tc2).Count() > 0)
            {
                endTCtask2 = _taskPlanner.TasksOf(tc2).Select(a => a.End).Max();
            }

            return endTCtask1 <= endTCtask2 ? 0 : 1;
        }

        /// <summary>
        /// Copies states of on-board chips from the DAL. A resource whose chip is not on board
        /// becomes `NoJobDefined`, and it, like a failed chip, loses its ETA and ETD. A null list
        /// leaves everything unchanged.
        /// </summary>
        protected void UpdateChipResourceState()
        {
            var chips = _dalSupervisionFacade.GetChipsOnBoard();
            if (chips == null)
            {
                return;
            }

            foreach (var chipRessource in _chipsResource)
            {
                var chip = chips.Find(a => a.BarCode == chipRessource.Name);
                if (chip != null)
                {
                    chipRessource.ChipState = chip.State;
                    if (chip.State == CommonDataEnumTypes.ChipState.Failed)
                    {
                        chipRessource.ETA = default;
                        chipRessource.ETD = default;
                    }
                }
                else
                {
                    chipRessource.ChipState = CommonDataEnumTypes.ChipState.NoJobDefined;
                    chipRessource.ETA = default;
                    chipRessource.ETD = default;
                }
            }
        }

        /// <summary>
        /// Runs only in debug mode. A new file name, stamped to the minute, is chosen on the first
        /// write and whenever the day of month changes. Each line is info|tasks|links JSON, written
        /// when forced or when tasks or links differ from the last line. Any exception is
        /// discarded.
        /// </summary>
        private void LogTasks(int logLevel, bool forceWrite = false)
        {
            try
            {
                if (EnvironmentManager.DebugModeUsed())
                {
                    var dateNow = DateTime.Now;
                    if (_LogTaskFileName == string.Empty || dateNow.Day != _LogTaskDay)
                    {
                        _LogTaskFileName =
                            Path.Combine(EnvironmentManager.QX700InstrumentControllerLogsFolderCreateIfNotExist().FullName,
                                $"taskPlanner_{dateNow:yyyy_MM_dd_HH_mm}.json");
                        _LogTaskDay = dateNow.Day;
                    }

                    var tasksTrans = JsonSerializer.Serialize(_taskPlanner.Tasks.Cast<EstimTask>());
                    var lineInfo = new LineInfoSerialize
                    {
                        LineType = "Task",
                        LogTime = dateNow,
                        PlannerStartTime = _taskPlanner.Start,
                        LogLevel = logLevel
                    };
                    string infoTrans = JsonSerializer.Serialize(lineInfo);

                    var tasksLinks = new List<TaskLinkSerialize>();

                    foreach (var task in _taskPlanner.Tasks.ToList())
                    {
                        foreach (var link in _taskPlanner.DirectPrecedentsOf(task).ToList())
                        {
                            tasksLinks.Add(new TaskLinkSerialize
                            {
                                TaskName = task.Name,
                                PrecedentTaskName = link.Name
                            });
                        }
                    }
                    string linksTrans = JsonSerializer.Serialize(tasksLinks);

                    if (forceWrite || _lastJsonPlannerWritedTask != tasksTrans || _lastJsonPlannerWritedLink != linksTrans)
                    {
                        File.AppendAllText(_LogTaskFileName, infoTrans + "|" + tasksTrans + "|" + linksTrans + "\r\n");
                        _lastJsonPlannerWritedTask = tasksTrans;
                        _lastJsonPlannerWritedLink = linksTrans;
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Last written tasks and links JSON, compared to skip lines that repeat the previous
        /// state.
        /// </summary>
        private string _lastJsonPlannerWritedTask = "";
        private string _lastJsonPlannerWritedLink = "";
        /// <summary>
        /// One precedence edge for the log: a task and the name of one of its direct precedents.
        /// </summary>
        class TaskLinkSerialize
        {
            public string TaskName { get; set; }
            public string PrecedentTaskName { get; set; }
        }
    }
}
