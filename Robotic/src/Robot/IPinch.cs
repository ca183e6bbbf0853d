using CommunicationPocos;
using DalFacade;
using System.Text.Json;
using Robotic.BoardCommunication;
using Robotic.RoboticCommand;

namespace Robotic.Robot
{
    /// <summary>
    /// Pinch on the robot driver module
    /// </summary>
    public interface IPinch: ISubModule
    {
        /// <summary>
        /// Board link used for the pinch sensor.
        /// </summary>
        IBoardDriver PinchSensorBoardDriver { get; set; }

        /// <summary>
        /// Function to set system into simulation mode
        /// </summary>
        public Func<bool> IsParentModuleSimulated { get; set; }
        /// <summary>
        /// Expected duration of a pinch movement.
        /// </summary>
        int PinchMovementDuration { get; }
        /// <summary>
        /// Moves the pinch. It returns a command that callers can wait on with WaitEndCmd.
        /// </summary>
        IRoboticCmd MovePinch(CommonDataEnumTypes.PinchRequest request, CommonDataEnumTypes.CallingMode mode, bool throwException);
        /// <summary>
        /// Sets the recorded pinch state. GetPinchState reads the state back.
        /// </summary>
        void SetPinchState(CommonDataEnumTypes.PinchRequest state);
        CommonDataEnumTypes.PinchStatus GetPinchState();
        void LoadParameters();
    }

}
