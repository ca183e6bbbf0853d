using CommonDataEnumTypes;
using Supervision.Management.Managers;
using System.Diagnostics;

namespace Supervision.Management.RequestAction
{
	/// <summary>
	/// Start process job request action.
	/// </summary>
	public class StartProcessJob : RequestActionBase
	{

		#region Properties

		/// <summary>
		/// This name ties the action to its registration in ActionsResolver.
		/// </summary>
		public override RequestActionName Name { get => RequestActionName.StartProcessJob; }

		#endregion

		#region Methods

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="manufacturingOrderGenerator">Manufacturing order generator.</param>
		public StartProcessJob(IManufacturingOrderGenerator manufacturingOrderGenerator) : base(manufacturingOrderGenerator) { }

		/// <summary>
		/// Request.
		/// </summary>
		/// <param name="jobId">Job id.</param>
		/// <param name="jobPriority">Job priority.</param>
		public virtual void Request(string jobId, JobPriority jobPriority)
		{
			Trace.TraceInformation($"Request {Name}", $"JobId={jobId}");

			// The job id and the priority both travel as text entries. The request is not tied to
			// a manufacturing order.
			CreateWorkingRequestWithJobIdAndPriority(jobId, jobPriority);
		}

		#endregion

	}
}
