/*
 * Collects and stores name/value order data for manufacturing orders that are linked into a parent
 * tree. Reads go from the top down: GetManufacturingOrderDatas first gathers the data of the whole
 * parent chain, then adds the order's own entries whose name/value pair is not already present, so
 * ancestor entries come first. Writes always land on the root order: AddManufacturingOrderDatas
 * climbs to the top, adds the entry in memory and persists it through the data-access facade. The
 * typed getters read the merged list and take the first entry with a given name, so an ancestor's
 * value wins over a child's entry of the same name.
 */
using CommonDataEnumTypes;
using CommonData.Interfaces;
using DalFacade.Library.Interfaces;
using Supervision.Management.ManufacturingOrders;

namespace Supervision.Management.Managers
{
	public class ManufacturingOrderDatasManager : IManufacturingOrderDatasManager
	{
		private IDalSupervisionFacade _dalSupervisionFacade;
		
		/// <summary>
		/// Guards enumeration and mutation of the orders' data collections; it is per manager
		/// instance, so it only serializes callers that share this manager.
		/// </summary>
		private readonly object _lock = new object();

		public ManufacturingOrderDatasManager(IDalSupervisionFacade dalSupervisionFacade)
		{
			_dalSupervisionFacade = dalSupervisionFacade;
		}

		public IEnumerable<IOrderData> GetManufacturingOrderDatas(IManufacturingOrder manufacturingOrder)
		{
			List<IOrderData> datas = new List<IOrderData>();
			// Recursing before reading this order's own data puts ancestor entries ahead of it in
			// the result.
			if (manufacturingOrder.Parent != null)
			{
				datas.AddRange(GetManufacturingOrderDatas(manufacturingOrder.Parent));
			}

			lock (_lock)
			{
				foreach (IOrderData orderData in manufacturingOrder.ManufacturingOrderDatas)
				{
					// Both name and value must match to count as a duplicate. Example: parent
					// JobId=7 and child JobId=8 are both kept, and GetJobId returns 7.
					if (!datas.Any(d => d.Name == orderData.Name && d.Value == orderData.Value))
					{
						datas.Add(orderData);
					}
				}
			}

			return datas;
		}

		public void AddManufacturingOrderDatas(IManufacturingOrder manufacturingOrder, IOrderData orderData)
		{
			// Data is only ever stored on the root; a call on a grandchild recurses twice before
			// adding anything.
			if (manufacturingOrder.Parent != null)
			{
				AddManufacturingOrderDatas(manufacturingOrder.Parent, orderData);
				return;
			}

			lock (_lock)
			{
				// A repeated name/value pair is skipped both in memory and in persistence; the
				// in-memory add and the facade call happen under the same lock.
				if (!manufacturingOrder.ManufacturingOrderDatas.Any(d => d.Name == orderData.Name && d.Value == orderData.Value))
				{
					manufacturingOrder.ManufacturingOrderDatas.Add(orderData);
					_dalSupervisionFacade.AddManufacturingOrderData(manufacturingOrder.Id, orderData);
				}
			}
		}

		public string? GetJobId(IManufacturingOrder manufacturingOrder)
		{
			IOrderData? orderData = GetManufacturingOrderDatas(manufacturingOrder).FirstOrDefault(d => d.Name == OrderDataName.JobId);
			return orderData?.Value;
		}

		public JobPriority? GetJobPriority(IManufacturingOrder manufacturingOrder)
		{
			IOrderData? orderData = GetManufacturingOrderDatas(manufacturingOrder).FirstOrDefault(d => d.Name == OrderDataName.JobPriority);
			// Only a missing entry gives null; Enum.Parse throws when the stored text is not a
			// JobPriority member.
			return orderData != null ? (JobPriority)Enum.Parse(typeof(JobPriority), orderData.Value) : null;
		}

		public long? GetNctId(IManufacturingOrder manufacturingOrder)
		{
			IOrderData? orderData = GetManufacturingOrderDatas(manufacturingOrder).FirstOrDefault(d => d.Name == OrderDataName.NctId);
			// Unlike the enum getters, an unparsable value yields null instead of throwing.
			return orderData != null && long.TryParse(orderData.Value, out long nctId) ? nctId : null;
		}

		public string? GetChipBarCode(IManufacturingOrder manufacturingOrder)
		{
			IOrderData? orderData = GetManufacturingOrderDatas(manufacturingOrder).FirstOrDefault(d => d.Name == OrderDataName.ChipBarCode);
			return orderData?.Value;
		}

		public ThermoID? GetThermocyclerId(IManufacturingOrder manufacturingOrder)
		{
			IOrderData? orderData = GetManufacturingOrderDatas(manufacturingOrder).FirstOrDefault(d => d.Name == OrderDataName.ThermocyclerId);
			return orderData != null ? (ThermoID)Enum.Parse(typeof(ThermoID), orderData.Value) : null;
		}

		public IEnumerable<string>? GetChipIds(IManufacturingOrder manufacturingOrder)
		{
			// Reads the ChipBarCode entry and splits it on newlines, e.g. "A\nB" gives ["A", "B"].
			IOrderData? orderData = GetManufacturingOrderDatas(manufacturingOrder).FirstOrDefault(d => d.Name == OrderDataName.ChipBarCode);
			return orderData?.Value.Split("\n");
		}

		public string GetDatasStringForTrace(IManufacturingOrder manufacturingOrder)
		{
			string datas = string.Empty;
			foreach (IOrderData orderData in GetManufacturingOrderDatas(manufacturingOrder))
			{
				// Every entry, including the last, is followed by " - "; an order with no data
				// gives an empty string.
				datas += $"{orderData} - ";
			}
			return datas;
		}
	}
}
