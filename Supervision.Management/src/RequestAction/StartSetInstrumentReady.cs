using CommonDataEnumTypes;
using Supervision.Management.Managers;
using System.Diagnostics;

namespace Supervision.Management.RequestAction
{
	/// <summary>
	/// Start Set Robot ready request action.
	/// </summary>
	public class StartSetInstrumentReady : RequestActionBase
	{

		#region Properties

		/// <summary>
		/// This name ties the action to its registration in ActionsResolver.
		/// </summary>
		public override RequestActionName Name { get => RequestActionName.StartSetInstrumentReady; }

		#endregion

		#region Methods

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="manufacturingOrderGenerator">Manufacturing order generator.</param>
		public StartSetInstrumentReady(IManufacturingOrderGenerator manufacturingOrderGenerator) : base(manufacturingOrderGenerator) { }

		/// <summary>
		/// Request.
		/// </summary>
		public virtual void Request()
		{
			Trace.TraceInformation($"Request {Name}");

			// The action name alone carries the request, so no data entries are added.
			CreateWorkingRequestWithoutData();
		}

		#endregion

	}
}
