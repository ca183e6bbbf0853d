using CommonDataEnumTypes;

namespace LogExplorer.Adapters
{
    /// <summary>
    /// One chip as last read from ChipsHistory up to the replayed time.
    /// </summary>
    public class ChipAdapter
    {
        public string Barcode { get; set; } = string.Empty;
        public ChipType ChipType { get; set; }
        public int NctId { get; set; }
        public string JobName { get; set; } = string.Empty;
        public string JobSteps { get; set; } = string.Empty;
        public ChipState State { get; set; }
        public ChipFlags PartitionedFlag { get; set; }
        public ChipFlags AmplifliedFlag { get; set; }
        public ChipFlags ReleasedFlag { get; set; }
        public string ChambersScanningStatus { get; set; } = string.Empty;
        public RoboticLocation OriginalLocation { get; set; }
        /// <summary>
        /// Displayed location, e.g. "L4_1" or "TC1_2" (see SupervisionManagement).
        /// </summary>
        public string Location { get; set; } = string.Empty;
        public LoaderLocation NctLocation { get; set; }
        public string ETA { get; set; } = string.Empty;
        public bool Cancelled { get; set; }
        /// <summary>
        /// Set for the chip picked in the list, which the instrument drawing then highlights.
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// One line per field, for the tool tip of the chip's slot.
        /// </summary>
        public string ToolTip()
        {
            var cancelled = Cancelled ? " (Cancelled)" : string.Empty;
            return $"{Barcode} ({ChipType}) - NCT {NctId} - {Location}\n" +
                   $"Job: {JobName} {JobSteps}\n" +
                   $"State: {State}{cancelled}\n" +
                   $"Partitioned/Amplified/Released: {PartitionedFlag}/{AmplifliedFlag}/{ReleasedFlag}\n" +
                   $"Scanning: {ChambersScanningStatus}\n" +
                   $"ETA: {ETA}";
        }

        public override string ToString() => $"{NctId} - {Barcode} - {Location}";
    }
}
