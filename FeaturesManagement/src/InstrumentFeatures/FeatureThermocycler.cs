/*
 * Mirrors one thermocycler module, choosing Thermo1 for TC1 and Thermo2 for any other module id.
 * Module faults put it in fault, and property changes while Initialized make it available and
 * acknowledgeable again; acknowledging reinitializes the module.
 */
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using System.ComponentModel;
using Robotic.Thermocycler;
namespace FeaturesManagement.InstrumentFeatures
{
    public class FeatureThermocycler : FeatureBase
    {
        private readonly IThermo _thermo;

        public FeatureThermocycler(IThermo thermo) : 
            base((thermo.ThermoID == ThermoID.TC1) ? Features.Thermo1 : Features.Thermo2)
        {
            _thermo = thermo;

            _thermo.NotifyFeaturesInFault += OnNotifyFeaturesInFault;
            _thermo.PropertyChanged += OnPropertyChanged;
        }

        private void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (_thermo.Status == ModuleStatus.Initialized)
            {
                SetAvailable();
            }
        }

        private void OnNotifyFeaturesInFault(IManagedException reason)
        {
            SetInFault(reason);
        }

        protected override void AcknowledgeTask()
        {
            _thermo.Initialize();
        }

        public override void SetAvailable()
        {
            _acknowledgeable = true;
            base.SetAvailable();
        }

        public override void SetInFault(IManagedException exception)
        {
            // Both protocol id codes are checked whichever thermocycler this feature mirrors; once
            // false, the flag stays false through later faults until SetAvailable.
            if (exception.Code == ErrorCodes.Thermo1_PROTOCOL_ID || exception.Code == ErrorCodes.Thermo2_PROTOCOL_ID)
            {
                _acknowledgeable = false;
            }
            base.SetInFault(exception);
        }
    }
}
