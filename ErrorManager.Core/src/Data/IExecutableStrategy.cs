/*
 * Runs a built strategy for an exception and returns whether execution continues.
 */
using CommonException;
using ErrorManager.Core.Registering.Enums;

namespace ErrorManager.Core.Data;

public interface IExecutableStrategy
{
	ContinuationOption Execute(IManagedException exception, IErrorContext context);
}
