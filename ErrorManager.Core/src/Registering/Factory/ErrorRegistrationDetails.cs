/*
 * Records which strategy registration type handles an error, taken from the type argument, and
 * whether execution continues afterwards.
 */
using ErrorManager.Core.Registering.Enums;

namespace ErrorManager.Core.Registering.Factory;

internal sealed class ErrorRegistrationDetails<T> : IErrorRegistrationDetails where T : IErrorStrategyRegistration
{
	private readonly Type _strategyType = typeof(T);

	public ContinuationOption ContinuationOption { get; }

	public ErrorRegistrationDetails(ContinuationOption continuationOption) 
		=> ContinuationOption = continuationOption;

	public Type GetStrategyType() => _strategyType;
}
