/*
 * Thermal fuse feature for TC1, or TC2 for any other id, created non-acknowledgeable.
 * Acknowledging marks it available, then clears that thermocycler's fuse fault through the global
 * instrument.
 */
using CommonDataEnumTypes;
using CommonException;
using Robotic;

namespace FeaturesManagement.InstrumentFeatures
{
    public class FeatureThermalFuse : FeatureBase
    {
        private IGlobalInstrument _globalInstrument;

        public FeatureThermalFuse(ThermoID thermo, IGlobalInstrument globalInstrument) :
            base((thermo == ThermoID.TC1) ? Features.ThermalFuseTC1 : Features.ThermalFuseTC2)
        {
            _globalInstrument = globalInstrument;

            _acknowledgeable = false;
        }

        protected override void AcknowledgeTask()
        {
            SetAvailable();
            _globalInstrument.ClearThermalFuseFault(Feature == Features.ThermalFuseTC1 ? ThermoID.TC1 : ThermoID.TC2);
        }
    }
}
