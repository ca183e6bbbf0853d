/*
 * Holds the optional X, Y and Z axis drivers of a robot.
 */
using Robotic.BoardCommunication;

namespace Robotic.Robot
{
    public class RobotAxisDrivers
    {
        public IAxisDriver? X { get; set; }
        public IAxisDriver? Y { get; set; }
        public IAxisDriver? Z { get; set; }
    }
}
