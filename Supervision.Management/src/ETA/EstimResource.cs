/*
 * Serializable record of one planner resource: type, name, chip state, and nullable
 * FirstEstimTime, ETA and ETD. EstimTask matches chip resources to its barcodes by Name.
 */
using GalvoTro.TaskPlanner;

namespace Supervision.Management.ETA
{
    [Serializable]
    public class EstimResource
    {
        public CommonDataEnumTypes.ChipState ChipState;
        public EstimResourceType ResourceType
        {
            get; set;
        }

        public string Name
        {
            get;
            set;
        }

        public DateTime? FirstEstimTime
        {
            get; set;
        }
        public DateTime? ETA
        {
            // Only code in this assembly can set this.
            get; internal set;
        }

        public DateTime? ETD
        {
            get; internal set; 
        }
        public bool ScanOnly
        {
            get; internal set;
        }
    }
}
