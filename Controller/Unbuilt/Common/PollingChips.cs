/*
 * Keeps a cached list of the chips on board and rebuilds it from the business services at most
 * once per 100 ms, so frequent polling does not query the services on every call. GetChipsList
 * holds _lock while it checks the cache age and refreshes, so _lastChipsList and _lastUpdate
 * change together and only one thread rebuilds at a time. GetChips turns each chip-on-board record
 * into a Chip. Each chip gets an unloading status: ready or not ready from its own flag, or
 * ejecting when its NCT is in the eject list. Its chamber scan data is copied into a dictionary.
 */
using CommonData;
using CommunicationRestApi;

using Controller.SharedObjects;

using System.Collections.Generic;
using System.Linq;

namespace Controller.Common
{
    public interface IPollingChips
    {
        List<Chip> GetChipsList();
    }

    /// <summary>
    /// Class to polling chips lits. 
    /// </summary>
    public class PollingChips : IPollingChips
    {
        /// <summary>
        /// Refresh window of 100 ms. The comparison is strict: if the last fetch was stamped at
        /// tick 1000, calls at 1050 and at 1100 return the cached list, and a call at 1101 (101 ms)
        /// fetches again.
        /// </summary>
        System.TimeSpan _timeMaxUpdate = new System.TimeSpan(0, 0, 0, 0, 100);
        object _lock = new object();

        private List<Chip> _lastChipsList;

        /// <summary>
        /// Null means the list has never been fetched, so the first call always fetches, whatever
        /// the window.
        /// </summary>
        private int? _lastUpdate = null;

        public List<Chip> GetChipsList()
        {
            lock (_lock)
            {
                // Read before any fetch, but the stamp stored after a fetch is taken again once
                // GetChips returns, so the window counts from the end of the last fetch.
                var now = System.Environment.TickCount;

                if (_lastUpdate == null)
                {

                    _lastChipsList = GetChips();
                    _lastUpdate = System.Environment.TickCount;
                }
                else
                {
                    // Milliseconds since the last stamp, as the difference of two TickCount
                    // readings.
                    var duration = new System.TimeSpan(0, 0, 0, 0, now - _lastUpdate.Value);

                    if (duration > _timeMaxUpdate)
                    {
                        // If GetChips throws, neither field is assigned, so the old list stays
                        // cached with its old stamp and the next call tries again.
                        _lastChipsList = GetChips();
                        _lastUpdate = System.Environment.TickCount;
                    }
                }

                // Every caller inside the window gets the same list instance.
                return _lastChipsList;
            }
        }

        internal List<Chip> GetChips()
        {
            List<Chip> chips = new List<Chip>();

            try
            {
                var chipList = MainServiceLibraries.BusinessServices.GetChipsOnBoard();

                // NCT ids that are being ejected; the status of each chip is checked against
                // these.
                var nctIds = MainServiceLibraries.BusinessServices.GetNctsToEject().ToList();

                foreach (var chipOnBD in chipList)
                {
                    // Ejecting takes precedence: a chip whose NCT is in the eject list is reported
                    // as ejecting even when its retrievable flag would make it ready.
                    UnloadingStatus retrievable = chipOnBD.IsNCTRetrievable ? UnloadingStatus.eready : UnloadingStatus.enoReady;

                    if(nctIds != null && nctIds.Exists(n => n == chipOnBD.NctID))
                    {
                        retrievable = UnloadingStatus.eejecting;
                    }

                    // Stays null when the record has no chambers, so the Chip then carries no
                    // chamber data rather than an empty dictionary.
                    Dictionary<string, Chip.ScanInformation> channelCollection = null;

                    if (chipOnBD.Chambers != null)
                    {
                        channelCollection =
                            new Dictionary<string, Chip.ScanInformation>();

                        foreach (var chamberID in chipOnBD.Chambers.Keys)
                        {
                            channelCollection[chamberID] = new
                            Chip.ScanInformation();

                            channelCollection[chamberID].scanFlags=chipOnBD.Chambers[chamberID].Item1;

                            // Channel values are cast to int; a null channel list stays null
                            // instead of becoming empty.
                            channelCollection[chamberID].channels =
                                chipOnBD.Chambers[chamberID].Item2 == null ?
                                null :
                                chipOnBD.Chambers[chamberID].Item2.Select(l => (int)l).ToList();
                        }
                    }

                    // PositionOnNCT and ProgressionStatus are read with .Value, so a record
                    // missing either one throws InvalidOperationException and the whole list fails
                    // for that call.
                    var chip = new Chip(chipOnBD.Barcode, chipOnBD.NctID, chipOnBD.PositionOnNCT.Value, chipOnBD.JobID, chipOnBD.ProgressionStatus.Value,
                        chipOnBD.ETA, chipOnBD.ETD, chipOnBD.StitchingInfo, chipOnBD.PartitionedFlag, chipOnBD.AmplifiedFlag, chipOnBD.AmplificationProgress, chipOnBD.ReleasedFlag, channelCollection, retrievable);

                    chips.Add(chip);
                }

                return chips;
            }
            catch
            {
                throw;
            }

        }
    }
}
