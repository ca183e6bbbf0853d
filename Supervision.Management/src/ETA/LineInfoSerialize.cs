/*
 * Plain data holder for one log line: type, log time, planner start time and level.
 */
using System.Xml.Serialization;
using GalvoTro.TaskPlanner;

namespace Supervision.Management.ETA
{
    public class LineInfoSerialize
    {
        public string LineType { get; set; }
        public DateTime LogTime { get; set; }
        public DateTime PlannerStartTime { get; set; }
        public int LogLevel { get; set; }
    }
}
