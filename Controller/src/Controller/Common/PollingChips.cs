/*
 * Builds the REST chip list from the business services and caches it briefly. GetChipsList
 * rebuilds through GetChips when no list exists yet or when more than 100 ms have passed since the
 * last build; otherwise it returns the cached list. The lock serializes callers, so each rebuild
 * runs only once. GetChips merges the chips on board with the NCT ejection list to set each chip's
 * unloading status. It fills per-chamber scan information from the chip's own chamber data, or
 * else from its chamber mask and scanning-program XML.
 */
namespace Controller.Common
{
    using Controller.SharedObjects;
    using CommonData.Managers.XMLParser;
    using CommonDataEnumTypes;
    using CommunicationPocos;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using ChipData = CommunicationRestApi.Chip;

    public interface IPollingChips
    {
        List<ChipData> GetChipsList();
    }

    public class PollingChips : IPollingChips
    {
        /// <summary>
        /// Maximum age of the cached list before the next call rebuilds it.
        /// </summary>
        private TimeSpan _timeMaxUpdate = TimeSpan.FromMilliseconds(100);
        private List<ChipData> _lastChipsList = null;
        /// <summary>
        /// Environment.TickCount at the last build; it is null until the first call, which forces a
        /// build.
        /// </summary>
        private int? _lastUpdate = null;
        private object _lock = new object();

        public List<ChipData> GetChipsList()
        {
            lock (_lock)
            {
                if (_lastUpdate == null)
                {
                    _lastChipsList = GetChips();
                    _lastUpdate = Environment.TickCount;
                }
                else if (TimeSpan.FromMilliseconds(Environment.TickCount - (int)_lastUpdate) > _timeMaxUpdate)
                {
                    // Elapsed time is the current TickCount minus the stored one, and unchecked
                    // int subtraction keeps it right across the counter's wraparound. For example,
                    // a build at 1000 and a call at 1150 give 150 ms, which is over 100, so the
                    // list is rebuilt.
                    _lastChipsList = GetChips();
                    _lastUpdate = Environment.TickCount;
                }

                // Every caller gets the same list instance until the next rebuild.
                return _lastChipsList;
            }
        }

        internal List<ChipData> GetChips()
        {
            try
            {
                List<ChipOnBoardPoco> respondata = MainServiceLibraries.BusinessServices.GetChipsOnBoard();
                List<ChipData> chipData = new List<ChipData>();
                var NctsToEject = MainServiceLibraries.BusinessServices.GetNctsToEject().ToList();

                foreach (var chip in respondata)
                {
                    // Requested, set below, overrides either value whenever the chip's NCT is in
                    // the ejection list.
                    var unloadingStatus = chip.IsNCTRetrievable ? CommunicationRestApi.UnloadingStatus.Possible : CommunicationRestApi.UnloadingStatus.NotPossible;

                    // Not retrivable when all chips of the NCT are waiting to eject.                    
                    if (NctsToEject != null && NctsToEject.Exists(n => n == chip.NctID))
                    {
                        unloadingStatus = CommunicationRestApi.UnloadingStatus.Requested;
                    }

                    // Set the mask for every chamber
                    // In case of scanned chips chambers come from scanning program
                    // When the chip is in any other status value come from scanned masks information
                    Dictionary<string, ChipData.ScanInformation> scanInformation = null;

                    // Chamber data already on the chip takes precedence. Channel ids are cast to
                    // int, and a null channel list stays null.
                    if (chip.Chambers != null && chip.Chambers.Count > 0)
                    {
                        scanInformation = new Dictionary<string, ChipData.ScanInformation>();
                        foreach (var key in chip.Chambers.Keys)
                        {
                            scanInformation[key] = new ChipData.ScanInformation();
                            scanInformation[key].scanFlags = chip.Chambers[key].Item1;
                            scanInformation[key].channels =
                                chip.Chambers[key].Item2 == null ? null : chip.Chambers[key].Item2.Select(l => (int)l).ToList();
                        }
                    }
                    else
                    {
                        Dictionary<string, Tuple<ChipFlags, List<FlashLedsID>>> masksInformation = new Dictionary<string, Tuple<ChipFlags, List<FlashLedsID>>>();
                        ScanningForm scanningProgram = null;
                        if (!string.IsNullOrEmpty(chip.ScanProgram))
                        {
                            ParserXML parser = new ParserXML();
                            parser.ParseXMLContentToScanningProgram(chip.ScanProgram);
                            scanningProgram = parser.ScanningProgram;
                        }
                        // Every chamber name of the chip's type starts with flag 0: RubyChamber
                        // for Ruby chips, S4NiOChamber for any other kind.
                        Dictionary<string, ChipFlags> result = CreateScanningStatusChambers(chip.Barcode, chip.Kind, 0);
                        // This replaces the poco's existing scanning status with the freshly built
                        // map.
                        chip.ChipChambersScanningStatus = result;
                        
                        foreach (var currentData in chip.ChipChambersScanningStatus)
                        {
                            var mask = CommonData.Extensions.ChambersMaskExtensions.ConvertRubyChamberToBinaryMask(currentData.Key);
                            // A chamber is kept only when all of its mask bits are in
                            // ChambersMaskToScan. With a mask of 4, a scan mask of 5 keeps the
                            // chamber and a scan mask of 1 drops it.
                            if ((chip.ChambersMaskToScan & mask) == mask)
                            {
                                // Each kept chamber gets the program's illumination ids in channel
                                // order, or null channels when there is no program or it has no
                                // channel list.
                                Tuple<ChipFlags, List<FlashLedsID>> chipData1 = new Tuple<ChipFlags, List<FlashLedsID>>(currentData.Value, 
                                    scanningProgram?.Channels == null ? null : new List<FlashLedsID>());                                
                                if (chipData1.Item2 != null)
                                    foreach (var channel in scanningProgram.Channels)
                                        chipData1.Item2.Add(channel.IlluminationID);                                
                                masksInformation[currentData.Key] = chipData1;
                            }
                        }
                        scanInformation = new Dictionary<string, ChipData.ScanInformation>();
                        foreach (var key in masksInformation.Keys)
                        {                                
                            scanInformation[key] = new ChipData.ScanInformation() { scanFlags = masksInformation[key].Item1};
                            scanInformation[key].channels = masksInformation[key].Item2 == null ? null :
                                    masksInformation[key].Item2.Select(c => (int)c).ToList();
                        }
                    }

                    // PositionOnNCT and ProgressionStatus must have values. A null one throws
                    // InvalidOperationException, which leaves GetChips and fails the whole list.
                    var chipAdd = new ChipData(chip.Barcode, chip.NctID, chip.PositionOnNCT.Value, chip.JobID,
                                                chip.ProgressionStatus.Value, chip.ETA, chip.ETD, chip.StitchingInfo, chip.PartitionedFlag, chip.AmplifiedFlag,
                                                chip.AmplificationProgress, chip.ReleasedFlag, scanInformation,
                                                unloadingStatus);
                    chipData.Add(chipAdd);
                }
                return chipData;
            }
            catch
            {
                throw;
            }
        }

        private Dictionary<string, ChipFlags> CreateScanningStatusChambers(string barcode, ChipType typeChip, ChipFlags flag)
        {
            var en = ChipType.Ruby == typeChip ? typeof(RubyChamber) : typeof(S4NiOChamber);
            // Keys are the enum member names, each mapped to the same flag.
            return Enum.GetNames(en).ToDictionary(t => t.ToString(), t => flag);
        }
    }

}
