using CommonDataEnumTypes;
using Supervision.Management.Managers;
using System.Diagnostics;

namespace Supervision.Management.RequestAction
{
	/// <summary>
	/// Start unload thermocycler request action.
	/// </summary>
	public class StartUnLoadThermocycler : RequestActionBase
	{

		#region Properties

		/// <summary>
		/// This name ties the action to its registration in ActionsResolver.
		/// </summary>
		public override RequestActionName Name { get => RequestActionName.StartUnloadThermocycler; }

		#endregion

		#region Methods

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="manufacturingOrderGenerator">Manufacturing order generator.</param>
		public StartUnLoadThermocycler(IManufacturingOrderGenerator manufacturingOrderGenerator) : base(manufacturingOrderGenerator) { }

		/// <summary>
		/// Request.
		/// </summary>
		/// <param name="thermocyclerId">Thermocycler identifier.</param>
		/// <param name="nctId">Nct id.</param>
		public virtual void Request(ThermoID thermocyclerId, long nctId)
		{
			Trace.TraceInformation($"Request {Name}", $"ThermocyclerId={thermocyclerId}, NctId={nctId}");

			// No manufacturing order is passed, so the request starts unlinked.
			CreateWorkingRequestWithThermocyclerIdAndNctId(thermocyclerId, nctId);
		}

		#endregion

	}
}
