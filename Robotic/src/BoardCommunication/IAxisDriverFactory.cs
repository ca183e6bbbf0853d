using CommonData.EnumTypes;
using CommonDataEnumTypes;

namespace Robotic.BoardCommunication
{
    /// <summary>
    /// Provides the axis driver of an axis
    /// </summary>
    public interface IAxisDriverFactory
    {
        /// <summary>
        /// This returns the driver configured for axisId; how an unknown axis is handled depends on
        /// the implementation.
        /// </summary>
        IAxisDriver AxisDriver(RoboticAxisID axisId);
    }
}
