/*
 * Holds the lift, fork and basket axis drivers together as one settable bundle.
 */
using Robotic.BoardCommunication;

namespace Robotic.Loading
{
    public class LoadingAxisDrivers
    {
        public IAxisDriver Lift { get; set; }
        public IAxisDriver Fork { get; set; }
        public IAxisDriver Basket { get; set; }
    }
}
