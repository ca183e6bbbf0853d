namespace Supervision.Management.FeaturesActions
{
    /// <summary>
    /// Builds the feature actions so they bind to their features; resolved once at start.
    /// </summary>
    public interface IFeaturesActionsFactory
    {
    }
}
