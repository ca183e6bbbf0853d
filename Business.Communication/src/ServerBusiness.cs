/*
 * Adapts the business services layer to this server module: calls from the interface are forwarded
 * to IBusinessServices, with POCOs unpacked into plain arguments or results repacked into POCOs.
 * In the other direction, events raised by the services are caught by private handlers and raised
 * again as this class's own events carrying POCOs. The constructor subscribes six service events
 * and the finalizer removes the same six handlers. Results are converted where needed, such as raw
 * tile bytes into ByteArrayPoco and JobToProcess items into JobPoco.
 */
using System;
using System.Collections.Generic;
using Business.Base.Interfaces;
using CommonData.EnumTypes;
using CommonDataEnumTypes;
using CommunicationInterfaces;
using CommunicationPocos;
using GalvoTro.Communication.Grpc.Server;
using GalvoTro.Communication.Grpc.Shared;
using Supervision.Management;

namespace Business.Communication
{
    public class ServerBusiness : ServerModuleBase,IBusinessCommunication, ICommunicationModule
    {
        private readonly IBusinessServices _businessServices;

        /// <summary>
        /// Handlers are attached here, so the events below fire only through the services instance
        /// passed in at construction.
        /// </summary>
        public ServerBusiness(IBusinessServices businessServices, IServerProxy serverProxy) : base(serverProxy)
        {
            _businessServices = businessServices;
            _businessServices.NCTInserted += OnNCTInserted;
            _businessServices.NCTRetrievedByUser += OnNCTRetrievedByUser;
            _businessServices.NCTLoaded += OnNCTLoaded;
            _businessServices.NCTEjected += OnNCTEjected;
            _businessServices.ChamberImagesAvailable += OnChamberImagesAvailable;
            _businessServices.FeatureStatusChanged += NotifyFeatureStatusChanged;
        }

        ~ServerBusiness()
        {
            _businessServices.NCTInserted -= OnNCTInserted;
            _businessServices.NCTRetrievedByUser -= OnNCTRetrievedByUser;
            _businessServices.NCTLoaded -= OnNCTLoaded;
            _businessServices.NCTEjected -= OnNCTEjected;
            _businessServices.ChamberImagesAvailable -= OnChamberImagesAvailable;
            _businessServices.FeatureStatusChanged -= NotifyFeatureStatusChanged;
        }

        /// <summary>
        /// The arguments map by position: job, chip and chamber IDs, the optical channel list, then
        /// the X and Y tile indexes. For example ("J1","C1","A",channels,2,3) yields X_Tile 2 and
        /// Y_Tile 3.
        /// </summary>
        private void OnChamberImagesAvailable(string arg1, string arg2, string arg3, List<string> arg4, int arg5, int arg6)
        {
                         // The null-conditional invoke skips raising when nothing is subscribed.
                         ChamberImagesAvailable?.Invoke(new ChamberImageInformationPoco{JobID = arg1, ChipID = arg2, ChamberID = arg3, OpticalChannels = arg4, X_Tile = arg5, Y_Tile = arg6});
        }

        /// <summary>
        /// A loaded NCT carries only its chip list; NctStatus and InsertionTime keep their default
        /// values.
        /// </summary>
        private void OnNCTLoaded(List<string> obj)
        {
            NCTLoaded?.Invoke(new NCTPoco{ChipsList = obj});
        }
        
        /// <summary>
        /// An ejection reports the status but no insertion time.
        /// </summary>
        private void OnNCTEjected(List<string> obj,NctInsertionStatus status)
        {
            NCTEjected?.Invoke(new NCTPoco{ChipsList = obj, NctStatus = status});
        }
        
        /// <summary>
        /// Insertion is the only notification that fills all three NCTPoco fields.
        /// </summary>
        private void OnNCTInserted(List<string> obj,DateTime timeInsertion, NctInsertionStatus status)
        {
            NCTInserted?.Invoke(new NCTPoco{ChipsList = obj, NctStatus = status, InsertionTime = timeInsertion});
        }

        private void OnNCTRetrievedByUser()
        {
            NCTRetrievedByUser?.Invoke();
        }

        public event Action<NCTPoco> NCTInserted;
        public event Action NCTRetrievedByUser;
        public event Action<NCTPoco> NCTLoaded;
        public event Action<NCTPoco> NCTEjected;
        public event Action<ChamberImageInformationPoco> ChamberImagesAvailable;
        public event Action<FeaturePoco> FeatureStatusChanged;


        /// <summary>
        /// The POCO's seven fields are copied out and passed in this fixed order; a null POCO
        /// throws on the first access.
        /// </summary>
        public void AssociateChipAndProcessings(ChipAndProcessingsPoco chipAndProcessingsPoco)
        {
            var chipID = chipAndProcessingsPoco.ChipID;
            var jobID = chipAndProcessingsPoco.JobID;
            var partitionContent = chipAndProcessingsPoco.PartitionContent;
            var thermocycleContent = chipAndProcessingsPoco.ThermocycleContent;
            var releaseContent = chipAndProcessingsPoco.ReleaseContent;
            var scanContent = chipAndProcessingsPoco.ScanContent;
            var chambersMaskToScan = chipAndProcessingsPoco.ChambersMaskToScan;

            _businessServices.AssociateChipAndProcessings(chipID, jobID, partitionContent, thermocycleContent, releaseContent, scanContent, chambersMaskToScan);
        }

        public void StartProcess(JobPoco job)
        {
            _businessServices.StartProcess(job);
        }

        public void CancelChip(ChipOnBoardPoco chip)
        {
            _businessServices.CancelChip(chip);
        }

        public void CancelJob(JobPoco job)
        {
            _businessServices.CancelJob(job);
        }
        

        /// <summary>
        /// The list must hold at least three entries, passed positionally as the three arguments;
        /// with fewer, indexing throws, and entries past the third are ignored.
        /// </summary>
        public void LoadChipsOnBoard(StringListPoco chips)
        {
            _businessServices.LoadNCTOnBoard(chips.stringList[0],chips.stringList[1],chips.stringList[2]);
        }

        /// <summary>
        /// Only the chip's barcode reaches the services layer.
        /// </summary>
        public void RetrieveNCT(ChipOnBoardPoco chip)
        {
            _businessServices.RetrieveNCT(chip.Barcode);
        }
        
        /// <summary>
        /// Calls the parameterless GetFeatures, unlike the status-filtered overload below.
        /// </summary>
        public List<FeaturePoco> GetAllFeatures()
        {
            return _businessServices.GetFeatures();
        }
        
        public List<FeaturePoco> GetFeatures(FeatureStatus status)
        {
            return _businessServices.GetFeatures(status);
        }
        
        public FeaturePoco GetFeature(Features feature)
        {
            return _businessServices.GetFeature(feature);
        }
        
        public void AcknowledgeFeatureInFault(Features feature)
        {
            _businessServices.AcknowledgeFeatureInFault(feature);
        }

        /// <summary>
        /// Serves both as the handler for the services' feature event and as a public method,
        /// passing the POCO on unchanged.
        /// </summary>
        public void NotifyFeatureStatusChanged(FeaturePoco poco)
        {
            FeatureStatusChanged?.Invoke(poco);
        }
        
        public void StopAll()
        {
            _businessServices.StopAll();
        }
        
        public NCTPoco GetNctOnLoadingLocation()
        {
            return _businessServices.GetNctOnLoadingLocation();
        }
        
        public ByteArrayPoco GetTileImage(string chipID, string ChannelID, string ChamberName, int indexTile)
        {
            // The services return raw bytes, which are wrapped here for transport.
            return new ByteArrayPoco(_businessServices.GetTileImage(chipID, ChannelID, ChamberName, indexTile));
        }
        
        public void SetJobPriority(string jobID, JobPriority jobPriority)
        {
            _businessServices.SetJobPriority(jobID, jobPriority);
        }
        
        /// <summary>
        /// Each job is copied into a new POCO with only its ID, priority, pending flag and user
        /// start date; an empty job sequence gives an empty list.
        /// </summary>
        public List<JobPoco> GetJobs()
        {
            List<JobPoco> returnPocos = new List<JobPoco>();
            foreach (JobToProcess job in _businessServices.GetJobs())
            {
                returnPocos.Add(new JobPoco { JobID = job.JobId, Priority = job.Priority, Pending = job.Pending, StartDate = job.UserStartDate});
            }
            return returnPocos;
        }
        
    }
}
