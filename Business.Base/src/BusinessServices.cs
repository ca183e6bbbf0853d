/*
 * Validates caller requests against the database, the location manager, feature states and
 * instrument readiness. When a request passes, it hands the work to request objects built on the
 * manufacturing order generator: StartLoadNctToLift, StartEjectNct and StartProcessJob. Instrument
 * and manager events are subscribed in the constructor, turned into database updates and raised
 * again as this class's own events, with chip barcode lists ordered by plate position. Two pieces
 * of state are shared between requests and event handlers. The first is the insertion-request
 * flag: RequestNctInsertion sets it, and CancelRequestNctInsertion and each Loading event handler
 * clear it. The second is the status/id pair of the last inserted plate, which is set on
 * insertion, push-back and initialization and reported in NCTInserted and NCTEjected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;

using Business.Base.Interfaces;

using CommonData;
using CommonData.Data;
using CommonData.EnumTypes;
using CommonData.Extensions;
using CommonData.Managers;
using CommonData.Managers.EnvironmentHelpers;
using CommonData.Managers.XMLParser;

using CommonDataEnumTypes;

using CommonException;
using CommonException.Data;

using CommunicationPocos;

using CommunicationRestApi;

using DalFacade.Library.Interfaces;
using DalFacade.Library.Interfaces.SupervisionPoco;

using FeaturesManagement;

using Robotic;
using Robotic.ImageHelpers;

using Supervision.Management;
using Supervision.Management.ETA;
using Supervision.Management.Managers;
using Supervision.Management.RequestAction;

namespace Business.Base
{
    /// <summary>
    /// The main class to provide all business services for the application.
    /// </summary>
    public class BusinessServices : IBusinessServices
    {
        /// <summary>
        /// impacted DAL
        /// </summary>
        private readonly IDalSupervisionFacade _dalSupervisionFacade;
        /// <summary>
        /// job manager
        /// </summary>
        private readonly IManufacturingOrderGenerator _manufacturingOrderGenerator;
        /// <summary>
        /// Robotic
        /// </summary>
        private readonly IGlobalInstrument _globalInstrument;
        /// <summary>
        /// Chip manager
        /// </summary>
        private readonly ILocationManager _locationManager;
        /// <summary>
        /// the Features manager that manage the instrument's features
        /// </summary>
        private readonly IFeaturesManager _featuresManager;

        /// <summary>
        /// image file manager
        /// </summary>
        private readonly IImageFileManager _imageFileManager;

        /// <summary>
        /// the manager used to change the priority of the jobs
        /// </summary>
        private readonly IPriorityManager _priorityManager;

        /// <summary>
        /// The estimation manager
        /// </summary>
        private readonly IEstimTimeManager _estimTimeManager;

        /// <summary>
        /// Status and ID of the last Chip plate
        /// </summary>
        private (NctInsertionStatus state, long id) _NCTstatus;

        /// <summary>
        /// true if an insert is already requested
        /// </summary>
        private bool _nctInsertRequested;

        /// <summary>
        /// Raised when a Chip plate is inserted
        /// </summary>
        public event Action<List<string>, DateTime, NctInsertionStatus> NCTInserted;

        /// <summary>
        /// Raised when the user remove the Chip plate
        /// </summary>
        public event Action NCTRetrievedByUser;

        /// <summary>
        /// Raised when images are available
        /// </summary>
        public event Action<string, string, string, List<string>, int, int> ChamberImagesAvailable;

        /// <summary>
        /// Raised when a Chip plate is loded on board
        /// </summary>
        public event Action<List<string>> NCTLoaded;

        /// <summary>
        /// Raised when a request to eject is finished
        /// </summary>
        public event Action<List<string>, NctInsertionStatus> NCTEjected;

        /// <summary>
        /// Event raised when feature status changed
        /// </summary>
        public event Action<FeaturePoco> FeatureStatusChanged;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dalSupervisionFacade"></param>
        /// <param name="manufacturingOrderGenerator"></param>
        /// <param name="globalInstrument"></param>
        /// <param name="locationManager"></param>
        /// <param name="imageFileManager"></param>
        /// <param name="featureManager"></param>
        /// <param name="priorityManager"></param>
        /// <param name="estimTimeManager"></param>
        public BusinessServices(IDalSupervisionFacade dalSupervisionFacade, IManufacturingOrderGenerator manufacturingOrderGenerator,
            IGlobalInstrument globalInstrument, ILocationManager locationManager, IImageFileManager imageFileManager,
            IFeaturesManager featureManager, IPriorityManager priorityManager, IEstimTimeManager estimTimeManager)
        {
            // Collaborators are stored as given; globalInstrument, featureManager and
            // priorityManager are dereferenced right below, so they must not be null.
            _dalSupervisionFacade = dalSupervisionFacade;
            _manufacturingOrderGenerator = manufacturingOrderGenerator;
            _globalInstrument = globalInstrument;
            _locationManager = locationManager;
            _imageFileManager = imageFileManager;
            _featuresManager = featureManager;
            _priorityManager = priorityManager;
            _estimTimeManager = estimTimeManager;

            // Init Nct Status undefined
            InitializeNctStatusUndefined();

            // No insertion is pending at start; only RequestNctInsertion sets this flag, and
            // RetrieveNCT(long) refuses to eject while it is set.
            _nctInsertRequested = false;

            // Each Loading event goes to a handler that first clears the insertion-request flag,
            // then updates records or the status pair and raises a public event;
            // NctToRetrieveByUser feeds NCTEjected and NctLoadedInTheLift feeds NCTLoaded.
            _globalInstrument.Loading.NCTInserted += OnNCTInsertedIntoLoader;
            _globalInstrument.Loading.NCTRetrievedByUser += OnNCTRetrievedByUser;
            _globalInstrument.Loading.NctPushBackInLoadingArea += OnNctPushBackInLoadingArea;
            _globalInstrument.Loading.NctToRetrieveByUser += OnNctEjected;
            _globalInstrument.Loading.NctLoadedInTheLift += OnNctLoaded;
            // Image, log-purge, feature and priority events are forwarded or acted on directly,
            // without touching the insertion flag.
            _globalInstrument.Optical.ChamberImagesAvailable += OnChamberImagesAvailable;
            _globalInstrument.OnLogsPurge += OnLogsPurge;
            _featuresManager.FeatureStatusChanged += NotifyFeatureStatusChanged;
            _priorityManager.InsertedNctInit += NotifyInsertedNctInit;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~BusinessServices()
        {
            // Detaches the same nine handlers attached in the constructor; a handler added there
            // needs its matching removal here.
            _globalInstrument.Loading.NCTInserted -= OnNCTInsertedIntoLoader;
            _globalInstrument.Loading.NCTRetrievedByUser -= OnNCTRetrievedByUser;
            _globalInstrument.Loading.NctPushBackInLoadingArea -= OnNctPushBackInLoadingArea;
            _globalInstrument.Optical.ChamberImagesAvailable -= OnChamberImagesAvailable;
            _globalInstrument.Loading.NctToRetrieveByUser -= OnNctEjected;
            _globalInstrument.Loading.NctLoadedInTheLift -= OnNctLoaded;
            _globalInstrument.OnLogsPurge -= OnLogsPurge;
            _featuresManager.FeatureStatusChanged -= NotifyFeatureStatusChanged;
            _priorityManager.InsertedNctInit -= NotifyInsertedNctInit;
        }

        /// <summary>
        /// A job counts as started when the priority manager's list of jobs to process holds its
        /// id; a job absent from that list reads as not started whatever its chips' states.
        /// </summary>
        private bool IsJobAlreadyStarted(string jobId)
        {
            // check if job in process (started)
            return _priorityManager.GetJobsToProcess().Any(a => a.JobId == jobId);
        }

        /// <summary>
        /// Blocks a job that is queued or that left chips in Completed or Failed, for example after
        /// a restart; used by AssociateChipAndProcessings and StartProcess. A job neither queued
        /// nor holding chips yields false.
        /// </summary>
        private bool IsChipsJobAlreadyStartedOrCompletedOrFail(string jobId)
        {
            // The queue check runs first, so the chip lookup is skipped for queued jobs.
            if (IsJobAlreadyStarted(jobId)) return true;
            // check if chips aren't already processed (due to restart) (completed or fail)
            var chips = _locationManager.GetChipsByJob(jobId);
            // One finished chip is enough to lock the whole job: chips in NotStarted and Completed
            // together give true.
            return chips.Any(a => (a.State == ChipState.Completed || a.State == ChipState.Failed));
        }

        /// <summary>
        /// Associate chip and job
        /// </summary>
        /// <param name="chipID">Chip barcode</param>
        /// <param name="jobID">Job barcode</param>
        /// <param name="partitionCycleContent">XML content of partition program</param>
        /// <param name="amplificationCycleContent">XML content of thermocycling program</param>
        /// <param name="releaseCycleContent">XML content of release preparation program</param>
        /// <param name="scanProgramContent">XML content of scanning program</param>
        /// <param name="chambersMaskToScan">Mask of chambers to scan</param>
        public void AssociateChipAndProcessings(
            string chipID,
            string jobID,
            string partitionCycleContent,
            string amplificationCycleContent,
            string releaseCycleContent,
            string scanProgramContent,
            int chambersMaskToScan)
        {
            // The mask is logged as four hex digits, so a mask of 5 appears as 0x0005.
            Trace.TraceInformation($"{nameof(BusinessServices)}.{nameof(AssociateChipAndProcessings)}",
                $"{"chipID"}={chipID} {"jobID"}={jobID}, ChambersMaskToScan=0x{chambersMaskToScan:X4}");

            // check the chip not null
            IChipDal currentChip;

            // Job-level checks come before any chip lookup, so an invalid job is rejected even
            // when the chip barcode is unknown.
            if (string.IsNullOrEmpty(jobID))
            {
                throw new ManagedException(ErrorCodes.NullJobID, "Job ID is null");
            }

            if (IsChipsJobAlreadyStartedOrCompletedOrFail(jobID))
            {
                throw new ManagedException(ErrorCodes.JobAssociationNotAllowedBadJobState, "Chip association is not allowed on a job already started completed or failed");
            }

            // At least one of the four programs must be supplied; any subset is accepted, for
            // example a scan program alone.
            if (string.IsNullOrEmpty(partitionCycleContent) && string.IsNullOrEmpty(amplificationCycleContent) &&
                string.IsNullOrEmpty(releaseCycleContent) && string.IsNullOrEmpty(scanProgramContent))
            {
                throw new ManagedException(ErrorCodes.NoXmlProgramDefined, "No XML program defined for the chip");
            }

            // Check XML program validity
            ParseXml(partitionCycleContent, new PressureCycle(), "Partition");
            // Each non-empty program is parsed only to validate it against the current instrument
            // limits. The first invalid one throws with its program name, checked in the order
            // partition, amplification, release, scanning.
            ParseXml(amplificationCycleContent, new ThermoCycle(), "Amplification");
            ParseXml(releaseCycleContent, new PressureCycle(), "Release");
            ParseXml(scanProgramContent, new ScanningForm(), "Scanning");

            // Remove old tiff files
            string tiffDir = EnvironmentManager.QX700InstrumentControllerImagesScanFolder.FullName;
            // Old TIFF files are deleted before the chip lookup and the plate checks, so they are
            // gone even if association is then refused. Matching ignores case and needs the
            // barcode followed by an underscore: for chip AB12, ab12_x.tif matches but AB123_x.tif
            // does not.
            if (Directory.Exists(tiffDir))
            {
                foreach (string tiffFile in Directory.GetFiles(tiffDir, "*_*.tif").Where(f => Path.GetFileName(f).StartsWith(chipID + "_", StringComparison.OrdinalIgnoreCase)))
                {
                    File.Delete(tiffFile);
                }
            }

            // A null from GetChip is reported as ChipNotFound.
            currentChip = _locationManager.GetChip(chipID);
            if (currentChip == null)
            {
                throw new ManagedException(ErrorCodes.ChipNotFound, $"Chip {chipID} not found", $"Chip {chipID} not found in the database");
            }

            // The chip must belong to a plate, since NctId.Value throws InvalidOperationException
            // on an empty value. That plate must also not be queued for ejection by RetrieveNCT.
            if (_locationManager.IsNctToEject(currentChip.NctId.Value))
            {
                throw new ManagedException(ErrorCodes.JobAssociationNotAllowedNctWaitingEjection, "Chip association is not allowed on a Chip plate waiting to be ejected");
            }

            INctDal currentNct = _locationManager.GetNct(currentChip.NctId.Value);
            // Enum values are compared numerically, so any LoaderLocation between Slot1 and Slot8
            // inclusive counts as a lift slot.
            if (currentNct.LoaderLocationId < LoaderLocation.Slot1 || currentNct.LoaderLocationId > LoaderLocation.Slot8)
            {
                throw new ManagedException(ErrorCodes.JobAssociationNotAllowedNctNotInLift, "Chip association is not allowed while Chip plate is not inside the lift");
            }

            // The plate being in the lift is not enough: the chip itself must be at
            // RoboticLocation.Loader.
            if (currentChip.CurrentLocation != RoboticLocation.Loader)
            {
                throw new ManagedException(ErrorCodes.AssociationForbiddenChipNotInTheLift, "Chip association is not allowed while chip is not in the lift");
            }

            // Create chip for database
            string barcodeChip = chipID;
            // The new chip record is always of type Ruby.
            ChipType chipType = ChipType.Ruby;
            long? nctId = currentNct.Id;
            // Program presence is encoded as letters in the fixed order P, A, R, S: supplying
            // partition and scan only gives "PS", and all four give "PARS".
            string chipsProgramOk = (string.IsNullOrEmpty(partitionCycleContent) ? "" : "P") +
                                    (string.IsNullOrEmpty(amplificationCycleContent) ? "" : "A") +
                                    (string.IsNullOrEmpty(releaseCycleContent) ? "" : "R") +
                                    (string.IsNullOrEmpty(scanProgramContent) ? "" : "S");
            string jobIdChip = jobID;
            // Amplification and scan programs go on the chip record; partition and release go on
            // the plate record built below.
            var thermoCycleProgram = amplificationCycleContent;
            var scanProgram = scanProgramContent;
            // The chip record is built in NotStarted, with null current and original locations and
            // all three processing flags NotDone.
            var chipState = ChipState.NotStarted;
            RoboticLocation? currentLocation = null;
            RoboticLocation? originalLocation = null;

            // Save chip in Database
            IChipDal chipToBeAdded = new ChipDal(barcodeChip, null, chipType, nctId, chipsProgramOk, jobIdChip, thermoCycleProgram, scanProgram, chipState, currentLocation, originalLocation, chambersMaskToScan, null, null, ChipFlags.NotDone, ChipFlags.NotDone, ChipFlags.NotDone, null, false);
            IJobDal jobToBeAdded = new JobDal(jobID);
            // The plate record copies the stored plate's fields but takes this call's partition
            // and release programs.
            NctDal nctDal = new NctDal(
                currentNct.Id,
                currentNct.LoaderLocationId,
                currentNct.OriginalLiftSlotId,
                currentNct.InProcess,
                currentNct.DateTimeLastChipAssociation,
                currentNct.DateTimeLoadIntoInstrument,
                partitionCycleContent,
                releaseCycleContent,
                currentNct.ChipBarcodesReadMask
                );

            // verify chip plate is uniqueCycle and that all chips are not in process
            foreach (var chipOfCurrentPlate in _locationManager.GetChipsByNct(currentChip.NctId.Value).Where(c => !c.BarCode.Equals(chipID)))
            {
                // Every other chip on the same plate is checked. A NotStarted sibling must belong
                // to the same job and carry identical partition and release programs, so a sibling
                // NotStarted on another job blocks association. A sibling in any other state must
                // be ready to be associated or ejected.
                if (chipOfCurrentPlate.State == ChipState.NotStarted)
                {
                    // Job ids are compared with case-sensitive string equality.
                    if (chipOfCurrentPlate.JobId.Equals(jobID))
                    {
                        // Only partition and release are compared: amplification and scan programs
                        // are stored per chip and may differ. The stored ones read "" when absent.
                        var (partition, amplification, release, scan) = _locationManager.GetChipPrograms(chipOfCurrentPlate.BarCode, true);
                        if (partition != (partitionCycleContent ?? ""))
                            throw new ManagedException(ErrorCodes.XmlPartitionProgramDiffersOnNct, $"XML partition program is not the same on all the chips on Chip plate: " +
                                                                                                        $"Job {chipOfCurrentPlate.JobId}. Chip {chipID} does not have the same partition program as the chip {chipOfCurrentPlate.BarCode}");
                        if (release != (releaseCycleContent ?? ""))
                            throw new ManagedException(ErrorCodes.XmlReleaseProgramDiffersOnNct, $"XML release program is not the same on all the chips on Chip plate: " +
                                                                                                        $"Job {chipOfCurrentPlate.JobId}. Chip {chipID} does not have the same release program as the chip {chipOfCurrentPlate.BarCode}");
                    }
                    else
                        throw new ManagedException(ErrorCodes.AssocationForbiddenNctStillInProgress, $"Chip association is not allowed while Chip plate still in progress: {chipOfCurrentPlate.BarCode} already associated to {chipOfCurrentPlate.JobId}");
                }
                else if (!chipOfCurrentPlate.IsReadyToBeAssociatedOrEjected())
                    throw new ManagedException(ErrorCodes.AssocationForbiddenNctStillInProgress, $"Chip association is not allowed while Chip plate still in progress: {chipOfCurrentPlate.BarCode} in process");
                // The loader-location check applies to siblings in every state, including those
                // that passed the checks above.
                if (chipOfCurrentPlate.CurrentLocation != RoboticLocation.Loader)
                    throw new ManagedException(ErrorCodes.AssocationForbiddenNctStillInProgress, $"Chip association is not allowed while Chip plate still in progress: {chipOfCurrentPlate.BarCode} not in the lift");
            }

            // Save chip on database
            _dalSupervisionFacade.AssociateChipJobNct(chipToBeAdded, jobToBeAdded, nctDal);
        }

        /// <summary>
        /// Cancel a chip and sets it to Failed
        /// </summary>
        /// <param name="chip"></param>
        public void CancelChip(ChipOnBoardPoco chip)
        {
            // The switch to Failed is skipped when the chip has no job or is already finished, but
            // the ETA is recalculated in either case.
            UpdateChipStatusToFailed(chip);
            CancelETA();
        }

        /// <summary>
        /// Cancel a job
        /// </summary>
        /// <param name="job"></param>
        public void CancelJob(JobPoco job)
        {
            // Checks if job exists in the database
            {
                // The block scope keeps jobDal local to this existence check.
                IJobDal jobDal = _dalSupervisionFacade.GetJob(job.JobID, true);
                if (jobDal == null)
                {
                    throw new ManagedException(ErrorCodes.JobNotFound, "Run not found", $"Job {job.JobID} not found in the database");
                }
            }

            // Each chip of the job goes through the same Failed transition as CancelChip, so chips
            // without a job or already Completed or Failed keep their state. The ETA is
            // recalculated once, after the loop.
            var chips = _dalSupervisionFacade.GetChipsByJob(job.JobID);
            foreach (IChipDal chipDal in chips)
            {
                var chip = new ChipOnBoardPoco { Barcode = chipDal.BarCode };
                UpdateChipStatusToFailed(chip);
            }
            CancelETA();
        }

        private void CancelETA()
        {
            // Only triggers an ETA recalculation; no request is cancelled here.
            _estimTimeManager.RecalculateETA();
        }

        /// <summary>
        /// Update Status of a chip in Fail status
        /// </summary>
        /// <param name="chip"></param>
        private void UpdateChipStatusToFailed(ChipOnBoardPoco chip)
        {
            var barcodeChip = chip.Barcode;
            // Any state other than NoJobDefined, Completed and Failed is switched to Failed
            // through the location manager.
            IChipDal chipDal = _dalSupervisionFacade.GetChipsByBarcode(barcodeChip, true);
            if (chipDal.State == ChipState.NoJobDefined || chipDal.State == ChipState.Completed || chipDal.State == ChipState.Failed)
            {
                return;
            }

            _locationManager.UpdateChipStatus(barcodeChip, ChipState.Failed, true);
        }

        /// <summary>
        /// Load a NCT on board by driver command
        /// </summary>
        /// <param name="chipId1">first chip barcode</param>
        /// <param name="chipId2">second chip barcode</param>
        /// <param name="chipId3">third chip barcode</param>
        public void LoadNCTOnBoard(string chipId1, string chipId2, string chipId3)
        {
            // Check if instrument is OK
            if (!_locationManager.IsInstrumentAvailable())
            {
                throw new ManagedException(ErrorCodes.Instrument_NotReady,
                    "The instrument is not in ready to use");
            }

            // Empty or null entries are allowed as long as at least one of the three barcodes is
            // present.
            List<string> chipIds = new() { chipId1, chipId2, chipId3 };
            if (chipIds.All(a => string.IsNullOrEmpty(a)))
            {
                throw new ManagedException(ErrorCodes.EmptyBarcodesOnNCT,
                    "Chip plate load impossible: no barcodes are present");
            }

            // Checks loaded chip plate's chips is not already inside the instrument
            List<IChipDal> chipsOnboard = _dalSupervisionFacade.GetChipsOnBoard();
            // A barcode is collected once per reason and per occurrence. For input A, A, "" the
            // duplicate test adds A twice, and A being already on board adds it twice more. Empty
            // entries are skipped, so several blanks never count as duplicates.
            List<string> alreadyRegistered = new();
            foreach (var chipId in chipIds)
            {
                if (!string.IsNullOrEmpty(chipId))
                {
                    // Checks chips in the Chip plate is not already on board
                    if (chipsOnboard.Any(a => a.BarCode == chipId))
                    {
                        alreadyRegistered.Add(chipId);
                    }
                    // Checks chips in the Chip plate is not duplicated
                    if (chipIds.FindAll(a => a == chipId).Count != 1)
                    {
                        alreadyRegistered.Add(chipId);
                    }
                }
            }

            // Distinct chooses the message. One offending barcode gives the singular form; several
            // are joined with trailing spaces, so A and B read "The barcodes A B are already...".
            if (alreadyRegistered.Count != 0)
            {
                if (alreadyRegistered.Distinct().Count() > 1)
                {
                    string doublons = "";
                    foreach (string alreadyRegisteredChip in alreadyRegistered.Distinct())
                    {
                        doublons += alreadyRegisteredChip + " ";
                    }
                    throw new ManagedException(ErrorCodes.BarcodeAlreadyPresent,
                        $"The barcodes {doublons}are already in the instrument or on the same Chip plate");
                }
                else
                {
                    throw new ManagedException(ErrorCodes.BarcodeAlreadyPresent,
                        $"The barcode {alreadyRegistered[0]} is already in the instrument or on the same Chip plate");
                }
            }

            // Check if Chip plate is present
            INctDal nctToLoad = _dalSupervisionFacade.GetNct(LoaderLocation.InsertPosition);
            // A plate record must exist at the insert position; this error is raised without a
            // specific error code.
            if (nctToLoad == null)
            {
                throw new ManagedException("Nothing to load");
            }

            // A record can exist while the sensor no longer detects a plate; the loading module is
            // then told the inserted plate was removed before the error is thrown.
            if (!_globalInstrument.Loading.InsertionArea.IsNctInserted())
            {
                _globalInstrument.Loading.InsertedNctRemoved();
                throw new ManagedException(ErrorCodes.NctRemovedAfterLoadingRequest,
                    "Chip plate removed before loading");
            }

            // The load request carries the plate id and the three barcodes as received, blanks
            // included.
            StartLoadNctToLift startLoadNctToLift = new(_manufacturingOrderGenerator);
            startLoadNctToLift.Request(nctToLoad.Id, new List<string>(3) { chipId1, chipId2, chipId3 });
        }

        /// <summary>
        /// Retrieve Chip plate by barcode of chip
        /// </summary>
        /// <param name="barcodeChip">barcode of one chip of the Chip plate to retrieve. Leave empty to retrieve the one on the reader</param>
        public void RetrieveNCT(string barcodeChip)
        {
            // An empty barcode targets the plate at the insertion area instead of one in the lift.
            if (string.IsNullOrEmpty(barcodeChip))
            {
                ReturnInsertedNCT();
            }
            else
            {
                // The chip's plate id is cast to long, which throws InvalidOperationException when
                // the chip has no plate.
                long? id = _locationManager.GetChip(barcodeChip).NctId;
                RetrieveNCT((long)id);
            }
        }

        /// <summary>
        /// Gets the Chip plate identifiers to eject
        /// </summary>
        /// <returns></returns>
        public ReadOnlyCollection<long> GetNctsToEject()
        {
            // Returns the list filled by RetrieveNCT(long) through AddNctToEject;
            // RequestNctInsertion refuses while it is not empty.
            return _locationManager.NctToEject;
        }

        /// <summary>
        /// Return the inserted Chip plate through the feeder to the user
        /// </summary>
        public void ReturnInsertedNCT()
        {
            // Used by RetrieveNCT for an empty barcode and by the insertion and push-back handlers
            // to send a plate straight back. It skips the lift and chip checks of
            // RetrieveNCT(long) and does not add the plate to the eject list.
            if (!_locationManager.IsInstrumentAvailable())
            {
                throw new ManagedException(ErrorCodes.Instrument_NotReady,
                    "The instrument is not in ready to use");
            }

            // Should be no chip in the Chip plate
            long? nctId = _locationManager.GetNctInInsertionLocation();
            // The id found at the insertion location is passed to the eject request as returned,
            // null included.
            StartEjectNct startEjectNct = new(_manufacturingOrderGenerator);
            startEjectNct.Request(nctId);
        }

        /// <summary>
        /// Retrieve Chip plate by identifier
        /// </summary>
        /// <param name="nctId">identifier of the Chip plate to retrieve</param>
        public void RetrieveNCT(long nctId)
        {
            // Checks if instrument is OK
            if (!_locationManager.IsInstrumentAvailable())
            {
                throw new ManagedException(ErrorCodes.Instrument_NotReady,
                    "The instrument is not in ready to use");
            }

            // Ejection and insertion exclude each other: ejection is refused while an insertion
            // request is pending, and RequestNctInsertion is refused while a plate is queued for
            // ejection.
            if (_nctInsertRequested)
            {
                throw new ManagedException(ErrorCodes.UnloadingRequestWhileWaitingForInsertion,
                    "Impossible to request a Chip plate unloading when a Chip plate insertion is being requested");
            }

            // Checks Chip plate exists
            INctDal nctDal = _dalSupervisionFacade.GetNct(nctId);
            if (nctDal == null)
            {
                throw new ManagedException(ErrorCodes.NctNotFound, "Chip plate not found",
                    $"Chip plate {nctId} not found in the database");
            }

            // Same numeric Slot1 to Slot8 range test as in AssociateChipAndProcessings.
            if (nctDal.LoaderLocationId < LoaderLocation.Slot1 || nctDal.LoaderLocationId > LoaderLocation.Slot8)
            {
                throw new ManagedException(ErrorCodes.EjectNctOutsideLift, "Forbidden to request eject Chip plate outside the lift");
            }

            // A plate with no chip records counts as retrievable; otherwise every chip must be
            // ready to be associated or ejected and located at the loader.
            if (!IsNctRetrievableForChipsOnNct(nctId))
            {
                throw new ManagedException(ErrorCodes.EjectNctInNotAllowedRequestStatus, "Forbidden to eject Chip plate in process");
            }

            // The plate is queued for ejection before the request is issued, which from then on
            // blocks associations on it and new insertion requests.
            _locationManager.AddNctToEject(nctId);
            StartEjectNct startEjectNct = new(_manufacturingOrderGenerator);
            startEjectNct.Request(nctId);
        }

        /// <summary>
        /// Start a new job
        /// </summary>
        /// <param name="job">job to start</param>
        public void StartProcess(JobPoco job)
        {
            // Check job exists on database
            _dalSupervisionFacade.GetJob(job.JobID, true);

            // Check chips aren't already processed (due to restart) (completed or fail)
            if (IsChipsJobAlreadyStartedOrCompletedOrFail(job.JobID))
            {
                throw new ManagedException(ErrorCodes.JobAlreadyInProcessCompletedOrFail, "Forbidden to start a job already in process completed or failed");
            }

            // Checks if instrument is ready
            if (!_locationManager.IsInstrumentAvailable())
            {
                throw new ManagedException(ErrorCodes.Instrument_NotReady,
                    "The instrument is not in ready to use");
            }

            // Readiness is checked per capability. Thermocycling matters only if a chip of the job
            // has a Partition, Amplification or Release step, and scanning only if one has a Scan
            // step, so a scan-only job can start while thermocycling is not ready.
            List<IChipDal> chips = _locationManager.GetChipsByJob(job.JobID);
            if (!_globalInstrument.IsReadyForThermocycling)
            {
                if (chips.Any(c => c.JobSteps.Value.HasFlag(JobStep.Partition) || c.JobSteps.Value.HasFlag(JobStep.Amplification) || c.JobSteps.Value.HasFlag(JobStep.Release)))
                    throw new ManagedException(ErrorCodes.Instrument_NotReady,
                "The instrument is not in ready to use");
            }
            if (!_globalInstrument.IsReadyForScanning)
            {
                if (chips.Any(c => c.JobSteps.Value.HasFlag(JobStep.Scan)))
                    throw new ManagedException(ErrorCodes.Instrument_NotReady,
                "The instrument is not in ready to use");
            }

            // Temperature is checked after readiness, so an excessive internal temperature is
            // reported only for an otherwise startable job.
            if (_featuresManager.IsInternalTemperatureExcessive())
            {
                throw new ManagedException(ErrorCodes.InternalTemperatureExcessive, "Excessive internal temperature");
            }

            // Finally starts job
            StartProcessJob startProcess = new(_manufacturingOrderGenerator);
            // The priority given in the request travels with the start request.
            startProcess.Request(job.JobID, job.Priority);
        }

        private bool IsAllChipOnNctIsNotInProcess(List<IChipDal> chipsOnNCT)
        {
            // All returns true for an empty list.
            return chipsOnNCT.All(a =>
                a.IsChipNotInProcess());
        }

        private bool IsNctRetrievableForChipsOnNct(List<IChipDal> chipsOnNCT)
        {
            // An empty list also returns true here, since All holds when there is nothing to test.
            return chipsOnNCT.All(a =>
                a.IsReadyToBeAssociatedOrEjected() && a.CurrentLocation == RoboticLocation.Loader);
        }

        private bool IsNctRetrievableForChipsOnNct(long nctId)
        {
            List<IChipDal> chipsOnNCT = _dalSupervisionFacade.GetChipsByNct(nctId);
            // A null or empty chip list means a plate without chips, which may always be ejected.
            if (chipsOnNCT == null || chipsOnNCT.Count == 0)
            {
                return true;
            }
            return IsNctRetrievableForChipsOnNct(chipsOnNCT);
        }

        /// <summary>
        /// Progress in percent: 100 once amplification is flagged OK, a live ratio while the chip
        /// sits in a thermocycler that is thermocycling, otherwise 0 (also for a null chip).
        /// </summary>
        private int computeAmplficationProgression(IChipDal chip)
        {
            int percentage = 0;
            if (chip == null)
            {
                return percentage;
            }

            if (chip.AmplifiedFlag == ChipFlags.OK)
            {
                percentage = 100;
            }
            else if (chip.CurrentLocation == RoboticLocation.TC1_1
                 || chip.CurrentLocation == RoboticLocation.TC1_2
                 || chip.CurrentLocation == RoboticLocation.TC1_3)
            {
                if (_globalInstrument.TC1thermocyclingStatus == ThermocyclingStatus.Thermocycling)
                {
                    (List<ushort> AmplificationStepsList, List<ushort> TotalAmplificationsList) = _globalInstrument.GetAmplificationStepsStatus(ThermoID.TC1);

                    // TC1 positions index the step lists by their raw enum value, while TC2
                    // positions are rebased by subtracting TC2_1.
                    int index = (int)chip.CurrentLocation.Value;

                    if (TotalAmplificationsList != null && TotalAmplificationsList[index] > 0)
                    {
                        // Example: 15 steps done out of 40 gives 37.5, which Math.Round turns into
                        // 38. A total of 0 leaves the result at 0 and avoids a division by zero.
                        percentage = (int)Math.Round((float)AmplificationStepsList[index] / (float)TotalAmplificationsList[index] * 100);
                    }
                }
            }
            else if (chip.CurrentLocation == RoboticLocation.TC2_1
                || chip.CurrentLocation == RoboticLocation.TC2_2
                || chip.CurrentLocation == RoboticLocation.TC2_3)
            {
                if (_globalInstrument.TC2thermocyclingStatus == ThermocyclingStatus.Thermocycling)
                {
                    (List<ushort> AmplificationStepsList, List<ushort> TotalAmplificationsList) = _globalInstrument.GetAmplificationStepsStatus(ThermoID.TC2);

                    int index = (int)chip.CurrentLocation.Value - (int)RoboticLocation.TC2_1;

                    if (TotalAmplificationsList != null && TotalAmplificationsList[index] > 0)
                    {
                        percentage = (int)Math.Round((float)AmplificationStepsList[index] / (float)TotalAmplificationsList[index] * 100);
                    }
                }
            }

            return percentage;
        }


        /// <summary>
        /// Get list of chips on board and not ejected
        /// </summary>
        /// <returns>list of chips on board and not ejected</returns>
        public List<ChipOnBoardPoco> GetChipsOnBoard()
        {
            var outputValue = new List<ChipOnBoardPoco>();
            // Chips are grouped by plate, so retrievability is computed once per plate and shared
            // by all its chips.
            var nctgroups = _dalSupervisionFacade.GetChipsOnBoard().GroupBy(a => new { a.NctId });
            foreach (List<IChipDal> nctgroup in nctgroups.Select(grp => grp.ToList()))
            {
                var isNCTRetrievable = IsNctRetrievableForChipsOnNct(nctgroup);
                foreach (IChipDal chip in nctgroup)
                {
                    // Chambers stays null when the chip has no scanning status yet.
                    Dictionary<string, (ChipFlags, List<FlashLedsID>?)> chipChambers = null;
                    if (chip.ChipChambersScanningStatus != null)
                    {
                        chipChambers = new Dictionary<string, (ChipFlags, List<FlashLedsID>?)>();

                        ScanningForm scanningSettings = null;
                        // The scan program is parsed without instrument limits, just to list its
                        // channels; with no program, each chamber's channel list is null.
                        if (!string.IsNullOrEmpty(chip.ScanProgram))
                        {
                            var program = new ParserXML();
                            program.ParseXMLContentToScanningProgram(chip.ScanProgram);
                            scanningSettings = program.ScanningProgram;
                        }

                        foreach (KeyValuePair<string, ChipFlags> kvp in chip.ChipChambersScanningStatus)
                        {
                            // Only chambers whose mask bits are all set in ChambersMaskToScan are
                            // reported: with a mask of 0x0005, a chamber mask of 0x0004 is kept
                            // and 0x0002 is dropped.
                            int chamber = kvp.Key.ConvertRubyChamberToBinaryMask();
                            if ((chip.ChambersMaskToScan & chamber) == chamber)
                            {
                                (ChipFlags, List<FlashLedsID>?) chan;
                                chan.Item1 = kvp.Value;
                                if (scanningSettings?.Channels == null)
                                {
                                    chan.Item2 = null;
                                }
                                else
                                {
                                    // Every kept chamber gets the same channel list, one
                                    // IlluminationID per channel in program order.
                                    chan.Item2 = new List<FlashLedsID>();
                                    foreach (Channel channel in scanningSettings.Channels)
                                    {
                                        chan.Item2.Add(channel.IlluminationID);
                                    }
                                }

                                chipChambers[kvp.Key] = chan;
                            }
                        }
                    }

                    // Stitching info is fixed at three tiles across and one down for every chip.
                    var stitchingInfo = new TilesChamberInfo { TileNbX = 3, TileNbY = 1 };
                    // True when every chip of the plate sits at the loader in NoJobDefined,
                    // NotStarted, Completed or Failed.
                    var allChipBeingScan = nctgroup.All(c => c.CurrentLocation == RoboticLocation.Loader && (c.State == ChipState.NoJobDefined || c.State == ChipState.NotStarted || c.State == ChipState.Completed || c.State == ChipState.Failed));
                    // A cancelled chip reads Cancelled only once its whole plate has settled, and
                    // Cancelling before that. Other chips map their ChipState by name onto
                    // ChipStatus, so Enum.Parse throws ArgumentException for any state name
                    // ChipStatus lacks.
                    var progressionStatus = chip.Cancelled switch
                    {
                        true when allChipBeingScan => ChipStatus.Cancelled,
                        true => ChipStatus.Cancelling,
                        _ => ((ChipStatus)Enum.Parse(typeof(ChipStatus), $"{chip.State}"))
                    };
                    // ETA is rounded up to the next whole minute while ETD is passed as is; NctID
                    // uses NctId.Value, so every chip on board must have a plate.
                    var chipReadStatus = new ChipOnBoardPoco
                    {
                        Barcode = chip.BarCode,
                        ETA = RoundUp(_estimTimeManager.GetChipETA(chip.BarCode), TimeSpan.FromMinutes(1)),
                        ETD = _estimTimeManager.GetChipETD(chip.BarCode),
                        StitchingInfo = stitchingInfo,
                        JobID = chip.JobId,
                        AssociationTime = chip.DateTimeAssociation,
                        NctID = chip.NctId.Value,
                        IsNCTRetrievable = isNCTRetrievable,
                        ProgressionStatus = progressionStatus,
                        PositionOnNCT = chip.OriginalLocation,
                        PartitionedFlag = chip.PartitionedFlag,
                        AmplifiedFlag = chip.AmplifiedFlag,
                        ChipChambersScanningStatus = chip.ChipChambersScanningStatus,
                        ScanProgram = chip.ScanProgram,
                        Kind = chip.Kind,
                        ChambersMaskToScan = chip.ChambersMaskToScan,
                        AmplificationProgress = computeAmplficationProgression(chip),
                        ReleasedFlag = chip.ReleasedFlag,
                        Chambers = chipChambers,
                    };
                    outputValue.Add(chipReadStatus);
                }
            }

            return outputValue;
        }

        /// <summary>
        /// Rounds up to a multiple of d with integer tick arithmetic: 10:03:20 becomes 10:04:00,
        /// while 10:03:00 is already a multiple and stays. A null input is returned unchanged, and
        /// Kind is preserved.
        /// </summary>
        private static DateTime? RoundUp(DateTime? dtIn, TimeSpan d)
        {
            if (!dtIn.HasValue)
                return dtIn;
            var dt = dtIn.Value;
            return new DateTime((dt.Ticks + d.Ticks - 1) / d.Ticks * d.Ticks, dt.Kind);
        }

        /// <summary>
        /// An NCTPoco with default fields is returned when no plate record exists at the location.
        /// </summary>
        private NCTPoco GetNctFromLoaderLocation(LoaderLocation location)
        {
            var nctPoco = new NCTPoco();
            INctDal nctDal = _dalSupervisionFacade.GetNct(location);
            if (nctDal == null)
            {
                return nctPoco;
            }

            nctPoco.NCT_ID = nctDal.Id.ToString();
            nctPoco.NctStatus = NctInsertionStatus.NewNCT;
            // The list starts with three blank slots, and each chip record fills one of them.
            nctPoco.ChipsList = new List<String> { "", "", "" };
            List<IChipDal> chips = _dalSupervisionFacade.GetChipsByNct(nctDal.Id);
            if (chips.Count > 0)
            {
                foreach (IChipDal chipDal in chips)
                {
                    // The slot index is the absolute value of the OriginalLocation's numeric value
                    // plus 101; a result outside 0 to 2 throws ArgumentOutOfRangeException.
                    nctPoco.ChipsList[Math.Abs((int)chipDal.OriginalLocation.Value + 101)] = chipDal.BarCode;
                }
            }
            else
            {
                // A plate with no chip records is reported as NoBarcode, while any chip record
                // makes it NewNCT.
                nctPoco.NctStatus = NctInsertionStatus.NoBarcode;
            }
            return nctPoco;
        }

        /// <summary>
        /// Gets information about the Chip plate at on the loading location
        /// </summary>
        /// <returns></returns>
        public NCTPoco GetNctOnLoadingLocation()
        {
            return GetNctFromLoaderLocation(LoaderLocation.InsertPosition);
        }

        /// <summary>
        /// Gets information about the Chip plate at the last inserted Chip plate position
        /// </summary>
        /// <returns></returns>
        public NCTPoco GetNctOnRetrievePosition()
        {
            // Same mapping as GetNctOnLoadingLocation, applied at the position where ejected
            // plates wait for the user.
            return GetNctFromLoaderLocation(LoaderLocation.ReturnToUserPosition);
        }

        /// <summary>
        /// Return Chips on Insert position
        /// </summary>
        /// <returns></returns>
        [Obsolete]
        public List<IChipDal> GetChipsOnInsertPosition()
        {
            return _dalSupervisionFacade.GetChipsOnInsertPosition();
        }

        /// <summary>
        /// Get one feature object
        /// </summary>
        /// <param name="featureEnum">the concerned feature</param>
        /// <returns>the concerned Feature (concept)</returns>
        public FeaturePoco GetFeature(Features featureEnum)
        {
            // The fault reason may be null; the code then reads NoError and the message is empty.
            IFeature featureInstrument = _featuresManager.GetFeature(featureEnum);
            return new FeaturePoco
            {
                Feature = featureInstrument.Feature,
                Status = featureInstrument.Status,
                Acknowledgeable = featureInstrument.Acknowledgeable,
                Level = featureInstrument.Level,
                Error = featureInstrument.ReasonInFault?.Code ?? ErrorCodes.NoError,
                ErrorMessage = featureInstrument.ReasonInFault?.Message ?? ""
            };
        }
        /// <summary>
        /// Get all the features
        /// </summary>
        /// <returns>a list of existing Features </returns>
        public List<FeaturePoco> GetFeatures()
        {
            List<FeaturePoco> features = new();
            // Each feature is looked up again through GetFeature, so both GetFeatures overloads
            // build their POCOs the same way.
            foreach (IFeature feature in _featuresManager.GetFeatures())
            {
                features.Add(GetFeature(feature.Feature));
            }
            return features;
        }

        /// <summary>
        /// Get all the features that are in the specific status
        /// </summary>
        /// <param name="status">the status </param>
        /// <returns>a list of existing Features </returns>
        public List<FeaturePoco> GetFeatures(FeatureStatus status)
        {
            List<FeaturePoco> features = new();
            foreach (IFeature feature in _featuresManager.GetFeatures(status))
            {
                features.Add(GetFeature(feature.Feature));
            }
            return features;
        }

        /// <summary>
        /// the feature has been acknowledged
        /// </summary>
        /// <param name="feature"></param>
        public void AcknowledgeFeatureInFault(Features feature)
        {
            _featuresManager.AcknowledgeFeatureInFault(feature);
        }

        /// <summary>
        /// Stop all job
        /// </summary>
        public void StopAll()
        {
            // The instrument is stopped before chips are marked cancelled. A pending insertion
            // request is withdrawn last, which also resets the IMF areas when one was pending.
            _globalInstrument.StopAll();

            // Update status of all chip to cancelled
            _locationManager.SetAllChipsToCancelled();

            // Cancel a request insert if present
            CancelRequestNctInsertion();
        }
        /// <summary>
        /// Start all job
        /// </summary>
        public void StartAll()
        {
            _globalInstrument.StartAll();
        }
        /// <summary>
        /// Prepare the instrument for shutdown
        /// </summary>
        /// <param name="openDoor">False: retrieving with inserting area unloading, True: normal unloading</param>
        public void PrepareForShutdown(bool openDoor)
        {
            // openDoor is passed through unchanged.
            _globalInstrument.PrepareForShutdown(openDoor);
        }

        /// <summary>
        /// Gets Instrument internal automate state
        /// </summary>
        /// <returns>Instrument state</returns>
        public InstrumentState GetInstrumentState()
        {
            return _globalInstrument.InstrumentState;
        }

        /// <summary>
        /// Gets shutdown internal automaton state
        /// </summary>
        /// <returns>Shutdown automaton state</returns>
        public ShutdownState GetShutdownState()
        {
            return _globalInstrument.ShutdownState;
        }

        /// <summary>
        /// Gets the state of laser warm-up (done or not)
        /// </summary>
        /// <returns>True if warmup has been done (even in simu), false otherwise</returns>
        public bool GetWarmupState()
        {
            return _globalInstrument.Optical.LedsBlock.WarmupDone;
        }

        /// <summary>
        /// Gets the internal temperature read on the RPI
        /// </summary>
        /// <returns>the internal temperature value</returns>
        public float GetInternalTemperature()
        {
            return _globalInstrument.Pressure.ReadInternalTemperature();
        }

        /// <summary>
        /// Request the insertion of a new Chip plate
        /// </summary>
        public void RequestNctInsertion()
        {
            // A repeated request while one is pending returns silently instead of throwing.
            if (_nctInsertRequested)
            {
                return;
            }

            // Insertion is refused while any plate is queued for ejection, while the loader is
            // full and while the insert area is not empty.
            if (GetNctsToEject().Count > 0)
            {
                throw new ManagedException(ErrorCodes.InsertionRequestWhileWaitingForUnloading,
                    "Impossible to request a Chip plate insertion when a Chip plate is being unloaded");
            }

            if (_locationManager.IsLoaderFull())
            {
                throw new ManagedException(ErrorCodes.InsertionRequestWhenLoaderFull,
                    "Impossible to request a Chip plate insertion when the loader is full");
            }

            if (!_globalInstrument.Loading.InsertionArea.IsInsertionAreaEmpty())
            {
                throw new ManagedException(ErrorCodes.InsertionRequestWhenInsertAreaNotEmpty,
                    "Impossible to request a Chip plate insertion when the insert area is not empty");
            }

            // All three loading-path features must be Available; any other status blocks the
            // request, and the error names the first failing feature in list order.
            List<Features> featuresMandatoryToInsertNct = new();
            featuresMandatoryToInsertNct.Add(Features.LoadingModuleInput);
            featuresMandatoryToInsertNct.Add(Features.IMF);
            featuresMandatoryToInsertNct.Add(Features.LoadingModuleOutput);
            foreach (Features featureId in featuresMandatoryToInsertNct)
            {
                if (_featuresManager.GetFeature(featureId).Status != FeatureStatus.Available)
                {
                    throw new ManagedException(ErrorCodes.InsertionRequestWhenLoadingFeatureInFault,
                        $"Impossible to request a Chip plate insertion without acknowledging the {featureId} feature");
                }
            }

            // The flag is set before the IMF is switched to waiting; every Loading event handler
            // and CancelRequestNctInsertion clear it again.
            _nctInsertRequested = true;
            _globalInstrument.Imf.SetAreasStates(ImfEvent.WaitNctInsertion);
        }

        /// <summary>
        /// Cancel Chip plate insertion request
        /// </summary>
        public void CancelRequestNctInsertion()
        {
            // IMF areas are reset only when a request was pending; with no pending request, the
            // call only clears the flag.
            if (_nctInsertRequested)
            {
                _globalInstrument.Imf.SetAreasStates(ImfEvent.InsertAreaEmpty);
            }
            _nctInsertRequested = false;
        }

        /// <summary>
        /// Get a specific tile for a chip, channel , chamber, Tile index
        /// </summary>
        /// <param name="chipID"></param>
        /// <param name="ChannelID"></param>
        /// <param name="ChamberName"></param>
        /// <param name="indexTile"></param>
        /// <returns></returns>
        public byte[] GetTileImage(string chipID, string ChannelID, string ChamberName, int indexTile)
        {
            // Check if the chip exist
            _dalSupervisionFacade.GetChipsByBarcode(chipID, true);

            // Check all the information
            ChipTypeManager.CheckChipInformation(chipID, ChamberName, ChannelID, indexTile);

            // Check flash led ID
            if (!Enum.TryParse(ChannelID, out FlashLedsID idChannelID))
            {
                throw new ManagedException(ErrorCodes.ChannelIDErroneous, $"Channel {idChannelID} not correct or not found");
            }
            // Enum.TryParse also accepts numeric text such as "99" and yields an undefined value,
            // so IsDefined rejects anything that is not a named FlashLedsID member.
            if (!Enum.IsDefined(typeof(FlashLedsID), idChannelID))
            {
                throw new ManagedException(ErrorCodes.ChannelIDErroneous, $"Channel {idChannelID} not correct or not found");
            }

            // Get the captureInfos
            var captureInfos = new ChipCaptureInfos
            {
                Barcode = chipID,
                ChamberName = ChamberName,
                Tile = indexTile,
                Channel = idChannelID
            };
            // Generate the tileFilename and get the bytes arrays
            string tileFileName = _imageFileManager.GetTileImageFilename(captureInfos);

            byte[] returnFileByte;
            // The file name comes from the image file manager for barcode, chamber, tile and
            // channel; a missing file is an error rather than an empty array.
            if (File.Exists(tileFileName))
            {
                returnFileByte = File.ReadAllBytes(tileFileName);
            }
            else
            {
                throw new ManagedException(ErrorCodes.TileImageFileNotFound, $"Tile Image File {tileFileName} not found");
            }

            return returnFileByte;
        }

        /// <summary>
        /// Method to get thermocycling log
        /// </summary>
        /// <param name="chipID">The chip barcode</param>
        /// <returns>all file bytes</returns>
        public byte[] GetThermocyclingLogFile(string chipID)
        {
            // Check if the chip exist
            _dalSupervisionFacade.GetChipsByBarcode(chipID, true);

            // The barcode is URI-escaped before the log file name is built, so characters such as
            // '/' or spaces become percent codes: "a/b" becomes "a%2Fb".
            string logFileName = EnvironmentManager.GetThermocyclingLogFileName(System.Uri.EscapeDataString(chipID));
            if (!File.Exists(logFileName))
            {
                throw new ManagedException(ErrorCodes.ThermoLogFileNotFound, $"Thermocycling log file {logFileName} not found");
            }

            return File.ReadAllBytes(logFileName);
        }

        /// <summary>
        /// Set the job's priority
        /// </summary>
        /// <param name="jobID">job barcode</param>
        /// <param name="jobPriority">job priority</param>
        public void SetJobPriority(string jobID, JobPriority jobPriority)
        {
            Trace.TraceInformation($"{nameof(BusinessServices)}.{nameof(SetJobPriority)} " +
                                   $"New priority for Job {jobID}: {jobPriority}");
            // Priority changes are delegated to the priority manager, which owns the job list read
            // by GetJobs and IsJobAlreadyStarted.
            _priorityManager.ChangeJobPriority(jobID, jobPriority);
        }

        public List<JobToProcess> GetJobs()
        {
            Trace.TraceInformation($"{nameof(BusinessServices)}.{nameof(GetJobs)}");
            return _priorityManager.GetJobsToProcess();
        }

        /// <summary>
        /// transmit an event that image are available
        /// </summary>
        /// <param name="jobID"></param>
        /// <param name="chipID"></param>
        /// <param name="chamberID"></param>
        /// <param name="opticalChannels"></param>
        /// <param name="x_tile"></param>
        /// <param name="y_tile"></param>
        private void OnChamberImagesAvailable(string jobID, string chipID, string chamberID,
            List<string> opticalChannels, int x_tile, int y_tile)
        {
            // Arguments are forwarded unchanged; nothing is raised when there are no subscribers.
            ChamberImagesAvailable?.Invoke(jobID, chipID, chamberID, opticalChannels, x_tile, y_tile);
        }

        /// <summary>
        /// Raised when instrument must delete all given logs
        /// </summary>
        /// <param name="purgeDate">All logs before this date will be deleted</param>
        private void OnLogsPurge(DateTime purgeDate)
        {
            // Purging is delegated entirely to the supervision facade.
            _dalSupervisionFacade.PurgeDatabase(purgeDate);
        }

        private void OnNCTInsertedIntoLoader(List<string> barcodeRead)
        {
            // The timestamp is taken on entry and reported in NCTInserted.
            DateTime dtLoading = DateTime.Now;
            // Any physical insertion ends the pending request, whatever the outcome below.
            _nctInsertRequested = false;

            try
            {
                // Checks business logic
                if (_locationManager.GetNctInInsertionLocation() != null)
                {
                    // Only one plate record may exist at the insertion location; a second plate is
                    // refused before any record is created.
                    throw new ManagedException(
                        $"New Chip plate in insertion location but a Chip plate is already present in database {_locationManager.GetNctInInsertionLocation()} !!!");
                }

                // Persist Chip plate
                INctDal nctDal = _dalSupervisionFacade.CreateNct(barcodeRead);

                // The status is chosen in priority order: loader full, then no barcode, then new
                // plate, so a full loader with blank barcodes still reports LoaderFull. In the
                // full case the plate is sent straight back, and the status stays in the pair for
                // OnNctEjected to report.
                if (_locationManager.IsLoaderFull())
                {
                    _NCTstatus.id = nctDal.Id;
                    _NCTstatus.state = NctInsertionStatus.LoaderFull;

                    // Return Chip plate
                    ReturnInsertedNCT();
                }
                else if (barcodeRead.All(x => string.IsNullOrEmpty(x)))
                {
                    _NCTstatus.id = nctDal.Id;
                    _NCTstatus.state = NctInsertionStatus.NoBarcode;
                }
                else
                {
                    _NCTstatus.id = nctDal.Id;
                    _NCTstatus.state = NctInsertionStatus.NewNCT;
                }

                List<string> chipIDs = new();
                // Null barcodes become empty strings, so subscribers always get strings, in the
                // order read.
                foreach (string chipID in barcodeRead)
                {
                    if (chipID == null)
                        chipIDs.Add("");
                    else
                        chipIDs.Add(chipID);
                }

                Trace.TraceInformation($"{nameof(BusinessServices)}.{nameof(OnNCTInsertedIntoLoader)}" +
                                       $" Status: {_NCTstatus.state}, ID: {_NCTstatus.id}");

                NCTInserted?.Invoke(chipIDs, dtLoading, _NCTstatus.state);
            }
            catch (Exception e)
            {
                // The error is traced and rethrown to the Loading module that raised the event,
                // and NCTInserted is not raised. A failure inside ReturnInsertedNCT, such as an
                // unavailable instrument, also ends up here.
                Trace.TraceError($"{nameof(BusinessServices)}.{nameof(OnNCTInsertedIntoLoader)} error:{e.Message}");
                throw e;
            }
        }

        private void OnNCTRetrievedByUser()
        {
            _nctInsertRequested = false;
            try
            {
                Trace.TraceInformation(nameof(BusinessServices) + "." + nameof(OnNCTRetrievedByUser));
                // Get chip number in the Chip plate to remove in the Loader location or the Return location
                long? nctId = _locationManager.GetNctInReturnLocation();
                if (nctId == null)
                {
                    nctId = _locationManager.GetNctInInsertionLocation();
                }

                // With no plate at either location only a warning is traced; the finally block
                // still resets the status pair.
                if (nctId == null)
                {
                    Trace.TraceWarning(
                        $"{nameof(BusinessServices)}.{nameof(OnNCTRetrievedByUser)}: No nct in insert/return location!");
                    return;
                }

                // The plate is removed from the machine records before subscribers are told.
                _locationManager.RemoveNctFromMachine((long)nctId);
                NCTRetrievedByUser?.Invoke();
            }
            finally
            {
                // Runs on every exit, exceptions included, so the next insertion starts from
                // Undefined.
                InitializeNctStatusUndefined();
            }
        }

        private void OnNctPushBackInLoadingArea()
        {
            _nctInsertRequested = false;
            //set the state for the nct slot to Loading before to send the event.
            long? nctId = _locationManager.GetNctInReturnLocation();
            // The plate record moves from the return position back to the insert position, so
            // ReturnInsertedNCT finds it there.
            if (nctId != null)
            {
                _locationManager.UpdateMoveNct((long)nctId, LoaderLocation.InsertPosition);
            }

            // NCT_re_inserted is kept, not reset, so the NCTEjected raised for the following
            // ejection carries it; the id part of the pair is left as it was.
            _NCTstatus.state = NctInsertionStatus.NCT_re_inserted;
            ReturnInsertedNCT();
        }

        private void OnNctLoaded(LoaderLocation slot)
        {
            _nctInsertRequested = false;
            try
            {
                // Retrieves loaded Chip plate identifier on slot
                var nctDal = _dalSupervisionFacade.GetNctLoaded().Where(n => n.LoaderLocationId == slot).FirstOrDefault();
                // The plate is matched by the lift slot given in the event; no match, or no chip
                // list, ends the handler without raising NCTLoaded.
                if (nctDal == null)
                {
                    return;
                }
                // Updates the load datetime
                _dalSupervisionFacade.UpdateNctLoadingDateTime(nctDal);

                // Get chips for a Chip plate
                List<IChipDal> chipsFind = _dalSupervisionFacade.GetChipsByNct(nctDal.Id);
                if (chipsFind == null)
                {
                    return;
                }

                List<string> chipIds = new();
                // Barcodes are listed in position order NCT_1, NCT_2, NCT_3 with "" for an empty
                // position, so subscribers always get three entries.
                RoboticLocation[] roboticLocations = { RoboticLocation.NCT_1, RoboticLocation.NCT_2, RoboticLocation.NCT_3 };
                foreach (var position in roboticLocations)
                {
                    IChipDal chipDal = chipsFind.Find(a => a.OriginalLocation == position);
                    if (chipDal != null)
                    {
                        chipIds.Add(chipDal.BarCode);
                    }
                    else
                    {
                        chipIds.Add("");
                    }
                }
                NCTLoaded?.Invoke(chipIds);
            }
            finally
            {
                // The status pair is reset on every exit, including the early returns.
                InitializeNctStatusUndefined();
            }
        }

        private void OnNctEjected()
        {
            _nctInsertRequested = false;
            // Only the plate at ReturnToUserPosition is reported; without it, or without a chip
            // list, no event is raised.
            INctDal nct = _dalSupervisionFacade.GetNct(LoaderLocation.ReturnToUserPosition);
            if (nct == null)
            {
                return;
            }
            List<IChipDal> ChipOutOfTheInstrument = _dalSupervisionFacade.GetChipsOutOfTheInstrumeByNct(nct.Id);
            if (ChipOutOfTheInstrument == null)
            {
                return;
            }

            string tiffDir = EnvironmentManager.QX700InstrumentControllerImagesScanFolder.FullName;
            List<string> chipIds = new();
            // Same three-position ordering as NCTLoaded; each chip found also has its TIFF files
            // deleted, matched by barcode prefix as during association.
            RoboticLocation[] roboticLocations = { RoboticLocation.NCT_1, RoboticLocation.NCT_2, RoboticLocation.NCT_3 };
            foreach (var position in roboticLocations)
            {
                IChipDal chipDal = ChipOutOfTheInstrument.Find(a => a.OriginalLocation == position);
                if (chipDal != null)
                {
                    // Remove old tiff files
                    if (Directory.Exists(tiffDir))
                    {
                        foreach (string tiffFile in Directory.GetFiles(tiffDir, "*_*.tif").Where(f => Path.GetFileName(f).StartsWith(chipDal.BarCode + "_", StringComparison.OrdinalIgnoreCase)))
                        {
                            File.Delete(tiffFile);
                        }
                    }
                    // The reported value is UnloadedBarcode, not BarCode; a chip whose
                    // UnloadedBarcode is null shows as "".
                    if (chipDal.UnloadedBarcode != null)
                    {
                        chipIds.Add(chipDal.UnloadedBarcode);
                    }
                    else
                    {
                        chipIds.Add("");
                    }
                }
                else
                {
                    chipIds.Add("");
                }
            }
            // The status reported is whatever the pair holds: LoaderFull or NCT_re_inserted when
            // an insertion handler sent the plate back, otherwise the value left by the last reset
            // or initialization. The pair is not reset here.
            NCTEjected?.Invoke(chipIds, _NCTstatus.state);
        }

        private (float m_TemperatureMin, float m_TemperatureMax, float m_PressureMax) GetXmlTemperaturePressureRanges()
        {
            float temperatureMin;
            float temperatureMax;
            // Temperature limits come from Thermo1 when it is ready, otherwise from Thermo2; the
            // pressure ceiling comes from the pressure module.
            if (_globalInstrument.Thermo1.IsReady)
            {
                (temperatureMin, temperatureMax) = _globalInstrument.Thermo1.GetTemperatureRange();
            }
            else
            {
                (temperatureMin, temperatureMax) = _globalInstrument.Thermo2.GetTemperatureRange();
            }
            float pressureMax = _globalInstrument.Pressure.GetPressureRange().MaxPressure;
            return new(temperatureMin, temperatureMax, pressureMax);
        }

        /// <summary>
        /// Validation only: the parser's result is discarded, and the generic argument serves just
        /// to pick the parser by type test. An empty program is skipped.
        /// </summary>
        private void ParseXml<T>(string content, T xmlType, string name)
        {
            if (string.IsNullOrEmpty(content))
                return;
            try
            {
                var parser = new ParserXML();
                // Pressure programs are checked against temperature and pressure limits,
                // thermocycling programs against temperature limits only, and scanning programs
                // against the camera's exposure range.
                if (xmlType is PressureCycle)
                {
                    (float m_TemperatureMin, float m_TemperatureMax, float m_PressureMax) = GetXmlTemperaturePressureRanges();
                    parser.ParseXMLContentToPressureProgram(content, m_TemperatureMin, m_TemperatureMax, m_PressureMax);
                }

                if (xmlType is ThermoCycle)
                {
                    (float m_TemperatureMin, float m_TemperatureMax, float m_PressureMax) = GetXmlTemperaturePressureRanges();
                    parser.ParseXMLContentToThermocyclingProgram(content, m_TemperatureMin, m_TemperatureMax);
                }

                if (xmlType is ScanningForm)
                {
                    (double m_WhiteLedChannelExposureMin, double m_WhiteLedChannelExposureMax) = _globalInstrument.Optical.CameraModule.GetRangeExposure();
                    parser.ParseXMLContentToScanningProgram(content, m_WhiteLedChannelExposureMin, m_WhiteLedChannelExposureMax);
                }
            }
            catch (ManagedException e)
            {
                // A ManagedException is rethrown with the same Code and a message prefixed by the
                // program name and hex error code, for example "Release program file: 0x1F - ..."
                // for error code 31. Other exception types pass through unchanged.
                throw new ManagedException(e.Code, $"{name} program file: 0x{e.ErrorCode:X} - {e.Message}");
            }
        }

        private void NotifyFeatureStatusChanged(FeaturePoco poco)
        {
            // An IMF fault is also reported as an ejection with three blank barcodes and
            // ImfKilled, before the feature change is forwarded.
            if (poco.Feature == Features.IMF && poco.Status == FeatureStatus.InFault)
            {
                NCTEjected?.Invoke(new List<string>(){"", "", ""}, NctInsertionStatus.ImfKilled);
            }
            FeatureStatusChanged?.Invoke(poco);
        }

        private void NotifyInsertedNctInit()
        {
            // The priority manager's initialization signal puts the pair in Initialization with id
            // 0 until the next insertion or reset.
            _NCTstatus.state = NctInsertionStatus.Initialization;
            _NCTstatus.id = 0;
        }

        /// <summary>
        /// Init local variable for status and id of last inserted and rejected NCT
        /// To execute on OnNCTInsertedIntoLoader(), OnNctLoaded() and OnNCTRetrievedByUser()
        /// </summary>
        private void InitializeNctStatusUndefined()
        {
            // Undefined with id 0 is the neutral value set at construction and after a plate is
            // loaded or retrieved by the user.
            _NCTstatus.state = NctInsertionStatus.Undefined;
            _NCTstatus.id = 0;
        }
    }
}
