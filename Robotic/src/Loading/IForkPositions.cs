using System.Collections.Generic;

namespace  Robotic.Loading
{
    /// <summary>
    /// Set of Fork position associated to a ForkLocation (Retract or Deploy) and ForkState (HasInsert or HasNoInsert).
    /// </summary>
    public interface IForkPositions : IDictionary<CommonDataEnumTypes.ForkLocation, IParamPosition>
    {
        /// <summary>
        /// Offset in steps applied after reaching the retract position for the release.
        /// </summary>
        float OffsetRelease { get; } // Step value requested after going to retract for the release to avoid 

    }
}
