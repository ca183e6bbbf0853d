/*
 * Tracks the loading module as a feature. Fault notifications from the module put the feature in
 * fault, and any property change seen while the module is Initialized makes it available.
 * Acknowledging reinitializes the module; if the module then raises PropertyChanged in Initialized
 * state, the feature becomes available again. SetInFault decides acknowledgeability: actuator
 * errors, lift, basket or fork axis errors with a sub-code other than 0x03, and the two-chip-plate
 * insertion error are marked non-acknowledgeable, and the first two also set a robotic flag
 * through the data layer.
 */
using CommonData;
using CommonData.EnumTypes;
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using DalFacade.Library.Interfaces;
using Robotic.Loading;
using System;
using System.ComponentModel;
namespace FeaturesManagement.InstrumentFeatures
{
    public class FeatureLoading : FeatureBase
    {
        private readonly ILoading _loading;
        private readonly IDalRoboticFacade _dalRobotic;
        
        public event Action? OnAcknowledgeTwoNctInsertedAtSameTime;

        public FeatureLoading(ILoading loading, IDalRoboticFacade dalRoboticFacade) : base(Features.Loading)
        {
            _loading = loading;
            _dalRobotic = dalRoboticFacade;

            _loading.NotifyFeaturesInFault += Loading_NotifyFeaturesInFault;
            _loading.PropertyChanged += Loading_PropertyChanged;
        }

        private void Loading_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Every property change is checked, not just Status, so SetAvailable can run
            // repeatedly while the module stays Initialized.
            if(_loading.Status == ModuleStatus.Initialized)
            {
                SetAvailable();
            }
        }

        private void Loading_NotifyFeaturesInFault(IManagedException reason)
        {
            SetInFault(reason);
        }

        protected override void AcknowledgeTask()
        {
            _loading.Initialize();
        }

        public override void SetAvailable()
        {
            // Resetting here means a new fault starts acknowledgeable unless SetInFault clears the
            // flag for its code.
            _acknowledgeable = true;
            base.SetAvailable();
        }

        public override void SetInFault(IManagedException ex)
        {
            if (ex.Code == ErrorCodes.Loading_ACTUATORS_ERROR)
            {
                _acknowledgeable = false;
                _dalRobotic.SetFlagFBF007(true);
            }
            
            // Clearing the low byte keeps the error family; for example 0x12345603 becomes
            // 0x12345600 and is compared with the three axis bases.
            uint code =(uint)ex.Code & 0xFFFFFF00;
            
            if(code == unchecked((uint)ErrorCodes.BaseErrorAxisLift) ||
                code == unchecked((uint)ErrorCodes.BaseErrorAxisBasket) ||
                code == unchecked((uint)ErrorCodes.BaseErrorAxisFork))
            {
                // The low byte is the sub-code within the axis family; sub-code 0x03 leaves the
                // exception unchanged, any other gets the manual-removal message.
                if((((uint)ex.Code) & 0xFF) != 0x03)
                {
                    // The replacement keeps the original code, so the check below and the base
                    // still see the same ErrorCodes value.
                    ex = new ManagedException(ex.Code, "Failure of the Loading module, REMOVE MANUALLY the chips in the thermocyclers");
                    _acknowledgeable = false;

                    _dalRobotic.SetFlagFBF007(true);
                }
            }

            if (ex.Code == ErrorCodes.TwoNctInsertedAtSameTime)
            {
                _acknowledgeable = false;
            }

            // The base receives the possibly replaced exception, after _acknowledgeable has been
            // settled.
            base.SetInFault(ex);
        }
    }
}
