/*
 * Drives the status of a manufacturing order tree through start, completion and failure, and keeps
 * robotic bookings and persistence in step. Start stamps the start date, moves the order to
 * IN_PROGRESS and books robotics through the work action controller. UpdateStatus takes an ending
 * state, recomputes the order's status from that state and its children, releases inherited
 * bookings in some cases, then repeats on the parent with the same state so ancestors re-evaluate.
 * Each status change goes through the status manager, which rejects illegal transitions, and is
 * then written to the data-access facade.
 */
using CommonDataEnumTypes;
using CommonData.Interfaces;
using DalFacade.Library.Interfaces;
using DalFacade.Library.Interfaces.SupervisionPoco;
using System.Diagnostics;

namespace Supervision.Management.Managers
{
	internal class ManufacturingOrderTreeManager : IManufacturingOrderTreeManager
	{
		private readonly IManufacturingOrderStatusManager _manufacturingOrderStatusManager;
		private readonly IWorkActionController _workActionController;
		private readonly IDalSupervisionFacade _dalSupervisionFacade;

		public ManufacturingOrderTreeManager(IManufacturingOrderStatusManager manufacturingOrderStatusManager, IWorkActionController workActionController, IDalSupervisionFacade dalSupervisionFacade)
		{
			_manufacturingOrderStatusManager = manufacturingOrderStatusManager;
			_workActionController = workActionController;
			_dalSupervisionFacade = dalSupervisionFacade;
		}

		public void Start(IManufacturingOrder manufacturingOrder)
		{
			// The start date is set before the status change so the row written by the update
			// includes it.
			manufacturingOrder.StartDate = DateTime.Now;
			UpdateStatusToInProgress(manufacturingOrder);
			_workActionController.BookedRobotic(manufacturingOrder);
		}

		public void UpdateStatus(IManufacturingOrder manufacturingOrder, ManufacturingOrderEndingState? state)
		{
			// An order that has already failed is not recomputed; only its inherited bookings are
			// released, and propagation still continues to the parent.
			if (manufacturingOrder.Status == ManufacturingOrderStatus.FAILED)
			{
				_workActionController.UnbookedRoboticIfInheritance(manufacturingOrder);
			}
			else
			{
				ManufacturingOrderStatus oldStatus = manufacturingOrder.Status;
				// False means nothing changed here, so the parent is not visited.
				if (!UpdateStatusAccordingChildren(manufacturingOrder, state))
				{
					return;
				}

				// && binds tighter than ||: bookings are released when the order went from
				// WAIT_CHILD to DONE and holds at least one inheritance booking, or when it
				// started as CREATED or IN_PROGRESS, whatever its new status.
				if (oldStatus == ManufacturingOrderStatus.WAIT_CHILD && manufacturingOrder.Status == ManufacturingOrderStatus.DONE && !manufacturingOrder.RoboticModuleNameBookings.All(r => !r.Inheritance) || oldStatus == ManufacturingOrderStatus.CREATED || oldStatus == ManufacturingOrderStatus.IN_PROGRESS)
				{
					_workActionController.UnbookedRoboticIfInheritance(manufacturingOrder);
				}
			}
			// The same state goes upward, so a failure also fails each ancestor that is not
			// already DONE; reaching a DONE ancestor stops the climb.
			if (manufacturingOrder.Parent != null)
			{
				UpdateStatus(manufacturingOrder.Parent, state);
			}
		}

		private bool UpdateStatusAccordingChildren(IManufacturingOrder manufacturingOrder, ManufacturingOrderEndingState? state)
		{
			// Any state other than Success, including null, is handled as a failure.
			if (state != ManufacturingOrderEndingState.Success)
			{
				// A DONE order is never turned into FAILED; returning false also stops
				// propagation.
				if (manufacturingOrder.Status == ManufacturingOrderStatus.DONE)
				{
					return false;
				}
				UpdateStatusToFailed(manufacturingOrder);
				// The controller decides whether the descendants are failed as well.
				if(_workActionController.ShouldFailedChildren(manufacturingOrder))
				{
					TravelFailedAndUnbooked(manufacturingOrder);
				}				
				return true;
			}

			// Checks the whole subtree, not only the direct children; an order with no children
			// passes, so an IN_PROGRESS leaf goes straight to DONE.
			if (HasAllChildrenInStatusDoneOrFailedOrNoChildrenAtAll(manufacturingOrder))
			{
				// A CREATED order with a finished subtree keeps its status but still returns true.
				if (manufacturingOrder.Status == ManufacturingOrderStatus.IN_PROGRESS || manufacturingOrder.Status == ManufacturingOrderStatus.WAIT_CHILD)
				{
					UpdateStatusToDone(manufacturingOrder);
				}
				return true;
			}
			// With unfinished children, IN_PROGRESS becomes WAIT_CHILD; an order that is already
			// WAIT_CHILD or still CREATED is left as is, and false stops propagation.
			if (manufacturingOrder.Status == ManufacturingOrderStatus.IN_PROGRESS)
			{
				UpdateStatusToWaitChild(manufacturingOrder);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Depth-first: the deepest orders are handled first, and each child is failed through
		/// UpdateStatus, which also walks back up its ancestors.
		/// </summary>
		private void TravelFailedAndUnbooked(IManufacturingOrder manufacturingOrder)
		{
			foreach (IManufacturingOrder child in manufacturingOrder.Children)
			{
				TravelFailedAndUnbooked(child);
				UpdateStatus(child, ManufacturingOrderEndingState.Failed);
			}
		}

		private static bool HasAllChildrenInStatusDoneOrFailedOrNoChildrenAtAll(IManufacturingOrder manufacturingOrder)
		{
			return manufacturingOrder.Children.All(child => !IsNotDoneNorFailed(child) && HasAllChildrenInStatusDoneOrFailedOrNoChildrenAtAll(child));
		}

		private static bool IsNotDoneNorFailed(IManufacturingOrder manufacturingOrder)
		{
			return manufacturingOrder.Status != ManufacturingOrderStatus.DONE && manufacturingOrder.Status != ManufacturingOrderStatus.FAILED;
		}

		private void UpdateStatusToInProgress(IManufacturingOrder manufacturingOrder)
		{
			_manufacturingOrderStatusManager.ToInProgress(manufacturingOrder);
			UpdateManufacturingOrder(manufacturingOrder);
		}

		private void UpdateStatusToWaitChild(IManufacturingOrder manufacturingOrder)
		{
			_manufacturingOrderStatusManager.ToWaitChild(manufacturingOrder);
			UpdateManufacturingOrder(manufacturingOrder);
		}

		private void UpdateStatusToDone(IManufacturingOrder manufacturingOrder)
		{
			_manufacturingOrderStatusManager.ToDone(manufacturingOrder);
			// The end date from the first terminal transition is kept.
			if (!manufacturingOrder.EndDate.HasValue)
			{
				manufacturingOrder.EndDate = DateTime.Now;
			}
			UpdateManufacturingOrder(manufacturingOrder);
		}

		private void UpdateStatusToFailed(IManufacturingOrder manufacturingOrder)
		{
			_manufacturingOrderStatusManager.ToFailed(manufacturingOrder);
			if (!manufacturingOrder.EndDate.HasValue)
			{
				manufacturingOrder.EndDate = DateTime.Now;
			}
			UpdateManufacturingOrder(manufacturingOrder);
		}

		private void UpdateManufacturingOrder(IManufacturingOrder manufacturingOrder)
		{
			// Writes dates, status and parent id, then traces the order.
			_dalSupervisionFacade.UpdateManufacturingOrder(new ManufacturingOrderDal(manufacturingOrder.Id, manufacturingOrder.StartDate, manufacturingOrder.EndDate, manufacturingOrder.Status, manufacturingOrder.Parent?.Id));
			Trace.TraceInformation($"{manufacturingOrder}");
		}
	}
}
