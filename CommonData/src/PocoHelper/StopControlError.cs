using CommonException.Data;

namespace CommonData.PocoHelper
{
    /// <summary>
    /// Reasons a running control stops; each value is the error code it is reported with.
    /// </summary>
    public enum StopControlError : uint
    {
        StopAllIsRequested = (uint)ErrorCodes.StopAllRequestedByUser,
    }
}
