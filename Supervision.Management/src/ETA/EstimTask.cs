using GalvoTro.TaskPlanner;
using System.Drawing;

namespace Supervision.Management.ETA
{
    /// <summary>
    ///     Access to there Status and properties (const except for Name)
    ///     Use a well-known manager to update or set properties
    ///     Required to safely handle tasks.
    /// </summary>
    public class EstimTask : TaskBase
    {
        public long NctId;

        private GalvoTro.TaskPlanner.TaskPlanner _manager { get; set; }
        public TaskStep TaskType { get; set; }
        public int NumberOfSubTask { get; set; }
        public int ProgressionSubTask { get; set; }

        public double CreationTime { get; set; }
        public List<string> ChipsBarCode = new List<string>();

        public EstimTask(GalvoTro.TaskPlanner.TaskPlanner manager)
        {
            // Required for editable properties
            _manager = manager;
            // A task counts as one sub-task until a caller sets more; UpdateProgression divides
            // progress by this count.
            NumberOfSubTask = 1;
            ProgressionSubTask = 0;
            ConflictLinks = new List<TaskBase>();

            // Random background color in task
            Random rand = new Random();

            // Each task gets its own random background colour, so two tasks can happen to share a
            // colour.
            Color = Color.FromArgb(rand.Next(256), rand.Next(256), rand.Next(256));
        }

        public Color Color { get; set; }

        /// <summary>
        ///     The starting time value expected for the <see cref="EstimTask" />.
        /// </summary>
        public new TimeSpan Start
        {
            get { return base.Start; }
            // Writes go through the planner so it can reschedule related tasks; the value read
            // back is whatever the planner stored in the base.
            set { _manager.SetStart(this, value); }
        }

        /// <summary>
        ///     The ending time value expected for the <see cref="EstimTask" />.
        /// </summary>
        public new TimeSpan End
        {
            get { return base.End; }
            set { _manager.SetEnd(this, value); }
        }

        /// <summary>
        ///     The duration value expected for the <see cref="EstimTask" />.
        /// </summary>
        public new TimeSpan Duration
        {
            get { return base.Duration; }
            set { _manager.SetDuration(this, value); }
        }

        public void StartProgression(TimeSpan value)
        {
            // A task already under way keeps its first start time; calling again does not reset
            // it.
            if (TaskState == EstimTaskState.OnGoing)
                return;
            Start = value;
            // Progress is set to 0.1 so TaskState, which rounds to one decimal, reads OnGoing
            // straight away rather than NotStarted.
            _manager.SetComplete(this, 0.1f);
        }

        public void UpdateProgression(TimeSpan value)
        {
            // Each call counts one finished sub-task. With 4 sub-tasks, the third call sets
            // progress to 0.75.
            ProgressionSubTask++;
            // Guards against division by zero when NumberOfSubTask has been set to 0; progress is
            // then left unchanged.
            if (NumberOfSubTask > 0)
                _manager.SetComplete(this, (float)ProgressionSubTask / NumberOfSubTask);
            // End is fixed only once the rounded progress reaches 1, so a task can read as
            // Completed slightly before its last sub-task, for example at 0.95.
            if (TaskState == EstimTaskState.Completed)
                End = value;
        }

        public EstimTaskState TaskState
        {
            get
            {
                // Rounding to one decimal maps progress below 0.05 to NotStarted and 0.95 or more
                // to Completed.
                var completed = Math.Round(Complete, 1);
                if (completed >= 1)
                    return EstimTaskState.Completed;
                if (completed <= 0)
                    return EstimTaskState.NotStarted;
                return EstimTaskState.OnGoing;
            }
        }

        public List<TaskBase> ConflictLinks { get; set; }

        /// <summary>
        ///     Defines that this <see cref="TaskBase" /> is a predecessor for another <see cref="TaskBase" />.
        ///     If 'dependant' equal null, nothing happen.
        /// </summary>
        /// <param name="dependant">Successors this <see cref="TaskBase" />.</param>
        public void Before(TaskBase dependant)
        {
            // The planner link is made before the local record; if Relate throws, ConflictLinks
            // stays unchanged.
            _manager.Relate(this, dependant);
            ConflictLinks.Add(dependant);
        }

        public bool IsTaskFailed()
        {
            // The task has failed when it has chips and every one of them has failed.
            var chips = ((System.Collections.IEnumerable)_manager.Resources).Cast<EstimResource>()
                                  .Where(r => r.ResourceType == EstimResourceType.Chip && ChipsBarCode.Contains(r.Name)).ToList();
            return chips.Count > 0 && chips.All(a => a.ChipState == CommonDataEnumTypes.ChipState.Failed);
        }
    }
}
