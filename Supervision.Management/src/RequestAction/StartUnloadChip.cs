using CommonDataEnumTypes;
using Supervision.Management.Managers;
using System.Diagnostics;
using CommonData.Interfaces;

namespace Supervision.Management.RequestAction
{
	/// <summary>
	/// Start unload chip request action.
	/// </summary>
	public class StartUnloadChip : RequestActionBase
	{

		#region Properties

		/// <summary>
		/// This name ties the action to its registration in ActionsResolver.
		/// </summary>
		public override RequestActionName Name { get => RequestActionName.StartUnloadChip; }

		#endregion

		#region Methods

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="manufacturingOrderGenerator">Manufacturing order generator.</param>
		public StartUnloadChip(IManufacturingOrderGenerator manufacturingOrderGenerator) : base(manufacturingOrderGenerator) { }

		/// <summary>
		/// Request.
		/// </summary>
		/// <param name="thermocyclerId">Thermocycler identifier.</param>
		/// <param name="chipId">Chip id.</param>
		/// <param name="manufacturingOrder">Manufacturing order.</param>
		public virtual void Request(ThermoID thermocyclerId, string chipId, IManufacturingOrder manufacturingOrder)
		{
			Trace.TraceInformation($"Request {Name}", $"ThermocyclerId={thermocyclerId}, ChipId={chipId}");

			// The request carries the thermocycler id and the chip id, but no NCT id.
			CreateWorkingRequestWithThermocyclerIdAndChipId(thermocyclerId, chipId, manufacturingOrder);
		}

		#endregion

	}
}
