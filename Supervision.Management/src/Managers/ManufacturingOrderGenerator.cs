/*
 * Turns a working request into a persisted tree of manufacturing orders and hands it to the
 * supervision core. The nomenclature configurator supplies the nomenclature tree for the request's
 * action name as a flat list, and one manufacturing order is created per nomenclature. A second
 * pass copies the nomenclature parent links onto the orders and persists them. The request's data
 * is then attached to the first order, and the whole list goes to the core.
 */
using CommonData.Interfaces;
using Supervision.Management.ManufacturingOrders;
using System.Diagnostics;

namespace Supervision.Management.Managers
{
	internal sealed class ManufacturingOrderGenerator : IManufacturingOrderGenerator
	{
		private readonly INomenclatureConfigurator _nomenclatureConfigurator;
		private readonly IManufacturingOrderDatasManager _manufacturingOrderDatasManager;
		private readonly ISupervisionCore _supervisionCore;

		public ManufacturingOrderGenerator(INomenclatureConfigurator nomenclatureConfigurator, IManufacturingOrderDatasManager manufacturingOrderDatasManager, ISupervisionCore supervisionCore)
		{
			_nomenclatureConfigurator = nomenclatureConfigurator;
			_manufacturingOrderDatasManager = manufacturingOrderDatasManager;
			_supervisionCore = supervisionCore;
		}

		public void AddNewWorkingRequest(IWorkingRequest workingRequest)
		{
			// Maps each nomenclature to its order so the linking pass can look up a parent's
			// order.
			Dictionary<INomenclature, IManufacturingOrder> nomenclatures = new Dictionary<INomenclature, IManufacturingOrder>();
			List<IManufacturingOrder> pPlanners = new List<IManufacturingOrder>();
			IEnumerable<INomenclature>? nomenclaturesTree = _nomenclatureConfigurator.GetNomenclatures(workingRequest.RequestActionName);
			if (nomenclaturesTree == null)
			{
				return;
			}

			foreach (INomenclature nomenclature in nomenclaturesTree)
			{
				IManufacturingOrder pPlanner = _nomenclatureConfigurator.GetManufacturingOrder(nomenclature);
				nomenclatures.Add(nomenclature, pPlanner);
				Trace.TraceInformation($"{pPlanner}");
				pPlanners.Add(pPlanner);
			}

			// Linking needs its own pass because a parent's order must already exist; lookups
			// depend on the equality of the INomenclature keys.
			foreach (KeyValuePair<INomenclature, IManufacturingOrder> nomenclature in nomenclatures)
			{
				if (nomenclature.Key.Parent != null)
				{
					nomenclatures.TryGetValue(nomenclature.Key.Parent, out IManufacturingOrder? parentPPlanner);
					if (parentPPlanner != null)
					{
						nomenclature.Value.Parent = parentPPlanner;
						parentPPlanner?.Children.Add(nomenclature.Value);
						// Persists the order again so its new parent id is stored.
						_nomenclatureConfigurator.UpdateManufacturingOrder(nomenclature.Value);
					}
				}
			}

			if (pPlanners.Count == 0)
			{
				return;
			}

			// The configurator lists each parent before its children, so index 0 is the root; the
			// data manager stores data on the root in any case.
			AddOrderDatas(pPlanners[0], workingRequest);

			_supervisionCore.AddManufacturingOrders(pPlanners);
		}

		private void AddOrderDatas(IManufacturingOrder manufacturingOrder, IWorkingRequest workingRequest)
		{
			foreach (IOrderData orderData in workingRequest.WorkingRequestDatas)
			{
				// Each entry is copied with this order's id; repeated name/value pairs are skipped
				// by the data manager.
				_manufacturingOrderDatasManager.AddManufacturingOrderDatas(manufacturingOrder, new ManufacturingOrderData
				{
					ManufacturingOrderId = manufacturingOrder.Id,
					Name = orderData.Name,
					Value = orderData.Value
				});
			}
		}
	}
}
