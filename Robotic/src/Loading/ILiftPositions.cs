using System.Collections.Generic;

namespace  Robotic.Loading
{
    /// <summary>
    /// Set of Lift position associated to a LiftLocation.
    /// </summary>
    public interface ILiftPositions : IDictionary<CommonDataEnumTypes.LiftLocation, IParamPosition>
    {
        /// <summary>
        /// Distance the lift moves between fork up and fork down.
        /// </summary>
        float DistanceLiftForkUpDown  { get; }
    }
}
