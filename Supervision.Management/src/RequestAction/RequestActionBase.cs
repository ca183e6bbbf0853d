using CommonData.Interfaces;
using CommonDataEnumTypes;
using Supervision.Management.Managers;
using Supervision.Management.WorkingRequests;

namespace Supervision.Management.RequestAction
{
	/// <summary>
	/// Request action base.
	/// </summary>
	public abstract class RequestActionBase : IRequestAction
	{

		#region Fields

		/// <summary>
		/// Manufacturing order generator.
		/// </summary>
		private IManufacturingOrderGenerator _manufacturingOrderGenerator;

		#endregion

		#region Properties

		/// <summary>
		/// Each subclass overrides this with its own RequestActionName. The base stamps it onto
		/// every working request it builds, and ActionsResolver keys the action by it.
		/// </summary>
		public virtual RequestActionName Name
		{
			get;
		}

		#endregion

		#region Method

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="manufacturingOrderGenerator">Manufacturing order generator.</param>
		public RequestActionBase(IManufacturingOrderGenerator manufacturingOrderGenerator)
		{
			// Every helper below hands its finished request to this generator. It is set once here
			// and never replaced.
			_manufacturingOrderGenerator = manufacturingOrderGenerator;
		}

		/// <summary>
		/// Create working request without any action data.
		/// </summary>
		/// <param name="manufacturingOrder">Manufacturing order.</param>
		protected void CreateWorkingRequestWithoutData(IManufacturingOrder manufacturingOrder = null)
		{
			// Builds a request with an empty data list, for actions whose name alone says what to
			// do.
			NotifyManufacturingOrderGenerator(CreateWorkingRequest(manufacturingOrder));
		}

		/// <summary>
		/// Create working request with job id and priority action datas.
		/// </summary>
		/// <param name="jobId">Job id.</param>
		/// <param name="jobPriority">Job priority.</param>
		/// <param name="manufacturingOrder">Manufacturing order.</param>
		protected void CreateWorkingRequestWithJobIdAndPriority(string jobId, JobPriority jobPriority, IManufacturingOrder manufacturingOrder = null)
		{
			// Each data entry copies the request Id so it can be matched back to its request. The
			// Id is read after the request has been built.
			WorkingRequest workingRequest = CreateWorkingRequest(manufacturingOrder);
			workingRequest.WorkingRequestDatas.Add(new WorkingRequestData
			{
				WorkingRequestId = workingRequest.Id,
				Name = OrderDataName.JobId,
				Value = jobId
			});
			// Priority is stored as the enum member name rather than its numeric value, so readers
			// must parse it by name.
			workingRequest.WorkingRequestDatas.Add(new WorkingRequestData
			{
				WorkingRequestId = workingRequest.Id,
				Name = OrderDataName.JobPriority,
				Value = jobPriority.ToString()
			});
			NotifyManufacturingOrderGenerator(workingRequest);
		}

		/// <summary>
		/// Create working request with nct id action data.
		/// </summary>
		/// <param name="nctId">Nct id.</param>
		/// <param name="manufacturingOrder">Manufacturing order.</param>
		protected void CreateWorkingRequestWithNctId(long? nctId, IManufacturingOrder manufacturingOrder = null)
		{
			WorkingRequest workingRequest = CreateWorkingRequest(manufacturingOrder);
			// A null NCT id still adds an NCTId entry, with an empty value, so the key is always
			// present for this helper.
			workingRequest.WorkingRequestDatas.Add(new WorkingRequestData
			{
				WorkingRequestId = workingRequest.Id,
				Name = OrderDataName.NctId,
				Value = nctId == null ? string.Empty : nctId.ToString()
			});
			NotifyManufacturingOrderGenerator(workingRequest);
		}

		/// <summary>
		/// Create working request with job id and nct id action datas.
		/// </summary>
		/// <param name="jobId">Job id.</param>
		/// <param name="nctId">Nct id.</param>
		/// <param name="manufacturingOrder">Manufacturing order.</param>
		protected void CreateWorkingRequestWithJobIdAndNctId(string jobId, long nctId, IManufacturingOrder manufacturingOrder = null)
		{
			// Entries are added in a fixed order (JobId, then NCTId), matching the parameter
			// order.
			WorkingRequest workingRequest = CreateWorkingRequest(manufacturingOrder);
			workingRequest.WorkingRequestDatas.Add(new WorkingRequestData
			{
				WorkingRequestId = workingRequest.Id,
				Name = OrderDataName.JobId,
				Value = jobId
			});
			workingRequest.WorkingRequestDatas.Add(new WorkingRequestData
			{
				WorkingRequestId = workingRequest.Id,
				Name = OrderDataName.NctId,
				Value = nctId.ToString()
			});
			NotifyManufacturingOrderGenerator(workingRequest);
		}

		/// <summary>
		/// Create working request with chip ids action datas.
		/// </summary>
		/// <param name="chipIds">Chips id.</param>
		/// <param name="manufacturingOrder">Manufacturing order.</param>
		protected void CreateWorkingRequestWithChipIds(IEnumerable<string> chipIds, IManufacturingOrder manufacturingOrder = null)
		{
			WorkingRequest workingRequest = CreateWorkingRequest(manufacturingOrder);
			// Adds one ChipId entry per chip, in the given order. Duplicates are repeated, and an
			// empty sequence leaves the request with no ChipId entry.
			foreach (string chipId in chipIds)
			{
				workingRequest.WorkingRequestDatas.Add(new WorkingRequestData
				{
					WorkingRequestId = workingRequest.Id,
					Name = OrderDataName.ChipBarCode,
					Value = chipId
				});
			}

			NotifyManufacturingOrderGenerator(workingRequest);
		}

		/// <summary>
		/// Create working request with nct id and chips id action datas.
		/// </summary>
		/// <param name="nctId">Nct id.</param>
		/// <param name="chipIds">Chips id.</param>
		/// <param name="manufacturingOrder">Manufacturing order.</param>
		protected void CreateWorkingRequestWithNctIdAndChipIds(long nctId, IEnumerable<string> chipIds, IManufacturingOrder manufacturingOrder = null)
		{
			WorkingRequest workingRequest = CreateWorkingRequest(manufacturingOrder);
			workingRequest.WorkingRequestDatas.Add(new WorkingRequestData
			{
				WorkingRequestId = workingRequest.Id,
				Name = OrderDataName.NctId,
				Value = nctId.ToString()
			});
			// Unlike CreateWorkingRequestWithChipIds, all chips go into a single ChipId entry
			// joined by newlines. For example, "A1" and "B2" become "A1\nB2", and an empty
			// sequence gives an empty value.
			workingRequest.WorkingRequestDatas.Add(new WorkingRequestData
			{
				WorkingRequestId = workingRequest.Id,
				Name = OrderDataName.ChipBarCode,
				Value = string.Join("\n", chipIds)
			});

			NotifyManufacturingOrderGenerator(workingRequest);
		}

		/// <summary>
		/// Create working request with chip id action data.
		/// </summary>
		/// <param name="chipId">Chip id.</param>
		/// <param name="manufacturingOrder">Manufacturing order.</param>
		protected void CreateWorkingRequestWithChipId(string chipId, IManufacturingOrder manufacturingOrder = null)
		{
			WorkingRequest workingRequest = CreateWorkingRequest(manufacturingOrder);
			workingRequest.WorkingRequestDatas.Add(new WorkingRequestData
			{
				WorkingRequestId = workingRequest.Id,
				Name = OrderDataName.ChipBarCode,
				Value = chipId
			});

			NotifyManufacturingOrderGenerator(workingRequest);
		}

		/// <summary>
		/// Create working request with thermocycler identifier action data.
		/// </summary>
		/// <param name="thermocyclerId">Thermocycler identifier.</param>
		/// <param name="manufacturingOrder">Manufacturing order.</param>
		protected void CreateWorkingRequestWithThermocyclerId(ThermoID thermocyclerId, IManufacturingOrder manufacturingOrder = null)
		{
			WorkingRequest workingRequest = CreateWorkingRequest(manufacturingOrder);
			workingRequest.WorkingRequestDatas.Add(new WorkingRequestData
			{
				WorkingRequestId = workingRequest.Id,
				Name = OrderDataName.ThermocyclerId,
				Value = thermocyclerId.ToString()
			});
			NotifyManufacturingOrderGenerator(workingRequest);
		}

		/// <summary>
		/// Create working request with thermocycler identifier and nct id action datas.
		/// </summary>
		/// <param name="thermocyclerId">Thermocycler identifier.</param>
		/// <param name="nctId">Nct id.</param>
		/// <param name="manufacturingOrder">Manufacturing order.</param>
		protected void CreateWorkingRequestWithThermocyclerIdAndNctId(ThermoID thermocyclerId, long nctId, IManufacturingOrder manufacturingOrder = null)
		{
			WorkingRequest workingRequest = CreateWorkingRequest(manufacturingOrder);
			workingRequest.WorkingRequestDatas.Add(new WorkingRequestData
			{
				WorkingRequestId = workingRequest.Id,
				Name = OrderDataName.ThermocyclerId,
				Value = thermocyclerId.ToString()
			});
			workingRequest.WorkingRequestDatas.Add(new WorkingRequestData
			{
				WorkingRequestId = workingRequest.Id,
				Name = OrderDataName.NctId,
				Value = nctId.ToString()
			});
			NotifyManufacturingOrderGenerator(workingRequest);
		}

		/// <summary>
		/// Create working request with thermocycler identifier, job id and nct id action datas.
		/// </summary>
		/// <param name="thermocyclerId">Thermocycler identifier.</param>
		/// <param name="jobId">Job id.</param>
		/// <param name="nctId">Nct id.</param>
		/// <param name="manufacturingOrder">Manufacturing order.</param>
		protected void CreateWorkingRequestWithThermocyclerIdAndJobIdAndNctId(ThermoID thermocyclerId, string jobId, long nctId, IManufacturingOrder manufacturingOrder = null)
		{
			WorkingRequest workingRequest = CreateWorkingRequest(manufacturingOrder);
			// Entries are added in order ThermocyclerId, JobId, NCTId. The thermocycler id is
			// stored as its enum name text.
			workingRequest.WorkingRequestDatas.Add(new WorkingRequestData
			{
				WorkingRequestId = workingRequest.Id,
				Name = OrderDataName.ThermocyclerId,
				Value = thermocyclerId.ToString()
			});
			workingRequest.WorkingRequestDatas.Add(new WorkingRequestData
			{
				WorkingRequestId = workingRequest.Id,
				Name = OrderDataName.JobId,
				Value = jobId
			});
			workingRequest.WorkingRequestDatas.Add(new WorkingRequestData
			{
				WorkingRequestId = workingRequest.Id,
				Name = OrderDataName.NctId,
				Value = nctId.ToString()
			});
			NotifyManufacturingOrderGenerator(workingRequest);
		}

		/// <summary>
		/// Create working request with thermocycler identifier and chip id action datas.
		/// </summary>
		/// <param name="thermocyclerId">Thermocycler identifier.</param>
		/// <param name="chipId">Chip id.</param>
		/// <param name="manufacturingOrder">Manufacturing order.</param>
		protected void CreateWorkingRequestWithThermocyclerIdAndChipId(ThermoID thermocyclerId, string chipId, IManufacturingOrder manufacturingOrder = null)
		{
			WorkingRequest workingRequest = CreateWorkingRequest(manufacturingOrder);
			workingRequest.WorkingRequestDatas.Add(new WorkingRequestData
			{
				WorkingRequestId = workingRequest.Id,
				Name = OrderDataName.ThermocyclerId,
				Value = thermocyclerId.ToString()
			});
			workingRequest.WorkingRequestDatas.Add(new WorkingRequestData
			{
				WorkingRequestId = workingRequest.Id,
				Name = OrderDataName.ChipBarCode,
				Value = chipId
			});
			NotifyManufacturingOrderGenerator(workingRequest);
		}

		/// <summary>
		/// Create working request.
		/// </summary>
		/// <param name="manufacturingOrder">Manufacturing order.</param>
		/// <returns>Working request.</returns>
		private WorkingRequest CreateWorkingRequest(IManufacturingOrder manufacturingOrder = null)
		{
			// Name is read through the virtual property, so the subclass override decides the
			// request's action. The manufacturing order may be null when the request is not tied
			// to an existing order.
			return new WorkingRequest(Name)
			{
				ManufacturingOrder = manufacturingOrder
			};
		}

		/// <summary>
		/// Notify manufacturing order generator.
		/// </summary>
		/// <param name="workingRequest">Working request.</param>
		private void NotifyManufacturingOrderGenerator(WorkingRequest workingRequest)
		{
			// The treated date is stamped in local time just before the request is handed over. It
			// therefore records when the request was queued, not when it was built.
			workingRequest.TreatedDate = DateTime.Now;
			_manufacturingOrderGenerator.AddNewWorkingRequest(workingRequest);
		}

		#endregion

	}
}
