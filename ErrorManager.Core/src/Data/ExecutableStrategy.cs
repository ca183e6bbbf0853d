/*
 * Runs a list of error behaviours in order for one exception, then returns the continuation option
 * fixed when the strategy was built.
 */
using CommonException;
using ErrorManager.Core.Registering.Enums;

namespace ErrorManager.Core.Data;

internal class ExecutableStrategy : IExecutableStrategy
{
	private readonly IList<IErrorBehaviour> _list;
	private readonly ContinuationOption _continuationOption;

	public ExecutableStrategy(IList<IErrorBehaviour> list, ContinuationOption continuationOption)
	{
		_list = list;
		_continuationOption = continuationOption;
	}

	/// <summary>
	/// One ErrorData is shared by every behaviour. A behaviour that throws stops the remaining
	/// ones, and the exception propagates.
	/// </summary>
	public ContinuationOption Execute(IManagedException exception, IErrorContext context)
	{
		var errorData = new ErrorData(context);

		foreach (var errorBehaviour in _list)
			errorBehaviour.ExecuteBehaviour(exception, errorData);

		return _continuationOption;
	}
}
