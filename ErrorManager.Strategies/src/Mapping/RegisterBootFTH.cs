/*
 * Registers boot error codes against the FTH001 to FTH007 strategies, each with the context
 * reference that strategy reads. Chip update and eject errors from the data layer are mapped
 * through MapWithContinuation with the manufacturing order as context. JSON errors from the
 * manager layer are mapped through Map with the matching JSON context. Each strategy receives
 * exactly two error codes.
 */
using CommonException.Data;
using CommonException.Layers;
using ErrorManager.Core.Registering.Factory;
using ErrorManager.Strategies.Behaviours;
using ErrorManager.Strategies.Strategies.FTH;

namespace ErrorManager.Strategies.Mapping
{
    internal static class RegisterBootFTH
    {
        public static void Register(IErrorStrategyFactoryMapper c)
        {
            // Each pair of codes covers a failed update and a null result for the same chip step.
            // Both codes go to one strategy.
            c.MapWithContinuation<FTH001>(DataLayerPoco.ChipIdUpdateFailed,
                ContextReference.ManufacturingOrder);
            c.MapWithContinuation<FTH001>(DataLayerPoco.ChipIdUpdateNull,
                ContextReference.ManufacturingOrder);
            c.MapWithContinuation<FTH002>(DataLayerPoco.ChipEjectedNullAndGoungToEjectError,
                ContextReference.ManufacturingOrder);
            c.MapWithContinuation<FTH002>(DataLayerPoco.ChipEjectedNullAndGoungToEject,
                ContextReference.ManufacturingOrder);
            c.MapWithContinuation<FTH003>(DataLayerPoco.ChipEjectingUpdateFailed,
                ContextReference.ManufacturingOrder);
            c.MapWithContinuation<FTH003>(DataLayerPoco.ChipEjectingUpdateNull,
                ContextReference.ManufacturingOrder);
            c.MapWithContinuation<FTH004>(DataLayerPoco.ChipEjectedUpdateFail,
                ContextReference.ManufacturingOrder);
            c.MapWithContinuation<FTH004>(DataLayerPoco.ChipEjectedUpdateNull,
                ContextReference.ManufacturingOrder);
            // FTH005 and FTH006 are registered with Map rather than MapWithContinuation. Their
            // context is the lean JSON or the full JSON of the order, not the order itself.
            c.Map<FTH005>(ManagerLayerPoco.ManufacturingOrderLeanJsonNull,
                ContextReference.ManufacturingOrderleanJson);
            c.Map<FTH005>(ManagerLayerPoco.ManufacturingOrderLeanJsonParseError,
                ContextReference.ManufacturingOrderleanJson);
            c.Map<FTH006>(ManagerLayerPoco.ManufacturingOrderJsonNull,
                ContextReference.ManufacturingOrderJson);
            c.Map<FTH006>(ManagerLayerPoco.ManufacturingOrderJsonParseError,
                ContextReference.ManufacturingOrderJson);
            c.MapWithContinuation<FTH007>(DataLayerPoco.ChipEjectUpdateFail,
                ContextReference.ManufacturingOrder);
            c.MapWithContinuation<FTH007>(DataLayerPoco.ChipEjectUpdateNull,
                ContextReference.ManufacturingOrder);
        }
    }
}
