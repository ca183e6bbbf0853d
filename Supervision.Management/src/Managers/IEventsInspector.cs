namespace Supervision.Management.Managers
{
    /// <summary>
    /// Watches instrument events (door unlocked, ...) and hands them to the error manager.
    /// Resolved once at start so its subscriptions are live; no members are called.
    /// </summary>
    public interface IEventsInspector
    {
    }
}
