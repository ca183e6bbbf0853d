/*
 * Looks up the registration for an error code and context, then resolves its strategy. It builds
 * the ordered behaviours, runs them, and returns whether execution continues.
 */
using CommonException;
using CommonException.Data;
using ErrorManager.Core.Data;
using ErrorManager.Core.Registering.Enums;
using ErrorManager.Core.Registering.Factory;

namespace ErrorManager.Core.Handler;

internal interface IStrategiesLauncher
{
	ContinuationOption ExecuteStrategy(IErrorContext ctx, IManagedException error);
}

internal class StrategiesLauncher : IStrategiesLauncher
{
	private readonly IErrorStrategyFactory _errorStrategyFactory;
	public StrategiesLauncher(IErrorStrategyFactory errorStrategyFactory) => _errorStrategyFactory = errorStrategyFactory;

	public ContinuationOption ExecuteStrategy(IErrorContext ctx, IManagedException e)
	{
		try
		{
			var details = _errorStrategyFactory.GetDetails(e.Code, ctx.ContextReference);
			var strategy = _errorStrategyFactory.GetStrategy(details.GetStrategyType());

			return _errorStrategyFactory.BuildStrategy(strategy, details.ContinuationOption).Execute(e, ctx);
		}
		catch (HandledErrorException)
		{
			return ContinuationOption.StopExecutionAfterError;
		}
	}
}
