namespace Robotic.RoboticCommand
{
    /// <summary>
    /// Represent a unic Id provider class.
    /// </summary>
    public class UnicId
    {
        /// <summary>
        /// Unique Id
        /// </summary>
        private uint sequenceNumber;
        /// <summary>
        /// Constructor of instance of UnicId
        /// </summary>
        /// <param name="value">Init the unic Id</param>
        public UnicId(uint value = 0)
        {
            // The first id handed out is value + 1, so with the default 0 the ids start at 1.
            sequenceNumber = value;
        }

        /// <summary>
        /// Get unic Id 
        /// </summary>
        /// <returns>unic Id</returns>
        public uint NextSequenceNumber()
        {
            // The atomic increment keeps ids unique across threads even without an outside lock;
            // after uint.MaxValue it wraps to 0.
            return System.Threading.Interlocked.Increment(ref sequenceNumber);
        }
    }
}
