/*
 * Splits the factory into a mapper side, which registers strategies per error code and context,
 * and a runtime side, which looks them up, resolves them and builds them.
 */
using CommonException.Data;
using ErrorManager.Core.Data;
using ErrorManager.Core.Registering.Enums;

namespace ErrorManager.Core.Registering.Factory;

public interface IErrorStrategyFactory : IErrorStrategyFactoryMapper
{
	IExecutableStrategy BuildStrategy(IErrorStrategyRegistration strategy, ContinuationOption continuationOption);
	IErrorStrategyRegistration GetStrategy(Type type);
	IErrorRegistrationDetails GetDetails(ErrorCodes code, ContextReference ctx);
}

public interface IErrorStrategyFactoryMapper
{
	/// <summary>
	/// The first context is required; each further one in ctxs receives the same registration.
	/// </summary>
	void Map<TError>(ErrorCodes code, ContextReference ctx, params ContextReference[] ctxs) 
		where TError : IErrorStrategyRegistration;

	void MapWithContinuation<TError>(ErrorCodes code, ContextReference ctx, params ContextReference[] ctxs)
		where TError : IErrorStrategyRegistration;
}
