using CommunicationPocos;
using CommonDataEnumTypes;
using GalvoTro.Communication.Grpc.Shared;
using System;

namespace CommunicationInterfaces
{
    /// <summary>
    /// Contract for the robot arm: pinch, chip moves between RoboticLocations, lids, and saving
    /// positions into parameters. Moves return a RoboticCmdPoco that is polled through
    /// CheckRobotCmdStatus.
    /// </summary>
    public interface IRobotCommunication : ICommunicationModule
    {
        #region Commands
        /// <summary>
        /// Get the robot properties
        /// </summary>
        RobotPoco GetProperties();
        /// <summary>
        /// Initialize the driver
        /// </summary>
        void Initialize();

        // Robotic Commands
        /// <summary>
        /// Open and close pinch
        /// </summary>
        /// <param name="request">Request to open or close</param>
        /// <returns>A RoboticCmdPoco object from which caller can monitor the command status</returns>
        RoboticCmdPoco MovePinchCommand(PinchRequest request, CallingMode mode);

        /// <summary>
        /// Set the pinch state
        /// </summary>
        void SetPinchState(PinchRequest state);

        /// <summary>
        /// Get the actual pinch status
        /// </summary>
        PinchStatus GetPinchState();

        /// <summary>
        /// read chip pinch sensors state
        /// </summary>
        ChipInPinchPoco GetChipInPinchState();

        /// <summary>
        /// Compute and save the tile Z positions (for chip type of 1RB and 2RB) according to incremental mode
        /// </summary>
        /// <param name="chip">chip type: 1RB or 2RB</param>
        /// <param name="zB_Position">max Z position (for tile B) in absolute position in mm</param>
        /// <param name="zG_Position">Z position (for tile G) in absolute position in mm </param>
        /// <returns>return 1 if saving is successful, else return 0</returns>
        int ComputeAndSaveChipTilesZPositions(ChipType chip, float zB_Position, float zG_Position);

        /// <summary>
        /// Compute and save the incremental tile XYPositions
        /// </summary>
        /// <param name="tile_xyPos">X_B, Y_B, X_G or Y_G enum</param>
        /// <param name="value">the value (in mm) to add for the position of the paramater</param>
        int ComputeAndSaveChipTilesXYPositions(Tile_XYPosition tile_xyPos, float value);

        /// <summary>
        ///Save the current axes positions and chip sensors of a particular robotic location in parameters
        /// </summary>
        /// <param name="locationToSave">a RobotLocation of locations in the instrument</param>
        /// <param name="saveZPosition">Save or not Z position. Default value is true, to save even the Z position</param>
        void SaveCurrentPositionInParameters(RoboticLocation locationToSave, bool saveZPosition = true);

        /// <summary>
        /// Replace a mechanical or optical position of the robot with the specified coordinates. The other mechanical or optical parameters
        /// will get these specific coordinates. For example, if the TC2 location is overriden by a new specific position,
        /// the TC1, TC1FRONT, TC1BACK and TC2FRONT positions values will directly get this new position.
        /// </summary>
        /// <param name="position">The position</param>
        /// <param name="locationToSave">The location on which the position will be saved</param>
        void OverridePositionParameterValue(LocationPositionPoco position, RoboticLocation locationToSave);

        /// <summary>
        /// Move chip from A to B 
        /// </summary>
        /// <param name="From">The start point</param>
        /// <param name="To">The end point</param>
        /// <param name="movementSet">movementSet, fast or slow</param>
        /// <returns>A RoboticCmdPoco object from which caller can monitor the command status</returns>
        RoboticCmdPoco MoveChip(RoboticLocation From, RoboticLocation To, MovementSet movementSet);

        /// <summary>
        /// Grab a chip and move to a location with a Z offset
        /// </summary>
        /// <param name="From">From location</param>
        /// <param name="To">To location</param>
        /// <param name="zOffset">zOffset to apply</param>
        /// <returns>A RoboticCmdPoco object from which caller can monitor the command status</returns>
        RoboticCmdPoco GrabAndMoveChipToTile(RoboticLocation From, RoboticLocation To, float zOffset = 0);

        /// <summary>
        /// Move a grabbed chip to a location
        /// </summary>
        /// <param name="To">To location</param>
        /// <param name="movementSet">movementSet, fast or slow</param>
        /// <returns>A RoboticCmdPoco object from which caller can monitor the command status</returns>
        RoboticCmdPoco MoveHeldChip(RoboticLocation To, MovementSet movementSet);

        /// <summary>
        /// Move to a location
        /// </summary>
        /// <param name="To">To location</param>
        /// <returns>A RoboticCmdPoco object from which caller can monitor the command status</returns>
        RoboticCmdPoco GoToLocation(RoboticLocation To, bool approach);

        /// <summary>
        /// get robotic locations
        /// </summary>
        LocationPositionPoco GetRoboticLocationPosition(RoboticLocation location);

        /// <summary>
        /// Get the current positions
        /// </summary>
        LocationPositionPoco GetCurrentPosition();

        /// <summary>
        /// get sensor state
        /// </summary>
        RobotSensorStatesPoco GetRobotSensors();

        /// <summary>
        /// Move the grabbed chip in the z to an absolute position
        /// </summary>
        /// <param name="zOffset">z offset</param>
        /// <returns>A RoboticCmdPoco object from which caller can monitor the command status</returns>
        RoboticCmdPoco MoveGrabbedChipToZOffset(float zOffset, CallingMode Mode);

        /// <summary>
        ///  Move Lid of specific thermocycler
        /// </summary>
        RoboticCmdPoco MoveLid(ThermoID thermo, LidRequest request, CallingMode mode, Boolean throwException = false);

        /// <summary>
        /// Check command status
        /// </summary>
        /// <param name="roboticCmd">command to evaluate</param>
        /// <returns>A RoboticCmdPoco object from which caller can monitor the command status</returns>
        RoboticCmdPoco CheckRobotCmdStatus(RoboticCmdPoco roboticCmd);

        #endregion

        #region Events

        /// <summary>
        /// Property Changed
        /// </summary>
        public void PropertyChanged(RobotPoco robotPoco);

        /// <summary>
        /// Event used to notify a property change
        /// </summary>
        public event Action<RobotPoco> OnPropertyChanged;

        /// <summary>
        /// get Lids Status
        /// </summary>
        public RobotPoco GetLidsStatuses();
        #endregion
    }
}
