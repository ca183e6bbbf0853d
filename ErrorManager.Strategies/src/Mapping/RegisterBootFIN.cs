/*
 * Maps FIN error codes to strategies. Every driver code on five boards goes to FIN004 in all
 * contexts, and four loading codes each get a strategy tied to a single context.
 */
using CommonException.Data;
using ErrorManager.Core.Registering.Factory;
using ErrorManager.Strategies.Strategies.FIN;
using System;

namespace ErrorManager.Strategies.Mapping
{
    internal static class RegisterBootFIN
    {
        public static void Register(IErrorStrategyFactoryMapper c)
        {
            RegisterForBoard(c, ErrorCodes.BaseErrorBoardTC1);
            RegisterForBoard(c, ErrorCodes.BaseErrorBoardTC2);
            RegisterForBoard(c, ErrorCodes.BaseErrorBoardRobot);
            RegisterForBoard(c, ErrorCodes.BaseErrorBoardLoadingPressure);
            RegisterForBoard(c, ErrorCodes.BaseErrorBoardIMF);
            c.Map<FIN010>(ErrorCodes.FIN_LOADING_AIR_PRESSURE_KO, ContextReference.ExitToLeftContext);
            c.MapWithContinuation<FIN011>(ErrorCodes.FIN_LOADING_MODULE_OUT_DR_OPEN, ContextReference.ExecuteNomenclatureContext);
            c.MapWithContinuation<FIN013>(ErrorCodes.FIN_LOADING_DEASSEMBLING_INTERLOCK, ContextReference.CancelNCTContext);
            c.MapWithContinuation<FIN014>(ErrorCodes.FIN_LOADING_MODULE_OUTPUT_KO, ContextReference.CancelNCTContext);
        }

        private static void RegisterForBoard(IErrorStrategyFactoryMapper c, ErrorCodes baseErrorBoard)
        {
            // Each enum value is unboxed straight to uint, so the driver indexes act as offsets
            // from the board's base code.
            foreach (uint driverIndex in Enum.GetValues(typeof(ErrorCodesBoardDriverIndex)))
            {
                // Index 0 is skipped, so the bare base code itself gets no mapping here.
                if (driverIndex != 0)
                {
                    // For example, driver index 2 on the robot board gives the code two above
                    // BaseErrorBoardRobot.
                    var error = (ErrorCodes)((uint)baseErrorBoard + driverIndex);

                    // Every ContextReference value gets FIN004, so no context is left without a
                    // mapping for these codes.
                    foreach (var cxtRef in Enum.GetValues(typeof(ContextReference)))
                    {
                        c.Map<FIN004>(error, (ContextReference)cxtRef);
                    }
                }
            }
        }
    }
}
