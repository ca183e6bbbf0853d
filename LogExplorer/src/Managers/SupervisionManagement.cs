/*
 * Turns query result tables into adapter objects for the supervision views, reading every column
 * by position. Manufacturing orders and chips are read until a row count or a time of day is
 * reached. A repeated id or barcode updates the object already built for it. Those two readers
 * return the stopping index, the total row count and the last timestamp read. The other readers
 * map each row of the first table to one item. Private FromDb helpers turn DBNull into null, empty
 * text, false or a default, and format times and chip locations.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using GalvoTro.WPF.Core.CustomCollections;
using LogExplorer.Adapters;
using LogExplorer.Interfaces;
using CommonDataEnumTypes;

namespace LogExplorer.Managers
{
    public class SupervisionManagement : ISupervisionManagement
    {
        #region private methods

        /// <summary>
        /// Keeps the first 27 characters of the text and parses them. A non-string value, or text
        /// shorter than 27 characters, throws.
        /// </summary>
        private static DateTime? FromDbDateTime(object o)
        {
            if (o is not DBNull)
            {
                return DateTime.Parse(((string)o).Substring(0, 27));
            }

            return null;
        }

        /// <summary>
        /// Unboxes directly, so only a boxed int works; other numeric types throw
        /// InvalidCastException.
        /// </summary>
        private static int? FromDbInt(object o)
        {
            if (o is not DBNull)
            {
                return (int)o;
            }

            return null;
        }

        /// <summary>
        /// DBNull becomes an empty string rather than null.
        /// </summary>
        private static string FromDbString(object o)
        {
            if (o is not DBNull)
            {
                return (string)o;
            }

            return string.Empty;
        }

        /// <summary>
        /// DBNull reads as false.
        /// </summary>
        private static bool FromDbBool(object o) => o is not DBNull && (bool)o;

        /// <summary>
        /// Builds a short label from the original robotic location, the current robotic location
        /// and the loader location. NCT_1 to NCT_3 keep their names, and TC and working tray
        /// positions get TCx_y or WA_n labels. A negative current value is resolved through the
        /// original NCT and the loader slot. Anything else becomes O_1, and a null current value
        /// gives an empty label.
        /// </summary>
        private static string FromDbLocation(object original, object current, object loader)
        {
            if (current is DBNull) return string.Empty;
            var rl = (RoboticLocation)current;

            switch (rl)
            {
                case RoboticLocation.NCT_1: return "NCT_1";
                case RoboticLocation.NCT_2: return "NCT_2";
                case RoboticLocation.NCT_3: return "NCT_3";
            }

            // Example: a negative current value, original NCT_2 and a loader value of 4 that is
            // not a return, insert or working area position give "L4_2". A null original or loader
            // gives an empty label. An original outside NCT_1 to NCT_3 falls through to the switch
            // below.
            if ((int)rl < 0)
            {
                if (original is DBNull) return string.Empty;
                if (loader is DBNull) return string.Empty;

                var ll = (LoaderLocation)loader;
                var orl = (RoboticLocation)original;
                // An NCT on the working area shows the original NCT name instead of a loader slot.
                if (ll == LoaderLocation.WorkingArea) return orl.ToString();

                if (orl == RoboticLocation.NCT_1)
                {
                    switch (ll)
                    {
                        case LoaderLocation.ReturnToUserPosition: return "R_1";
                        case LoaderLocation.InsertPosition: return "I_1";
                        default: return $"L{(int)loader}_1";
                    }
                }
                if (orl == RoboticLocation.NCT_2)
                {
                    switch (ll)
                    {
                        case LoaderLocation.ReturnToUserPosition: return "R_2";
                        case LoaderLocation.InsertPosition: return "I_2";
                        default: return $"L{(int)loader}_2";
                    }
                }
                if (orl == RoboticLocation.NCT_3)
                {
                    switch (ll)
                    {
                        case LoaderLocation.ReturnToUserPosition: return "R_3";
                        case LoaderLocation.InsertPosition: return "I_3";
                        default: return $"L{(int)loader}_3";
                    }
                }
            }

            switch (rl)
            {
                case RoboticLocation.TC1_1: return "TC1_1";
                case RoboticLocation.TC1_2: return "TC1_2";
                case RoboticLocation.TC1_3: return "TC1_3";
                case RoboticLocation.TC2_1: return "TC2_1";
                case RoboticLocation.TC2_2: return "TC2_2";
                case RoboticLocation.TC2_3: return "TC2_3";
                case RoboticLocation.WorkingTray_1: return "WA_1";
                case RoboticLocation.WorkingTray_2: return "WA_2";
                case RoboticLocation.WorkingTray_3: return "WA_3";
            }

            return "O_1";
        }

        /// <summary>
        /// A string gives the eight characters starting at index 11. A non-zero int counts seconds
        /// from midnight of a fixed base date; e.g. 3725 formats in round-trip form with "01:02:05"
        /// at index 11, and more than a day shows only the time of day. Zero, DBNull and other
        /// types give an empty string.
        /// </summary>
        private static string FromDbTime(object o)
        {
            if (o is not DBNull)
            {
                if (o is string time) return time.Substring(11, 8);
                if (o is int i)
                {
                    if(i != 0)
                    {
                        var newDate = new DateTime(2000, 1, 1, 0, 0, 0, 0) + TimeSpan.FromSeconds(i);
                        var strDate = newDate.ToString("O");
                        strDate = strDate.Substring(11, 8);
                        return strDate;
                    }
                }
                return string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the span between the two timestamps as a DateTime whose ticks equal the span, so
        /// 90 seconds becomes 00:01:30 on the first day of year 1. DBNull on either side gives
        /// default. An end before the start gives negative ticks, which the DateTime constructor
        /// rejects with ArgumentOutOfRangeException.
        /// </summary>
        private static DateTime FromDbDuration(object startDate, object endDate)
        {
            if (startDate is DBNull || endDate is DBNull) return default;

            var startDt = DateTime.Parse(((string)startDate).Substring(0, 27));
            var endDt = DateTime.Parse(((string)endDate).Substring(0, 27));
            var dt = endDt - startDt;
            return new DateTime(dt.Ticks);
        }

        #endregion

        #region ISupervisionManagement implementation

        /// <summary>
        /// No method here reads or sets these two properties.
        /// </summary>
        public DateTime SelectedDate { get; set; }
        public string SelectedTime { get; set; } = string.Empty;

        /// <summary>
        /// Clears both collections, then reads rows from index 0. Rows with a null timestamp in
        /// column 8 are skipped but still counted. Without searchTime, reading stops at the first
        /// dated row whose index reaches searchIndex; with searchTime, it stops at the first row
        /// whose time of day is later. Example: searchIndex 100 over 250 dated rows reads rows 0 to
        /// 99 and returns (100, 250, row 100's timestamp).
        /// </summary>
        public (long, long, DateTime?) GetManufacturingOrders(DataSet dataSet,
            ObservableCollectionRanged<ManufacturingOrderAdapter> adapters, List<ManufacturingOrderAdapter> list,
            long searchIndex, TimeSpan? searchTime)
        {
            var index = 0;

            DateTime? lastDateTime = null;

            adapters.Clear();
            list.Clear();
            var dic = new Dictionary<long, ManufacturingOrderAdapter>();
            var table = dataSet.Tables[0];
            while (index < table.Rows.Count)
            {
                var row = table.Rows[index];
                lastDateTime = FromDbDateTime(row[8]);
                if (lastDateTime == null)
                {
                    index++;
                    continue;
                }

                if (searchTime == null)
                {
                    if (index >= searchIndex) break;
                }
                else if (lastDateTime.Value.TimeOfDay > searchTime.Value) break; // stop the search

                var id = (long)row[0];
                // A repeated id updates the existing order's start, end, status and duration, so a
                // later row overrides an earlier one. Creation date, code, step, priority and
                // parent keep their first values.
                var order = list.FirstOrDefault(m => m.Id == id);
                if (order != null)
                {
                    order.StartDate = FromDbDateTime(row[2]);
                    order.EndDate = FromDbDateTime(row[3]);
                    order.Status = (ManufacturingOrderStatus)row[9];
                    order.Duration = FromDbDuration(row[2], row[3]);
                }
                else
                {
                    // CreationDate takes .Value, so a null in column 1 throws
                    // InvalidOperationException.
                    var adapter = new ManufacturingOrderAdapter
                    {
                        Id = id,
                        CreationDate = FromDbDateTime(row[1]).Value,
                        StartDate = FromDbDateTime(row[2]),
                        EndDate = FromDbDateTime(row[3]),
                        Code = ((string)row[4]),
                        Step = (int)row[5],
                        Priority = (int)row[6],
                        ParentManufactoringOrderId = FromDbInt(row[7]),
                        Status = (ManufacturingOrderStatus)row[9],
                        Duration = FromDbDuration(row[2], row[3])
                    };
                    list.Add(adapter);
                    // dic mirrors list by id for the parent lookup below. Add cannot meet a
                    // duplicate here because list is searched first.
                    dic.Add(id, adapter);
                }

                index++;
            }

            // Children are attached to their parent only when that parent was read in this pass. A
            // child whose parent was not read stays in list but is added neither to adapters nor
            // to a parent.
            foreach (var subgroup in list.Where(m => m.ParentManufactoringOrderId.HasValue)
                         .GroupBy(m => m.ParentManufactoringOrderId.Value))
            {
                // find parent
                if (dic.TryGetValue(subgroup.Key, out var parent))
                {
                    parent.AddChildren(subgroup);
                }
            }

            // add only the parents, children are managed directly by ManufacturingOrderAdapter
            adapters.AddRange(list.Where(m => !m.ParentManufactoringOrderId.HasValue));

            return (index, table.Rows.Count, lastDateTime);
        }

        /// <summary>
        /// Maps each row to one adapter. The direct casts throw if any of the three columns holds
        /// DBNull or another type.
        /// </summary>
        public void GetManufacturingOrdersData(DataSet dataSet, ObservableCollection<ManufacturingOrderDataAdapter> adapters)
        {
            adapters.Clear();
            foreach (DataRow row in dataSet.Tables[0].Rows)
            {
                var adapter = new ManufacturingOrderDataAdapter()
                {
                    ManufacturingOrderId = (int)row[0],
                    Name = (string)row[1],
                    Value = (string)row[2]
                };
                adapters.Add(adapter);
            }
        }

        /// <summary>
        /// Works like GetManufacturingOrders: the stop timestamp is in column 15, chips are matched
        /// by the barcode in column 0, and the same tuple is returned.
        /// </summary>
        public (long, long, DateTime?) GetChips(DataSet dataSet, ObservableCollection<ChipAdapter> chips, long searchIndex, TimeSpan? searchTime)
        {
            var index = 0;
            DateTime? lastDateTime = null;

            chips.Clear();
            var table = dataSet.Tables[0];
            while (index < table.Rows.Count)
            {
                var row = table.Rows[index];
                lastDateTime = FromDbDateTime(row[15]);
                if (lastDateTime == null)
                {
                    index++;
                    continue;
                }

                if (searchTime == null)
                {
                    if (index >= searchIndex) break;
                }
                else if (lastDateTime.Value.TimeOfDay > searchTime.Value) break; // stop the search

                // get barcode
                var barcode = (string)row[0];
                // find barcode
                var chip = chips.FirstOrDefault(c => c.Barcode == barcode);
                // A known barcode refreshes only the columns that change; chip type, NCT id and
                // original location keep the values from its first row. A new chip gets NctId 0
                // when column 2 is null. For a new chip, column 10 is cast straight to
                // OriginalLocation, so DBNull there throws.
                if (chip != null)
                {
                    // update values
                    chip.JobName = FromDbString(row[3]);
                    chip.JobSteps = FromDbString(row[4]);
                    chip.State = (ChipState)row[5];
                    chip.PartitionedFlag = (ChipFlags)row[6];
                    chip.AmplifliedFlag = (ChipFlags)row[7];
                    chip.ReleasedFlag = (ChipFlags)row[8];
                    chip.ChambersScanningStatus = FromDbString(row[9]);
                    chip.Location = FromDbLocation(row[10], row[11], row[12]);
                    // A null in column 12 (a chip on no NCT) is taken as out of the machine, as
                    // FromDbLocation also accepts it.
                    chip.NctLocation = row[12] is DBNull ? LoaderLocation.OutOfTheMachine : (LoaderLocation)row[12];
                    // ETA is a clock time string, or empty when column 13 is null or zero.
                    chip.ETA = FromDbTime(row[13]);
                    chip.Cancelled = FromDbBool(row[14]);
                }
                else
                {
                    // add new chip
                    chips.Add(new ChipAdapter
                    {
                        Barcode = barcode,
                        ChipType = (ChipType)row[1],
                        NctId = FromDbInt(row[2]) ?? 0,
                        JobName = FromDbString(row[3]),
                        JobSteps = FromDbString(row[4]),
                        State = (ChipState)row[5],
                        PartitionedFlag = (ChipFlags)row[6],
                        AmplifliedFlag = (ChipFlags)row[7],
                        ReleasedFlag = (ChipFlags)row[8],
                        ChambersScanningStatus = FromDbString(row[9]),
                        OriginalLocation = (RoboticLocation)row[10],
                        Location = FromDbLocation(row[10], row[11], row[12]),
                        NctLocation = row[12] is DBNull ? LoaderLocation.OutOfTheMachine : (LoaderLocation)row[12],
                        ETA = FromDbTime(row[13]),
                        Cancelled = FromDbBool(row[14])
                    });
                }

                index++;
            }

            // index is where reading stopped, which equals the row count when no stop condition
            // was met.
            return (index, table.Rows.Count, lastDateTime);
        }

        /// <summary>
        /// Builds one display line per row and does not read column 2. A null timestamp prints as
        /// an empty time. " (Cancelled)" follows the state only when column 12 is true. The
        /// location and ETA use the same labels as GetChips.
        /// </summary>
        public void GetChipHistory(DataSet dataSet, ObservableCollection<string> chipHistory)
        {
            chipHistory.Clear();
            foreach (DataRow row in dataSet.Tables[0].Rows)
            {
                var timestamp = FromDbDateTime(row[0]);
                var jobName = FromDbString(row[1]);
                var state = (ChipState)row[3];
                var partitionnedFlag = (ChipFlags)row[4];
                var amplifieldFlag = (ChipFlags)row[5];
                var releasedFlag = (ChipFlags)row[6];
                var scanFlag = FromDbString(row[7]);
                var location = FromDbLocation(row[8], row[9], row[10]);
                var eta = FromDbTime(row[11]);
                var cancelled = FromDbBool(row[12]) ? " (Cancelled)" : string.Empty;
                var history =
                    $"{timestamp:HH:mm:ss.fff} - {location} - Job: {jobName} - {state}{cancelled} - {partitionnedFlag}/{amplifieldFlag}/{releasedFlag} - {scanFlag} - {eta}";
                chipHistory.Add(history);
            }
        }

        /// <summary>
        /// Maps each row to one feature adapter. Type and status are cast directly, while null
        /// error columns become empty text.
        /// </summary>
        public void GetFeatures(DataSet dataSet, ObservableCollection<FeatureAdapter> features)
        {
            features.Clear();
            foreach (DataRow row in dataSet.Tables[0].Rows)
            {
                var adapter = new FeatureAdapter()
                {
                    FeatureType = (Features)row[0],
                    Status = (FeatureStatus)row[1],
                    ErrorCode = FromDbString(row[2]),
                    ErrorMessage = FromDbString(row[3])
                };
                features.Add(adapter);
            }
        }

        #endregion
    }
}
