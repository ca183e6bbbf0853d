/*
 * Puts the Instrument feature in fault with the triggering exception, whatever the error context
 * holds.
 */
using CommonDataEnumTypes;
using CommonException;
using ErrorManager.Core.Data;
using FeaturesManagement;
using Supervision.Management.Managers;

namespace ErrorManager.Strategies.Behaviours
{
    internal class SetInstrumentFeatureInFault : IErrorBehaviour
    {
        private IFeaturesManager _featuresManager;
        public SetInstrumentFeatureInFault(
            IFeaturesManager featuresManager)
        {
            _featuresManager = featuresManager;
        }
        public void ExecuteBehaviour(IManagedException exception, IErrorData errorData)
        {
            _featuresManager.SetFeatureInFault(exception, Features.Instrument);
        }
    }
}
