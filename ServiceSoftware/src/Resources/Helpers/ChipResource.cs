/*
 * Holds one robotic location, set at construction and changeable afterwards through its property.
 */
using CommonDataEnumTypes;

namespace ServiceSoftware.Resources.Helpers
{
    internal class ChipResource
    {
        public RoboticLocation Location { get; set; }

        public ChipResource(RoboticLocation location)
        {
            Location = location;
        }
    }
}
