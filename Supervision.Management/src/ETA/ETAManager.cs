namespace Supervision.Management.ETA
{
    /// <summary>
    /// Estimated-time manager shared by the work actions (imported with <c>using static</c>).
    /// Every work action sets it from its constructor argument, which is the one registered
    /// IEstimTimeManager singleton.
    /// </summary>
    public static class ETAManager
    {
        public static IEstimTimeManager EstimTimeManager { get; set; } = null!;
    }
}
