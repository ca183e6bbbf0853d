/*
 * Describes a chip's state as reported over the REST interface: its position on a tray, its job,
 * lifecycle status, timing estimates and per-step program flags. The constructor takes flat
 * arguments and folds the step flags, amplification progress and per-chamber scan information into
 * one nested ProgramFlags object, so serialized output groups them under program_flags.
 */
using CommonData.Data;
using CommonDataEnumTypes;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CommunicationRestApi
{
    /// <summary>
    /// No explicit values are given, so NoJobDefined is 0 and becomes the status of an unset field;
    /// reordering members changes every numeric value after the moved one.
    /// </summary>
    public enum ChipStatus
    {
        NoJobDefined,
        NotStarted,
        WaitForThermocycling,
        Partitioning,
        Amplifying,
        Releasing,
        Thermocycled,
        WaitForScanning,
        Scanning,
        Completed,
        Failed,
        Cancelling,
        Cancelled
    }

    public class Chip
    {
        public Chip(
            string barCode,
            long nctId,
            RoboticLocation positionOnNct,
            string jobId,
            ChipStatus state,
            DateTime? estimatedTimeArrival,
            DateTime? estimatedTimeDeparture,
            TilesChamberInfo stitching,
            ChipFlags? partitionedFlag,
            ChipFlags? amplifiedFlag,
            int amplificationProgress,
            ChipFlags? releasedFlag,
            Dictionary<string, ScanInformation> chipchambersscanningstatus,
            UnloadingStatus unloadingStatus
            )
        {
            // Created before the assignments below, which write into it; without it those
            // assignments would throw NullReferenceException.
            program_flags = new ProgramFlags();
            id = barCode;
            nct_id = nctId;
            position_on_nct = positionOnNct;
            job_id = jobId;
            chip_status = state;
            eta = estimatedTimeArrival;
            etd = estimatedTimeDeparture;
            stitchingInfo = stitching;
            program_flags.partition = partitionedFlag;
            program_flags.amplification = amplifiedFlag;
            program_flags.amplification_progress = amplificationProgress;
            program_flags.release = releasedFlag;
            program_flags.chambers = chipchambersscanningstatus;
            unloading_status = unloadingStatus;
        }

        public string id { get; set; }

        public long nct_id { get; set; }

        public RoboticLocation position_on_nct { get; set; }

        public string job_id { get; set; }

        public ChipStatus chip_status { get; set; }

        /// <summary>
        /// Nullable, so an unknown arrival or departure estimate stays null instead of
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? eta { get; set; }

        public DateTime? etd { get; set; }

        public TilesChamberInfo stitchingInfo { get; set; }

        /// <summary>
        /// Scan state of one chamber: a flag plus the list of channel numbers.
        /// </summary>
        public class ScanInformation
        {
            public ChipFlags scanFlags { get; set; }
            public List<int> channels { get; set; }
        }

        public class ProgramFlags
        {
            /// <summary>
            /// Nullable flags let a step stay unset, which is distinct from every ChipFlags value.
            /// </summary>
            public ChipFlags? partition { get; set; }
            public ChipFlags? amplification { get; set; }

            public int amplification_progress { get; set; }
            public ChipFlags? release { get; set; }
            public Dictionary<string, ScanInformation> chambers { get; set; }
        }

        public ProgramFlags program_flags { get; set; }

        public UnloadingStatus unloading_status { get; set; }
    }


}
