/*
 * Maps error code and context pairs to registration details. A registration becomes a runnable
 * strategy by resolving its behaviour types from the injection container, in the order the
 * registration lists them. Map registrations stop execution after the error; MapWithContinuation
 * ones let it go on.
 */
using CommonException.Data;
using ErrorManager.Core.Data;
using ErrorManager.Core.Registering.Enums;
using GalvoTro.Injection.Containers;

namespace ErrorManager.Core.Registering.Factory;

public class ErrorStrategyFactory : Dictionary<int, IErrorRegistrationDetails>, IErrorStrategyFactory
{
	private readonly IInjectionContainer _container;

	public ErrorStrategyFactory(IInjectionContainer container) => _container = container;

	public IExecutableStrategy BuildStrategy(IErrorStrategyRegistration strategy, ContinuationOption continuationOption)
		=> new ExecutableStrategy(BuildBehaviours(strategy), continuationOption);

	public IErrorStrategyRegistration GetStrategy(Type type)
		=> _container.Resolve<IErrorStrategyRegistration>(type);

	/// <summary>
	/// The dictionary indexer throws KeyNotFoundException for an unmapped pair.
	/// </summary>
	public IErrorRegistrationDetails GetDetails(ErrorCodes code, ContextReference ctx)
		=> this[RegisteringTools.GetHashCode(code, ctx)];

	public void Map<TError>(ErrorCodes code, ContextReference ctx, params ContextReference[] ctxs) where TError : IErrorStrategyRegistration
		=> MapInternal(code, new ErrorRegistrationDetails<TError>(ContinuationOption.StopExecutionAfterError), ctx, ctxs);

	public void MapWithContinuation<TError>(ErrorCodes code, ContextReference ctx, params ContextReference[] ctxs) where TError : IErrorStrategyRegistration
		=> MapInternal(code, new ErrorRegistrationDetails<TError>(ContinuationOption.ContinueExecutionAfterError), ctx, ctxs);


	/// <summary>
	/// Each context gets its own key sharing one details object. Add throws ArgumentException for a
	/// key already present, such as a repeated context or a pair mapped twice.
	/// </summary>
	private void MapInternal(ErrorCodes code, IErrorRegistrationDetails registrationDetails, ContextReference ctx, ContextReference[] ctxs)
	{
		Add(RegisteringTools.GetHashCode(code, ctx), registrationDetails);

		foreach (var c in ctxs)
			Add(RegisteringTools.GetHashCode(code, c), registrationDetails);
	}

	private IList<IErrorBehaviour> BuildBehaviours(IErrorStrategyRegistration strategy)
		=> strategy.GetOrderedBehaviours().Select(behaviour => _container.Resolve<IErrorBehaviour>(behaviour)).ToList();

}

static class RegisteringTools
{
	/// <summary>
	/// Builds the dictionary key: code 2 with context 5 gives (2*397)^5 = 794^5 = 799.
	/// </summary>
	public static int GetHashCode(ErrorCodes code, ContextReference ctx) => ((int)code * 397) ^ (int)ctx;
}
