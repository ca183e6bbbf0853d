/*
 * Carries the error context handed to each error behaviour.
 */
using CommonException;

namespace ErrorManager.Core.Data;

internal class ErrorData : IErrorData
{
	public IErrorContext Context { get; }

	public ErrorData(IErrorContext context) => Context = context;
}
