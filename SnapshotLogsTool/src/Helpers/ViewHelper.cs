namespace SnapshotLogsTool.Helpers
{
    /// <summary>
    /// Kind of a dialog message.
    /// </summary>
    internal enum MessageType { Error }

    /// <summary>
    /// Buttons shown in a dialog message.
    /// </summary>
    internal enum MessageButtons { Ok }
}
