/*
 * Builds the feature-action handlers at construction by resolving them from the injection
 * container; resolving the two-NCT handler runs its constructor, which binds it to its feature
 * event.
 */
using GalvoTro.Injection.Containers;
using Supervision.Management.FeaturesActions.Features;

namespace Supervision.Management.FeaturesActions
{
    internal class FeaturesActionsFactory : IFeaturesActionsFactory
    {
        private readonly IInjectionContainer _container;
        public FeaturesActionsFactory(IInjectionContainer container)
        {
            _container = container;
            CreateFeaturesActions();
        }

        private void CreateFeaturesActions()
        {
            // The resolved instance is not stored; it is resolved for its constructor's side
            // effect.
            _container.Resolve<IFeatureLoadingTwoNctInserted>();

        }
    }
}
