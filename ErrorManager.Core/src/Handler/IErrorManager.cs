using CommonException;
using CommonException.Data;
using ErrorManager.Core.Data;

namespace ErrorManager.Core.Handler;

/// <summary>
/// Guarded calls end in HandledErrorException when a strategy says stop; unmanaged errors propagate
/// unchanged.
/// </summary>
public interface IErrorManager
{
	/// <summary>
	/// Handles wrapped action and returns it result 
	/// </summary>
	/// <param name="wrappedFunc">Wrapped action to handle</param>
	/// <param name="ctx">Error Context</param>
	/// <typeparam name="T">Type of expected return</typeparam>
	T Handle<T>(Func<T> wrappedFunc, IErrorContext ctx);

	/// <summary>
	/// Handles wrapped action
	/// </summary>
	/// <param name="wrappedAction">Wrapped action to handle</param>
	/// <param name="ctx">Error Context</param>
	void Handle(Action wrappedAction, IErrorContext ctx);

	/// <summary>
	/// Handles managed error
	/// </summary>
	/// <param name="e">Error to handle</param>
	/// <param name="ctx">Error Context</param>
	void Handle(IManagedException e, IErrorContext ctx);

	/// <summary>
	/// Handles managed error
	/// </summary>
	/// <param name="e">Error to handle</param>
	/// <param name="ctx">Context Reference</param>
	void Handle(IManagedException e, ContextReference ctx);
}
