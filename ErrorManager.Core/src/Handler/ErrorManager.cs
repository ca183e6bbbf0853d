/*
 * Wraps calls so that managed exceptions thrown inside them go to the strategies launcher, which
 * runs the strategy registered for the error code and context. A strategy that asks to stop
 * becomes a HandledErrorException. One that asks to continue swallows the error. Aggregate
 * exceptions run a strategy for each managed inner exception and are rethrown when any inner one
 * is unmanaged.
 */
using System.Diagnostics;
using CommonException;
using CommonException.Data;
using ErrorManager.Core.Data;
using ErrorManager.Core.Registering.Enums;

namespace ErrorManager.Core.Handler;

internal class ErrorManager : IErrorManager
{
	private readonly IStrategiesLauncher _strategiesLauncher;

	public ErrorManager(IStrategiesLauncher strategiesLauncher) => _strategiesLauncher = strategiesLauncher;

	public T Handle<T>(Func<T> wrappedFunc, IErrorContext ctx)
	{
		try
		{
			return wrappedFunc();
		}
		catch (AggregateException e)
		{
			if (!ManageAggregateException(e, ctx))
				throw;
		}
		catch (ManagedException e)
		{
			Handle(e, ctx);
		}

		// Reached only after a managed error was handled with continuation, so the caller gets
		// default(T), for example null or 0.
		return default;
	}

	public void Handle(Action wrappedAction, IErrorContext ctx)
	{
		try
		{
			wrappedAction();
		}
		catch (AggregateException e)
		{
			if (!ManageAggregateException(e, ctx))
				throw;
		}
		catch (ManagedException e)
		{
			Handle(e, ctx);
		}
	}

	public void Handle(IManagedException e, IErrorContext ctx)
	{
		// An exception carrying its own context reference overrides the caller's, while the
		// caller's manufacturing order is kept.
		if (e.ContextReference != null)
			ctx = new ErrorContext(e.ContextReference.Value, ctx.ManufacturingOrder);

		Trace.TraceWarning("{0}", $"[HANDLE ERROR FOR {ctx.ContextReference} - {e.Code}: {e.Message}]", ctx, e);

		var continuationOption = _strategiesLauncher.ExecuteStrategy(ctx, e);

		if (continuationOption == ContinuationOption.StopExecutionAfterError)
		{
			Trace.TraceWarning($"[END HANDLING ERROR {ctx.ContextReference} - {e.Code}] Should NOT continue = throw HandledErrorException");
			throw new HandledErrorException(e);
		}

		Trace.TraceWarning($"[END HANDLING ERROR {ctx.ContextReference} - {e.Code}: {e.Message}] SHOULD_CONTINUE");
	}

	public void Handle(IManagedException managedException, ContextReference ctx)
		=> Handle(managedException, new ErrorContext(ctx));

	private bool ManageAggregateException(AggregateException e, IErrorContext ctx)
	{
		// Strategies run for the managed inner exceptions before the unmanaged check. A mix of
		// managed and unmanaged errors therefore still runs strategies, then rethrows the original
		// exception.
		var shouldContinue = ExecuteAggregateException(ctx, e);

		if (e.InnerExceptions.Any(ex => ex is not IManagedException))
		{
			Trace.TraceError($"[AggregateException ctx: {ctx.ContextReference}] - Exception other than ManagedException = rethrow", ctx, e);
			return false;
		}

		if (shouldContinue) return true;

		Trace.TraceError($"[AggregateExceptionctx: {ctx.ContextReference}][SHOULD_CONTINUE = False] throw new HandledException", ctx, e);
		throw new HandledErrorException(e);
	}

	/// <summary>
	/// The launcher call sits before &amp;&amp; current, so every strategy runs even after one asks
	/// to stop. The result is true only if all ask to continue: Continue, Stop, Continue gives
	/// false. No managed inner exceptions gives true.
	/// </summary>
	private bool ExecuteAggregateException(IErrorContext errorContext, AggregateException e) =>
		e.InnerExceptions
			.OfType<IManagedException>()
			.Aggregate(true, (current, exception) => _strategiesLauncher.ExecuteStrategy(errorContext, exception) == ContinuationOption.ContinueExecutionAfterError && current);
}
