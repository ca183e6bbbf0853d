/*
 * Holds one row of chip history as a read-only snapshot, filled entirely by its constructor.
 * Arguments are copied as given, except the job step text, which is kept raw in JobStepsToString
 * and parsed into JobStep flags by a private copy of the letter parser. Unlike ChipDal it offers
 * no state predicates, so callers read the flags and State directly.
 */
using CommonData;
using CommonData.Machine;
using System;
using System.Collections.Generic;
using CommonDataEnumTypes;

namespace DalFacade.Library.Interfaces.SupervisionPoco
{
    /// <summary>
    /// History row for a chip. It has the same fields as ChipDal plus DateTimeModification, and no
    /// unloaded barcode.
    /// </summary>
    public class ChipsHistoryDal : IChipsHistoryDal
    {
        public string BarCode { get; }
        public ChipType Kind { get; }
        public long? NctId { get; }
        public JobStep? JobSteps { get; }
        public string JobStepsToString { get; }
        public string JobId { get; }
        public string AmplificationProgram { get; }
        public string ScanProgram { get; }
        public ChipState State { get; }
        /// <summary>
        /// The setter is private and only the constructor assigns it, so the location stays as
        /// recorded for this history row.
        /// </summary>
        public RoboticLocation? CurrentLocation { get; private set; }
        public RoboticLocation? OriginalLocation { get; }
        public int? ChambersMaskToScan { get; }
        public DateTime? DateTimeAssociation { get; }
        /// <summary>
        /// Passed in by the caller and stored unchanged, and nothing here fills it from the current
        /// time.
        /// </summary>
        public DateTime? DateTimeModification { get; }
        public DateTime? ETA { get; }
        public ChipFlags? PartitionedFlag { get; }
        public ChipFlags? AmplifiedFlag { get; }
        public ChipFlags? ReleasedFlag { get; }
        /// <summary>
        /// Stored by reference, so the row shares the caller's dictionary instance.
        /// </summary>
        public Dictionary<string, ChipFlags> ChipChambersScanningStatus { get; }
        public bool Cancelled { get; }

        /// <summary>
        /// The nullable string arguments are stored unchecked, so string properties such as BarCode
        /// and JobId may read back null.
        /// </summary>
        public ChipsHistoryDal(
            string? barCode,
            ChipType kind,
            long? nctId,
            string? jobSteps,
            string? jobId,
            string? amplificationProgram,
            string? scanProgram,
            ChipState state,
            RoboticLocation? currentLocation,
            RoboticLocation? originalLocation,
            int? chambersMaskToScan,
            DateTime? dateTimeAssociation,
            DateTime? dateTimeModification,
            DateTime? estimatedTimeArrival,
            ChipFlags? partitionedFlag,
            ChipFlags? amplifiedFlag,
            ChipFlags? releasedFlag,
            Dictionary<string, CommonDataEnumTypes.ChipFlags> chipchambersscanningstatus,
            bool cancelled
        )
        {
            BarCode = barCode;
            Kind = kind;
            NctId = nctId;
            // Same letter parsing as ChipDal, so null or empty input gives NotDefined and repeated
            // letters do nothing extra.
            JobSteps = ConvertJobState(jobSteps);
            JobStepsToString = jobSteps;
            JobId = jobId;
            AmplificationProgram = amplificationProgram;
            ScanProgram = scanProgram;
            ChambersMaskToScan = chambersMaskToScan;
            State = state;
            CurrentLocation = currentLocation;
            OriginalLocation = originalLocation;
            DateTimeAssociation = dateTimeAssociation;
            DateTimeModification = dateTimeModification;
            ETA = estimatedTimeArrival;
            PartitionedFlag = partitionedFlag;
            AmplifiedFlag = amplifiedFlag;
            ReleasedFlag = releasedFlag;
            ChipChambersScanningStatus = chipchambersscanningstatus;
            Cancelled = cancelled;
        }

        /// <summary>
        /// Duplicate of ChipDal.ConvertJobState. A change to the letter mapping must be made in
        /// both classes.
        /// </summary>
        private static JobStep ConvertJobState(string? jobSteps)
        {
            var result = JobStep.NotDefined;
            // Null or empty text returns NotDefined before any Contains call, which would fail on
            // null.
            if (string.IsNullOrEmpty(jobSteps))
            {
                return result;
            }

            // For "SP" the flags become Partition | Scan. Letters other than P, A, R or S,
            // including lowercase ones, add nothing.
            if (jobSteps!.Contains('P'))
            {
                result |= JobStep.Partition;
            }
            if (jobSteps.Contains('A'))
            {
                result |= JobStep.Amplification;
            }
            if (jobSteps.Contains('R'))
            {
                result |= JobStep.Release;
            }
            if (jobSteps.Contains('S'))
            {
                result |= JobStep.Scan;
            }
            // Input made only of unknown letters, such as "X", yields NotDefined just like empty
            // input.
            return result;
        }
    }
}
