/*
 * Handles the instrument feature for two chip plates inserted at the same time. The constructor
 * fetches that feature from the features manager and subscribes to its acknowledgement event. When
 * the event fires while the feature is waiting for acknowledgement, the handler marks the
 * come-back-to-lift step as in progress. It then requests that the NCT currently at the insert
 * position be loaded clamped to the lift.
 */
using FeaturesManagement;
using CommonDataEnumTypes;
using DalFacade.Library.Interfaces;
using FeaturesManagement.InstrumentFeatures;
using Supervision.Management.Managers;
using Supervision.Management.RequestAction;
using DalFacade.Library.Interfaces.SupervisionPoco;

namespace Supervision.Management.FeaturesActions.Features
{
    internal class FeatureLoadingTwoNctInserted : IFeatureLoadingTwoNctInserted, IFeaturesActions
    {
        private readonly FeaturesManagement.InstrumentFeatures.IFeatureLoadingTwoNctInserted _featureLoadingTwoNctInserted;
        private readonly IDalSupervisionFacade _dalSupervisision;
        private readonly IManufacturingOrderGenerator _manufacturingOrderGenerator;
        public FeatureLoadingTwoNctInserted(IFeaturesManager featureManager, IDalSupervisionFacade dalSupervisionFacade,
            IManufacturingOrderGenerator manufacturingOrderGenerator)
        {
            // The `as` cast gives null if the feature has another type, and BindToFeature then
            // throws NullReferenceException.
            _featureLoadingTwoNctInserted = featureManager.GetFeature(CommonDataEnumTypes.Features.LoadingTwoChipPlatesInserted) as FeaturesManagement.InstrumentFeatures.IFeatureLoadingTwoNctInserted;
            _dalSupervisision = dalSupervisionFacade;
            _manufacturingOrderGenerator = manufacturingOrderGenerator;
            BindToFeature();
        }
        ~FeatureLoadingTwoNctInserted()
        {
            UnbindToFeature();
        }
        public void BindToFeature()
        {
            _featureLoadingTwoNctInserted.OnAcknowledgeTwoNctInsertedAtSameTime += new System.Action(TwoNctInsertedAtSameTime);
        }
        public void UnbindToFeature()
        {
            // Removing a newly built delegate works because delegates compare equal by target and
            // method, so this matches the one added in BindToFeature.
            _featureLoadingTwoNctInserted.OnAcknowledgeTwoNctInsertedAtSameTime -= new System.Action(TwoNctInsertedAtSameTime);
        }

        private void TwoNctInsertedAtSameTime()
        {
            // Acknowledgements that arrive when the feature is not waiting for one are ignored.
            if (_featureLoadingTwoNctInserted.IsFeatureWaitAcknowledgement())
            {
                _featureLoadingTwoNctInserted.SetStepComeBackToLiftInProgress();
                // The NCT is looked up at fire time, and its Id identifies which NCT the load
                // request acts on.
                INctDal nctDal = _dalSupervisision.GetNct(LoaderLocation.InsertPosition);
                new StartLoadNctClampedToLift(_manufacturingOrderGenerator).Request(nctDal.Id);
            }
        }
    }
}
