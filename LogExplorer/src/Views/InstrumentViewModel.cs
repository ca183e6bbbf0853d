/*
 * Drives an instrument-log screen over a database file opened through databaseManagement.
 * ExecuteSql reads the selected day's chip history and passes it to
 * supervisionManagement.GetChips, which fills allChipsAdapters and returns a row position, a row
 * count and an optional time. It then reads the features up to that time into allFeaturesAdapters.
 * After each load or close, the Update* methods overwrite fixed-size brush and tooltip lists by
 * index: 11 NCT slots, 40 chip locations and one entry per Features value. NotifyProperties then
 * tells the bindings about those lists and re-queries every command's CanExecute. While
 * IsAutomaticRefresh is on, a one-second timer jumps to now and the last row, then reloads.
 */
using CommonDataEnumTypes;
using GalvoTro.WPF.Core;
using GalvoTro.WPF.Core.Browsers;
using GalvoTro.WPF.Core.Commands;
using LogExplorer.Adapters;
using LogExplorer.Interfaces;
using LogExplorer.Managers;
using LogExplorer.Navigation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using System.Collections.ObjectModel;

namespace LogExplorer.Views
{
    internal class InstrumentViewModel : NotifierBase
    {
        #region Binding properties
        /// <summary>
        /// Start folder for the file dialog in ExecuteOpen, replaced by the folder of each file
        /// picked there.
        /// </summary>
        public string SupervisionFileDir { get; set; } = string.Empty;
        /// <summary>
        /// Source collection behind ChipsView, filled by GetChips. The Update* methods search it
        /// with LastOrDefault, so for a shared location the entry furthest down the list wins.
        /// </summary>
        private ObservableCollection<ChipAdapter> allChipsAdapters { get; }
        private ObservableCollection<FeatureAdapter> allFeaturesAdapters { get; }
        public long RowIndex
        {
            get => rowIndex;
            set
            {
                if (rowIndex == value)
                    return;

                rowIndex = value;
                Notify(nameof(RowIndex));
            }
        }

        public long RowCount
        {
            get => rowCount;
            set
            {
                if (rowCount == value)
                    return;

                rowCount = value;
                Notify(nameof(RowCount));
            }
        }

        public DateTime SelectedDate
        {
            // The date lives in supervisionManagement; this property only forwards it and raises a
            // change notice when the setter actually changes it.
            get => supervisionManagement.SelectedDate;
            set
            {
                if (supervisionManagement.SelectedDate == value)
                    return;

                supervisionManagement.SelectedDate = value;
                Notify(nameof(SelectedDate));
            }
        }

        public string SelectedTime
        {
            get => supervisionManagement.SelectedTime;
            set
            {
                if (supervisionManagement.SelectedTime == value) return;
                supervisionManagement.SelectedTime = value;
                Notify(nameof(SelectedTime));
            }
        }

        public string SearchText
        {
            get => searchText;
            set
            {
                if (searchText == value)
                    return;

                searchText = value;
                Notify(nameof(SearchText));
            }
        }

        /// <summary>
        /// Turning this on starts the one-second timer and turning it off stops it, so the flag and
        /// the timer state stay in step as long as the timer is only driven through this setter.
        /// </summary>
        public bool IsAutomaticRefresh
        {
            get => isAutomaticRefresh;
            set
            {
                if (isAutomaticRefresh == value)
                    return;

                isAutomaticRefresh = value;
                Notify(nameof(IsAutomaticRefresh));

                if (value)
                    DispatcherTimer.Start();
                else
                    DispatcherTimer.Stop();
            }
        }

        /// <summary>
        /// These lists are created once and later only have their elements overwritten. The UI
        /// learns of new values through the property notices raised in NotifyProperties, not
        /// through collection events.
        /// </summary>
        public List<Brush>? NctColors { get; set; }
        public List<string>? NctToolTips { get; set; }
        public List<Brush>? ChipColors { get; set; }

        public List<string>? ChipToolTips { get; set; }

        public List<Brush>? FeatureColors { get; set; }
        public List<string>? FeatureToolTips { get; set; }
        public ICollectionView ChipsView { get; }
        public ObservableCollection<string> ChipHistoryView { get; }

        /// <summary>
        /// Gates every command except Open through CanExecuteCommand, and also gates the timer's
        /// reload.
        /// </summary>
        public bool IsEnabled => databaseManagement.Opened;
        public TimeSpan? SearchTime { get; set; }
        #endregion
        #region Variables
        public readonly DispatcherTimer DispatcherTimer;
        /// <summary>
        /// Sizes of the NCT and chip lists. They must match the highest index used in
        /// UpdateNctColors/ToolTips (10) and UpdateChipColors/ToolTips (39) plus one.
        /// </summary>
        private const int NctLocationCount = 11;
        private const int ChipLocationCount = 40;

        private readonly IMainPanelNavigation mainPanelNavigation;
        private readonly ISupervisionManagement supervisionManagement;
        private readonly IDatabaseManagement databaseManagement;

        /// <summary>
        /// Base chip query; ExecuteSql appends the day filter and an ORDER BY on modification time
        /// and barcode.
        /// </summary>
        private string chipsSQL = "SELECT c.Barcode, c.ChipKindId, c.NctId, e.Name, c.JobSteps, c.ChipStateId, c.PartitionedFlag, c.AmplifiedFlag, c.ReleasedFlag, c.ChipChambersScanningStatus, c.OriginalLocationId, c.CurrentLocationId, c.NctLoaderLocation, c.ETA, c.Cancelled, c.DateTimeModification FROM ChipsHistory c\n              LEFT OUTER JOIN Jobs e ON e.Id = c.JobId";
        /// <summary>
        /// Selects MAX of the modification time, and ExecuteSql appends GROUP BY f.FeaturesId,
        /// giving one row per feature.
        /// </summary>
        private string featuresSQL = "SELECT f.FeaturesId, f.FeaturesStatusId, f.ErrorCode, f.ErrorMessage, MAX(f.DateTimeModification) from FeaturesHistory f";

        /// <summary>
        /// Search state: the lower-cased term last searched and the next index in allChipsAdapters
        /// to test. Together they let repeated searches step through successive matches.
        /// </summary>
        private string currentSearchText = string.Empty;
        private int currentSearchIndex;
        #endregion
        private long rowIndex;
        private long rowCount;
        private string searchText;
        private bool isAutomaticRefresh;

        #region Commands
        public IDelegateCommandLight OpenCommand { get; }
        public IDelegateCommandLight CloseCommand { get; }
        public IDelegateCommandLight SqlCommand { get; }
        public IDelegateCommandLight SearchCommand { get; }
        public IDelegateCommandLight GotoBackwardCommand { get; }
        public IDelegateCommandLight GotoPreviousCommand { get; }
        public IDelegateCommandLight GotoNextCommand { get; }
        public IDelegateCommandLight GotoForwardCommand { get; }
        #endregion

        public InstrumentViewModel(IMainPanelNavigation mainPanelNavigation, ISupervisionManagement supervisionManagement, IDatabaseManagement databaseManagement)
        {
            this.mainPanelNavigation = mainPanelNavigation;
            this.supervisionManagement = supervisionManagement;
            this.databaseManagement = databaseManagement;

            allChipsAdapters = new();
            allFeaturesAdapters = new();
            ChipHistoryView = new();
            // The default view sorts by NctId, then OriginalLocation descending, but ExecuteSearch
            // scans allChipsAdapters in source order. Matches are therefore visited in load order,
            // not display order.
            ChipsView = CollectionViewSource.GetDefaultView(allChipsAdapters);
            ChipsView.SortDescriptions.Add(new SortDescription("NctId", ListSortDirection.Ascending));
            ChipsView.SortDescriptions.Add(new SortDescription("OriginalLocation", ListSortDirection.Descending));

            // Ticks every second but only runs while IsAutomaticRefresh has started it.
            DispatcherTimer = new() { Interval = TimeSpan.FromSeconds(1) };
            DispatcherTimer.Tick += DispatcherTimer_Tick;

            // The lists must exist before any Update* call, because those methods assign by index
            // and never add.
            CreateNctColorsAndToolTips();
            CreateChipColorsAndToolTips();
            CreateFeatureColorsAndToolTips();

            // Open has no CanExecute delegate, so it stays available with no file open; every
            // other command follows IsEnabled.
            OpenCommand = new DelegateCommandLight(ExecuteOpen, null);
            CloseCommand = new DelegateCommandLight(ExecuteClose, CanExecuteCommand);
            SqlCommand = new DelegateCommandLight(ExecuteSql, CanExecuteCommand);
            SearchCommand = new DelegateCommandLight(ExecuteSearch, CanExecuteCommand);
            GotoBackwardCommand = new DelegateCommandLight(ExecuteGotoBackward, CanExecuteCommand);
            GotoPreviousCommand = new DelegateCommandLight(ExecuteGotoPrevious, CanExecuteCommand);
            GotoNextCommand = new DelegateCommandLight(ExecuteGotoNext, CanExecuteCommand);
            GotoForwardCommand = new DelegateCommandLight(ExecuteGotoForward, CanExecuteCommand);
        }

        private void CreateNctColorsAndToolTips()
        {
            NctColors = new();
            NctToolTips = new();

            for (var i = 0; i < NctLocationCount; i++)
            {
                NctColors.Add(new SolidColorBrush(Colors.White));
                NctToolTips.Add(string.Empty);
            }
        }

        private void CreateChipColorsAndToolTips()
        {
            ChipColors = new();
            ChipToolTips = new();

            for (var i = 0; i < ChipLocationCount; i++)
            {
                ChipColors.Add(new SolidColorBrush(Colors.White));
                ChipToolTips.Add(string.Empty);
            }
        }

        private void CreateFeatureColorsAndToolTips()
        {
            FeatureColors = new();
            FeatureToolTips = new();

            // One entry per Features value. UpdateFeatureColors and UpdateFeatureToolTips index
            // these lists by (int)featureType, so the enum values must run from 0 without gaps to
            // stay within range.
            foreach (var value in Enum.GetValues(typeof(Features)))
            {
                FeatureColors.Add(new SolidColorBrush(Colors.White));
                FeatureToolTips.Add(string.Empty);
            }
        }

        /// <summary>
        /// Closing first clears the old adapters, history, timer and row state before the new file
        /// is opened. No query runs here; data appears when SqlCommand or the timer calls
        /// ExecuteSql.
        /// </summary>
        public void OpenFile(FileInfo fileInfo)
        {
            ExecuteClose();
            databaseManagement.Open(fileInfo.FullName);
            UpdateTitle();

            SelectedDate = DateTime.Now;
            NotifyProperties();
        }

        private void ExecuteOpen()
        {
            // A null result means the dialog was cancelled, and nothing changes.
            var fileInfo = BrowserDialogManager.OpenFileBrowser("Supervision | *.db", "Choose a file", SupervisionFileDir);
            if (fileInfo == null) return;

            SupervisionFileDir = Path.GetDirectoryName(fileInfo.FullName);
            OpenFile(fileInfo);
        }

        private void ExecuteClose()
        {
            // Turning refresh off first stops the timer, so no tick reloads while the collections
            // are being cleared.
            IsAutomaticRefresh = false;
            allChipsAdapters.Clear();
            allFeaturesAdapters.Clear();
            ChipHistoryView.Clear();
            databaseManagement.Close();

            SelectedTime = string.Empty;
            RowIndex = 0;
            SearchText = string.Empty;

            // With the adapters now empty, every Update* call finds no match and resets each slot
            // to white with an empty tooltip.
            UpdateTitle();
            UpdateNctColors();
            UpdateNctToolTips();
            UpdateChipColors();
            UpdateChipToolTips();
            UpdateFeatureColors();
            UpdateFeatureToolTips();

            NotifyProperties();
        }

        private void ExecuteSql()
        {
            // One DataSet receives both the chip and the feature query results.
            var dataSet = new DataSet();

            var sql = chipsSQL;
            // Limits rows to the selected calendar day. Both bounds are built from SelectedDate as
            // yyyy-MM-dd text, the upper one with the last tick of that day, and both comparisons
            // are strict.
            sql += $" WHERE (c.DateTimeModification > '{SelectedDate:yyyy-MM-dd}') AND (c.DateTimeModification < '{SelectedDate:yyyy-MM-dd}T23:59:59.9999999')\n" +
                    "                       ORDER BY c.DateTimeModification, c.Barcode";

            databaseManagement.Fill(sql, dataSet);

            (long rowIndex, long rowCount, var dateTime) = supervisionManagement.GetChips(dataSet, allChipsAdapters, RowIndex, SearchTime);
            // SearchTime applies to one load only; clearing it means later reloads pass null and
            // go by RowIndex.
            SearchTime = null;
            RowIndex = rowIndex;
            RowCount = rowCount;
            // For example, a returned time of 14:05:09.5 becomes "14:05:09". With no time,
            // SelectedTime is empty.
            SelectedTime = dateTime == null ? string.Empty : dateTime.Value.TimeOfDay.ToString(@"hh\:mm\:ss");

            sql = featuresSQL;
            // Features are cut off at the chip row's time, so they show state as of that moment.
            // If SelectedTime is "14:05:09", the upper bound is the day followed by "T14:05:09";
            // with an empty time it is the day followed by "T" alone.
            sql += $" WHERE (f.DateTimeModification > '{SelectedDate:yyyy-MM-dd}') AND (f.DateTimeModification < '{SelectedDate:yyyy-MM-dd}T{SelectedTime?.Replace("'", "''")}') GROUP BY f.FeaturesId";

            databaseManagement.Fill(sql, dataSet);

            supervisionManagement.GetFeatures(dataSet, allFeaturesAdapters);
            // The history list belonged to a chip picked before this reload, so it is emptied.
            ChipHistoryView.Clear();

            UpdateNctColors();
            UpdateNctToolTips();
            UpdateChipColors();
            UpdateChipToolTips();
            UpdateFeatureColors();
            UpdateFeatureToolTips();
            NotifyProperties();
        }

        /// <summary>
        /// Case-insensitive substring search on Barcode that resumes after the last hit. With
        /// barcodes A1, B1, A2 and text "a", the first call selects A1 and sets the index to 1. The
        /// second call selects A2 and sets it to 3, which wraps to 0, so a third call selects A1
        /// again.
        /// </summary>
        private void ExecuteSearch()
        {
            if (string.IsNullOrEmpty(SearchText))
                return;

            if (currentSearchText != SearchText.ToLower())
            {
                currentSearchIndex = 0;
                currentSearchText = SearchText.ToLower();
            }

            // Clears the IsSelected highlight on every chip with a non-empty barcode and repaints
            // the chip colours before moving the selection.
            HighLight(string.Empty);

            for (var i = currentSearchIndex; i < allChipsAdapters.Count; i++)
            {
                currentSearchIndex = i + 1;

                var chipAdapter = FindBarcode(currentSearchText, allChipsAdapters[i]);
                if (chipAdapter != null)
                {
                    // The first item in the view with the same barcode becomes current, so with
                    // duplicate barcodes the earliest one is selected.
                    var resultItem = ChipsView.SourceCollection.OfType<ChipAdapter>().Where(c => c.Barcode == chipAdapter.Barcode).FirstOrDefault();
                    ChipsView.MoveCurrentTo(resultItem);
                    break;
                }
            }

            // Wrapping to 0 lets the next search start over from the top once the end is reached,
            // whether or not the last pass found anything.
            if (currentSearchIndex >= allChipsAdapters.Count)
                currentSearchIndex = 0;
        }

        /// <summary>
        /// Only this navigation reloads data. Previous, Next and Forward just change RowIndex and
        /// run no query themselves.
        /// </summary>
        private void ExecuteGotoBackward()
        {
            RowIndex = 0;
            ExecuteSql();
        }

        private void ExecuteGotoPrevious()
        {
            RowIndex--;
            if (RowIndex < 0)
                RowIndex = 0;
        }

        private void ExecuteGotoNext()
        {
            RowIndex++;
            // The upper bound is the row count itself, so RowIndex can reach RowCount but never
            // exceed it.
            if (RowIndex > rowCount)
                RowIndex = rowCount;
        }

        private void ExecuteGotoForward()
        {
            RowIndex = rowCount;
        }

        /// <summary>
        /// The caller passes text already lower-cased, and the barcode is lower-cased here, so the
        /// match ignores case.
        /// </summary>
        private static ChipAdapter? FindBarcode(string text, ChipAdapter chipAdapter)
        {
            return !chipAdapter.Barcode.ToLower().Contains(text) ? null : chipAdapter;
        }

        private bool CanExecuteCommand()
        {
            return IsEnabled;
        }

        /// <summary>
        /// Runs only with a file open. It moves the date and time to now and RowIndex to the last
        /// row before reloading, so the screen follows the newest data.
        /// </summary>
        private void DispatcherTimer_Tick(object? sender, EventArgs e)
        {
            if (IsEnabled)
            {
                SelectedDate = DateTime.Now;
                SelectedTime = SelectedDate.TimeOfDay.ToString(@"hh\:mm\:ss");
                ExecuteGotoForward();
                ExecuteSql();
            }
        }

        /// <summary>
        /// Each NCT slot is coloured by the last digit of the NctId of the last chip at that loader
        /// location. For example, NctId 23 gives 3 and LightSkyBlue. A negative NctId gives a
        /// negative remainder and stays white, as does a slot with no chip.
        /// </summary>
        private void UpdateNctColors()
        {
            void UpdateColor(int index, LoaderLocation location)
            {
                var brush = new SolidColorBrush(Colors.White);
                var last = allChipsAdapters.LastOrDefault(c => c.NctLocation == location);

                if (last != null)
                {
                    var nct = last.NctId % 10;
                    brush = nct switch
                    {
                        0 => new SolidColorBrush(Colors.LightCyan),
                        1 => new SolidColorBrush(Colors.PaleTurquoise),
                        2 => new SolidColorBrush(Colors.LightBlue),
                        3 => new SolidColorBrush(Colors.LightSkyBlue),
                        4 => new SolidColorBrush(Colors.DodgerBlue),
                        5 => new SolidColorBrush(Colors.MediumAquamarine),
                        6 => new SolidColorBrush(Colors.MediumTurquoise),
                        7 => new SolidColorBrush(Colors.LightSeaGreen),
                        8 => new SolidColorBrush(Colors.DarkSeaGreen),
                        9 => new SolidColorBrush(Colors.CadetBlue),
                        _ => brush
                    };
                }

                NctColors[index] = brush;
            }

            // Slots 0 to 7 are the loader slots 1 to 8; 8, 9 and 10 are the insert position, the
            // return position and the working area.
            UpdateColor(0, LoaderLocation.Slot1);
            UpdateColor(1, LoaderLocation.Slot2);
            UpdateColor(2, LoaderLocation.Slot3);
            UpdateColor(3, LoaderLocation.Slot4);
            UpdateColor(4, LoaderLocation.Slot5);
            UpdateColor(5, LoaderLocation.Slot6);
            UpdateColor(6, LoaderLocation.Slot7);
            UpdateColor(7, LoaderLocation.Slot8);
            UpdateColor(8, LoaderLocation.InsertPosition);
            UpdateColor(9, LoaderLocation.ReturnToUserPosition);
            UpdateColor(10, LoaderLocation.WorkingArea);
        }

        private void UpdateNctToolTips()
        {
            void UpdateToolTip(int index, LoaderLocation location)
            {
                var last = allChipsAdapters.LastOrDefault(c => c.NctLocation == location);
                // The tooltip is the NctId of the last chip at that location, or empty when there
                // is none.
                NctToolTips[index] = last == null ? string.Empty : last.NctId.ToString();
            }

            UpdateToolTip(0, LoaderLocation.Slot1);
            UpdateToolTip(1, LoaderLocation.Slot2);
            UpdateToolTip(2, LoaderLocation.Slot3);
            UpdateToolTip(3, LoaderLocation.Slot4);
            UpdateToolTip(4, LoaderLocation.Slot5);
            UpdateToolTip(5, LoaderLocation.Slot6);
            UpdateToolTip(6, LoaderLocation.Slot7);
            UpdateToolTip(7, LoaderLocation.Slot8);
            UpdateToolTip(8, LoaderLocation.InsertPosition);
            UpdateToolTip(9, LoaderLocation.ReturnToUserPosition);
            UpdateToolTip(10, LoaderLocation.WorkingArea);
        }

        private void UpdateChipColors()
        {
            void UpdateColor(int index, string location)
            {
                var chip = allChipsAdapters.LastOrDefault(c => c.Location == location);
                // Priority is selected (Tan) over cancelled (Red) over any other chip (RoyalBlue);
                // a location with no chip is white.
                var brush = chip == null ? new SolidColorBrush(Colors.White) : (chip.IsSelected ? new SolidColorBrush(Colors.Tan) : (chip.Cancelled ? new SolidColorBrush(Colors.Red) : new SolidColorBrush(Colors.RoyalBlue)));
                ChipColors[index] = brush;
            }

            // Indexes 0 to 39 fill every element of ChipColors, in step with UpdateChipToolTips,
            // which uses the same location strings in the same order.
            UpdateColor(0, "R_1");
            UpdateColor(1, "R_2");
            UpdateColor(2, "R_3");
            UpdateColor(3, "I_1");
            UpdateColor(4, "I_2");
            UpdateColor(5, "I_3");
            UpdateColor(6, "L1_1");
            UpdateColor(7, "L1_2");
            UpdateColor(8, "L1_3");
            UpdateColor(9, "L2_1");
            UpdateColor(10, "L2_2");
            UpdateColor(11, "L2_3");
            UpdateColor(12, "L3_1");
            UpdateColor(13, "L3_2");
            UpdateColor(14, "L3_3");
            UpdateColor(15, "L4_1");
            UpdateColor(16, "L4_2");
            UpdateColor(17, "L4_3");
            UpdateColor(18, "L5_1");
            UpdateColor(19, "L5_2");
            UpdateColor(20, "L5_3");
            UpdateColor(21, "L6_1");
            UpdateColor(22, "L6_2");
            UpdateColor(23, "L6_3");
            UpdateColor(24, "L7_1");
            UpdateColor(25, "L7_2");
            UpdateColor(26, "L7_3");
            UpdateColor(27, "L8_1");
            UpdateColor(28, "L8_2");
            UpdateColor(29, "L8_3");
            UpdateColor(30, "WA_1");
            UpdateColor(31, "WA_2");
            UpdateColor(32, "WA_3");
            UpdateColor(33, "TC1_1");
            UpdateColor(34, "TC1_2");
            UpdateColor(35, "TC1_3");
            UpdateColor(36, "TC2_1");
            UpdateColor(37, "TC2_2");
            UpdateColor(38, "TC2_3");
            UpdateColor(39, "O_1");
        }

        private void UpdateChipToolTips()
        {
            void UpdateToolTip(int index, string location)
            {
                var chip = allChipsAdapters.LastOrDefault(c => c.Location == location);
                // Text comes from ChipAdapter.ToolTip of the last chip at the location, or empty.
                var toolTip = chip == null ? string.Empty : chip.ToolTip();
                ChipToolTips[index] = toolTip;
            }

            UpdateToolTip(0, "R_1");
            UpdateToolTip(1, "R_2");
            UpdateToolTip(2, "R_3");
            UpdateToolTip(3, "I_1");
            UpdateToolTip(4, "I_2");
            UpdateToolTip(5, "I_3");
            UpdateToolTip(6, "L1_1");
            UpdateToolTip(7, "L1_2");
            UpdateToolTip(8, "L1_3");
            UpdateToolTip(9, "L2_1");
            UpdateToolTip(10, "L2_2");
            UpdateToolTip(11, "L2_3");
            UpdateToolTip(12, "L3_1");
            UpdateToolTip(13, "L3_2");
            UpdateToolTip(14, "L3_3");
            UpdateToolTip(15, "L4_1");
            UpdateToolTip(16, "L4_2");
            UpdateToolTip(17, "L4_3");
            UpdateToolTip(18, "L5_1");
            UpdateToolTip(19, "L5_2");
            UpdateToolTip(20, "L5_3");
            UpdateToolTip(21, "L6_1");
            UpdateToolTip(22, "L6_2");
            UpdateToolTip(23, "L6_3");
            UpdateToolTip(24, "L7_1");
            UpdateToolTip(25, "L7_2");
            UpdateToolTip(26, "L7_3");
            UpdateToolTip(27, "L8_1");
            UpdateToolTip(28, "L8_2");
            UpdateToolTip(29, "L8_3");
            UpdateToolTip(30, "WA_1");
            UpdateToolTip(31, "WA_2");
            UpdateToolTip(32, "WA_3");
            UpdateToolTip(33, "TC1_1");
            UpdateToolTip(34, "TC1_2");
            UpdateToolTip(35, "TC1_3");
            UpdateToolTip(36, "TC2_1");
            UpdateToolTip(37, "TC2_2");
            UpdateToolTip(38, "TC2_3");
            UpdateToolTip(39, "O_1");
        }

        private void UpdateFeatureColors()
        {
            void UpdateColor(Features featureType)
            {
                var feature = allFeaturesAdapters.FirstOrDefault(f => f.FeatureType == featureType);
                // Unlike the chip lookups, the first matching feature is used. Only status
                // Available gives green; any other status gives red, and a missing feature gives
                // white.
                var brush = feature == null ? new SolidColorBrush(Colors.White) : (feature.Status == CommonDataEnumTypes.FeatureStatus.Available ? new SolidColorBrush(Colors.Green) : new SolidColorBrush(Colors.Red));
                FeatureColors![(int)featureType] = brush;
            }

            foreach (var value in Enum.GetValues(typeof(Features)))
            {
                var featureType = (Features)value;

                UpdateColor(featureType);
            }
        }

        private void UpdateFeatureToolTips()
        {
            void UpdateToolTip(Features featureType)
            {
                var feature = allFeaturesAdapters.FirstOrDefault(f => f.FeatureType == featureType);
                var toolTip = feature == null ? string.Empty : feature.ToolTip();
                FeatureToolTips![(int)featureType] = toolTip;
            }

            foreach (var value in Enum.GetValues(typeof(Features)))
            {
                var featureType = (Features)value;

                UpdateToolTip(featureType);
            }
        }

        /// <summary>
        /// The match is exact and case-sensitive, so only chips with that barcode are marked
        /// selected and all others are cleared. Only chip colours are recomputed.
        /// </summary>
        internal void HighLight(string barcode)
        {
            foreach (var chipAdapter in allChipsAdapters)
                chipAdapter.IsSelected = chipAdapter.Barcode == barcode;

            UpdateChipColors();
            NotifyProperties();
        }

        internal void UpdateChipHistory(string barcode)
        {
            var dataSet = new DataSet();
            // Loads every history row of one barcode for the selected day. Single quotes in the
            // barcode are doubled before it is placed in the statement.
            string sql = $"SELECT c.DateTimeModification, e.Name, c.JobSteps, c.ChipStateId, c.PartitionedFlag, c.AmplifiedFlag, c.ReleasedFlag, c.ChipChambersScanningStatus, c.OriginalLocationId, c.CurrentLocationId, c.NctLoaderLocation, c.ETA, c.Cancelled FROM ChipsHistory c\n                         LEFT OUTER JOIN Jobs e ON e.Id = c.JobId \n                         WHERE (c.Barcode = '{barcode?.Replace("'", "''")}') AND \n                               (c.DateTimeModification > '{SelectedDate:yyyy-MM-dd}') AND \n                               (c.DateTimeModification < '{SelectedDate:yyyy-MM-dd}T23:59:59.9999999Z')";

            databaseManagement.Fill(sql, dataSet);
            supervisionManagement.GetChipHistory(dataSet, ChipHistoryView);

            NotifyProperties();
        }

        /// <summary>
        /// Raises a notice for each bound list and state property, and re-evaluates CanExecute.
        /// After an open or close, IsEnabled may have changed, and command buttons would otherwise
        /// keep their old state.
        /// </summary>
        internal void NotifyProperties()
        {
            Notify(nameof(IsEnabled));
            Notify(nameof(SelectedDate));
            Notify(nameof(SelectedTime));
            Notify(nameof(ChipHistoryView));
            Notify(nameof(NctColors));
            Notify(nameof(NctToolTips));
            Notify(nameof(ChipColors));
            Notify(nameof(ChipToolTips));
            Notify(nameof(FeatureColors));
            Notify(nameof(FeatureToolTips));
            CloseCommand.RaiseCanExecuteChanged();
            SqlCommand.RaiseCanExecuteChanged();
            SearchCommand.RaiseCanExecuteChanged();
            GotoBackwardCommand.RaiseCanExecuteChanged();
            GotoPreviousCommand.RaiseCanExecuteChanged();
            GotoNextCommand.RaiseCanExecuteChanged();
            GotoForwardCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// While subscribed, the title is rewritten at the end of each navigation so it keeps
        /// showing the open file. Unsubscribe removes the same handler.
        /// </summary>
        internal void Subscribe()
        {
            mainPanelNavigation.OnNavigationEnded += UpdateTitle;
        }

        internal void Unsubscribe()
        {
            mainPanelNavigation.OnNavigationEnded -= UpdateTitle;
        }

        internal void UpdateTitle()
        {
            // Shows "Instrument" with no file, or "Instrument - " followed by the file name.
            mainPanelNavigation.CommandName = databaseManagement.FileName == null ? "Instrument" : $"Instrument - {databaseManagement.FileName}";
        }
    }
}
