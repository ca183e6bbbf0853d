/*
 * Holds one mutable static integer ID, initially 1, shared process-wide.
 */
namespace ServiceSoftware.Views.Optical
{
    public static class LedCurrentsChart
    {
        public static int TargetPowerID = 1;
    }
}
