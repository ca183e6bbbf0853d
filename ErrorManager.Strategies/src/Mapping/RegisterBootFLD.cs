/*
 * Maps the two lid-open codes to FLD001 during manufacturing order execution, and the two
 * lid-open-when-closing codes to FLD003 during NCT loading.
 */
using CommonException.Data;
using ErrorManager.Core.Registering.Factory;
using ErrorManager.Strategies.Strategies.FLD;

namespace ErrorManager.Strategies.Mapping
{
    internal static class RegisterBootFLD
    {
        public static void Register(IErrorStrategyFactoryMapper c)
        {
            c.Map<FLD001>(ErrorCodes.FLD_LID_01_OPEN_DETECTED, ContextReference.ExecuteManufacturingOrderContext);
            c.Map<FLD001>(ErrorCodes.FLD_LID_02_OPEN_DETECTED, ContextReference.ExecuteManufacturingOrderContext);
            // FLD003 inherits FLD001's behaviour list unchanged, so only the codes and the context
            // differ.
            c.Map<FLD003>(ErrorCodes.FLD_LID_01_OPEN_DETECTED_WHEN_CLOSING, ContextReference.LoadingNCTContext);
            c.Map<FLD003>(ErrorCodes.FLD_LID_02_OPEN_DETECTED_WHEN_CLOSING, ContextReference.LoadingNCTContext);
        }
    }
}
