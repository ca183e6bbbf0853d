/*
 * Maps the six thermocycling overflow and underflow codes to a different strategy in each of five
 * contexts. The thermocycler no-ack and KO-ack codes are each mapped in two contexts. Each pair of
 * code and context is registered once, so the context decides which strategy a code gets.
 */
using CommonException.Data;
using ErrorManager.Core.Registering.Factory;
using ErrorManager.Strategies.Strategies.FRO;

namespace ErrorManager.Strategies.Mapping
{
    internal static class RegisterBootFRO
    {
        public static void Register(IErrorStrategyFactoryMapper c)
        {
            // During manufacturing order execution, each of the six codes goes to FRO002, which
            // sets the lid feature in fault and then re-executes the nomenclature.
            c.Map<FRO002>(ErrorCodes.FRO_OVERFLOW_THERMOCYCLING_P, ContextReference.ExecuteManufacturingOrderContext);
            c.Map<FRO002>(ErrorCodes.FRO_OVERFLOW_THERMOCYCLING_HOTLID, ContextReference.ExecuteManufacturingOrderContext);
            c.Map<FRO002>(ErrorCodes.FRO_OVERFLOW_THERMOCYCLING_Z, ContextReference.ExecuteManufacturingOrderContext);
            c.Map<FRO002>(ErrorCodes.FRO_UNDERFLOW_THERMOCYCLING_P, ContextReference.ExecuteManufacturingOrderContext);
            c.Map<FRO002>(ErrorCodes.FRO_UNDERFLOW_THERMOCYCLING_HOTLID, ContextReference.ExecuteManufacturingOrderContext);
            c.Map<FRO002>(ErrorCodes.FRO_UNDERFLOW_THERMOCYCLING_Z, ContextReference.ExecuteManufacturingOrderContext);

            // The same six codes get FRO002 again in the NCT loading context, so both contexts
            // respond identically.
            c.Map<FRO002>(ErrorCodes.FRO_OVERFLOW_THERMOCYCLING_P, ContextReference.LoadingNCTContext);
            c.Map<FRO002>(ErrorCodes.FRO_OVERFLOW_THERMOCYCLING_HOTLID, ContextReference.LoadingNCTContext);
            c.Map<FRO002>(ErrorCodes.FRO_OVERFLOW_THERMOCYCLING_Z, ContextReference.LoadingNCTContext);
            c.Map<FRO002>(ErrorCodes.FRO_UNDERFLOW_THERMOCYCLING_P, ContextReference.LoadingNCTContext);
            c.Map<FRO002>(ErrorCodes.FRO_UNDERFLOW_THERMOCYCLING_HOTLID, ContextReference.LoadingNCTContext);
            c.Map<FRO002>(ErrorCodes.FRO_UNDERFLOW_THERMOCYCLING_Z, ContextReference.LoadingNCTContext);

            // At the generic end of a manufacturing order they go to FRO011, which inherits FRO008
            // and only re-executes the manufacturing order.
            c.Map<FRO011>(ErrorCodes.FRO_OVERFLOW_THERMOCYCLING_P, ContextReference.EndManufacturingOrderGenericContext);
            c.Map<FRO011>(ErrorCodes.FRO_OVERFLOW_THERMOCYCLING_HOTLID, ContextReference.EndManufacturingOrderGenericContext);
            c.Map<FRO011>(ErrorCodes.FRO_OVERFLOW_THERMOCYCLING_Z, ContextReference.EndManufacturingOrderGenericContext);
            c.Map<FRO011>(ErrorCodes.FRO_UNDERFLOW_THERMOCYCLING_P, ContextReference.EndManufacturingOrderGenericContext);
            c.Map<FRO011>(ErrorCodes.FRO_UNDERFLOW_THERMOCYCLING_HOTLID, ContextReference.EndManufacturingOrderGenericContext);
            c.Map<FRO011>(ErrorCodes.FRO_UNDERFLOW_THERMOCYCLING_Z, ContextReference.EndManufacturingOrderGenericContext);

            // While chips are loaded for a manufacturing order, FRO004 cancels the chip by its id,
            // updates it to its working tray location and ends the order.
            c.Map<FRO004>(ErrorCodes.FRO_OVERFLOW_THERMOCYCLING_P, ContextReference.ManufacturingOrderLoadingChipsContext);
            c.Map<FRO004>(ErrorCodes.FRO_OVERFLOW_THERMOCYCLING_HOTLID, ContextReference.ManufacturingOrderLoadingChipsContext);
            c.Map<FRO004>(ErrorCodes.FRO_OVERFLOW_THERMOCYCLING_Z, ContextReference.ManufacturingOrderLoadingChipsContext);
            c.Map<FRO004>(ErrorCodes.FRO_UNDERFLOW_THERMOCYCLING_P, ContextReference.ManufacturingOrderLoadingChipsContext);
            c.Map<FRO004>(ErrorCodes.FRO_UNDERFLOW_THERMOCYCLING_HOTLID, ContextReference.ManufacturingOrderLoadingChipsContext);
            c.Map<FRO004>(ErrorCodes.FRO_UNDERFLOW_THERMOCYCLING_Z, ContextReference.ManufacturingOrderLoadingChipsContext);

            // In the NCT expiration check these codes go through MapWithContinuation to FRO012,
            // whose behaviour list, inherited from FRO009, is empty.
            c.MapWithContinuation<FRO012>(ErrorCodes.FRO_OVERFLOW_THERMOCYCLING_P, ContextReference.CheckExpirationNCTContext);
            c.MapWithContinuation<FRO012>(ErrorCodes.FRO_OVERFLOW_THERMOCYCLING_HOTLID, ContextReference.CheckExpirationNCTContext);
            c.MapWithContinuation<FRO012>(ErrorCodes.FRO_OVERFLOW_THERMOCYCLING_Z, ContextReference.CheckExpirationNCTContext);
            c.MapWithContinuation<FRO012>(ErrorCodes.FRO_UNDERFLOW_THERMOCYCLING_P, ContextReference.CheckExpirationNCTContext);
            c.MapWithContinuation<FRO012>(ErrorCodes.FRO_UNDERFLOW_THERMOCYCLING_HOTLID, ContextReference.CheckExpirationNCTContext);
            c.MapWithContinuation<FRO012>(ErrorCodes.FRO_UNDERFLOW_THERMOCYCLING_Z, ContextReference.CheckExpirationNCTContext);

            // A missing thermocycler ack re-executes the order at its generic end through FRO008.
            // While chips load, it gets FRO006, which repeats FRO004's cancel, tray update and end
            // sequence.
            c.Map<FRO008>(ErrorCodes.FRO_NO_ACK_THERMOCYCLER, ContextReference.EndManufacturingOrderGenericContext);
            c.Map<FRO006>(ErrorCodes.FRO_NO_ACK_THERMOCYCLER, ContextReference.ManufacturingOrderLoadingChipsContext);
            // A KO ack at the generic end cancels the chip and re-executes the order. During the
            // expiration check it maps with continuation to FRO009, which adds no behaviours.
            c.Map<FRO007>(ErrorCodes.FRO_KO_ACK_THERMOCYCLER, ContextReference.EndManufacturingOrderGenericContext);
            c.MapWithContinuation<FRO009>(ErrorCodes.FRO_KO_ACK_THERMOCYCLER, ContextReference.CheckExpirationNCTContext);
        }
    }
}
