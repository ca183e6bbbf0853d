/*
 * Contract for binding to and unbinding from a feature.
 */
namespace Supervision.Management.FeaturesActions.Features
{
    interface IFeaturesActions
    {
        void BindToFeature();
        void UnbindToFeature();
    }
}
