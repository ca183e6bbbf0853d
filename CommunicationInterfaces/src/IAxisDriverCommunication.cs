namespace CommunicationInterfaces
{
    using CommunicationPocos;
    using CommonDataEnumTypes;
    using GalvoTro.Communication.Grpc.Shared;

    /// <summary>
    /// Contract for the motor axes, addressed by RoboticAxisID. Moves come in raw (uint) and
    /// millimetre (float) forms; both return a RoboticCmdPoco whose status the caller polls, and
    /// CallingMode selects whether the call waits for completion.
    /// </summary>
    public interface IAxisDriverCommunication : ICommunicationModule
    {
        /// <summary>
        /// Move an axis to a specific target position
        /// </summary>
        /// <param name="Axis">The axis we want to move</param>
        /// <param name="AbsPos">The absolute target position</param>
        /// <returns>A RoboticCmdPoco object from which caller can monitor the command status</returns>
        RoboticCmdPoco AbsoluteMove(RoboticAxisID Axis, uint AbsPos, CallingMode Mode);

        /// <summary>
        /// Move an axis to a specific target position
        /// </summary>
        /// <param name="Axis">The axis we want to move</param>
        /// <param name="AbsPosMm">The absolute target position</param>
        /// <returns>A RoboticCmdPoco object from which caller can monitor the command status</returns>
        RoboticCmdPoco AbsoluteMoveMm(RoboticAxisID Axis, float AbsPosMm, CallingMode Mode);

        /// <summary>
        /// Move the axis away from the current Position
        /// </summary>
        /// <param name="Axis">The axis we want to move</param>
        /// <returns>A RoboticCmdPoco object from which caller can monitor the command status</returns>
        RoboticCmdPoco RelativeMove(RoboticAxisID Axis, uint Pos, byte Direction, CallingMode Mode);

        /// <summary>
        /// Move the axis away from the current Position
        /// </summary>
        /// <param name="Axis">The axis we want to move</param>
        /// <returns>A RoboticCmdPoco object from which caller can monitor the command status</returns>
        RoboticCmdPoco RelativeMoveMm(RoboticAxisID Axis, float PosMm, byte Direction, CallingMode Mode);

        /// <summary>
        /// Move the axis until Home is detected
        /// </summary>
        /// <param name="Axis">The axis we want to move</param>
        /// <returns>A RoboticCmdPoco object from which caller can monitor the command status</returns>
        RoboticCmdPoco HomeSearch(RoboticAxisID Axis, CallingMode Mode);

        /// <summary>
        /// Move the axis until the home position
        /// </summary>
        /// <param name="Axis">The axis we want to move</param>
        /// <returns>A RoboticCmdPoco object from which caller can monitor the command status</returns>
        RoboticCmdPoco GoHomePosition(RoboticAxisID Axis, CallingMode Mode);

        /// <summary>
        /// free wheels the specified axis
        /// </summary>
        /// <param name="Axis">The axis we want to move</param>
        void FreeWheel(RoboticAxisID Axis);

        /// <summary>
        /// soft stop by constant deceleration + predifined micro step hold current
        /// </summary>
        /// <param name="Axis">The axis we want to move</param>
        void SoftStopAndHold(RoboticAxisID Axis);

        /// <summary>
        /// to know if axis is in freewheel mode
        /// </summary>
        /// <param name="Axis">The axis we want to move</param>
        bool IsFreeWheel(RoboticAxisID Axis);

        /// <summary>
        /// To know if axis is in position
        /// </summary>
        /// <param name="Axis">The axis we want to move</param>
        bool IsPositionOK(RoboticAxisID Axis);

        /// <summary>
        /// Retrieve the status of the home sensor for the axis
        /// </summary>
        /// <param name="Axis">The axis we want to move</param>
        bool HomeSensorActive(RoboticAxisID Axis);

        /// <summary>
        /// Get an axis position in mm
        /// </summary>
        /// <param name="Axis">The axis we want to move</param>
        /// <returns>An float with the position in mm</returns>
        float GetPositionMm(RoboticAxisID Axis);


        /// <summary>
        /// Set the Motion profile set of a process
        /// </summary>
        /// <param name="Axis">The axis we want to move</param>
        /// <param name="MPS"> Motion profile name</param>
        void SetMPS(RoboticAxisID Axis, MovementSet MPS);
    }
}
