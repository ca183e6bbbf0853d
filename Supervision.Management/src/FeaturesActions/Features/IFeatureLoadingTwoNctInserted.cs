namespace Supervision.Management.FeaturesActions.Features
{
    /// <summary>
    /// Supervision action bound to the "two NCT inserted at the same time" feature of
    /// FeaturesManagement (not the feature itself).
    /// </summary>
    interface IFeatureLoadingTwoNctInserted : IFeaturesActions
    {
    }
}
