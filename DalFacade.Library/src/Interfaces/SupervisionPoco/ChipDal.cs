/*
 * Holds one chip's supervision data as a read-only snapshot built in a single constructor call,
 * and answers simple questions about the chip's progress. The constructor copies every argument as
 * given, except the job step text, which is kept raw and also parsed by letter into JobStep flags.
 * IsChipThermocycled reads those flags together with the per-step completion flags.
 * IsChipNotInProcess builds on IsReadyToBeAssociatedOrEjected, so both share one list of idle
 * states.
 */
using CommonData;
using CommonData.Machine;
using System;
using System.Collections.Generic;
using CommonDataEnumTypes;

namespace DalFacade.Library.Interfaces.SupervisionPoco
{
    public class ChipDal : IChipDal
    {
        public string BarCode { get; }
        public string UnloadedBarcode { get; }
        public ChipType Kind { get; }
        public long? NctId { get; }
        public JobStep? JobSteps { get; }
        public string JobStepsToString { get; }
        public string JobId { get; }
        public string AmplificationProgram { get; }
        public string ScanProgram { get; }
        public ChipState State { get; }
        public RoboticLocation? CurrentLocation { get; private set; }
        public RoboticLocation? OriginalLocation { get; }
        public int? ChambersMaskToScan { get; }
        public DateTime? DateTimeAssociation { get; }
        public DateTime? ETA { get; }
        public ChipFlags? PartitionedFlag { get; }
        public ChipFlags? AmplifiedFlag { get; }
        public ChipFlags? ReleasedFlag { get; }
        public Dictionary<string, ChipFlags> ChipChambersScanningStatus { get; }
        public bool Cancelled { get; }
        /// <summary>
        /// Later checks overwrite earlier ones, so the last step present in the job decides, with
        /// Release over Amplification over Partition. For job "PA" with PartitionedFlag set to
        /// anything but NotDone and AmplifiedFlag NotDone, the result is false. A null step flag
        /// counts as done, since null differs from NotDone. Although the return type is nullable,
        /// null is never returned.
        /// </summary>
        public bool? IsChipThermocycled()
        {
            var result = false;
            // Throws if JobSteps is null. The constructor always sets it, so it is never null
            // here.
            if (JobSteps!.Value.HasFlag(JobStep.Partition))
            {
                result = PartitionedFlag != CommonDataEnumTypes.ChipFlags.NotDone;
            }

            if (JobSteps.Value.HasFlag(JobStep.Amplification))
            {
                result = AmplifiedFlag != CommonDataEnumTypes.ChipFlags.NotDone;
            }

            if (JobSteps.Value.HasFlag(JobStep.Release))
            {
                result = ReleasedFlag != CommonDataEnumTypes.ChipFlags.NotDone;
            }

            // False when the job has none of Partitioning, Amplification or Release, for example a
            // scan-only job "S".
            return result;
        }
        
        /// <summary>
        /// True for NoJobDefined, Completed, Failed and Ejected, and false for any other state,
        /// which means the chip is still being processed.
        /// </summary>
        public bool IsChipNotInProcess()
        {
            // Ejected chips are idle but cannot be associated, so they are counted here and not in
            // IsReadyToBeAssociatedOrEjected.
            return (IsReadyToBeAssociatedOrEjected() || State == CommonDataEnumTypes.ChipState.Ejected);
        }

        public bool IsReadyToBeAssociatedOrEjected()
        {
            // Uses exact equality, so only these three states qualify, and Ejected is added only
            // in IsChipNotInProcess.
            return ((State == CommonDataEnumTypes.ChipState.NoJobDefined) || 
                    (State == CommonDataEnumTypes.ChipState.Completed) || 
                    (State == CommonDataEnumTypes.ChipState.Failed));
        }

        /// <summary>
        /// Nullable strings are stored as given, so BarCode, JobId and the other string properties
        /// can hold null even though their types are declared non-nullable.
        /// </summary>
        public ChipDal(
            string? barCode,
            string? unloadedBarcode,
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
            DateTime? estimatedTimeArrival,
            ChipFlags? partitionedFlag,
            ChipFlags? amplifiedFlag,
            ChipFlags? releasedFlag,
            Dictionary<string, CommonDataEnumTypes.ChipFlags> chipchambersscanningstatus,
            bool cancelled
        )
        {
            BarCode = barCode;
            UnloadedBarcode = unloadedBarcode;
            Kind = kind;
            NctId = nctId;
            // JobSteps is parsed from the letter string, while JobStepsToString keeps the raw
            // text, which may be null.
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
            ETA = estimatedTimeArrival;
            PartitionedFlag = partitionedFlag;
            AmplifiedFlag = amplifiedFlag;
            ReleasedFlag = releasedFlag;
            // The dictionary is kept by reference, so later changes made through the caller's
            // instance show up here.
            ChipChambersScanningStatus = chipchambersscanningstatus;
            Cancelled = cancelled;
        }

        /// <summary>
        /// Parses a step string by letter, in any order and case-sensitive. "PAS" gives
        /// Partitioning | Amplification | Scan. A null or empty string gives NotDefined, and
        /// unknown letters are ignored.
        /// </summary>
        private static JobStep ConvertJobState(string? jobSteps)
        {
            var result = JobStep.NotDefined;
            // Returning early avoids calling Contains on null, and the ! below only silences the
            // compiler's null warning.
            if (string.IsNullOrEmpty(jobSteps))
            {
                return result;
            }

            // Each letter is tested separately with Contains, so "PPA" gives the same flags as
            // "PA" and the order of letters does not matter.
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
            return result;
        }
    }
}
