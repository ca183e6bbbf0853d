/*
 * Asks the supervision core to stop everything whenever this behaviour runs. Neither the exception
 * nor the error data changes what is stopped.
 */
using ErrorManager.Core.Data;
using CommonException;
using Supervision.Management.Managers;

namespace ErrorManager.Strategies.Behaviours
{
    // Stops all procedures and robotic requests
    internal class StopAll : IErrorBehaviour
    {
        private ISupervisionCore _supervisionCore;

        public StopAll(ISupervisionCore supervisioncore)
        {
            _supervisionCore = supervisioncore;
        }
        public void ExecuteBehaviour(IManagedException exception, IErrorData errorData)
        {
            _supervisionCore.StopAll();
        }
    }
}
