/*
 * Power supply feature for TC1, or otherwise TC2. Acknowledging marks it available, then clears
 * the matching power supply fault on the global instrument, taking the thermocycler id back from
 * the feature value.
 */
using CommonDataEnumTypes;
using CommonException;
using Robotic;

namespace FeaturesManagement.InstrumentFeatures
{
    public class FeatureThermoPowerSupply : FeatureBase
    {
        private IGlobalInstrument _globalInstrument;

        public FeatureThermoPowerSupply(ThermoID thermo, IGlobalInstrument globalInstrument) : 
            base((thermo == ThermoID.TC1) ? Features.ThermoPowerSupplyTC1 : Features.ThermoPowerSupplyTC2)
        {
            _globalInstrument = globalInstrument;
        }

        protected override void AcknowledgeTask()
        {
            SetAvailable();
            _globalInstrument.ClearPowerSupplyFault(Feature == Features.ThermoPowerSupplyTC1 ? ThermoID.TC1 : ThermoID.TC2);
        }
    }
}
