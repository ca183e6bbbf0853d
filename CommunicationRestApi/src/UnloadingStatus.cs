/*
 * Lists whether unloading is possible, not possible or already requested.
 */
using System.Text.Json.Serialization;

namespace CommunicationRestApi
{
    public enum UnloadingStatus
    {
        Possible,
        NotPossible,
        Requested
    }
}
