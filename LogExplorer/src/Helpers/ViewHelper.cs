namespace LogExplorer.Helpers
{
    /// <summary>
    /// Kind of a dialog message.
    /// </summary>
    internal enum MessageType { Information, Warning, Error }

    /// <summary>
    /// Buttons shown in a dialog message.
    /// </summary>
    internal enum MessageButtons { Ok }

    /// <summary>
    /// Comparison a log filter makes: Superior and Inferior bound the time, Equals and NotEquals
    /// keep or drop the listed values.
    /// </summary>
    internal enum OperatorType { Superior, Inferior, Equals, NotEquals }
}
