using System.Windows;

namespace ServiceSoftware.Resources.Helpers
{
    /// <summary>
    /// Kind of a dialog message.
    /// </summary>
    public enum MessageType { Information, Confirmation, Success,  Warning, Error };

    /// <summary>
    /// Buttons shown in a dialog message.
    /// </summary>
    public enum MessageButtons { OkCancel, YesNo, Ok }
}
