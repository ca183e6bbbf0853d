using CommonException.Data;
using ErrorManager.Core.Registering.Factory;
using ErrorManager.Strategies.Strategies.FGI;
using System;

namespace ErrorManager.Strategies.Mapping
{
    /// <summary>
    /// Maps the global-instrument codes to FGI001, which stops all motion and flags the instrument.
    /// </summary>
    internal static class RegisterBootFGI
    {
        public static void Register(IErrorStrategyFactoryMapper c)
        {
            // An unknown global-instrument error leaves the instrument in an unknown state, so the
            // same strategy applies whatever is running.
            foreach (var cxtRef in Enum.GetValues(typeof(ContextReference)))
            {
                c.Map<FGI001>(ErrorCodes.UnknownErrorGlobalInstrument, (ContextReference)cxtRef);
            }
        }
    }
}
