/*
 * Guards the status transitions of manufacturing orders: each To* method checks the current status
 * against its allowed predecessors and only then sets the new status. CREATED can move to
 * IN_PROGRESS; CREATED or IN_PROGRESS to WAIT_CHILD; IN_PROGRESS or WAIT_CHILD to DONE; any of
 * those three to FAILED. No method leaves DONE or FAILED.
 */
using CommonDataEnumTypes;
using CommonData.Interfaces;

namespace Supervision.Management.Managers
{
	internal class ManufacturingOrderStatusManager : IManufacturingOrderStatusManager
	{
		public void ToInProgress(IManufacturingOrder manufacturingOrder)
		{
			CheckStatus(manufacturingOrder, new[] { ManufacturingOrderStatus.CREATED });
			manufacturingOrder.Status = ManufacturingOrderStatus.IN_PROGRESS;
		}

		public void ToWaitChild(IManufacturingOrder manufacturingOrder)
		{
			CheckStatus(manufacturingOrder, new[] { ManufacturingOrderStatus.CREATED, ManufacturingOrderStatus.IN_PROGRESS });
			manufacturingOrder.Status = ManufacturingOrderStatus.WAIT_CHILD;
		}

		public void ToDone(IManufacturingOrder manufacturingOrder)
		{
			CheckStatus(manufacturingOrder, new[] { ManufacturingOrderStatus.IN_PROGRESS, ManufacturingOrderStatus.WAIT_CHILD });
			manufacturingOrder.Status = ManufacturingOrderStatus.DONE;
		}

		public void ToFailed(IManufacturingOrder manufacturingOrder)
		{
			CheckStatus(manufacturingOrder, new[] { ManufacturingOrderStatus.CREATED, ManufacturingOrderStatus.IN_PROGRESS, ManufacturingOrderStatus.WAIT_CHILD });
			manufacturingOrder.Status = ManufacturingOrderStatus.FAILED;
		}

		private static void CheckStatus(IManufacturingOrder manufacturingOrder, ManufacturingOrderStatus[] status)
		{
			if (!status.Contains(manufacturingOrder.Status))
			{
				throw new ArgumentOutOfRangeException($"Invalid manufacturing order status for {manufacturingOrder.Nomenclature.WorkActionName}: actual={manufacturingOrder.Status}, expected={string.Join(", ", status)}");
			}
		}
	}
}
