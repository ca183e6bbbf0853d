namespace GalvoTro.TaskPlanner
{
    /// <summary>
    /// A task of a TaskPlanner. Times are offsets from the planner's Start. Only the planner
    /// changes them (SetStart, SetEnd, SetDuration, SetComplete), so precedence stays true.
    /// </summary>
    public abstract class TaskBase
    {
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Actual start: the requested start, or the latest end of the direct precedents when later.
        /// </summary>
        public TimeSpan Start { get; internal set; }

        public TimeSpan Duration { get; internal set; }

        public TimeSpan End => Start + Duration;

        /// <summary>
        /// Progress from 0 (not started) to 1 (done).
        /// </summary>
        public float Complete { get; internal set; }

        /// <summary>
        /// Start asked through SetStart, before precedence is applied.
        /// </summary>
        internal TimeSpan RequestedStart { get; set; }

        public override string ToString() => $"{Name} [{Start} - {End}]";
    }
}
