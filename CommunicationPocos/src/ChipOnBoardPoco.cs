using System;
using System.Collections.Generic;
using CommonData.Data;
using CommonData.EnumTypes;
using CommonDataEnumTypes;
using CommunicationRestApi;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{
    /// <summary>
    /// This class holds an informations on a chip in the instrument.
    /// </summary>
    public class ChipOnBoardPoco : ICommunicationPoco
    {
        /// <summary>
        /// Barcode of chip
        /// </summary>
        public string Barcode { get; set; }

        /// <summary>
        /// NCT id
        /// </summary>
        public long NctID { get; set; }

        /// <summary>
        /// Chip is on the NCT
        /// </summary>
        public bool IsNCTRetrievable { get; set; }

        /// <summary>
        /// Association time between chip and NCT
        /// </summary>
        public DateTime? AssociationTime { get; set; }
        /// <summary>
        /// ETA time estimated at assctociation
        /// </summary>
        public DateTime? ETA { get; set; }
        /// <summary>
        /// ETD time estimated at assctociation
        /// </summary>
        public DateTime? ETD { get; set; }

        /// <summary>
        /// stitching informations of chamber's images  (MemoriesTable)
        /// </summary>
        public TilesChamberInfo StitchingInfo { get; set; }

        /// <summary>
        /// progress of chip in the instrument
        /// </summary>
        public ChipStatus? ProgressionStatus { get; set; }

        /// <summary>
        /// job id
        /// </summary>
        public string JobID { get; set; }

        /// <summary>
        /// Partition flag status OK or KO
        /// </summary>
        public ChipFlags? PartitionedFlag { get; set; }
        /// <summary>
        /// Amplified flag status OK or KO
        /// </summary>
        public ChipFlags? AmplifiedFlag { get; set; }
        /// <summary>
        /// Amplification progress
        /// </summary>
        public int AmplificationProgress { get; set; }
        /// <summary>
        /// Released flag status OK or KO
        /// </summary>
        public ChipFlags? ReleasedFlag { get; set; }
        /// <summary>
        /// DIC that contains Chip chamber id and chamber flags and excluded
        /// LEDs
        /// </summary>
        public Dictionary<string, (ChipFlags, List<FlashLedsID>)> Chambers { get; set; }
        /// <summary>
        /// Position on NCT
        /// </summary>
        public RoboticLocation? PositionOnNCT { get; set; }
        /// <summary>
        /// This dictionary contains the scanning status per chamber. (chamberId = key(string), status of the chamber = value(ChipFlags) )
        /// </summary>
        public Dictionary<string, ChipFlags> ChipChambersScanningStatus { get; set; }
        /// <summary>
        /// scanning program
        /// </summary>
        public string ScanProgram { get; set; }
        /// <summary>
        /// chip kind
        /// </summary>
        public ChipType Kind { get; set; }
        /// <summary>
        /// bit masck of chambers where scan is requested
        /// </summary>
        public int? ChambersMaskToScan { get; set; }

        /// <summary>
        /// This method serializes this into a string. (ICommunicationPoco)
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            // Chambers maps to value tuples, and the serializer must handle tuples and nullable
            // enums for this to round-trip; ChambersMaskToScan null differs from zero, which would
            // select no chambers.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// This method deserializes a string into an instance of this type. (ICommunicationPoco)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public object Deserialize(string value)
        {
            // Nullable flags and times come back null when absent, so readers must treat null as
            // not yet known rather than KO.
            return SerializationManager.Deserialize(value, GetType());
        }
    }
}
