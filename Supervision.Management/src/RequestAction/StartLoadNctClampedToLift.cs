using CommonDataEnumTypes;
using Supervision.Management.Managers;
using System.Diagnostics;

namespace Supervision.Management.RequestAction
{
	/// <summary>
	/// Start load and clamp NCT to lift request action.
	/// </summary>
	public class StartLoadNctClampedToLift : RequestActionBase
	{

		#region Properties

		/// <summary>
		/// This name ties the action to its registration in ActionsResolver.
		/// </summary>
		public override RequestActionName Name { get => RequestActionName.StartLoadNctClampedToLift; }

		#endregion

		#region Methods

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="manufacturingOrderGenerator">Manufacturing order generator.</param>
		public StartLoadNctClampedToLift(IManufacturingOrderGenerator manufacturingOrderGenerator) : base(manufacturingOrderGenerator) { }

		/// <summary>
		/// Request.
		/// </summary>
		/// <param name="NctId">Nct id.</param>
		public virtual void Request(long NctId)
		{
			Trace.TraceInformation($"Request {Name}", $"NctId={NctId}");

			// The request carries only the NCT id and no manufacturing order.
			CreateWorkingRequestWithNctId(NctId);
		}

		#endregion

	}
}
