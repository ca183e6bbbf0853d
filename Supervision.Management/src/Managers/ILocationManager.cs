/*
 * Contract for the supervisor's view of where NCTs and chips are and which shared resources are
 * booked: thermocyclers, the working tray, the loading move basket and the optical unit. Most
 * booking methods have a matching unbook or release method, and combined methods book two
 * resources in one call and return a bool. Chips are addressed by barcode and NCTs by numeric id,
 * with lookups by job, thermocycler, working area and loader location. The contract also yields
 * the next action for an NCT or chip, and keeps an eject list of NCT ids with add, remove and
 * query methods.
 */
using CommonDataEnumTypes;
using DalFacade.Library.Interfaces.SupervisionPoco;

namespace Supervision.Management.Managers
{
    public interface ILocationManager
    {
        /// <summary>
        /// Read-only view of the NCT ids in the eject list; AddNctToEject and
        /// RemoveNctFromListToEject are the members that change it.
        /// </summary>
        System.Collections.ObjectModel.ReadOnlyCollection<long> NctToEject { get; }
        bool IsNctInInsertPosition();
        bool IsLoaderFull();
        /// <summary>
        /// The result is nullable, so callers must handle getting no slot back.
        /// </summary>
        LoaderLocation? GetFirstEmptySlot();
        void ReleaseBookedSlot(LoaderLocation? slot);
        ThermoID? GetBookedThermocyclerByNct(long nctId);
        void UnbookThermocycler(ThermoID thermo);
        void CleanUpBooking();
        long? GetBookedWorkingTray();
        /// <summary>
        /// Returns a nullable id, so a booking attempt can yield no tray.
        /// </summary>
        long? BookWorkingTray(long nctId);
        void UnbookWorkingTray(long nctId);
        long? GetBookedLoadingMoveBasket();
        long? BookLoadingMoveBasket(long nctId);
        void UnbookLoadingMoveBasket();
        /// <summary>
        /// Books two resources together and reports the thermocycler through a nullable out
        /// parameter.
        /// </summary>
        bool BookWorkingTrayAndThermocycle(long nctId, out ThermoID? thermocycler);
        bool BookWorkingTrayAndLoadingBasket(long nctId);
        LoaderLocation GetNextNctLocation(INctDal nctDal);
        RoboticLocation GetNextLocation(IChipDal chipDal);
        /// <summary>
        /// Maps a location given relative to the NCT's original chip layout to a working tray
        /// location.
        /// </summary>
        RoboticLocation ConvertNctOriginalChipLocationToWorkingTrayLocation(RoboticLocation roboticLocation);
        long? GetNctInInsertionLocation();
        long? GetNctInReturnLocation();
        void RemoveNctFromMachine(long nctId);
        bool IsAnotherNCTPresentInInsertionReturnArea(long nctId);
        LoaderLocation GetNctStageLoader(long nctId);
        INctDal GetNct(long nctId);
        /// <summary>
        /// Overload of GetNct that finds the NCT by its loader location instead of its id.
        /// </summary>
        INctDal GetNct(LoaderLocation loaderLocation);
        List<INctDal> GetNctLoaded();
        List<INctDal> GetNctLoadedByJob(string jobId);
        bool NctBelongToJob(long nctId, string jobId);
        IChipDal GetChip(string barCode);
        List<IChipDal> GetChipsByNct(long nctId);
        List<IChipDal> GetChipsByJob(string jobId);
        List<IChipDal> GetChipsByJobAndNct(string jobId, long nctId);
        (string partProg, string ampProg, string relProg, string scanProg) GetChipPrograms(string barCode, bool throwIfError = true);
        List<IChipDal> GetChipsByThermocycler(ThermoID thermocyclerId);
        List<IChipDal> GetChipsByWorkingArea();
        void CreateChips(List<string> chips, long nctId);
        /// <summary>
        /// cancelled defaults to false, so only callers that cancel a chip need to pass it.
        /// </summary>
        void UpdateChipStatus(string barCode, ChipState status, bool cancelled = false);
        void UpdateChipFlagStatus(string barCode, JobStep step, ChipFlags flag);
        void UpdateChipChamberScanningStatus(string barCode, Dictionary<string, ChipFlags> currentDictionary);
        void CheckBeforeUpdateChipCurrentLocation(string barCode, RoboticLocation roboticLocation);
        void UpdateChipCurrentLocation(string barCode, RoboticLocation roboticLocation);
        void CheckMoveNct(long nctId, LoaderLocation newLocation);
        void UpdateMoveNct(long nctId, LoaderLocation newLocation);
        void SetNctInProcess(long nctId, InProcessNctRequestAction inProcess);
        bool IsInstrumentAvailable();
        bool IsAtLeastOneThermocyclersAvailable();
        bool IsAtLeastOneLidFeatureAvailable();
        bool AreBothLidClosed();
        bool BookOptical(string chipBarCode);
        void UnbookOptical();
        bool IsOpticalAvailable();
        bool BookWorkingTrayAndOptical(long nctId, string chipBarCode);
        bool IsNctChipsCompletedOrFailOrNoJob(long nctId);
        bool AreAllNctChipsInWorkingTray(long nctId);
        InProcessNctRequestAction GetNextNctAction(long nctId, string jobId);
        /// <summary>
        /// Same as the overload above, and also returns through the out parameter the action the
        /// NCT currently has in process.
        /// </summary>
        InProcessNctRequestAction GetNextNctAction(long nctId, string jobId, out InProcessNctRequestAction actualActionInProcess);
        InProcessNctRequestAction GetNextChipAction(IChipDal chipDal);
        IChipDal GetNextNctChipToScan(long nctId);

        /// <summary>
        /// Returns a bool, so adding an NCT to the eject list can report that it did not add it.
        /// </summary>
        bool AddNctToEject(long nctId);
        void RemoveNctFromListToEject(long nctIdToRemove);
        bool IsNctNextToEject(long nctId);
        bool IsNctToEject(long nctId);
        void CleanAllInProcessNctStatus();
        void InitializeBooking();
        bool IsSomethingBookedDuringInitialization();
        bool IsChipInThermocycler(DalFacade.Library.Interfaces.SupervisionPoco.IChipDal chip);

        void SetAllChipsToCancelled();

    }
}
