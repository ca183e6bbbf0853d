/*
 * Maps three FLM codes, all in the NCT cancellation context. Only the two-NCT-inserted code, which
 * goes to FLM007, is registered through MapWithContinuation.
 */
using CommonException.Data;
using ErrorManager.Core.Registering.Factory;
using ErrorManager.Strategies.Strategies.FLM;

namespace ErrorManager.Strategies.Mapping
{
    internal class RegisterBootFLM
    {
        public static void Register(IErrorStrategyFactoryMapper c)
        {
            c.MapWithContinuation<FLM007>(ErrorCodes.TwoNctInsertedAtSameTime, ContextReference.CancelNCTContext);
            // The two gripper alarms use different strategies: FLM009 only unclamps, while FLM011
            // also ejects.
            c.Map<FLM009>(ErrorCodes.FLM_GRIPPER_ALARM_FROM_HOME_SWITCH, ContextReference.CancelNCTContext);
            c.Map<FLM011>(ErrorCodes.FLM_GRIPPER_ALARM_COLLISION, ContextReference.CancelNCTContext);
        }
    }
}
