/*
 * Keeps the in-memory bookings that decide which chip plate (nct) may use each shared robotic
 * resource: the two thermocyclers, the working tray, the loading move basket, the optical scanner
 * and the lift slots, plus a first-in-first-out list of ncts waiting to be ejected. The
 * single-resource Book methods return the current holder, and callers compare it with their own
 * id. The combined BookWorkingTrayAnd... methods take the resource lock first and the working-tray
 * lock inside it, and undo their first booking when another nct holds the tray. The rest wraps the
 * supervision data facade: it reads and updates chips and ncts, checks that moves are allowed, and
 * derives the next location or process step from chip state, job steps and enum order.
 * InitializeBooking rebuilds the tables from stored data after CleanUpBooking, and a stop-all
 * event from the instrument empties the eject list.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using Supervision.Management.ETA;
using DalFacade.Library.Interfaces;
using DalFacade.Library.Interfaces.SupervisionPoco;
using CommonException;
using FeaturesManagement;
using Robotic;
using Robotic.InputOutputSensors;
using CommonDataEnumTypes;
using GalvoTro.Communication.Grpc.Shared;


namespace Supervision.Management.Managers
{
    /// <summary>
    /// LocationManager retain the booking for robotic locations.
    /// Its method are all protected by locking : IsSomeThingBooking(), Booking()...
    /// </summary>
    internal class LocationManager : ILocationManager
    {
        /// <summary>
        /// Data facade used for every chip and nct read or write in this class.
        /// </summary>
        private IDalSupervisionFacade _supervisionFacade;
        /// <summary>
        /// Supplies thermocycler readiness, optical warm-up readiness and feature availability,
        /// each checked at the moment a booking is attempted.
        /// </summary>
        private IFeaturesManager _featuresManager;
        private IModuleReference _moduleReference;
        /// <summary>
        /// Gives the lift level count from the license, the insertion area sensors, the disabled
        /// thermocycler and the instrument state. Its StopAllRequested event is subscribed in the
        /// constructor.
        /// </summary>
        private IGlobalInstrument _globalInstrument;
        private IInputOutputSensors _inputOutputSensors;
        private readonly IEstimTimeManager _etaTaskPlanner;

        /// <summary>
        /// List.AsReadOnly returns a read-only view over the live list rather than a copy, so later
        /// adds and removes show through it. The lock covers only the creation of the view.
        /// </summary>
        public ReadOnlyCollection<long> NctToEject { get { lock (_lockNctToEject) { return _nctToEject.AsReadOnly(); } } }

        /// <summary>
        /// Maps each booked thermocycler to the nct id holding it; since the key is the
        /// thermocycler, each one has at most one holder. The dictionary object also serves as the
        /// lock in the thermocycler methods. C# locks are reentrant, so the nested calls made while
        /// holding it on the same thread do not block.
        /// </summary>
        internal readonly Dictionary<ThermoID, long> _thermocyclerBooking = new();
        /// <summary>
        /// Nct id booked for the optical chip scanner on the heat slider
        /// </summary>
        internal string? _bookOpticalModuleChipBarCode;
        /// <summary>
        /// Maps lift locations to the nct booked there. GetEmptySlot and InitializeBooking fill it,
        /// and ReleaseBookedSlot empties it one slot at a time. Its Count decides IsLoaderFull.
        /// </summary>
        internal readonly Dictionary<LoaderLocation, long> _loaderBooking = new();
        /// <summary>
        /// Nct id holding the working tray, or null when the tray is free. The tray booking methods
        /// write it under _lockNctOnWorkingTray.
        /// </summary>
        internal long? _nctOnWorkingTray;
        /// <summary>
        /// Nct Id that require a WorkingTray move from it's current loader location to its destination location
        /// </summary>
        /// <remarks>
        /// only 1 nct per time can be moved between loader and working tray
        /// When _nctNeedingLoadingMoveBasket is set, _nctOnWorkingTray should also be set
        /// </remarks> 
        internal long? _nctNeedingLoadingMoveBasket;
        /// <summary>
        /// Guards _nctOnWorkingTray. Each combined booking method takes it innermost, after its own
        /// resource lock. Keeping that same order in every method keeps two threads from each
        /// waiting on the lock the other holds.
        /// </summary>
        internal readonly object _lockNctOnWorkingTray = new();
        /// <summary>
        /// Lock thermocyclerBooking and _nctOnWorkingTray booking (not loader)
        /// </summary>
        internal readonly object _lockLidOpen = new();
        /// <summary>
        /// Lock optical booking
        /// </summary>
        internal readonly object _lockOptical = new();
        /// <summary>
        /// Lock working tray and loading basket 
        /// </summary>
        internal readonly object _lockLoading = new();

        /// <summary>
        /// List of nct to eject. Fifo. Eject next only when first finish.
        /// </summary>
        private List<long> _nctToEject = new();
        /// <summary>
        /// Guards _nctToEject in every list method and in the stop-all handler.
        /// </summary>
        private readonly object _lockNctToEject = new();

        /// <summary>
        /// Stores the collaborators and subscribes to the stop-all event, so from construction on,
        /// a stop-all request empties the eject list.
        /// </summary>
        public LocationManager(
            IDalSupervisionFacade supervisionFacade,
            IFeaturesManager featuresManager,
            IModuleReference moduleReference,
            IGlobalInstrument globalInstrument,
            IInputOutputSensors inputOutputSensors,
            IEstimTimeManager etaTaskPlanner)
        {
            _supervisionFacade = supervisionFacade;
            _featuresManager = featuresManager;
            _moduleReference = moduleReference;
            _globalInstrument = globalInstrument;
            _inputOutputSensors = inputOutputSensors;
            _etaTaskPlanner = etaTaskPlanner;

            _globalInstrument.StopAllRequested += OnInstrumentStopAllRequested;
        }

        /// <summary>
        /// Detaches the stop-all handler when the object is finalized.
        /// </summary>
        ~LocationManager()
        {
            _globalInstrument.StopAllRequested -= OnInstrumentStopAllRequested;
        }

        #region IBookingManager implementation

        #region Booking Blanket methods
        /// <summary>
        /// Resets every booking table and field to free without taking any lock, which suits
        /// startup paths such as InitializeBooking where no other thread books yet. The eject list
        /// is left as it is.
        /// </summary>
        public void CleanUpBooking()
        {
            Trace.TraceInformation($"CleanUpBooking - Done");
            _thermocyclerBooking.Clear();
            _loaderBooking.Clear();
            _bookOpticalModuleChipBarCode = null;
            _nctNeedingLoadingMoveBasket = null;
            _nctOnWorkingTray = null;
        }

        #endregion

        #region Predicate methods

        /// <summary>
        /// True when the insertion area reports a plate inserted, or a plate there with its flap
        /// outside; either reading is enough.
        /// </summary>
        public bool IsNctInInsertPosition()
        {
            return _globalInstrument.Loading.InsertionArea.IsNctInserted() || _globalInstrument.Loading.InsertionArea.IsNctInInsertionAreaWithFlapOutside();
        }

        /// <summary>
        /// The lift counts as full once the number of booked loader entries reaches
        /// LevelsInLiftCount. With 8 levels, 8 bookings give true and 7 give false.
        /// </summary>
        public bool IsLoaderFull()
        {
            return _loaderBooking.Count() >= _globalInstrument.License.LevelsInLiftCount - 1 + 1;
        }
        /// <summary>
        /// Note : do not book anything (thermocycler, working tray...) but still is free for cover other requested features (for example BioPathogen...)
        /// </summary>
        public bool IsAtLeastOneThermocyclersAvailable()
        {
            // Checks TC1 first, then TC2. A thermocycler counts only when it is both unbooked and
            // reported ready. Nothing is booked here, so the answer can be stale by the time a
            // caller books.
            lock (_thermocyclerBooking)
            {
                if (!_thermocyclerBooking.ContainsKey(ThermoID.TC1) && _featuresManager.IsThermocyclerReady(ThermoID.TC1))
                {
                    return true;
                }
                else if (!_thermocyclerBooking.ContainsKey(ThermoID.TC2) && _featuresManager.IsThermocyclerReady(ThermoID.TC2))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when at least one of the two lid features is available; it says nothing about
        /// whether a lid is closed.
        /// </summary>
        public bool IsAtLeastOneLidFeatureAvailable()
        {
            return _featuresManager.FeatureIsAvailable(Features.LidTC1)
                || _featuresManager.FeatureIsAvailable(Features.LidTC2);
        }

        /// <summary>
        /// Return true if all Lids are closed.
        /// Else return false.
        /// The lid of the disabled thermocycler is not controlled.
        /// </summary>
        public bool AreBothLidClosed()
        {
            // The sensors are re-read first so the two properties below hold fresh values. A
            // disabled thermocycler's lid counts as closed, so with TC2 disabled only lid 1
            // decides the result.
            _inputOutputSensors.ReadLidSensors();
            // Lid1 close
            var result = (_inputOutputSensors.ClosedLid1Sensor == LidStatus.Closed || _globalInstrument.GetCurrentDisabledThermocycler() == ThermoID.TC1);
            // Lid2 close
            result &= (_inputOutputSensors.ClosedLid2Sensor == LidStatus.Closed || _globalInstrument.GetCurrentDisabledThermocycler() == ThermoID.TC2);

            return result;
        }
        #endregion 

        #region Thermocycler
        public ThermoID? GetBookedThermocyclerByNct(long nctId)
        {
            // Scans the values because the dictionary is keyed by thermocycler. The first matching
            // entry wins, and no match gives null.
            lock (_thermocyclerBooking)
            {
                // Search if already booked
                var matchingList = _thermocyclerBooking.Where(n => n.Value == nctId);
                if (matchingList.Any())
                {
                    var value = matchingList.First();
                    return value.Key;
                }
            }

            return null;
        }

        /// <summary>
        /// Book the first ready thermocycler, or return an existing one, for nct with id = nctId. Could return null if no thermocycler available.
        /// </summary>
        public ThermoID? BookThermocycler(long nctId)
        {
            // An existing booking for this nct is returned as is, so calling twice gives the same
            // thermocycler instead of taking a second one.
            lock (_thermocyclerBooking)
            {
                // Search if already booked
                var bookedThermocycler = GetBookedThermocyclerByNct(nctId);

                if (bookedThermocycler != null)
                {
                    return bookedThermocycler;
                }

                // Not yet booked
                List<ThermoID> thermoIds = new();

                // Put last launched one at end.
                if (_moduleReference.GlobalInstrument.LastThermocyclerLaunched == ThermoID.TC1)
                {
                    // TC1 was launched last, so TC2 is tried first: with both free and ready, the
                    // nct gets TC2.
                    thermoIds.Add(ThermoID.TC2);
                    thermoIds.Add(ThermoID.TC1);
                }
                else
                {
                    // TC1 goes first whenever the last launched thermocycler is not TC1.
                    thermoIds.Add(ThermoID.TC1);
                    thermoIds.Add(ThermoID.TC2);
                }

                // Check for a free one                
                foreach (ThermoID thermoId in thermoIds)
                {
                    // A thermocycler is taken only if no nct holds it and the features manager
                    // reports it ready. If neither passes, the null return tells the caller
                    // nothing was booked.
                    if (!_thermocyclerBooking.ContainsKey(thermoId) && _featuresManager.IsThermocyclerReady(thermoId))
                    {
                        // Book it
                        _thermocyclerBooking.Add(thermoId, nctId);
                        return thermoId;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Removing a thermocycler that is not booked does nothing, because Dictionary.Remove then
        /// just returns false.
        /// </summary>
        public void UnbookThermocycler(ThermoID thermo)
        {
            lock (_thermocyclerBooking)
            {
                _thermocyclerBooking.Remove(thermo);
            }
        }
        #endregion

        #region WorkingTray
        /// <summary>
        /// Get the booked nctId for the working tray
        /// </summary>
        /// <returns></returns>
        public long? GetBookedWorkingTray()
        {
            // Reads the field without the tray lock, so the value may change right after it is
            // returned.
            return _nctOnWorkingTray;
        }

        /// <summary>
        /// Book the working tray if free for the nct with id nctId and return nctId. Or return the nct already booked if not the same. Or null if working tray not free.
        /// </summary>
        public long? BookWorkingTray(long nctId)
        {
            // Books only when the tray is free, then returns whoever holds it. With the tray held
            // by 7, a call for 9 returns 7 and books nothing, while a call for 7 returns 7 again.
            // Callers compare the result with their own id to learn whether they own the tray.
            lock (_lockNctOnWorkingTray)
            {
                // Search if already booked
                var booked = _nctOnWorkingTray;
                if (booked == null)
                {
                    // Available -> Book it
                    _nctOnWorkingTray = nctId;
                }

                booked = _nctOnWorkingTray;
                // return the booked nct (by copy the peroperty _nctOnWorkingTray can be modified by another thread)
                return booked;
            }
        }

        public void UnbookWorkingTray(long nctId)
        {
            // Release is strict: an empty tray, or a tray held by another nct, raises a
            // ManagedException instead of being ignored, so a mismatch in the caller's bookkeeping
            // shows up at once.
            lock (_lockNctOnWorkingTray)
            {
                var booked = _nctOnWorkingTray;
                if (booked == null)
                {
                    throw new ManagedException($"WorkingTray not booked (unbook for ChipPlateId={nctId})");
                }
                else
                {
                    if (nctId == _nctOnWorkingTray)
                    {
                        _nctOnWorkingTray = null;
                    }
                    else
                    {
                        throw new ManagedException($"WorkingTray booked for ChipPlateId={_nctOnWorkingTray} not for ChipPlateId={nctId}");
                    }
                }

            }
        }

        /// <summary>
        /// Nct Id that require a WorkingTray move from it's current loader location to its destination location
        /// </summary>
        public long? GetBookedLoadingMoveBasket()
        {
            // Read without _lockLoading, like GetBookedWorkingTray.
            return _nctNeedingLoadingMoveBasket;
        }

        /// <summary>
        /// When _nctNeedingLoadingMoveBasket is set, _nctOnWorkingTray should also be set
        /// </summary>
        public long? BookLoadingMoveBasket(long nctId)
        {
            // Same rule as BookWorkingTray: the first caller wins, and every caller gets the
            // holder's id back to compare with its own.
            lock (_lockLoading)
            {
                var booked = _nctNeedingLoadingMoveBasket;
                if (booked == null)
                {
                    _nctNeedingLoadingMoveBasket = nctId;
                }
                booked = _nctNeedingLoadingMoveBasket;
                return booked;
            }
        }

        public void UnbookLoadingMoveBasket()
        {
            // Clears the basket booking whoever holds it; unlike UnbookWorkingTray, no id is
            // checked.
            lock (_lockLoading)
            {
                _nctNeedingLoadingMoveBasket = null;
            }
        }
        #endregion

        /// <summary>
        /// Book the thermocycler for the nct with id nctId and book also the working tray for the same nct if free.
        /// </summary>
        /// <param name="nctId">Id of the nct</param>
        /// <param name="thermocycler">Thermocycler that was used (null if no thermocycler available)</param>
        public bool BookWorkingTrayAndThermocycle(long nctId, out ThermoID? thermocycler)
        {
            // Thermocycler booking
            thermocycler = null;

            // The thermocycler lock is taken before the tray lock. The thermocycler this nct held
            // before the call is recorded so that, on failure, only a thermocycler booked by this
            // very call is released.
            lock (_thermocyclerBooking)
            {
                // Tray Booking
                lock (_lockNctOnWorkingTray)
                {
                    ThermoID? heldBefore = GetBookedThermocyclerByNct(nctId);
                    thermocycler = BookThermocycler(nctId);

                    // When no thermocycler is free and ready, nothing was booked: the tray is left
                    // untouched and the final return false is reached.
                    if (thermocycler != null)
                    {
                        var book = BookWorkingTray(nctId);

                        // If the tray is held by another nct, the thermocycler just booked is
                        // released, so a failed call leaves no half booking. A thermocycler this
                        // nct already held before the call stays booked.
                        if (book != null && book == nctId)
                        {
                            return true;
                        }
                        else
                        {
                            if (heldBefore == null)
                                UnbookThermocycler(thermocycler.Value);

                            return false;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Book the Loading Basket for the nct with id nctId and book also the working tray for the same nct if free.
        /// </summary>
        /// <param name="nctId">Id of the nct</param>
        public bool BookWorkingTrayAndLoadingBasket(long nctId)
        {
            // The basket is booked first under _lockLoading, then the tray inside
            // _lockNctOnWorkingTray. If another nct holds the tray, the basket is cleared again so
            // no half booking remains.
            lock (_lockLoading)
            {
                lock (_lockNctOnWorkingTray)
                {
                    var loadingMoveBasket = BookLoadingMoveBasket(nctId);

                    // When another nct holds the basket, its id comes back, this test fails, and
                    // false is returned with nothing changed.
                    if (loadingMoveBasket != null && loadingMoveBasket == nctId)
                    {
                        var book = BookWorkingTray(nctId);

                        if (book != null && book == nctId)
                        {
                            return true;
                        }
                        else
                        {
                            // This clears the basket even when nctId already held it before the
                            // call.
                            UnbookLoadingMoveBasket();

                            return false;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Book the optical for the chip with bar code chipBarCode.
        /// </summary>
        public bool BookOptical(string chipBarCode)
        {
            // Booking the optical needs both a free slot and a warmed-up scanner. One barcode
            // holds it at a time, and any other caller gets false until UnbookOptical.
            lock (_lockOptical)
            {
                // Optical booking
                if (_bookOpticalModuleChipBarCode != null)
                {
                    return false;
                }
                else
                {
                    if (_featuresManager.IsOpticalWarmupReadyForScanning())
                    {
                        _bookOpticalModuleChipBarCode = chipBarCode;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Unbook the optical.
        /// </summary>
        public void UnbookOptical()
        {
            // Clears the booked barcode. IsOpticalAvailable calls it while already holding
            // _lockOptical, so its trial booking and release happen together.
            _bookOpticalModuleChipBarCode = null;
        }

        public bool IsOpticalAvailable()
        {
            // Availability is tested by a trial booking that is released at once inside the same
            // lock, so no other thread sees the placeholder barcode.
            string chipBarCodeToScan = "";

            lock (_lockOptical)
            {
                if (BookOptical(chipBarCodeToScan))
                {
                    UnbookOptical();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Book the Optical and the WorkingTray for the nct with this id (nctId).
        /// </summary>
        public bool BookWorkingTrayAndOptical(long nctId, string chipBarCodeToScan)
        {
            // Optical booking
            lock (_lockOptical)
            {
                // Tray Booking
                lock (_lockNctOnWorkingTray)
                {
                    // The trial booking in IsOpticalAvailable makes the same checks as
                    // BookOptical, and both run under the locks held here, so the result cannot
                    // change between them.
                    var isAvailable = IsOpticalAvailable();
                    var opticalSuccessfullyBooked = false;
                    if (isAvailable)
                    {
                        opticalSuccessfullyBooked = BookOptical(chipBarCodeToScan);
                    }

                    if (opticalSuccessfullyBooked)
                    {
                        var book = BookWorkingTray(nctId);

                        // When another nct holds the tray, the optical booking is undone, leaving
                        // the scanner free for the next caller.
                        if (book != null && book == nctId)
                        {
                            return true;
                        }
                        else
                        {
                            if (opticalSuccessfullyBooked)
                            {
                                UnbookOptical();
                            }
                            return false;
                        }
                    }
                }
            }
            return false;
        }
        #endregion

        #region LoaderManager implementation
        /// <summary>
        /// Search in loader locations equal to booking
        /// </summary>
        public LoaderLocation GetNextNctLocation(INctDal nctDal)
        {
            // A plate already at the return position stays there. A plate at the insert position
            // gets a newly booked lift slot, or ReturnToUserPosition when the lift is full,
            // because this path asks GetEmptySlot not to throw.
            if (nctDal.LoaderLocationId == LoaderLocation.ReturnToUserPosition) return LoaderLocation.ReturnToUserPosition;
            if (nctDal.LoaderLocationId == LoaderLocation.InsertPosition) return GetEmptySlot(nctDal.Id, false);
            // Any other plate must already have a loader booking; First throws
            // InvalidOperationException when none exists.
            var keyValue = _loaderBooking.First(location => location.Value == nctDal.Id);
            // A plate booked at the working area stays there while at least one of its chips has
            // job steps. Otherwise it gets a newly booked lift slot, and a full lift throws
            // ArgumentOutOfRangeException.
            if (_supervisionFacade.GetChipsByNct(nctDal.Id).Any(chip => chip.JobSteps > 0) && keyValue.Key == LoaderLocation.WorkingArea) return LoaderLocation.WorkingArea;
            return GetEmptySlot(nctDal.Id, true);
        }

        public RoboticLocation GetNextLocation(IChipDal chipDal)
        {
            // The chip is reloaded by barcode, so the decision uses the stored location and state
            // rather than the copy the caller passed in.
            chipDal = GetChip(chipDal.BarCode);
            // Chips in the lift, out of the machine or still in their plate positions get no next
            // location from this method.
            if (chipDal.CurrentLocation == RoboticLocation.Loader
                || chipDal.CurrentLocation == RoboticLocation.OutOfTheMachine
                || chipDal.CurrentLocation == RoboticLocation.NCT_1
                || chipDal.CurrentLocation == RoboticLocation.NCT_2
                || chipDal.CurrentLocation == RoboticLocation.NCT_3)
            {
                throw new ManagedException("No next location for chip " + chipDal.BarCode);
            }
            // Chip is in the working tray : next location is the booked thermocycler
            if (chipDal.CurrentLocation == RoboticLocation.WorkingTray_1
                || chipDal.CurrentLocation == RoboticLocation.WorkingTray_2
                || chipDal.CurrentLocation == RoboticLocation.WorkingTray_3)
            {
                // Only a chip waiting for thermocycling moves from the tray. It goes to the same
                // position number in the thermocycler booked for its nct: WorkingTray_2 with TC2
                // booked gives TC2_2. A tray chip in any other state falls through to the final
                // exception.
                if (chipDal.State == ChipState.WaitForThermocycling)
                {
                    var thermo = GetBookedThermocyclerByNct(chipDal.NctId!.Value);
                    if (thermo != null)
                    {
                        switch (thermo.Value)
                        {
                            // if booked TC1
                            case ThermoID.TC1:
                                return chipDal.CurrentLocation switch
                                {
                                    RoboticLocation.WorkingTray_1 => RoboticLocation.TC1_1,
                                    RoboticLocation.WorkingTray_2 => RoboticLocation.TC1_2,
                                    RoboticLocation.WorkingTray_3 => RoboticLocation.TC1_3,
                                };
                            // if booked TC2
                            case ThermoID.TC2:
                                return chipDal.CurrentLocation switch
                                {
                                    RoboticLocation.WorkingTray_1 => RoboticLocation.TC2_1,
                                    RoboticLocation.WorkingTray_2 => RoboticLocation.TC2_2,
                                    RoboticLocation.WorkingTray_3 => RoboticLocation.TC2_3,
                                };
                        }
                    }
                    // Reached when the chip's nct has no thermocycler booking.
                    throw new ManagedException($"None thermocycler booked for Chip:{chipDal.BarCode} nct:{chipDal.NctId}");
                }
            }
            if (chipDal.CurrentLocation == RoboticLocation.TC1_1
                || chipDal.CurrentLocation == RoboticLocation.TC1_2
                || chipDal.CurrentLocation == RoboticLocation.TC1_3
                || chipDal.CurrentLocation == RoboticLocation.TC2_1
                || chipDal.CurrentLocation == RoboticLocation.TC2_2
                || chipDal.CurrentLocation == RoboticLocation.TC2_3)
            {
                // Chip is in the thermocycler : next location is the working tray location of its original location in the nct
                return ConvertNctOriginalChipLocationToWorkingTrayLocation(chipDal.OriginalLocation!.Value);
            }

            throw new ManagedException("Not found next location for chip " + chipDal.BarCode);
        }

        /// <summary>
        /// Returns the first empty loader slot, or null if none
        /// </summary>
        public LoaderLocation? GetFirstEmptySlot()
        {
            // The count check runs first, so a full lift returns null without scanning the slots.
            if (IsLoaderFull()) return null;
            // The candidates are the loader enum values not above LevelsInLiftCount, taken from
            // the highest down, so the highest-valued free slot is returned.
            foreach (LoaderLocation location in ((LoaderLocation[])Enum.GetValues(typeof(LoaderLocation))).OrderByDescending(x => x).Where<LoaderLocation>(x => x <= (LoaderLocation)_globalInstrument.License.LevelsInLiftCount))
            {
                // The working area, insert, return and out-of-machine values are never handed out
                // as slots, even when they pass the range filter. A slot already in _loaderBooking
                // is skipped.
                if (location != LoaderLocation.ReturnToUserPosition && location != LoaderLocation.WorkingArea && location != LoaderLocation.InsertPosition && location != LoaderLocation.OutOfTheMachine && !_loaderBooking.ContainsKey(location))
                {
                    return location;
                }
            }
            return null;
        }

        public void ReleaseBookedSlot(LoaderLocation? slot)
        {
            if (slot is null) return;
            // Only Slot1 to Slot8 can be released here. A null slot, any other location such as
            // the working area, or a slot with no booking is ignored.
            if ((int)slot.Value < (int)LoaderLocation.Slot1 || (int)slot.Value > (int)LoaderLocation.Slot8) return;
            lock (_loaderBooking) if (_loaderBooking.ContainsKey(slot.Value)) _loaderBooking.Remove(slot.Value);
        }

        /// <summary>
        /// Books the first free slot for nctId both in memory and in the facade, under the
        /// _loaderBooking lock so two plates cannot take the same slot. When no slot is free it
        /// throws ArgumentOutOfRangeException, or, with throwArgumentException false, returns
        /// ReturnToUserPosition without booking anything.
        /// </summary>
        private LoaderLocation GetEmptySlot(long nctId, bool throwArgumentException)
        {
            LoaderLocation foundSlot;
            lock (_loaderBooking)
            {
                if (GetFirstEmptySlot() is LoaderLocation slot)
                {
                    _loaderBooking.Add(slot, nctId);
                    _supervisionFacade.SetNctLiftSlot(nctId, slot);
                    foundSlot = slot;
                }
                else
                {
                    if (throwArgumentException) throw new ArgumentOutOfRangeException("No free slot");
                    foundSlot = LoaderLocation.ReturnToUserPosition;
                }
            }
            return foundSlot;
        }
        #endregion

        #region Query SupervisionFacade methods
        public bool IsAnotherNCTPresentInInsertionReturnArea(long nctId)
        {
            // Only the first loaded plate found at the insert or return position is checked. The
            // result is false when there is none or when that plate is nctId itself, and true when
            // it is a different plate.
            INctDal? nct = _supervisionFacade.GetNctLoaded().Find(n => n.LoaderLocationId == LoaderLocation.InsertPosition || n.LoaderLocationId == LoaderLocation.ReturnToUserPosition);
            if (nct == null)
            {
                //no nct in insert or return areas
                return false;
            }
            if (nct.Id == nctId)
            {
                //this nct is in insert or return area
                return false;
            }
            return true;
        }

        public long? GetNctInInsertionLocation()
        {
            //take last as supervision doesn't verify if only one nct in insert location
            return _supervisionFacade.GetNctLoaded().LastOrDefault(n => n.LoaderLocationId == LoaderLocation.InsertPosition)?.Id;
        }

        public long? GetNctInReturnLocation()
        {
            //take last as supervision doesn't verify if only one nct in return location
            return _supervisionFacade.GetNctLoaded().LastOrDefault(n => n.LoaderLocationId == LoaderLocation.ReturnToUserPosition)?.Id;
        }

        /// <summary>
        /// Returns the first location booked for nctId in the loader table; a plate with no entry
        /// raises ManagedException.
        /// </summary>
        public LoaderLocation GetNctStageLoader(long nctId)
        {
            // The key is read as nullable, so a miss gives null and throws.
            if (_loaderBooking.Where(n => n.Value == nctId).Select(n => (LoaderLocation?)n.Key).FirstOrDefault() is not
                    LoaderLocation LoaderLocationId) throw new ManagedException($"No slot booked for ChipPlateId={nctId}");
            return LoaderLocationId;
        }

        public INctDal GetNct(long nctId)
        {
            return _supervisionFacade.GetNct(nctId);
        }

        public INctDal? GetNct(LoaderLocation loaderLocation)
        {
            return _supervisionFacade.GetNct(loaderLocation);
        }

        /// <summary>
        /// Lists loaded plates except those at the insert or return positions.
        /// </summary>
        public List<INctDal> GetNctLoaded()
        {
            return _supervisionFacade.GetNctLoaded().Where(n => n.LoaderLocationId != LoaderLocation.InsertPosition
                                                                && n.LoaderLocationId != LoaderLocation.ReturnToUserPosition).ToList();
        }

        public List<INctDal> GetNctLoadedByJob(string jobId)
        {
            return _supervisionFacade.GetNctLoadedByJob(jobId);
        }

        public bool NctBelongToJob(long nctId, string jobId)
        {
            return _supervisionFacade.NctBelongToJob(nctId, jobId);
        }

        /// <summary>
        /// Asks the facade to throw on a missing chip, then turns the one error code it checks for
        /// into a null result. Any other ManagedException is rethrown, so callers must expect both
        /// null and exceptions.
        /// </summary>
        public IChipDal? GetChip(string barCode)
        {
            try
            {
                return _supervisionFacade.GetChipsByBarcode(barCode, true);
            }
            catch (ManagedException ex)
            {
                if (ex.ErrorCode == 0xA0000802u)
                {
                    return null;
                }
                else
                {
                    throw ex;
                }
            }
        }

        public List<IChipDal> GetChipsByNct(long nctId)
        {
            return _supervisionFacade.GetChipsByNct(nctId);
        }

        public List<IChipDal> GetChipsByJob(string jobId)
        {
            return _supervisionFacade.GetChipsByJob(jobId);
        }

        public List<IChipDal> GetChipsByJobAndNct(string jobId, long nctId)
        {
            return _supervisionFacade.GetChipsByJobAndNct(jobId, nctId);
        }

        /// <summary>
        /// Each program comes back as an empty string when missing, and all four stay empty when
        /// the chip lookup returns null. The amplification and scan programs come from the chip,
        /// and the partition and release programs from its plate.
        /// </summary>
        public (string partProg, string ampProg, string relProg, string scanProg) GetChipPrograms(string barCode, bool throwIfError = true)
        {
            string partProg = string.Empty;
            string ampProg = string.Empty;
            string relProg = string.Empty;
            string scanProg = string.Empty;
            IDalSupervisionFacade dalSupervisionFacade = _supervisionFacade;
            IChipDal chip = dalSupervisionFacade.GetChipsByBarcode(barCode, throwIfError);
            if (chip is not null)
            {
                ampProg = chip.AmplificationProgram == null ? "" : chip.AmplificationProgram;
                scanProg = chip.ScanProgram == null ? "" : chip.ScanProgram;
                // Assumes that a chip found here has its NctId set.
                INctDal nct = _supervisionFacade.GetNct((long)chip.NctId!);
                if (nct is not null)
                {
                    partProg = nct.PartitionProgram == null ? "" : nct.PartitionProgram;
                    relProg = nct.ReleaseProgram == null ? "" : nct.ReleaseProgram;
                }
            }

            return (partProg, ampProg, relProg, scanProg);
        }

        /// <summary>
        /// Convert nct original chip location (InTray left, InTray middle, InTray right) to working tray value
        /// </summary>
        public RoboticLocation ConvertNctOriginalChipLocationToWorkingTrayLocation(RoboticLocation originalLocation)
        {
            // Maps the three plate positions to the tray positions with the same number. Anything
            // else, including a thermocycler position, raises ManagedException.
            switch (originalLocation)
            {
                case RoboticLocation.NCT_1: return RoboticLocation.WorkingTray_1;
                case RoboticLocation.NCT_2: return RoboticLocation.WorkingTray_2;
                case RoboticLocation.NCT_3: return RoboticLocation.WorkingTray_3;
            }
            throw new ManagedException("Original location not correct !");
        }

        public List<IChipDal> GetChipsByThermocycler(ThermoID thermocyclerId)
        {
            return _supervisionFacade.GetChipsByThermocycler(thermocyclerId);
        }

        public List<IChipDal> GetChipsByWorkingArea()
        {
            return _supervisionFacade.GetChipsByWorkingArea();
        }
        #endregion

        #region Update SupervisionFacade methods
        public void CreateChips(List<string> chips, long idNct)
        {
            // Exactly three entries are required, one per plate position. A null or empty entry is
            // skipped, so a plate may get fewer than three chips.
            if (chips.Count != 3)
            {
                throw new ManagedException($"Exactly 3 bar codes are expected. {chips.Count} received");
            }

            for (int i = 0; i < chips.Count; i++)
            {
                if (!string.IsNullOrEmpty(chips[i]))
                {
                    // Index 0 goes to NCT_1, index 1 to NCT_2, and index 2 to NCT_3.
                    RoboticLocation chipCurrentLocation = i switch
                    {
                        1 => RoboticLocation.NCT_2,
                        0 => RoboticLocation.NCT_1,
                        _ => RoboticLocation.NCT_3
                    };

                    // A new chip starts with no job, the default chip type, all three step flags
                    // NotDone, and the Loader location alongside its plate position.
                    ChipDal chip = new ChipDal(
                        chips[i],
                        null,
                        default(ChipType),
                        idNct,
                        null,
                        null,
                        null,
                        null,
                        ChipState.NoJobDefined,
                        RoboticLocation.Loader,
                        chipCurrentLocation,
                        null,
                        null,
                        null,
                        ChipFlags.NotDone,
                        ChipFlags.NotDone,
                        ChipFlags.NotDone,
                        null,
                        false);

                    _supervisionFacade.CreateChipDal(chip);
                }
            }
        }
        public void UpdateChipStatus(string barCode, ChipState status, bool cancelled = false)
        {
            // Failed is final, so later updates to a failed chip are ignored. A move to a lower
            // state throws, since the check relies on ChipState values growing with progress.
            IChipDal chip = GetChip(barCode);
            if (chip.State == ChipState.Failed) return;
            if (chip.State > status) throw new ManagedException($"{nameof(UpdateChipStatus)} Barcode={chip.BarCode} change to status {status} but chip already in state {chip.State}");
            // A Failed request that gets past the ordering check is dropped for a chip with no job
            // or an already completed chip. An update to the state the chip already has writes
            // nothing.
            if (status == ChipState.Failed && (chip.State == ChipState.NoJobDefined || chip.State == ChipState.Completed)) return;
            if (status != chip.State) _supervisionFacade.UpdateChipStatus(chip.BarCode, status, cancelled);
        }

        public void UpdateChipFlagStatus(string barCode, JobStep step, ChipFlags flag)
        {
            _supervisionFacade.UpdateChipFlag(barCode, step, flag);
        }

        public void UpdateChipChamberScanningStatus(string barCode, Dictionary<string, ChipFlags> currentDictionary)
        {
            _supervisionFacade.UpdateChipChamberScanningStatus(barCode, currentDictionary);
        }

        /// <summary>
        /// Validates a move without writing it. A move to the current location, from a thermocycler
        /// straight to the loader, or from the loader straight to a thermocycler raises
        /// ManagedException; every other pair passes.
        /// </summary>
        public void CheckBeforeUpdateChipCurrentLocation(string barCode, RoboticLocation roboticLocation)
        {
            IChipDal chip = GetChip(barCode);
            if (chip.CurrentLocation == roboticLocation)
            {
                throw new ManagedException($"Chip={barCode} update to the same location. CurrentLocation={chip.CurrentLocation} RoboticLocation={roboticLocation}");
            }
            if (chip.CurrentLocation == RoboticLocation.TC1_1
                || chip.CurrentLocation == RoboticLocation.TC1_2
                || chip.CurrentLocation == RoboticLocation.TC1_3
                || chip.CurrentLocation == RoboticLocation.TC2_1
                || chip.CurrentLocation == RoboticLocation.TC2_2
                || chip.CurrentLocation == RoboticLocation.TC2_3)
            {
                if (roboticLocation == RoboticLocation.Loader)
                {
                    throw new ManagedException($"Chip={barCode} update impossible from TC to Loader. CurrentLocation={chip.CurrentLocation} RoboticLocation={roboticLocation}");
                }
            }
            if (roboticLocation == RoboticLocation.TC1_1
                || roboticLocation == RoboticLocation.TC1_2
                || roboticLocation == RoboticLocation.TC1_3
                || roboticLocation == RoboticLocation.TC2_1
                || roboticLocation == RoboticLocation.TC2_2
                || roboticLocation == RoboticLocation.TC2_3)
            {
                if (chip.CurrentLocation == RoboticLocation.Loader)
                {
                    throw new ManagedException($"Chip={barCode} update impossible from loader to TC. CurrentLocation={chip.CurrentLocation} RoboticLocation={roboticLocation}");
                }
            }
        }


        /// <summary>
        /// Writes the new location as given; the move rules are checked separately in
        /// CheckBeforeUpdateChipCurrentLocation.
        /// </summary>
        public void UpdateChipCurrentLocation(string barCode, RoboticLocation roboticLocation)
        {
            _supervisionFacade.UpdateChipCurrentLocation(barCode, roboticLocation);
        }

        /// <summary>
        /// Checks UpdateMoveNct's rules without writing anything. Moves to the working area or a
        /// lift slot always pass, while the insert and return positions require every chip of the
        /// plate to be at the loader. The checks run per chip, so a plate with no chips passes for
        /// any location, even an unknown one.
        /// </summary>
        public void CheckMoveNct(long nctId, LoaderLocation newLocation)
        {
            foreach (IChipDal chip in _supervisionFacade.GetChipsByNct(nctId))
            {
                switch (newLocation)
                {
                    case LoaderLocation.WorkingArea:
                        continue;
                    case >= LoaderLocation.Slot1 and <= LoaderLocation.Slot8:
                        continue;
                    case LoaderLocation.InsertPosition or LoaderLocation.ReturnToUserPosition:
                        if (chip.CurrentLocation!.Value == RoboticLocation.Loader)
                            continue;
                        throw new ManagedException($"Impossible to eject Chip plate={nctId} with {chip.BarCode} on robotic location =" + chip.CurrentLocation!.Value);
                    default:
                        throw new ManagedException($"Unknown loader location {newLocation}");
                }
            }
        }

        /// <summary>
        /// Ejecting is a move to the return position, which also marks each chip OutOfTheMachine.
        /// </summary>
        public void RemoveNctFromMachine(long nctId)
        {
            UpdateMoveNct(nctId, LoaderLocation.ReturnToUserPosition);
        }

        /// <summary>
        /// Collects all chip location changes first, then hands them to the facade in one call
        /// together with the plate move, so an exception from any chip leaves nothing written.
        /// </summary>
        public void UpdateMoveNct(long nctId, LoaderLocation newLocation)
        {
            List<(string barCode, RoboticLocation roboticLocation)> locationsUpdated = new();
            foreach (IChipDal chip in _supervisionFacade.GetChipsByNct(nctId))
            {
                switch (newLocation)
                {
                    case LoaderLocation.WorkingArea:
                        // A chip still recorded at the loader is placed at the tray position
                        // matching its original plate position. Chips already elsewhere, such as
                        // in a thermocycler, keep their location.
                        if (chip.CurrentLocation!.Value == RoboticLocation.Loader)
                        {
                            // was untracked
                            locationsUpdated.Add((chip.BarCode, ConvertNctOriginalChipLocationToWorkingTrayLocation((RoboticLocation)chip.OriginalLocation!)));
                        }
                        break;
                    case >= LoaderLocation.Slot1 and <= LoaderLocation.Slot8:
                        // Chips on the tray or at the loader are recorded back at the loader. A
                        // chip in a thermocycler keeps its location while the plate goes to the
                        // lift.
                        if (chip.CurrentLocation!.Value == RoboticLocation.WorkingTray_1
                            || chip.CurrentLocation!.Value == RoboticLocation.WorkingTray_2
                            || chip.CurrentLocation!.Value == RoboticLocation.WorkingTray_3
                            || chip.CurrentLocation!.Value == RoboticLocation.Loader)
                        {
                            locationsUpdated.Add((chip.BarCode, RoboticLocation.Loader));
                        }
                        break;
                    // The insert position is only verified; no chip location changes.
                    case LoaderLocation.InsertPosition:
                        if (chip.CurrentLocation!.Value != RoboticLocation.Loader)
                        {
                            throw new ManagedException($"Impossible to eject Chip plate={nctId} with {chip.BarCode} on robotic location =" + chip.CurrentLocation!.Value);
                        }
                        break;
                    case LoaderLocation.ReturnToUserPosition:
                        if (chip.CurrentLocation!.Value != RoboticLocation.Loader)
                        {
                            throw new ManagedException($"Impossible to eject Chip plate={nctId} with {chip.BarCode} on robotic location =" + chip.CurrentLocation!.Value);
                        }
                        // Each chip leaves with the plate and is recorded as OutOfTheMachine.
                        locationsUpdated.Add((chip.BarCode, RoboticLocation.OutOfTheMachine));
                        break;
                    default:
                        throw new ManagedException($"Unknown loader location {newLocation}");
                }
            }
 
            _supervisionFacade.UpdateMoveNct(nctId, newLocation, locationsUpdated);
        }
        #endregion

        /// <summary>
        /// Stores the plate's in-process action, which GetNextNctAction reads back to choose the
        /// following step.
        /// </summary>
        public void SetNctInProcess(long nctId, InProcessNctRequestAction inProcess)
        {
            _supervisionFacade.SetNctInProcess(nctId, inProcess);
        }

        /// <summary>
        /// Needs both the Instrument feature to be available and the instrument to be in the Ready
        /// state.
        /// </summary>
        public bool IsInstrumentAvailable()
        {
            return _featuresManager.FeatureIsAvailable(Features.Instrument)
                    && _globalInstrument.InstrumentState == InstrumentState.Ready;
        }

        /// <summary>
        /// True when every chip of the plate has no job, is completed or has failed. A plate with
        /// no chips also gives true.
        /// </summary>
        public bool IsNctChipsCompletedOrFailOrNoJob(long nctId)
        {
            foreach (IChipDal chip in _supervisionFacade.GetChipsByNct(nctId))
            {
                // As cancelled state was added, failed state must be included in this condition
                if (chip.State != ChipState.NoJobDefined
                    && chip.State != ChipState.Completed
                    && chip.State != ChipState.Failed)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Relies on the tray positions being consecutive enum values from WorkingTray_1 to
        /// WorkingTray_3. A plate with no chips gives true.
        /// </summary>
        public bool AreAllNctChipsInWorkingTray(long nctId)
        {
            foreach (IChipDal chip in _supervisionFacade.GetChipsByNct(nctId))
            {
                if (chip.CurrentLocation! < RoboticLocation.WorkingTray_1 || chip.CurrentLocation! > RoboticLocation.WorkingTray_3)
                {
                    return false;
                }
            }
            return true;
        }

        public InProcessNctRequestAction GetNextNctAction(long nctId, string jobId)
        {
            return GetNextNctAction(nctId, jobId, out _);
        }

        /// <summary>
        /// The current in-process action is returned through the out parameter. When none is in
        /// progress, the chips of the job (or of every job, when jobId is empty) are asked for
        /// their next action, and the smallest non-NoProcess value wins, so enum order sets the
        /// priority. A running step maps to the one after it: PrepareLoadThermo to Thermocycling,
        /// and Thermocycling to UnloadThermo.
        /// </summary>
        public InProcessNctRequestAction GetNextNctAction(long nctId, string jobId, out InProcessNctRequestAction actualActionInProcess)
        {
            var actionResult = InProcessNctRequestAction.NoProcess;
            actualActionInProcess = InProcessNctRequestAction.NoProcess;
            var nct = _supervisionFacade.GetNct(nctId);
            actualActionInProcess = nct.InProcess;
            switch (nct.InProcess)
            {
                // Overall analysis
                case InProcessNctRequestAction.NoProcess:
                    foreach (var chip in _supervisionFacade.GetChipsByNct(nctId))
                    {
                        if (jobId == "" || chip.JobId == jobId)
                        {
                            var chipAction = GetNextChipAction(chip);
                            if (chipAction != InProcessNctRequestAction.NoProcess)
                            {
                                if (actionResult == InProcessNctRequestAction.NoProcess || chipAction < actionResult)
                                {
                                    actionResult = chipAction;
                                }
                            }
                        }
                    }
                    break;
                case InProcessNctRequestAction.PrepareLoadThermo:
                    actionResult = InProcessNctRequestAction.Thermocycling;
                    break;
                case InProcessNctRequestAction.Thermocycling:
                    actionResult = InProcessNctRequestAction.UnloadThermo;
                    break;
                case InProcessNctRequestAction.UnloadThermo:
                // After unloading or during scanning, the answer is Scan only when no selected
                // chip still needs scanning; if one does, NoProcess is returned. Any in-process
                // value not listed here keeps NoProcess.
                case InProcessNctRequestAction.Scan:
                    actionResult = InProcessNctRequestAction.Scan;
                    foreach (var chip in _supervisionFacade.GetChipsByNct(nctId))
                    {
                        if (jobId == "" || chip.JobId == jobId)
                        {
                            if (GetNextChipAction(chip) == InProcessNctRequestAction.Scan)
                            {
                                actionResult = InProcessNctRequestAction.NoProcess;
                            }
                        }
                    }
                    break;
            }
            return actionResult;
        }

        /// <summary>
        /// Decides from job steps and state, relying on ChipState order, and returns NoProcess when
        /// there are no job steps. For a chip with partition, amplification or release steps, a
        /// state below WaitForThermocycling gives PrepareLoadThermo, and a state up to Releasing
        /// gives Thermocycling.
        /// </summary>
        public InProcessNctRequestAction GetNextChipAction(IChipDal chipDal)
        {
            if (chipDal.JobSteps == null)
            {
                return InProcessNctRequestAction.NoProcess;
            }

            if (((JobStep)chipDal.JobSteps).HasFlag(JobStep.Partition)
                || ((JobStep)chipDal.JobSteps).HasFlag(JobStep.Amplification)
                || ((JobStep)chipDal.JobSteps).HasFlag(JobStep.Release))
            {
                if ((int)chipDal.State < (int)ChipState.WaitForThermocycling)
                {
                    return InProcessNctRequestAction.PrepareLoadThermo;
                }
            }

            // Nedd to be in hotel before moving chip to thermocycler
            if (((JobStep)chipDal.JobSteps).HasFlag(JobStep.Partition)
                || ((JobStep)chipDal.JobSteps).HasFlag(JobStep.Amplification)
                || ((JobStep)chipDal.JobSteps).HasFlag(JobStep.Release))
            {
                if ((int)chipDal.State <= (int)ChipState.Releasing)
                {
                    return InProcessNctRequestAction.Thermocycling;
                }
            }

            // During processing in thermocycler
            if (IsChipInThermocycler(chipDal)
                && (int)chipDal.State >= (int)ChipState.Thermocycled)
            {
                // A chip still in a thermocycler at Thermocycled or later needs unloading. This is
                // checked before scanning, so such a chip is taken out first.
                return InProcessNctRequestAction.UnloadThermo;
            }

            // The optical scan start after amplification
            if (((JobStep)chipDal.JobSteps).HasFlag(JobStep.Scan)
                && (int)chipDal.State <= (int)ChipState.WaitForScanning)
            {
                // Scan applies to chips with the scan step whose state is not past
                // WaitForScanning; any other chip has nothing left to do here.
                return InProcessNctRequestAction.Scan;
            }

            return InProcessNctRequestAction.NoProcess;
        }

        /// <summary>
        /// Every chip of the plate that needs scanning is moved to WaitForScanning, not just the
        /// one returned. The first such chip in facade order is returned, or null when none needs
        /// scanning.
        /// </summary>
        public IChipDal? GetNextNctChipToScan(long nctId)
        {
            IChipDal? next = null;
            foreach (var chip in _supervisionFacade.GetChipsByNct(nctId))
            {
                if (GetNextChipAction(chip) == InProcessNctRequestAction.Scan)
                {
                    // WARNING !!! The chip must be updated in supervision to ongoing_scan status to ensure it is not taken at the optical move (which is calculated in advance)
                    // If the basket must be aborted in progress, the ongoing_scan chips will also be aborted (the operator may sometimes have moved basket of TC without waiting Supervision state)
                    UpdateChipStatus(chip.BarCode, ChipState.WaitForScanning);

                    if (next == null)
                    {
                        next = chip;
                    }
                }
            }
            return next;
        }

        #region List methods

        /// <summary>
        /// Add a nct in the list of nct to eject.
        /// </summary>
        /// <returns>false if it was already in the list</returns>
        public bool AddNctToEject(long nctId)
        {
            // Duplicates are refused, so each plate holds one place in the queue.
            lock (_lockNctToEject)
            {
                if (!_nctToEject.Exists(n => n == nctId))
                {
                    _nctToEject.Add(nctId);
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Avoid to let a never finished nct in this list (in case of error after eject...)
        /// </summary>
        public void RemoveNctFromListToEject(long nctIdToRemove)
        {
            lock (_lockNctToEject)
            {
                // A missing id is only traced, not thrown, so removing the same id twice is
                // harmless.
                if (!_nctToEject.Remove(nctIdToRemove))
                {
                    Trace.TraceError($"{nameof(RemoveNctFromListToEject)} NctId={nctIdToRemove} - Remove impossible");
                }
            }
        }

        public bool IsNctNextToEject(long nctId)
        {
            // Only the head of the queue may eject; an empty queue answers false for every id.
            lock (_lockNctToEject)
            {
                Trace.TraceInformation($"{nameof(IsNctNextToEject)} nctid:{nctId} _nctToEject:{string.Join(" ", _nctToEject)}");
                if (_nctToEject.Count() > 0)
                {
                    return (_nctToEject.First() == nctId);
                }
                return false; // list empty
            }
        }

        public bool IsNctToEject(long nctId)
        {
            lock (_lockNctToEject)
            {
                return _nctToEject.Exists(n => n == nctId);
            }
        }
        #endregion

        #region Over methods

        public void CleanAllInProcessNctStatus()
        {
            _supervisionFacade.CleanAllInProcessNctStatus();
        }

        /// <summary>
        /// Relies on the six thermocycler positions being consecutive from TC1_1 to TC2_3. A null
        /// chip gives false.
        /// </summary>
        public bool IsChipInThermocycler(IChipDal chip)
        {
            if (chip is not null && chip.CurrentLocation >= RoboticLocation.TC1_1 && chip.CurrentLocation <= RoboticLocation.TC2_3) return true;
            return false;
        }

        public void SetAllChipsToCancelled()
        {
            // Every chip on board that is not Completed is written as Failed with the cancelled
            // flag, directly through the facade, so UpdateChipStatus's ordering checks do not
            // apply and already failed chips are written again.
            var filteredList = _supervisionFacade.GetChipsOnBoard().Where(e => e.State != ChipState.Completed);
            foreach (var l in filteredList)
            {
                _supervisionFacade.UpdateChipStatus(l.BarCode, ChipState.Failed, true);
            }
        }

        /// <summary>
        /// Initialize _xxxBooking tables from information in Supervision
        /// </summary>
        public void InitializeBooking()
        {
            // Starts from empty tables, then rebuilds each one from stored data. Dictionary.Add
            // throws ArgumentException on a duplicate key, and the clear-up first leaves none to
            // collide with.
            CleanUpBooking();
            List<IChipDal> lstChips;
            // A thermocycler holding any chip is booked for the plate of the first chip listed.
            lstChips = _supervisionFacade.GetChipsByThermocycler(ThermoID.TC1);
            if (lstChips.Count > 0)
            {
                _thermocyclerBooking.Add(ThermoID.TC1, lstChips.First().NctId!.Value);
            }
            lstChips = _supervisionFacade.GetChipsByThermocycler(ThermoID.TC2);
            if (lstChips.Count > 0)
            {
                _thermocyclerBooking.Add(ThermoID.TC2, lstChips.First().NctId!.Value);
            }
            // A plate gets its original lift slot back when that slot is between Slot1 and Slot8
            // and the plate is now anywhere from the working area to Slot8, so a plate out on the
            // tray keeps its slot reserved.
            foreach (INctDal nct in _supervisionFacade.GetNctLoaded().Where(nct => nct.OriginalLiftSlotId >= LoaderLocation.Slot1
                && nct.OriginalLiftSlotId <= LoaderLocation.Slot8
                && nct.LoaderLocationId >= LoaderLocation.WorkingArea
                && nct.LoaderLocationId <= LoaderLocation.Slot8))
            {
                _loaderBooking.Add(nct.OriginalLiftSlotId!.Value, nct.Id);
            }
            // The tray is booked for the plate stored at the working area, or left free when there
            // is none. The optical and basket bookings stay cleared.
            var lastNctWorkingTray = _supervisionFacade.GetNct(LoaderLocation.WorkingArea);
            if (lastNctWorkingTray != null)
            {
                _nctOnWorkingTray = lastNctWorkingTray.Id;
            }
            else
            {
                _nctOnWorkingTray = null;
            }
        }

        /// <summary>
        /// True when a thermocycler, the optical module, the working tray or the loading basket is
        /// still booked. Loader slots are not counted: the ncts back in the lift keep theirs.
        /// Like CleanUpBooking it takes no lock: it is meant for the end of initialization.
        /// </summary>
        public bool IsSomethingBookedDuringInitialization()
        {
            return _thermocyclerBooking.Count > 0
                || _bookOpticalModuleChipBarCode != null
                || _nctOnWorkingTray != null
                || _nctNeedingLoadingMoveBasket != null;
        }

        #endregion Over methods

        #region Private methods
        /// <summary>
        /// On a stop-all request only the eject queue is emptied; the other bookings are kept.
        /// </summary>
        private void OnInstrumentStopAllRequested(object sender, EventArgs e)
        {
            lock (_lockNctToEject)
            {
                _nctToEject.Clear();
            }
        }
        #endregion
    }
}
