/*
 * Flags the loading chip plate removed feature as in fault, whatever the error data holds. Only
 * the exception is passed to the features manager, so each call does the same thing.
 */
using ErrorManager.Core.Data;
using CommonException;
using CommonDataEnumTypes;
using DalFacade.Library.Interfaces.SupervisionPoco;
using FeaturesManagement;
using Supervision.Management.Managers;

namespace ErrorManager.Strategies.Behaviours
{
    // Puts the Nct removed feature in loading module output feature in fault
    internal class SetLoadingNctRemovedFeatureInFault : IErrorBehaviour
    {
        private IFeaturesManager _featuresManager;

        public SetLoadingNctRemovedFeatureInFault(IFeaturesManager featuresManager)
        {
            _featuresManager = featuresManager;
        }

        public void ExecuteBehaviour(IManagedException exception, IErrorData errorData)
        {
            _featuresManager.SetFeatureInFault(exception, Features.LoadingChipPlateRemoved);
        }
    }
}
