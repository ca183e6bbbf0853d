namespace Robotic
{
    /// <summary>
    /// Delays shared by the modules, in milliseconds.
    /// </summary>
    public static class StandardDelays
    {
        public const int OneSecondInMilliseconds = 1000;
        public const int TwoSecondsInMilliseconds = 2000;
    }
}
