using CommonDataEnumTypes;
using CommonException;
using Robotic;

namespace FeaturesManagement.InstrumentFeatures
{
    /// <summary>
    /// Thermal fuse fault for one thermocycler; cannot be acknowledged by the operator.
    /// </summary>
    public class FeatureThermalFuse : FeatureBase
    {
        private IGlobalInstrument _globalInstrument;

        public FeatureThermalFuse(ThermoID thermo, IGlobalInstrument globalInstrument) :
            base((thermo == ThermoID.Left) ? Features.Fea_ThermalFuseThermo1 : Features.Fea_ThermalFuseThermo2)
        {
            _globalInstrument = globalInstrument;

            _acknowledgeable = false;
        }

        protected override void AcknowledgeTask()
        {
            SetAvailable();
            // The thermocycler side is recovered from the feature id, since the ThermoID itself is
            // not stored.
            _globalInstrument.ClearThermalFuseFault(Feature == Features.Fea_ThermalFuseThermo1 ? ThermoID.Left : ThermoID.Right);
        }
    }
}
