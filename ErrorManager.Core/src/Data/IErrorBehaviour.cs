/*
 * Contract for one step an error strategy runs against a managed exception.
 */
using CommonException;

namespace ErrorManager.Core.Data;

public interface IErrorBehaviour
{
	void ExecuteBehaviour(IManagedException exception, IErrorData errorData);
}
