/*
 * Declares the supervision database contract that tracks chips, NCTs, jobs, manufacturing orders
 * and nomenclatures. Entities are exchanged as read-only POCO interfaces, and chips are addressed
 * by barcode while NCTs are addressed by numeric id or loader location. Robotic locations, loader
 * locations, states and flags come from CommonDataEnumTypes. A separate disposable loader exposes
 * the SQLite file and connection string and is set up through Load.
 */
using CommonDataEnumTypes;
using CommonException;
using DalFacade.Library.Interfaces.SupervisionPoco;
using ILibraries.Parameters;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

namespace DalFacade.Library.Interfaces
{
	public interface IDalSupervisionFacade : IDisposable
	{
		/// <summary>
		/// Links one chip, one job and one NCT in a single call.
		/// </summary>
		void AssociateChipJobNct(IChipDal chip, IJobDal job, INctDal nct);

		void CreateChipDal(IChipDal chip);

		/// <summary>
		/// Takes the chip barcodes read on the NCT and returns the created record, including its
		/// id.
		/// </summary>
		INctDal CreateNct(List<string> barcodes);

		void UpdateNctLoadingDateTime(INctDal nct);

		INctDal GetNct(long nctId);

		/// <summary>
		/// Finds an NCT by its slot, as an alternative to lookup by id.
		/// </summary>
		INctDal GetNct(LoaderLocation loaderLocation);

		List<IChipDal> GetChipsByNct(long nctId);

		List<IChipDal> GetChipsByJob(string jobId);

		List<IChipDal> GetChipsByJobAndNct(string jobId, long nctId);

		List<IChipDal> GetChipsOutOfTheInstrumeByNct(long nctId);
		
		List<INctDal> GetNctLoaded();

		List<INctDal> GetNctLoadedByJob(string jobId);

		bool NctBelongToJob(long nctId, string jobId);

		List<IChipDal> GetChipsOnBoard();

		List<IChipDal> GetChipsOnInsertPosition();

		long ManufacturingOrdersNotFinished { get; }

		void CleanOldManufacturingOrders();

		void CleanAllInProcessNctStatus();

		/// <summary>
		/// Takes the saved chip-in-pinch return location, which may be null, and the FBF007 flag
		/// value, matching the settings kept by IDalRoboticFacade.
		/// </summary>
		void UpdateDatabaseDuringInitialization(RoboticLocation? ChipInPinchGoBackWorkingTray, bool FBF007);

        void PurgeDatabase(DateTime purgeDate);

        void UpdateChipCurrentLocation(string barCode, RoboticLocation roboticLocation);

		void UpdateChipOriginalLocation(string barCode, RoboticLocation roboticLocation);

		void UpdateChipStatus(string barCode, ChipState status, bool cancelledByUser);

		void UpdateChipFlag(string barcode, JobStep step, ChipFlags flag);

		void UpdateChipChamberScanningStatus(string barCode, Dictionary<string, ChipFlags> dict);

		/// <summary>
		/// throwIfError defaults to true; passing false lets a caller ask for no exception on
		/// failure.
		/// </summary>
		void UpdateChipETA(string barCode, DateTime? eta, bool throwIfError = true);

		void SetChipUnloadedBarcodes(string barCode, string unloadedBarCode);

		/// <summary>
		/// Moves an NCT and its chips in one call, with each chip given as a barcode plus its new
		/// current location.
		/// </summary>
		void UpdateMoveNct(long nctIdToMove, LoaderLocation nctNewLocation, List<(string barCode, RoboticLocation currentLocation)> chipsNewValues);

		/// <summary>
		/// Like GetJob, takes a throwIfError flag that defaults to true.
		/// </summary>
		IChipDal GetChipsByBarcode(string barCode, bool throwIfError = true);

		IJobDal GetJob(string jobName, bool throwIfError = true);

		List<IChipDal> GetChipsByThermocycler(ThermoID thermocyclerId);

		List<IChipDal> GetChipsByWorkingArea();

		void SetNctInProcess(long nctId, InProcessNctRequestAction inProcess);

		void SetNctLiftSlot(long nctId, LoaderLocation slot);

		void InsertFeaturesStatusChanged(Features feature, FeatureStatus status, string errorCode, string errorMessage);

		List<IChipsHistoryDal> GetChipsHistory(List<string> chipsBarCode);

		List<IChipsHistoryDal> GetChipsHistoryByStateChange(List<string> chipsBarCode, List<ChipState> chipsState);

		List<IChipsHistoryDal> GetChipsHistoryByLocationChange(List<string> chipsBarCode, List<RoboticLocation> currentLocationList);

		INomenclatureDal GetNomenclatureByActionName(RequestActionName requestActionName);

		List<INomenclatureDal> GetNomenclaturesByParentId(int parentDalId);

		/// <summary>
		/// Returns a long, the same type as manufacturingOrderId in AddManufacturingOrderData and
		/// ParentId in IManufacturingOrderDal.
		/// </summary>
		long CreateManufacturingOrder(IManufacturingOrderDal manufacturingOrderDal);

        void UpdateManufacturingOrder(IManufacturingOrderDal manufacturingOrderDal);

		void AddManufacturingOrderData(long manufacturingOrderId, CommonData.Interfaces.IOrderData orderData);
        
		void ClearDatabase();
	}

	public interface IDalSupervisionLoader : IDisposable
	{
		FileInfo FileInfo { get; }

		SQLiteConnectionStringBuilder ConnectionStringBuilder { get; }

		void Load(DatabaseParameter parameter);
    }
}
