/*
 * Mirrors the robot module: its fault notifications set the feature in fault, and property changes
 * while the robot is Initialized make it available and acknowledgeable again. Acknowledging
 * reinitializes the robot. Only the lost negative-control liquid level error blocks
 * acknowledgement.
 */
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using System.ComponentModel;
using Robotic.Robot;
namespace FeaturesManagement.InstrumentFeatures
{
    public class FeatureRobot : FeatureBase
    {
        private readonly IRobot _robot;

        public FeatureRobot(IRobot robot) : base(Features.Robot)
        {
            _robot = robot;

            _robot.NotifyFeaturesInFault += Robot_NotifyFeaturesInFault;
            _robot.PropertyChanged += Robot_PropertyChanged;
        }

        private void Robot_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (_robot.Status == ModuleStatus.Initialized)
            {
                SetAvailable();
            }
        }

        private void Robot_NotifyFeaturesInFault(IManagedException reason)
        {
            SetInFault(reason);
        }

        protected override void AcknowledgeTask()
        {
            _robot.Initialize();
        }

        public override void SetAvailable()
        {
            _acknowledgeable = true;
            base.SetAvailable();
        }

        public override void SetInFault(IManagedException exception)
        {
            // floating tip failure
            if (exception.Code == ErrorCodes.Robotic_SAMPLE_LIQUID_LEVEL_NEGATIVE_CONTROL_LOST)
            {
				// Stays false through any later fault until SetAvailable runs, since no other code
				// sets it back to true.
				_acknowledgeable = false;
            }

			base.SetInFault(exception);
        }
    }
}
