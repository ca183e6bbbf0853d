/*
 * Maps six FPR codes in the category selection context, two per strategy: plain KO codes go to
 * FPR002, target-not-reached codes to FPR004, and KO-after-algo codes to FPR003.
 */
using CommonException.Data;
using ErrorManager.Core.Registering.Factory;
using ErrorManager.Strategies.Strategies.FPR;

namespace ErrorManager.Strategies.Mapping
{
    internal static class RegisterBootFPR
    {
        public static void Register(IErrorStrategyFactoryMapper c)
        {
            c.Map<FPR002>(ErrorCodes.FPR_P_PHMXXX_P_KO, ContextReference.SelectionCategContext);
            c.Map<FPR002>(ErrorCodes.FPR_PKG_P_KO, ContextReference.SelectionCategContext);
            c.Map<FPR004>(ErrorCodes.FPR_P_PHMXXX_P_TARGET_NOT_REACHED, ContextReference.SelectionCategContext);
            c.Map<FPR004>(ErrorCodes.FPR_PKG_P_TARGET_NOT_REACHED, ContextReference.SelectionCategContext);
            // Of the three strategies, only FPR003's sequence differs: it appends a
            // release-flag-to-KO step after FPR002's steps.
            c.Map<FPR003>(ErrorCodes.FPR_P_PHMXXX_P_KO_AFTER_ALGO, ContextReference.SelectionCategContext);
            c.Map<FPR003>(ErrorCodes.FPR_PKG_P_KO_AFTER_ALGO, ContextReference.SelectionCategContext);
        }
    }
}
