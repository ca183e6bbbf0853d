/*
 * Passes each error straight to the supervision core's robotic stop. The exception and the error
 * data are ignored, so every call issues the same stop.
 */
using ErrorManager.Core.Data;
using CommonException;
using Supervision.Management.Managers;

namespace ErrorManager.Strategies.Behaviours
{
    // Stops all robotic ( except loading module )
    internal class StopAllRobotic : IErrorBehaviour
    {
        private ISupervisionCore _supervisionCore;

        public StopAllRobotic(ISupervisionCore supervisioncore)
        {
            _supervisionCore = supervisioncore;
        }
        public void ExecuteBehaviour(IManagedException exception, IErrorData errorData)
        {
            _supervisionCore.StopAllRobotic();
        }
    }
}
