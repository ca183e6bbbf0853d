using CommonDataEnumTypes;
using CommonException;
using Robotic;

namespace FeaturesManagement.InstrumentFeatures
{
    /// <summary>
    /// Power supply fault per thermocycler; acknowledging also clears the instrument-level fault.
    /// </summary>
    public class FeatureThermoPowerSupply : FeatureBase
    {
        private IGlobalInstrument _globalInstrument;

        public FeatureThermoPowerSupply(ThermoID thermo, IGlobalInstrument globalInstrument) : 
            base((thermo == ThermoID.Left) ? Features.Fea_ThermoPowerSupplyThermo1 : Features.Fea_ThermoPowerSupplyThermo2)
        {
            _globalInstrument = globalInstrument;
        }

        protected override void AcknowledgeTask()
        {
            SetAvailable();
            // Side derived from the feature id: Thermo1 maps to Left, anything else to Right.
            _globalInstrument.ClearPowerSupplyFault(Feature == Features.Fea_ThermoPowerSupplyThermo1 ? ThermoID.Left : ThermoID.Right);
        }
    }
}
