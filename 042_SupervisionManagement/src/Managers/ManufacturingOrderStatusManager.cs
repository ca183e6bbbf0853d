using CommonDataEnumTypes;
using CommonData.Interfaces;

namespace Supervision.Management.Managers
{
	internal class ManufacturingOrderStatusManager : IManufacturingOrderStatusManager
	{
		/// <summary>
		/// Each transition throws ArgumentOutOfRangeException when the current status is not one of
		/// those listed; Done and Failed are final because no method accepts them as a starting
		/// status.
		/// </summary>
		public void ToInProgress(IManufacturingOrder manufacturingOrder)
		{
			CheckStatus(manufacturingOrder, new[] { ManufacturingOrderStatus.ToPlan });
			// "In progress" is stored as ToFollow.
			manufacturingOrder.Status = ManufacturingOrderStatus.ToFollow;
		}

		public void ToWaitChild(IManufacturingOrder manufacturingOrder)
		{
			CheckStatus(manufacturingOrder, new[] { ManufacturingOrderStatus.ToPlan, ManufacturingOrderStatus.ToFollow });
			// Waiting for children is stored as ToFinish.
			manufacturingOrder.Status = ManufacturingOrderStatus.ToFinish;
		}

		public void ToDone(IManufacturingOrder manufacturingOrder)
		{
			CheckStatus(manufacturingOrder, new[] { ManufacturingOrderStatus.ToFollow, ManufacturingOrderStatus.ToFinish });
			manufacturingOrder.Status = ManufacturingOrderStatus.Done;
		}

		public void ToFailed(IManufacturingOrder manufacturingOrder)
		{
			CheckStatus(manufacturingOrder, new[] { ManufacturingOrderStatus.ToPlan, ManufacturingOrderStatus.ToFollow, ManufacturingOrderStatus.ToFinish });
			manufacturingOrder.Status = ManufacturingOrderStatus.Failed;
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
