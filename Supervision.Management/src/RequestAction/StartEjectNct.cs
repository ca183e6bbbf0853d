using CommonDataEnumTypes;
using Supervision.Management.Managers;
using System.Diagnostics;

namespace Supervision.Management.RequestAction
{
	/// <summary>
	/// Start eject NCT request action.
	/// </summary>
	public class StartEjectNct : RequestActionBase
	{

		#region Properties

		/// <summary>
		/// This name ties the action to its registration in ActionsResolver.
		/// </summary>
		public override RequestActionName Name { get => RequestActionName.StartEjectNCT; }

		#endregion

		#region Methods

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="manufacturingOrderGenerator">Manufacturing order generator.</param>
		public StartEjectNct(IManufacturingOrderGenerator manufacturingOrderGenerator) : base(manufacturingOrderGenerator) { }

		/// <summary>
		/// Request.
		/// </summary>
		/// <param name="NctId">Nct id.</param>
		public virtual void Request(long? NctId)
		{
			// NctId may be null here, unlike in the other NCT actions.
			Trace.TraceInformation($"Request {Name}", $"NctId={NctId}");

			// A null id produces an NCTId entry with an empty value rather than no entry.
			CreateWorkingRequestWithNctId(NctId);
		}

		#endregion

	}
}
