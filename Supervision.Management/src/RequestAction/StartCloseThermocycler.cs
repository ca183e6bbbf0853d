using CommonDataEnumTypes;
using Supervision.Management.Managers;
using System.Diagnostics;
using CommonData.Interfaces;

namespace Supervision.Management.RequestAction
{
	/// <summary>
	/// Start close thermocycler request action.
	/// </summary>
	public class StartCloseThermocycler : RequestActionBase
	{

		#region Properties

		/// <summary>
		/// This name ties the action to its registration in ActionsResolver. It must be unique
		/// among request actions.
		/// </summary>
		public override RequestActionName Name { get => RequestActionName.StartCloseThermocycler; }

		#endregion

		#region Methods

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="manufacturingOrderGenerator">Manufacturing order generator.</param>
		public StartCloseThermocycler(IManufacturingOrderGenerator manufacturingOrderGenerator) : base(manufacturingOrderGenerator) { }

		/// <summary>
		/// Request.
		/// </summary>
		/// <param name="thermocyclerId">Thermocycler identifier.</param>
		/// <param name="nctId">Nct id.</param>
		/// <param name="manufacturingOrder">Manufacturing order.</param>
		public virtual void Request(ThermoID thermocyclerId, long nctId, IManufacturingOrder manufacturingOrder)
		{
			// The second string is passed as a format argument.
			Trace.TraceInformation($"Request {Name}", $"ThermocyclerId={thermocyclerId}");

			// Both the thermocycler id and the NCT id are sent, and the request is linked to the
			// caller's manufacturing order.
			CreateWorkingRequestWithThermocyclerIdAndNctId(thermocyclerId, nctId, manufacturingOrder);
		}

		#endregion

	}
}
