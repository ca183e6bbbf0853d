/*
 * Chooses which queued manufacturing order may start next and keeps the list of robot modules
 * currently booked. An order is a candidate only if its position in the parent/child tree allows
 * it; candidates are tried by Priority then Id, and the first one that passes the feature, module
 * and work action checks is returned. Booking and unbooking add or remove one list entry per
 * module the order lists itself, skipping modules an ancestor already holds by inheritance. An
 * order with inheriting bookings keeps them until its whole subtree is DONE or FAILED.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CommonData.Interfaces;
using CommonDataEnumTypes;
using FeaturesManagement;

namespace Supervision.Management.Managers
{
    /// <summary>
    /// Picks the next runnable order and tracks which robot modules are booked.
    /// </summary>
    internal class WorkActionController : IWorkActionController
    {
        private IModuleReference _moduleReference;
        private readonly IFeaturesManager _featureManager;
        private IActionsResolver _actionsResolver;
        /// <summary>
        /// Modules booked now; a name may appear more than once, and Remove drops one occurrence.
        /// </summary>
        internal readonly List<RoboticModuleName> _roboticModuleNames = new List<RoboticModuleName>();
        /// <summary>
        /// Guards _roboticModuleNames; booking, unbooking and the module check all take it, so a
        /// check never reads the list while it is being changed.
        /// </summary>
        private readonly object _key = new object();
        public WorkActionController(IActionsResolver actionsResolver, IModuleReference moduleReference, IFeaturesManager featureManager)
        {
            _actionsResolver = actionsResolver;
            _moduleReference = moduleReference;
            _featureManager = featureManager;
        }

        /// <summary>
        /// The filter is lazy and CanExecute runs per candidate, so checks and trace entries stop
        /// at the first runnable order. Example: A(Priority 2, Id 1), B(Priority 1, Id 5),
        /// C(Priority 1, Id 3) are tried as C, B, A. An empty input returns null.
        /// </summary>
        public IManufacturingOrder GetNextManufacturingOrderToExecute(IEnumerable<IManufacturingOrder> manufacturingOrders)
        {
            // Candidates go by ascending Priority, then Id; the first that can run wins, null if
            // none.
            foreach (IManufacturingOrder manufacturingOrder in manufacturingOrders
                .Where(m => IsCurrentStepToExecute(m))
                .OrderBy(m => m.Priority)
                .ThenBy(m => m.Id))
            {
                if (CanExecute(manufacturingOrder))
                {
                    return manufacturingOrder;
                }
            }
            return null;
        }

        /// <summary>
        /// A child may run only when its parent has started and every sibling at a lower step is
        /// finished.
        /// </summary>
        private bool IsCurrentStepToExecute(IManufacturingOrder manufacturingOrder)
        {
            // A root order has no step rule to satisfy.
            if (manufacturingOrder.Parent == null)
            {
                return true;
            }

            // A parent that has not started blocks all its children.
            if (manufacturingOrder.Parent.Status == ManufacturingOrderStatus.CREATED)
            {
                return false;
            }
            // Children of a FAILED parent are never picked.
            if (manufacturingOrder.Parent.Status == ManufacturingOrderStatus.FAILED)
            {
                return false;
            }
            if (manufacturingOrder.Parent.Status == ManufacturingOrderStatus.IN_PROGRESS)
            {
                // While the parent is InProgress, only children at or below the parent's step may
                // run.
                if (manufacturingOrder.Step > manufacturingOrder.Parent.Step)
                {
                    // Example: parent at Step 2, child at Step 3 gives false; a child at Step 2
                    // gives true.
                    return false;
                }
                return true;
            }
            // Siblings are sorted by Step, Priority and Id, and each sibling is compared with the
            // Step of the order being tested. Example: S1(Step 1, DONE), S2(Step 1, IN_PROGRESS),
            // X(Step 2): at S2 the earlier S1 is DONE, so nothing blocks; at X the earlier S2 is
            // IN_PROGRESS and 2 > 1, so X gets false.
            if (manufacturingOrder.Parent.Status == ManufacturingOrderStatus.WAIT_CHILD)
            {
                IManufacturingOrder? manufacturingOrderPrevious = null;
                foreach (IManufacturingOrder child in manufacturingOrder.Parent.Children
                    .OrderBy(m => m.Step)
                    .ThenBy(m => m.Priority)
                    .ThenBy(m => m.Id))
                {
                    // The first sibling in order may always run.
                    if (manufacturingOrderPrevious == null)
                    {
                        if (child == manufacturingOrder)
                        {
                            // The first sibling in sort order is accepted at once, whatever the
                            // others' states.
                            return true;
                        }
                    } 
                    else if (manufacturingOrder.Step > manufacturingOrderPrevious.Step)
                    {
                        // Only these four statuses block; a lower-step sibling in any other
                        // status, such as DONE, lets the order through.
                        if (manufacturingOrderPrevious.Status == ManufacturingOrderStatus.CREATED
                            || manufacturingOrderPrevious.Status == ManufacturingOrderStatus.IN_PROGRESS
                            || manufacturingOrderPrevious.Status == ManufacturingOrderStatus.WAIT_CHILD
                            || manufacturingOrderPrevious.Status == ManufacturingOrderStatus.FAILED)
                        {
                            return false;
                        }
                    }
                    // Advances on every sibling, the tested order included, so each pair of
                    // neighbours is compared.
                    manufacturingOrderPrevious = child;
                }
            }
            // Reached when no lower-step sibling blocks, or when the parent's status is none of
            // the four checked above.
            return true;
        }

        /// <summary>
        /// Duplicates are kept, so a module booked by two orders stays booked until both have been
        /// unbooked.
        /// </summary>
        public void BookedRobotic(IManufacturingOrder manufacturingOrder)
        {
            lock (_key)
            {
                foreach (IRoboticModuleNameBooking roboticModuleNameBooking in NotAlreadyBookedWithInheritanceByParents(manufacturingOrder))
                {
                    Booked(manufacturingOrder, roboticModuleNameBooking);
                }
            }
        }

        /// <summary>
        /// Uses the same filter as BookedRobotic, so it removes the entries booking added for this
        /// order as long as the order's bookings and ancestors are unchanged in between. Removing a
        /// name that is not in the list does nothing.
        /// </summary>
        public void UnbookedRobotic(IManufacturingOrder manufacturingOrder)
        {
            lock (_key)
            {
                foreach (IRoboticModuleNameBooking roboticModuleNameBooking in NotAlreadyBookedWithInheritanceByParents(manufacturingOrder))
                {
                    Unbooked(manufacturingOrder, roboticModuleNameBooking);
                }
            }
        }

        /// <summary>
        /// A module booking with inheritance stays held until the whole subtree is Done or
        /// Canceled.
        /// </summary>
        public void UnbookedRoboticIfInheritance(IManufacturingOrder manufacturingOrder) 
        {
            if (HasInheritance(manufacturingOrder))
            {
                // Checks descendants at every depth; with no children this is true and the modules
                // are released.
                if (HasAllChildrenFailedOrDone(manufacturingOrder.Children))
                {
                    UnbookedRobotic(manufacturingOrder);
                }
            }
            else
            {
                // An order without inheriting bookings releases its modules as soon as this is
                // called.
                UnbookedRobotic(manufacturingOrder);
            }
        }

        public bool ShouldFailedChildren(IManufacturingOrder manufacturingOrder)
        {
            // True when this order or any ancestor holds a booking with inheritance.
            return HasInheritanceOrAnyParentsWithInheritance(manufacturingOrder);
        }

        private bool CanExecute(IManufacturingOrder manufacturingOrder)
        {
            bool canExecute = CheckWorkActionCanExecute(manufacturingOrder);
            System.Diagnostics.Trace.TraceInformation($"{manufacturingOrder}: CanExecute = {canExecute}");
            return canExecute;
        }

        private bool CheckWorkActionCanExecute(IManufacturingOrder manufacturingOrder)
        {
            // Checks run in order and stop at the first that fails; an empty FeaturesNeeded list
            // passes the first check.
            lock (_key)
            {
                // Every needed feature must be available now.
                if (!manufacturingOrder.FeaturesNeeded.All(f => _featureManager.FeatureIsAvailable(f)))
                {
                    return false;
                }
                // Modules inherited from ancestors are Waiting and not checked; only the order's
                // own modules must be free and ready.
                if (!RetrieveAllModulesNeeded(manufacturingOrder).All(m => m.Value != BookingMode.ByItSelf || CanExecute(m.Key)))
                {
                    return false;
                }
                IWorkAction workAction = _actionsResolver.GetWorkActionByName(manufacturingOrder.Nomenclature.WorkActionName);
                // With no work action found, the order is runnable; otherwise its Prerequisite
                // decides.
                return workAction == null || workAction.Prerequisite(manufacturingOrder);
            }
        }

        /// <summary>
        /// Example: the order books module A without inheritance and its parent books A and B with
        /// inheritance, giving {A: ByParent, B: ByParent}; nothing is ByItSelf, so the module check
        /// passes. An order listing the same module twice makes ToDictionary throw.
        /// </summary>
        private static Dictionary<RoboticModuleName, BookingMode> RetrieveAllModulesNeeded(
            IManufacturingOrder manufacturingOrder)
        {
            // Own modules start as Exclusive; an ancestor inheriting the same module turns it into
            // Waiting.
            return AddModulesWithInheritanceFromParent(
                manufacturingOrder.Parent,
                manufacturingOrder.RoboticModuleNameBookings.ToDictionary(k => k.RoboticModuleName, v => BookingMode.ByItSelf));
        }

        private static Dictionary<RoboticModuleName, BookingMode> AddModulesWithInheritanceFromParent(
            IManufacturingOrder? manufacturingOrder, Dictionary<RoboticModuleName, BookingMode> dictionary)
        {
            // The walk ends past the root; bookings without inheritance on ancestors are ignored.
            if (manufacturingOrder == null)
            {
                return dictionary;
            }
            // Walks up every ancestor, so inheritance from any level applies.
            foreach (IRoboticModuleNameBooking roboticModuleName in manufacturingOrder.RoboticModuleNameBookings.Where(o => o.Inheritance))
            {
                if (dictionary.ContainsKey(roboticModuleName.RoboticModuleName))
                {
                    dictionary[roboticModuleName.RoboticModuleName] = BookingMode.ByParent;
                }
                else
                {
                    dictionary.Add(roboticModuleName.RoboticModuleName, BookingMode.ByParent);
                }
            }
            return AddModulesWithInheritanceFromParent(manufacturingOrder.Parent, dictionary);
        }

        private bool CanExecute(RoboticModuleName roboticModuleName)
        {
            // A module is free only when no entry for it is in the booked list and the module
            // itself reports IsReady.
            return !_roboticModuleNames.Contains(roboticModuleName) && _moduleReference.GetModule(roboticModuleName).IsReady;
        }

        private static IEnumerable<IRoboticModuleNameBooking> NotAlreadyBookedWithInheritanceByParents(IManufacturingOrder manufacturingOrder)
        {
            // Skips modules an ancestor already holds by inheritance, so they are not booked or
            // released twice.
            return manufacturingOrder.RoboticModuleNameBookings.Where(r => NoParentBooking(r, manufacturingOrder.Parent));
        }

        /// <summary>
        /// Walks from the parent upward; an ancestor listing the module without inheritance does
        /// not stop the walk, and only an inheriting listing at any level returns false.
        /// </summary>
        private static bool NoParentBooking(IRoboticModuleNameBooking roboticModuleName, IManufacturingOrder? manufacturingOrder)
        {
            if (manufacturingOrder == null)
            {
                return true;
            }
            IRoboticModuleNameBooking roboticModuleNameBooking = manufacturingOrder.RoboticModuleNameBookings.FirstOrDefault(r => r.RoboticModuleName == roboticModuleName.RoboticModuleName);
            if (roboticModuleNameBooking != null && roboticModuleNameBooking.Inheritance)
            {
                return false;
            }
            return NoParentBooking(roboticModuleName, manufacturingOrder.Parent);
        }

        private void Booked(IManufacturingOrder manufacturingOrder, IRoboticModuleNameBooking booking)
        {
            Trace.TraceInformation($"Booked: {manufacturingOrder}", $"RoboticModuleName={booking.RoboticModuleName}");
            _roboticModuleNames.Add(booking.RoboticModuleName);
        }

        private void Unbooked(IManufacturingOrder manufacturingOrder, IRoboticModuleNameBooking booking)
        {
            Trace.TraceInformation($"Unbooked: {manufacturingOrder}", $"RoboticModuleName={booking.RoboticModuleName}");
            // List.Remove drops only the first matching entry, so other bookings of the same
            // module remain.
            _roboticModuleNames.Remove(booking.RoboticModuleName);
        }

        private static bool HasInheritanceOrAnyParentsWithInheritance(IManufacturingOrder manufacturingOrder)
        {
            if (HasInheritance(manufacturingOrder))
            {
                return true;
            }
            // Recurses up to the root, so inheritance at any ancestor level counts.
            return manufacturingOrder.Parent != null && HasInheritanceOrAnyParentsWithInheritance(manufacturingOrder.Parent);
        }

        private static bool HasInheritance(IManufacturingOrder manufacturingOrder)
        {
            return manufacturingOrder.RoboticModuleNameBookings.Any(r => r.Inheritance == true);
        }

        private static bool HasAllChildrenFailedOrDone(IEnumerable<IManufacturingOrder> manufacturingOrders)
        {
            // Recursive over every level; an empty child list counts as all finished.
            return manufacturingOrders.All(child => IsDoneOrFailed(child) && HasAllChildrenFailedOrDone(child.Children));
        }
        /// <summary>
        /// Canceled counts as finished here as well as Done.
        /// </summary>
        private static bool IsDoneOrFailed(IManufacturingOrder manufacturingOrder)
        {
            // Only DONE and FAILED count as finished; WAIT_CHILD and IN_PROGRESS keep the subtree
            // open.
            return manufacturingOrder.Status == ManufacturingOrderStatus.DONE || manufacturingOrder.Status == ManufacturingOrderStatus.FAILED;
        }
    }
}
