using CommonDataEnumTypes;
using Supervision.Management.Managers;
using System.Diagnostics;

namespace Supervision.Management.RequestAction
{
	/// <summary>
	/// Start scan chip request action.
	/// </summary>
	public class StartScanChip : RequestActionBase
	{

		#region Properties

		/// <summary>
		/// This name ties the action to its registration in ActionsResolver.
		/// </summary>
		public override RequestActionName Name { get => RequestActionName.StartScanChip; }

		#endregion

		#region Methods

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="manufacturingOrderGenerator">Manufacturing order generator.</param>
		public StartScanChip(IManufacturingOrderGenerator manufacturingOrderGenerator) : base(manufacturingOrderGenerator) { }

		/// <summary>
		/// Request.
		/// </summary>
		/// <param name="chipId">Chip id.</param>
		public virtual void Request(string chipId)
		{
			Trace.TraceInformation($"Request {Name}", $"ChipId={chipId}");

			// Adds a single ChipId entry. A null chip id is stored as a null value.
			CreateWorkingRequestWithChipId(chipId);
		}

		#endregion

	}
}
