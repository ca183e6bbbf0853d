using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CommunicationPocos;
using CommonData.EnumTypes;
using CommonDataEnumTypes;

namespace Business.Base.Interfaces
{
    /// <summary>
    /// Actions that are seen from the GUI and newCLR.
    /// </summary>
    public interface IBusinessServices
    {
        #region Job processing

        /// <summary>
        /// Associate chip ID with script and assays.
        /// </summary>
        void AssociateChipAndProcessings(string chipID,
                                           string jobID,
                                           string partitionCycleContent,
                                           string thermoCycleContent,
                                           string releaseCycleContent,
                                           string scanProgramContent,
                                           int chambersMaskToScan);

        /// <summary>
        /// Start a job
        /// </summary>
        void StartProcess(JobPoco job);

        /// <summary>
        /// Cancel a chip
        /// </summary>
        /// <param name="chip">The chip</param>
        void CancelChip(ChipOnBoardPoco chip);

        /// <summary>
        /// Cancel a Job.
        /// </summary>
        /// <param name="job">the job</param>
        void CancelJob(JobPoco job);

        /// <summary>
        /// Receive the chipIds to read
        /// </summary>
        /// <param name="chipId1">Barcode of the chip on channel 1</param>
        /// <param name="chipId2">Barcode of the chip on channel 2</param>
        /// <param name="chipId3">Barcode of the chip on channel 3</param>
        void LoadNCTOnBoard(string chipId1, string chipId2, string chipId3);

        /// <summary>
        /// retrieve NCT
        /// </summary>
        /// <param name="nctId">Id of the requested NCT</param>
        void RetrieveNCT(long nctId);

        /// <summary>
        /// retrieve NCT using the chip Barcode
        /// </summary>
        /// <param name="barcodeChip">Barcode of the chip</param>
        void RetrieveNCT(string barcodeChip);

        /// <summary>
        /// Get the ids of the NCTs to eject
        /// </summary>
        /// <returns>id of the NCT to eject</returns>
        ReadOnlyCollection<long> GetNctsToEject();

        /// <summary>
        /// Replace the NCT inside
        /// </summary>
        void ReturnInsertedNCT();

        /// <summary>
        /// Get the chips on board from the NCT's active job
        /// </summary>
        /// <returns>the chips on board</returns>
        List<ChipOnBoardPoco> GetChipsOnBoard();

        /// <summary>
        /// Return the NCT that is loaded on the loading position scanner
        /// </summary>
        /// <returns>the NCT</returns>
        NCTPoco GetNctOnLoadingLocation();

        /// <summary>
        /// Return the NCT that is on the retrieve position scanner
        /// </summary>
        /// <returns>the NCT</returns>
        NCTPoco GetNctOnRetrievePosition();

        /// <summary>
        /// Get the features of the instrument
        /// </summary>
        /// <returns>the features</returns>
        List<FeaturePoco> GetFeatures();

        /// <summary>
        /// Get all features with given status.
        /// </summary>
        /// <param name="status">the status</param>
        /// <returns>the features</returns>
        List<FeaturePoco> GetFeatures(FeatureStatus status);

        /// <summary>
        /// Get a feature.
        /// </summary>
        /// <param name="featureEnum">the feature enum</param>
        /// <returns>The feature</returns>
        FeaturePoco GetFeature(Features featureEnum);

        /// <summary>
        /// Acknowledge that the instrument has seen a FaultAvailable event for a feature.
        /// </summary>
        /// <param name="feature">The feature.</param>
        void AcknowledgeFeatureInFault(Features feature);

        /// <summary>
        /// stop all
        /// </summary>
        void StopAll();

        /// <summary>
        /// start all
        /// </summary>
        void StartAll();

        /// <summary>
        /// Prepares the instrument for shutdown.
        /// </summary>
        /// <param name="openDoor">Indicates if the door should be opened at end.</param>
        void PrepareForShutdown(bool openDoor);

        /// <summary>
        /// Get the shutdown process state.
        /// </summary>
        /// <returns>Shutdown state.</returns>
        ShutdownState GetShutdownState();

        /// <summary>
        /// Get the instrument state.
        /// </summary>
        /// <returns>the instrument state</returns>
        InstrumentState GetInstrumentState();

        /// <summary>
        /// Get the out of warm up flag.
        /// </summary>
        /// <returns>True when out of warm up. False when in warm up</returns>
        bool GetWarmupState();

        /// <summary>
        /// Get the internal temperature.
        /// </summary>
        float GetInternalTemperature();

        /// <summary>
        /// Returns nothing, so a caller learns that an NCT has actually been inserted from the
        /// NCTInserted event, not from this call.
        /// </summary>
        void RequestNctInsertion();

        /// <summary>
        /// Takes no argument, so it cannot pick out one request among several; it is the
        /// counterpart of RequestNctInsertion.
        /// </summary>
        void CancelRequestNctInsertion();

        /// <summary>
        /// Events raised when an NCT is inserted and waiting for user commands
        /// </summary>
        event Action<List<string>, DateTime, NctInsertionStatus> NCTInserted;


        /// <summary>
        /// Events raised when the user has pressed the NCT request button.
        /// </summary>
        event Action NCTRetrievedByUser;

        /// <summary>
        /// Events raised when the NCT was loaded in the roller
        /// </summary>
        event Action<List<string>> NCTLoaded;


        /// <summary>
        /// Events raised when the NCT has been ejected in the interior
        /// </summary>
        event Action<List<string>, NctInsertionStatus> NCTEjected;

        /// <summary>
        /// Events raised when the images of a chamber are available on the network
        /// Parameter 1: Path of images on each tile
        /// Parameter 2: chamber name: A1
        /// Parameter 3: Channel Id A
        /// Parameter 4: Chip ID (22 digit)
        /// Parameter 5: the number of cycle were the image was taken
        /// Parameter 6: Number of images per tile
        /// </summary>
        event Action<string, string, string, List<string>, int, int> ChamberImagesAvailable;

        /// <summary>
        /// Get the image of a tile.
        /// </summary>
        /// <param name="chipID">The chip identifier.</param>
        /// <param name="ChannelID">The channel identifier.</param>
        /// <param name="ChamberName">The chamber name.</param>
        /// <param name="indexTile">The tile index.</param>
        /// <returns>the bytes of the image</returns>
        byte[] GetTileImage(string chipID, string ChannelID, string ChamberName, int indexTile);

        /// <summary>
        /// Keyed only by the chip ID, like GetTileImage, and returns raw bytes; the contract fixes
        /// no text encoding or file format, so the caller must know how to read the log.
        /// </summary>
        byte[] GetThermocyclingLogFile(string chipID);

        /// <summary>
        /// Occurs when the status of a feature changes.
        /// </summary>
        event Action<FeaturePoco> FeatureStatusChanged;

        /// <summary>
        /// Identifies the job by its string ID, whereas StartProcess and CancelJob take a JobPoco;
        /// pass the same jobID that was given to AssociateChipAndProcessings.
        /// </summary>
        void SetJobPriority(string jobID, JobPriority jobPriority);

        /// <summary>
        /// The job type is written with its full namespace because this file has no using directive
        /// for Supervision.Management. The result is a mutable List, and the contract does not say
        /// whether changing it affects the service's own job list.
        /// </summary>
        List<Supervision.Management.JobToProcess> GetJobs();
        #endregion
    }
}
