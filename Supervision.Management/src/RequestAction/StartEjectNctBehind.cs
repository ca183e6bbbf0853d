using CommonDataEnumTypes;
using Supervision.Management.Managers;
using System.Diagnostics;

namespace Supervision.Management.RequestAction
{
	/// <summary>
	/// Start eject behind NCT request action.
	/// </summary>
	public class StartEjectNctBehind : RequestActionBase
	{

		#region Properties

		/// <summary>
		/// This name ties the action to its registration in ActionsResolver.
		/// </summary>
		public override RequestActionName Name { get => RequestActionName.StartEjectNctBehind; }

		#endregion

		#region Methods

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="manufacturingOrderGenerator">Manufacturing order generator.</param>
		public StartEjectNctBehind(IManufacturingOrderGenerator manufacturingOrderGenerator) : base(manufacturingOrderGenerator) { }

		/// <summary>
		/// Request.
		/// </summary>
		/// <param name="NctId">Nct id.</param>
		public virtual void Request(long NctId)
		{
			Trace.TraceInformation($"Request {Name}", $"NctId={NctId}");

			// The long converts implicitly to long?, so the NCTId entry always holds a number.
			CreateWorkingRequestWithNctId(NctId);
		}

		#endregion

	}
}
