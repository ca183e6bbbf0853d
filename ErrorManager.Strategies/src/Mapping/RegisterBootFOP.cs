/*
 * Maps seven FOP codes, all in the NCT pre-loading context, to FOP001 or one of its subclasses, so
 * all seven share the same behaviour sequence.
 */
using CommonException.Data;
using ErrorManager.Core.Registering.Factory;
using ErrorManager.Strategies.Strategies.FOP;

namespace ErrorManager.Strategies.Mapping
{
    internal static class RegisterBootFOP
    {
        public static void Register(IErrorStrategyFactoryMapper c)
        {
            // Suction NOK and the failed leak test share FOP001 itself. The other codes each get
            // their own subclass, which keeps them separately named while adding no behaviour.
            c.Map<FOP001>(ErrorCodes.FOP_SUCTION_NOK, ContextReference.PreLoadingNCTContext);
            c.Map<FOP001>(ErrorCodes.FOP_LEAK_TEST_FAILED, ContextReference.PreLoadingNCTContext);
            c.Map<FOP003>(ErrorCodes.FOP_SOLENOID_VALVE_KO, ContextReference.PreLoadingNCTContext);
            c.Map<FOP004>(ErrorCodes.FOP_SUCTION_NOT_DETECTED_OUT, ContextReference.PreLoadingNCTContext);
            c.Map<FOP005>(ErrorCodes.FOP_SUCTION_NOK_OUT, ContextReference.PreLoadingNCTContext);
            c.Map<FOP006>(ErrorCodes.FOP_INPUT_CYLINDER_KO_ON_FIRST_CHECK, ContextReference.PreLoadingNCTContext);
            c.Map<FOP007>(ErrorCodes.FOP_OUTPUT_CYLINDER_KO_ON_FIRST_CHECK, ContextReference.PreLoadingNCTContext);
        }
    }
}
