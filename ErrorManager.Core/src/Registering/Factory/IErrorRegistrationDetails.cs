/*
 * Exposes a registration's strategy type and its continuation option.
 */
using ErrorManager.Core.Registering.Enums;

namespace ErrorManager.Core.Registering.Factory;

public interface IErrorRegistrationDetails
{
	Type GetStrategyType();
	ContinuationOption ContinuationOption { get; }
}
