using CommonDataEnumTypes;
using Supervision.Management.Managers;
using System.Diagnostics;

namespace Supervision.Management.RequestAction
{
	/// <summary>
	/// Start prepare thermocycler request action.
	/// </summary>
	public class StartPrepareThermocycler : RequestActionBase
	{

		#region Properties

		/// <summary>
		/// This name ties the action to its registration in ActionsResolver.
		/// </summary>
		public override RequestActionName Name { get => RequestActionName.StartPrepareThermocycler; }

		#endregion

		#region Methods

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="manufacturingOrderGenerator">Manufacturing order generator.</param>
		public StartPrepareThermocycler(IManufacturingOrderGenerator manufacturingOrderGenerator) : base(manufacturingOrderGenerator) { }

		/// <summary>
		/// Request.
		/// </summary>
		/// <param name="thermoId">Thermocycler identifier.</param>
		/// <param name="nctId">Nct id.</param>
		public virtual void Request(ThermoID thermoId, long nctId)
		{
			Trace.TraceInformation($"Request {Name}", $"ThermocyclerId={thermoId}, NctId={nctId}");

			// Unlike the close and thermocycling actions, no manufacturing order is passed, so the
			// request starts unlinked.
			CreateWorkingRequestWithThermocyclerIdAndNctId(thermoId, nctId);
		}

		#endregion

	}
}
