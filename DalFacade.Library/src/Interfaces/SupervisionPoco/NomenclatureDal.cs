/*
 * Describes one work step as read-only values set once by the constructor. It pairs a code and
 * action names with step and priority numbers, the robotic modules to book and the features
 * needed.
 */
using System.Collections.Generic;
using CommonDataEnumTypes;

namespace DalFacade.Library.Interfaces.SupervisionPoco
{
    /// <summary>
    /// Definition of a work step. The list arguments are stored by reference, not copied.
    /// </summary>
    public class NomenclatureDal : INomenclatureDal
    {
        public NomenclatureDal(
            int id, 
            string code, 
            RequestActionName requestActionName,
            WorkActionName workActionName,
            int step, 
            int priority,
            string productPlan,
            List<(RoboticModuleName RoboticModuleName, bool IsPriorityRequirement)> roboticModuleNameBookings,
            List<Features> featuresNeeded,
            int parentId
        )
        {
            Id = id;
            Code = code;
            RequestActionName = requestActionName;
            WorkActionName = workActionName;
            Step = step;
            Priority = priority;
            ProductPlan = productPlan;
            // Because the list is shared, getter-only properties still let callers add or remove
            // bookings, and every holder of the list sees those changes.
            RoboticModuleNameBookings = roboticModuleNameBookings;
            FeaturesNeeded = featuresNeeded;
            ParentId = parentId;
        }

        public int Id { get; }
        public string Code { get; }
        public RequestActionName RequestActionName { get; }
        public WorkActionName WorkActionName { get; }
        public int Step { get; }
        public int Priority { get; }
        public string ProductPlan { get; }
        /// <summary>
        /// Each booking pairs a robotic module with whether it is a priority requirement.
        /// </summary>
        public List<(RoboticModuleName RoboticModuleName, bool IsPriorityRequirement)>  RoboticModuleNameBookings { get; }
        /// <summary>
        /// The same sharing applies to this list of needed features.
        /// </summary>
        public List<Features> FeaturesNeeded { get; }
        /// <summary>
        /// Stored as a plain int, so unlike nullable ids elsewhere it always holds a number.
        /// </summary>
        public int ParentId { get; }
    }
}
