using CommonDataEnumTypes;
using Supervision.Management.Managers;
using System.Diagnostics;
using CommonData.Interfaces;

namespace Supervision.Management.RequestAction
{
	/// <summary>
	/// Start load chip to thermocycler request action.
	/// </summary>
	public class StartLoadChipToThermocycler : RequestActionBase
	{

		#region Properties

		/// <summary>
		/// This name ties the action to its registration in ActionsResolver.
		/// </summary>
		public override RequestActionName Name { get => RequestActionName.StartLoadChipToThermocycler; }

		#endregion

		#region Methods

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="manufacturingOrderGenerator">Manufacturing order generator.</param>
		public StartLoadChipToThermocycler(IManufacturingOrderGenerator manufacturingOrderGenerator) : base(manufacturingOrderGenerator) { }

		/// <summary>
		/// Request.
		/// </summary>
		/// <param name="thermocyclerId">Thermocycler identifier.</param>
		/// <param name="nctId">Nct id.</param>
		/// <param name="manufacturingOrder">Manufacturing order.</param>
		public virtual void Request(ThermoID thermocyclerId, long nctId, IManufacturingOrder manufacturingOrder)
		{
			Trace.TraceInformation($"Request {Name}", $"ThermocyclerId={thermocyclerId}, NctId={nctId}");

			// Both ids are sent, and the request is linked to the given manufacturing order, which
			// may be null.
			CreateWorkingRequestWithThermocyclerIdAndNctId(thermocyclerId, nctId, manufacturingOrder);
		}

		#endregion

	}
}
