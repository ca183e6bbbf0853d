using CommonDataEnumTypes;
using Supervision.Management.Managers;
using System.Diagnostics;

namespace Supervision.Management.RequestAction
{
	/// <summary>
	/// Start load NCT to lift request action.
	/// </summary>
	public class StartLoadNctToLift : RequestActionBase
	{

		#region Properties

		/// <summary>
		/// This name ties the action to its registration in ActionsResolver.
		/// </summary>
		public override RequestActionName Name { get => RequestActionName.StartLoadNctToLift; }

		#endregion

		#region Methods

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="manufacturingOrderGenerator">Manufacturing order generator.</param>
		public StartLoadNctToLift(IManufacturingOrderGenerator manufacturingOrderGenerator) : base(manufacturingOrderGenerator) { }

		/// <summary>
		/// Request.
		/// </summary>
		/// <param name="NctId">Nct id.</param>
		/// <param name="chipsId">Chips id.</param>
		public virtual void Request(long NctId, List<string> chipsId)
		{
			// chipsId must not be null. Otherwise string.Join throws here, before any request is
			// created.
			Trace.TraceInformation($"Request {Name}", $"NctId={NctId}, ChipsId={string.Join(" ", chipsId)}");

			// All chips travel in one newline-joined ChipId entry next to the NCTId entry.
			CreateWorkingRequestWithNctIdAndChipIds(NctId, chipsId);
		}

		#endregion

	}
}
