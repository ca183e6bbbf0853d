/*
 * Maps the single timeout code to a strategy per context: FSU002 for two contexts in one call,
 * FSU003 for three contexts (two of them with continuation), and FSU004 for NCT cancellation.
 */
using CommonException.Data;
using ErrorManager.Core.Registering.Factory;
using ErrorManager.Strategies.Strategies.FSU;

namespace ErrorManager.Strategies.Mapping
{
    internal static class RegisterBootFSU
    {
        public static void Register(IErrorStrategyFactoryMapper c)
        {
            // Passing two contexts here maps FSU002 under both in one call.
            c.Map<FSU002>(ErrorCodes.FSU_KO_TIMEOUT, ContextReference.ExecuteManufacturingOrderContext, ContextReference.LoadingNCTContext);
            c.MapWithContinuation<FSU003>(ErrorCodes.FSU_KO_TIMEOUT, ContextReference.SelectionCategContext);
            c.MapWithContinuation<FSU003>(ErrorCodes.FSU_KO_TIMEOUT, ContextReference.PreLoadingNCTContext);
            c.Map<FSU003>(ErrorCodes.FSU_KO_TIMEOUT, ContextReference.LoadingChipContext);
            c.Map<FSU004>(ErrorCodes.FSU_KO_TIMEOUT, ContextReference.CancelNCTContext);
        }
    }
}
