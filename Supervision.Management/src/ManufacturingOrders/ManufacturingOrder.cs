/*
 * Represents one manufacturing order built from a nomenclature: Step and Priority are read live
 * from that nomenclature rather than stored, the creation time is stamped once at construction,
 * and a one-way reschedule flag lowers the reported priority.
 */
using CommonData.Interfaces;
using CommonDataEnumTypes;

namespace Supervision.Management.ManufacturingOrders
{
	/// <summary>
	/// Manufacturing order.
	/// </summary>
	public class ManufacturingOrder : IManufacturingOrder
	{

		#region Fields

		/// <summary>
		/// Rescheduled.
		/// </summary>
		private bool _rescheduled;

		#endregion

		#region Properties

		public long Id { get; set; }

		public List<IRoboticModuleNameBooking> RoboticModuleNameBookings { get; } = new List<IRoboticModuleNameBooking>();

		public List<Features> FeaturesNeeded { get; } = new List<Features>();

		public List<IManufacturingOrder> Children { get; } = new List<IManufacturingOrder>();

		public DateTime CreationDate { get; }

		public DateTime? StartDate { get; set; }

		public DateTime? EndDate { get; set; }

		public INomenclature Nomenclature { get; }

		public ManufacturingOrderStatus Status { get; set; }

		public int Step
		{
			get
			{
				// Step has no storage of its own, so a null Nomenclature makes this getter,
				// Priority and ToString throw.
				return Nomenclature.Step;
			}
		}

		public int Priority
		{
			get
			{
				// After Reschedule the priority is one below the nomenclature's, e.g. 5 gives 4;
				// the flag is never cleared, so repeated calls do not lower it further.
				return _rescheduled ? Nomenclature.Priority - 1 : Nomenclature.Priority;
			}
		}

		public List<IOrderData> ManufacturingOrderDatas { get; }

		public IManufacturingOrder Parent { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Manufacturing order constructor.
		/// </summary>
		/// <param name="nomenclature">Nomenclature.</param>
		public ManufacturingOrder(INomenclature nomenclature)
		{
			Nomenclature = nomenclature;
			// Local time from DateTime.Now; CreationDate has no setter, so this is the only place
			// it is set.
			CreationDate = DateTime.Now;
			ManufacturingOrderDatas = new List<IOrderData>();
		}

		/// <summary>
		/// Reschedule.
		/// </summary>
		public void Reschedule()
		{
			_rescheduled = true;
		}

		public override string ToString()
		{
			return $"Manufacturing order {Id} - {Nomenclature.RequestActionName} - {Nomenclature.WorkActionName} - {Status} - {Step} - {Priority}";
		}

		#endregion

	}
}
