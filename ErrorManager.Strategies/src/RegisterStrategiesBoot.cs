/*
 * Runs nine family registration methods in turn against the same mapper, so one call from the
 * bootstrapper registers every family's mappings before the factory is published.
 */
using ErrorManager.Core.Registering.Factory;
using ErrorManager.Strategies.Mapping;

namespace ErrorManager.Strategies
{
    internal static class RegisterStrategiesBoot
    {
        public static void Register(IErrorStrategyFactoryMapper factory)
        {
            RegisterBootFGI.Register(factory);
            RegisterBootFIN.Register(factory);
            RegisterBootFSU.Register(factory);
            RegisterBootFRO.Register(factory);
            RegisterBootFTH.Register(factory);
            RegisterBootFPR.Register(factory);
            RegisterBootFOP.Register(factory);
            RegisterBootFLD.Register(factory);
            RegisterBootFLM.Register(factory);
        }
    }
}
