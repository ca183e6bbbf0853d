/*
 * A strategy names its behaviour types in the order they run.
 */
namespace ErrorManager.Core.Registering;

public interface IErrorStrategyRegistration
{
	IList<Type> GetOrderedBehaviours();
}
