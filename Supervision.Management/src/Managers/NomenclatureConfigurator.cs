/*
 * Builds nomenclature trees from the data-access facade and creates persisted manufacturing orders
 * from them. GetNomenclatures loads the root nomenclature for a request action name, loads
 * children by parent id recursively, and returns the tree flattened with each parent before its
 * children, an order the generator relies on. GetManufacturingOrder creates an order for one
 * nomenclature, persists it to get its id, and copies the nomenclature's robotic bookings and
 * needed features. UpdateManufacturingOrder rewrites an order's dates, status and parent id.
 */
using CommonDataEnumTypes;
using CommonData.Interfaces;
using DalFacade.Library.Interfaces;
using DalFacade.Library.Interfaces.SupervisionPoco;
using Supervision.Management.ManufacturingOrders;
using Supervision.Management.Nomenclatures;

namespace Supervision.Management.Managers
{
	internal class NomenclatureConfigurator : INomenclatureConfigurator
	{
		private readonly IDalSupervisionFacade _dalSupervisionFacade;

		public NomenclatureConfigurator(IDalSupervisionFacade dalSupervisionFacade)
		{
			_dalSupervisionFacade = dalSupervisionFacade;
		}

		public IEnumerable<INomenclature>? GetNomenclatures(RequestActionName requestActionName)
		{
			INomenclatureDal? nomenclatureDal = _dalSupervisionFacade.GetNomenclatureByActionName(requestActionName);
			// An unknown action name gives null rather than an empty list, and the generator then
			// creates nothing.
			if (nomenclatureDal == null)
			{
				return null;
			}
			Nomenclature nomenclature = CreateNomenclature(nomenclatureDal);
			AddChildrenNomenclature(nomenclatureDal, nomenclature);
			List<INomenclature> nomenclatures = new List<INomenclature>();
			AddNomenclature(nomenclatures, nomenclature);
			return nomenclatures;
		}

		public IManufacturingOrder GetManufacturingOrder(INomenclature nomenclature)
		{
			ManufacturingOrder manufacturingOrder = new ManufacturingOrder(nomenclature);
			// The id comes from the facade's create call, so each call stores a new row before any
			// parent link exists.
			SetManufacturingOrderId(manufacturingOrder);
			// Items are copied one by one into the order's own collections; the same booking items
			// are added.
			foreach (IRoboticModuleNameBooking booking in nomenclature.RoboticModuleNameBookings)
			{
				manufacturingOrder.RoboticModuleNameBookings.Add(booking);
			}
			foreach (Features features in nomenclature.FeaturesNeeded)
			{
				manufacturingOrder.FeaturesNeeded.Add(features);
			}
			return manufacturingOrder;
		}

		public void UpdateManufacturingOrder(IManufacturingOrder manufacturingOrder)
		{
			// A null order is ignored without error.
			if (manufacturingOrder == null)
			{
				return;
			}

			ManufacturingOrderDal manufacturingOrderDal = new ManufacturingOrderDal(manufacturingOrder.Id, manufacturingOrder.StartDate, manufacturingOrder.EndDate, manufacturingOrder.Status, manufacturingOrder.Parent?.Id);
			_dalSupervisionFacade.UpdateManufacturingOrder(manufacturingOrderDal);
		}

		private void SetManufacturingOrderId(IManufacturingOrder manufacturingOrder)
		{
			// The row is created with only creation date, nomenclature id and current status; the
			// parent id is written later by UpdateManufacturingOrder.
			ManufacturingOrderDal manufacturingOrderDal = new ManufacturingOrderDal(manufacturingOrder.CreationDate, manufacturingOrder.Nomenclature.Id, manufacturingOrder.Status);
			manufacturingOrder.Id = _dalSupervisionFacade.CreateManufacturingOrder(manufacturingOrderDal);
		}

		private static Nomenclature CreateNomenclature(INomenclatureDal nomenclatureDal)
		{
			Nomenclature nomenclature = new Nomenclature(nomenclatureDal.Code)
			{
				Id = nomenclatureDal.Id,
				RequestActionName = nomenclatureDal.RequestActionName,
				WorkActionName = nomenclatureDal.WorkActionName,
				Step = nomenclatureDal.Step,
				Priority = nomenclatureDal.Priority
			};
			AddRoboticModuleNameBookings(nomenclatureDal, nomenclature);
			nomenclature.FeaturesNeeded.AddRange(nomenclatureDal.FeaturesNeeded);
			return nomenclature;
		}

		private void AddChildrenNomenclature(INomenclatureDal parentDal, INomenclature nomenclature)
		{
			// One facade query per node; the recursion goes as deep as the tree.
			foreach (INomenclatureDal childDal in _dalSupervisionFacade.GetNomenclaturesByParentId(parentDal.Id))
			{
				Nomenclature childNomenclature = CreateNomenclature(childDal);
				childNomenclature.Parent = nomenclature;
				nomenclature.Children.Add(childNomenclature);
				AddChildrenNomenclature(childDal, childNomenclature);
			}
		}

		private static void AddRoboticModuleNameBookings(INomenclatureDal nomenclatureDal, INomenclature nomenclature)
		{
			// Each (module name, inheritance) pair from storage becomes one booking.
			foreach ((RoboticModuleName RoboticModuleName, bool Inheritance) in nomenclatureDal.RoboticModuleNameBookings)
			{
				RoboticModuleNameBooking roboticModuleNameBooking = new RoboticModuleNameBooking
				{
					RoboticModuleName = RoboticModuleName,
					Inheritance = Inheritance
				};
				nomenclature.RoboticModuleNameBookings.Add(roboticModuleNameBooking);
			}
		}

		/// <summary>
		/// Pre-order walk: root R with children A (which has child B) and C gives [R, A, B, C].
		/// </summary>
		private static void AddNomenclature(ICollection<INomenclature> list, INomenclature nomenclature)
		{
			list.Add(nomenclature);
			foreach (INomenclature child in nomenclature.Children)
			{
				AddNomenclature(list, child);
			}
		}
	}
}
