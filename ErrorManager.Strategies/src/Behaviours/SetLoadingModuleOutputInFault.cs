/*
 * Flags the loading module output feature as in fault for any error. No lookup is made: the error
 * data is ignored and only the exception goes to the features manager.
 */
using ErrorManager.Core.Data;
using CommonException;
using CommonDataEnumTypes;
using DalFacade.Library.Interfaces.SupervisionPoco;
using FeaturesManagement;
using Supervision.Management.Managers;

namespace ErrorManager.Strategies.Behaviours
{
    // Puts the lid open feature in loading module output feature in fault
    internal class SetLoadingModuleOutputInFault : IErrorBehaviour
    {
        private IFeaturesManager _featuresManager;

        public SetLoadingModuleOutputInFault(IFeaturesManager featuresManager)
        {
            _featuresManager = featuresManager;
        }

        public void ExecuteBehaviour(IManagedException exception, IErrorData errorData)
        {
            _featuresManager.SetFeatureInFault(exception, Features.LoadingModuleOutput);
        }
    }
}
