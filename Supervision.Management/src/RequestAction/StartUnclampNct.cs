using CommonDataEnumTypes;
using Supervision.Management.Managers;
using System.Diagnostics;

namespace Supervision.Management.RequestAction
{
	/// <summary>
	/// Start unclamp NCT request action.
	/// </summary>
	public class StartUnclampNct : RequestActionBase
	{

		#region Properties

		/// <summary>
		/// This name ties the action to its registration in ActionsResolver.
		/// </summary>
		public override RequestActionName Name { get => RequestActionName.StartUnclampNct; }

		#endregion

		#region Methods

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="manufacturingOrderGenerator">Manufacturing order generator.</param>
		public StartUnclampNct(IManufacturingOrderGenerator manufacturingOrderGenerator) : base(manufacturingOrderGenerator) { }

		/// <summary>
		/// Request.
		/// </summary>
		/// <param name="NctId">Nct id.</param>
		public virtual void Request(long NctId)
		{
			Trace.TraceInformation($"Request {Name}", $"NctId={NctId}");

			// The request carries only the NCT id, with no manufacturing order attached.
			CreateWorkingRequestWithNctId(NctId);
		}

		#endregion

	}
}
