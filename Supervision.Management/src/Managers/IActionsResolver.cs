/*
 * Resolves all actions, loads simulated work actions, and looks up request and work actions by
 * their enum names.
 */
using CommonData.Interfaces;
using CommonDataEnumTypes;

namespace Supervision.Management.Managers
{
    public interface IActionsResolver
    {
        void ResolveAllActions();
        void LoadWorkActionsSimulation();
        IRequestAction GetRequestActionByName(RequestActionName workingRequestName);
        IWorkAction GetWorkActionByName(WorkActionName workActionName);
    }
}
