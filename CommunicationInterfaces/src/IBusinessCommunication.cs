using CommunicationPocos;
using CommonDataEnumTypes;
using GalvoTro.Communication.Grpc.Shared;
using System;
using System.Collections.Generic;

namespace CommunicationInterfaces
{
    /// <summary>
    /// Contract used by the business layer for chips, jobs, features and chamber images. Commands
    /// return nothing and report their outcome through the events declared below, so callers must
    /// subscribe before issuing commands whose result they need.
    /// </summary>
    public interface IBusinessCommunication : ICommunicationModule
    {
        #region Commands
        /// <summary>
        /// Associate the chip with the process done on it in order to prepare them
        /// </summary>
        public void AssociateChipAndProcessings(ChipAndProcessingsPoco chipAndProcessingsPoco);

        /// <summary>
        /// Start the process of theNCT in queue
        /// </summary>
        public void StartProcess(JobPoco job);

        /// <summary>
        /// Load the chips on instrument
        /// </summary>
        public void LoadChipsOnBoard(StringListPoco chips);

        /// <summary>
        /// Retrieve a chip from instrument
        /// </summary>
        public void RetrieveNCT(ChipOnBoardPoco chip);

        /// <summary>
        /// Get the status on a specific feature
        /// </summary>
        public FeaturePoco GetFeature(Features feature);

        /// <summary>
        /// Get the statuses on all features
        /// </summary>
        public List<FeaturePoco> GetAllFeatures();

        /// <summary>
        /// Get the features having a specific status
        /// </summary>
        public List<FeaturePoco> GetFeatures(FeatureStatus status);


        /// <summary>
        /// Acknowledges a feature that is in fault. A status change, if one follows, is reported
        /// through FeatureStatusChanged rather than by a return value.
        /// </summary>
        public void AcknowledgeFeatureInFault(Features feature);

        /// <summary>
        /// Returns the NCTPoco found at the loading location; the contract does not say what is
        /// returned when that location is empty.
        /// </summary>
        public NCTPoco GetNctOnLoadingLocation();

        #endregion

        #region Events
        /// <summary>
        /// Notify that a NCT has been inserted
        /// </summary>
        public event Action<NCTPoco> NCTInserted;

        /// <summary>
        /// Notify that a NCT has been pushed on loader after retrieving
        /// </summary>
        public event Action NCTRetrievedByUser;

        /// <summary>
        /// Notify that a NCT as been loaded on instrument
        /// </summary>
        public event Action<NCTPoco> NCTLoaded;

        /// <summary>
        /// Notify that a NCT as been ejected
        /// </summary>
        public event Action<NCTPoco> NCTEjected;

        /// <summary>
        /// notify that chambers images are available
        /// </summary>
        public event Action<ChamberImageInformationPoco> ChamberImagesAvailable;

        /// <summary>
        /// Retrieve the thumnail of chamber
        /// </summary>
        /// <param name="chipID">chip ID</param>
        /// <param name="ChannelID">color channel ID</param>
        /// <param name="ChamberName">chamber name (CH1)</param>
        /// <param name="indexTile">tile index</param>
        /// <returns>png data</returns>
        public ByteArrayPoco GetTileImage(string chipID, string ChannelID, string ChamberName, int indexTile);

        /// <summary>
        /// notify that a feature status has changed
        /// </summary>
        public event Action<FeaturePoco> FeatureStatusChanged;

        /// <summary>
        /// Set the priority of a job
        /// </summary>
        /// <param name="jobID">ID of the job</param>
        /// <param name="jobPriority">new priority</param>
        public void SetJobPriority(string jobID, JobPriority jobPriority);

        /// <summary>
        /// Get the job list
        /// </summary>
        /// <returns>The list of jobs</returns>
        public List<JobPoco> GetJobs();

        /// <summary>
        /// Cancel all jobs relative to a chip
        /// </summary>
        /// <param name="chip">chip to cancel</param>
        public void CancelChip(ChipOnBoardPoco chip);

        /// <summary>
        /// Cancel a job
        /// </summary>
        /// <param name="job">job to cancel</param>
        public void CancelJob(JobPoco job);
        #endregion
    }
}
