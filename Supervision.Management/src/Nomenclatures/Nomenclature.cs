/*
 * Defines the template an order reads from: request and work action names, step, priority and a
 * parent/child tree of nomenclatures, plus the robotic module bookings each can carry.
 */
using CommonData.Interfaces;
using CommonDataEnumTypes;

namespace Supervision.Management.Nomenclatures
{
	public class Nomenclature : INomenclature
	{

		#region Properties

		public int Id { get; set; }

		/// <summary>
		/// The lists are created empty with each instance and have no setter, so callers add to
		/// them rather than replace them.
		/// </summary>
		public List<IRoboticModuleNameBooking> RoboticModuleNameBookings { get; } = new List<IRoboticModuleNameBooking>();

		public List<Features> FeaturesNeeded { get; } = new List<Features>();

		public string Code { get; }

		public RequestActionName RequestActionName { get; set; }

		public WorkActionName WorkActionName { get; set; }

		public int Step { get; set; }

		public int Priority { get; set; }

		public INomenclature Parent { get; set; }

		public List<INomenclature> Children { get; } = new List<INomenclature>();

		#endregion

		#region Methods

		public Nomenclature(string code)
		{
			Code = code;
		}

		#endregion

	}

	public class RoboticModuleNameBooking : IRoboticModuleNameBooking
	{

		#region Properties

		public RoboticModuleName RoboticModuleName { get; set; }

		public bool Inheritance { get; set; }

		#endregion

	}
}
