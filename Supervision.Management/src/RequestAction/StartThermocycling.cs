using CommonDataEnumTypes;
using Supervision.Management.Managers;
using System.Diagnostics;
using CommonData.Interfaces;

namespace Supervision.Management.RequestAction
{
	/// <summary>
	/// Start thermocycling request action.
	/// </summary>
	public class StartThermocycling : RequestActionBase
	{

		#region Properties

		/// <summary>
		/// This name ties the action to its registration in ActionsResolver.
		/// </summary>
		public override RequestActionName Name { get => RequestActionName.StartThermocycling; }

		#endregion

		#region Methods

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="manufacturingOrderGenerator">Manufacturing order generator.</param>
		public StartThermocycling(IManufacturingOrderGenerator manufacturingOrderGenerator) : base(manufacturingOrderGenerator) { }

		/// <summary>
		/// Request.
		/// </summary>
		/// <param name="thermocyclerId">Thermocycler identifier.</param>
		/// <param name="nctId">Nct id.</param>
		/// <param name="manufacturingOrder">Manufacturing order.</param>
		public virtual void Request(ThermoID thermocyclerId, long nctId, IManufacturingOrder manufacturingOrder)
		{
			Trace.TraceInformation($"Request {Name}", $"ThermocyclerId={thermocyclerId}, NctId={nctId}");

			// Both ids are sent, and the request is linked to the caller's manufacturing order.
			CreateWorkingRequestWithThermocyclerIdAndNctId(thermocyclerId, nctId, manufacturingOrder);
		}

		#endregion

	}
}
