/*
 * Adapts one IRobot to the IRobotCommunication server interface and turns robot calls into result
 * objects that can be sent back to clients. Most motion requests start in non-blocking mode and
 * answer with a RoboticCmdPoco holding the command id, its status at that moment and any error. A
 * caller then passes that id to CheckRobotCmdStatus, which finds the command through the shared
 * command manager and waits on it. Robot property changes reach subscribers as RobotPoco status
 * updates. The destination of the last grab-and-move is kept so a later z-offset move can reuse
 * it.
 */
using CommonDataEnumTypes;
using CommonException.Extensions;
using CommunicationInterfaces;
using CommunicationPocos;
using GalvoTro.Communication.Grpc.Server;
using GalvoTro.Communication.Grpc.Shared;
using Robotic.Robot;
using Robotic.RoboticCommand;
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace Robotic.Communication
{
    public class ServerRobot : ServerModuleBase, IRobotCommunication
    {

        /// <summary>
        /// Shared registry that CheckRobotCmdStatus uses to find a command again by the id returned
        /// in an earlier reply.
        /// </summary>
        private readonly IRoboticCmdManager _cmdManager;
        private readonly IRobot _robot;
        /// <summary>
        /// Destination of the latest GrabAndMoveChipToTile call, which MoveGrabbedChipToZOffset
        /// moves back to; until a grab-and-move has been issued it holds the type's default value.
        /// </summary>
        private RoboticLocation _lastRoboticLocation;

        public event Action<RobotPoco> OnPropertyChanged;

        public ServerRobot(IRobot robot, IRoboticCmdManager cmdManager, IServerProxy serverProxy) : base(serverProxy)
        {

            this._robot = robot;
            this._cmdManager = cmdManager;
            // Subscribing here sends every robot property change on to OnPropertyChanged from
            // construction onward.
            _robot.PropertyChanged += Robot_PropertyChanged;
        }

        ~ServerRobot()
        {
            _robot.PropertyChanged -= Robot_PropertyChanged;
        }

        /// <summary>
        /// Ignores which property changed: every notification builds a poco with only Status
        /// filled, so subscribers get the current status even when some other property raised it.
        /// </summary>
        private void Robot_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var poco = new RobotPoco()
            {
                Status = _robot.Status

            };
            PropertyChanged(poco);

        }

        public RobotPoco GetProperties()
        {
            // Asks the board driver for the firmware version on every call instead of caching it,
            // then adds the current status and the pinch movement duration.
            var poco = new RobotPoco()
            {
                Version = _robot.RobotBoardDriver.GetFirmwareVersion(),
                Status = _robot.Status,
                PinchMovementDuration = _robot.Pinch.PinchMovementDuration
            };

            Trace.TraceInformation("Robot.GetProperties", "Version=" + poco.Version, $"Status={poco.Status}");

            return poco;
        }

        public void Initialize()
        {
            _robot.Initialize();
        }

        public RoboticCmdPoco MovePinchCommand(PinchRequest request, CallingMode mode)
        {
            try
            {
                // The third argument is fixed to false; the result's id and status are copied into
                // the reply, and ErrorMessage is null when the result carries no exception.
                var res = _robot.Pinch.MovePinch(request, mode, false);
                var cmd = new RoboticCmdPoco()
                {
                    IdCmd = res.Id,
                    StatusCmd = res.StatusCmd,
                    ErrorMessage = res.Exception?.Message,
                    ErrorCode = res.Exception.GetManagedExceptionErrorCode()
                };
                return cmd;
            }

            catch (Exception)
            {
                // Any exception from the pinch move marks the robot InFault, then the bare throw
                // re-raises it with its original stack so the caller still sees the failure.
                _robot.ChangeStatus(true, ModuleStatus.InFault);
                throw;
            }
        }

        public RoboticCmdPoco CheckRobotCmdStatus(RoboticCmdPoco cmdPoco)
        {
            var IRoboticCmd = _cmdManager.GetCmdById(cmdPoco.IdCmd);
            // An id the manager does not know gets a reply with NoStatus and the same id, not an
            // exception.
            if (ReferenceEquals(IRoboticCmd, null))
            {
                return new RoboticCmdPoco()
                {
                    IdCmd = cmdPoco.IdCmd,
                    StatusCmd = RoboticStatusCmd.NoStatus
                };

            }

            // Passes the command to WaitEndCmd with -1 as the second argument and builds the reply
            // from the command it returns, so this call lasts as long as that wait.
            var cmd = _robot.WaitEndCmd(IRoboticCmd, -1);

            var response = new RoboticCmdPoco()
            {
                IdCmd = cmd.Id,
                StatusCmd = cmd.StatusCmd,
                ErrorMessage = cmd.Exception?.Message,
                ErrorCode = cmd.Exception.GetManagedExceptionErrorCode()
            };

            return response;
        }


        public void SetPinchState(PinchRequest state)
        {
            _robot.Pinch.SetPinchState(state);
        }

        public PinchStatus GetPinchState()
        {
            return _robot.Pinch.GetPinchState();
        }

        public int GetPinchStateInt()
        {
            // Same value as GetPinchState, cast to its underlying integer for callers that
            // exchange the state as a number.
            return (int)_robot.Pinch.GetPinchState();
        }

        public ChipInPinchPoco GetChipInPinchState()
        {
            // The out parameter gives the location reported with the in-pinch flag, and both go
            // back together in one poco.
            bool chipInPinchState = _robot.GetInstrumentStateChipInPinch(out var WALocation);

            return new ChipInPinchPoco()
            {
                ChipInPinchState = chipInPinchState,
                WALocation = WALocation
            };
        }

        public RoboticCmdPoco MoveChip(RoboticLocation From, RoboticLocation To, MovementSet movementSet)
        {
            // Started as Nonblocking, so the reply holds the status at launch; completion is
            // followed through CheckRobotCmdStatus with IdCmd.
            var cmd = _robot.MoveChip(From, To, movementSet, CallingMode.Nonblocking);
            return new RoboticCmdPoco()
            {
                IdCmd = cmd.Id,
                StatusCmd = cmd.StatusCmd,
                ErrorMessage = cmd.Exception?.Message,
                ErrorCode = cmd.Exception.GetManagedExceptionErrorCode()
            };
        }

        public RoboticCmdPoco GrabAndMoveChipToTile(RoboticLocation From, RoboticLocation To, float zOffset = 0)
        {
            // Stored before the move starts, so it is updated even if starting the move throws.
            _lastRoboticLocation = To;
            // Only the end offset comes from the caller; the start offset is always 0.
            var cmd = _robot.GrabAndMoveChipToTile(From, To, zOffsetStart: 0, zOffsetEnd: zOffset, Mode: CallingMode.Nonblocking);
            return new RoboticCmdPoco()
            {
                IdCmd = cmd.Id,
                StatusCmd = cmd.StatusCmd,
                ErrorMessage = cmd.Exception?.Message,
                ErrorCode = cmd.Exception.GetManagedExceptionErrorCode()
            };
        }

        public RoboticCmdPoco MoveHeldChip(RoboticLocation To, MovementSet movementSet)
        {
            // The drop offset is fixed at 0 and the move is non-blocking, as in MoveChip.
            var cmd = _robot.MoveDropHeldChip(To, movementSet, zOffsetDropHeld: 0, Mode: CallingMode.Nonblocking);
            return new RoboticCmdPoco()
            {
                IdCmd = cmd.Id,
                StatusCmd = cmd.StatusCmd,
                ErrorMessage = cmd.Exception?.Message,
                ErrorCode = cmd.Exception.GetManagedExceptionErrorCode()
            };
        }

        public RoboticCmdPoco MoveGrabbedChipToZOffset(float zOffset, CallingMode Mode)
        {
            // With no chip detected, no move is attempted and IdCmd stays at its default value.
            if (_robot.GetInstrumentStateChipInPinch(out _) == false)
            {
                // No chip in the pinches
                return new RoboticCmdPoco()
                {
                    StatusCmd = RoboticStatusCmd.NoStatus
                };
            }
            // Reuses the destination saved by GrabAndMoveChipToTile with the ScanChip movement
            // set; only the z offset and calling mode come from the caller.
            var cmd = _robot.MoveGrabbedChip(_lastRoboticLocation, MovementSet.ScanChip, zOffset, Mode);
            return new RoboticCmdPoco()
            {
                IdCmd = cmd.Id,
                StatusCmd = cmd.StatusCmd,
                ErrorMessage = cmd.Exception?.Message,
                ErrorCode = cmd.Exception.GetManagedExceptionErrorCode()
            };
        }


        public RoboticCmdPoco GoToLocation(RoboticLocation To, bool approach)
        {
            // approach is passed on unchanged, and like the other moves this returns right after
            // launch.
            var cmd = _robot.GoToLocation(To, approach, CallingMode.Nonblocking);
            return new RoboticCmdPoco()
            {
                IdCmd = cmd.Id,
                StatusCmd = cmd.StatusCmd,
                ErrorMessage = cmd.Exception?.Message,
                ErrorCode = cmd.Exception.GetManagedExceptionErrorCode()
            };
        }

        public int ComputeAndSaveChipTilesZPositions(ChipType chip, float zB_Position, float zG_Position)
        {
            return _robot.ComputeAndSaveChipTilesZPositions(chip, zB_Position, zG_Position);
        }

        public int ComputeAndSaveChipTilesXYPositions(Tile_XYPosition tile_xyPos, float value)
        {
            return _robot.ComputeAndSaveChipTilesXYPositions(tile_xyPos, value);
        }

        public void SaveCurrentPositionInParameters(RoboticLocation locationToSave, bool saveZPosition = true)
        {
            _robot.SaveCurrentPositionInParameters(locationToSave, saveZPosition);
        }

        public void OverridePositionParameterValue(LocationPositionPoco position, RoboticLocation locationToSave)
        {
            // Only SelectedLocationPosition from the poco is used, and it is stored as the
            // parameter value for locationToSave.
            _robot.UpdateLocationParameterValue(position.SelectedLocationPosition, locationToSave);
        }

        public LocationPositionPoco GetRoboticLocationPosition(RoboticLocation location)
        {
            // Only SelectedLocationPosition is set here and only CurrentRobotPosition in
            // GetCurrentPosition, so each reply fills just one of the two fields.
            return new LocationPositionPoco()
            {
                SelectedLocationPosition = _robot.GetRoboticLocationPosition(location)
            };
        }

        public LocationPositionPoco GetCurrentPosition()
        {
            return new LocationPositionPoco()
            {
                CurrentRobotPosition = _robot.GetCurrentPositionMm()
            };
        }

        public void PropertyChanged(RobotPoco robotPoco)
        {
            // Nothing is raised when there are no subscribers.
            this.OnPropertyChanged?.Invoke(robotPoco);
        }

        public RobotPoco GetLidsStatuses()
        {
            // Index 0 holds TC1's lid and index 1 holds TC2's, so consumers depend on this order;
            // no other RobotPoco field is set.
            RobotPoco robotPoco = new RobotPoco
            {
                LidStatuses = new LidStatus[]
                {
                    _robot.GetLidState(ThermoID.TC1),
                    _robot.GetLidState(ThermoID.TC2)
                }
            };
            return robotPoco;
        }

        public RoboticCmdPoco MoveLid(ThermoID thermo, LidRequest request, CallingMode mode, bool throwException = false)
        {
            // Unlike the other moves, the calling mode and the throwException flag come from the
            // caller and go straight to the robot.
            var cmd = _robot.MoveLid(thermo, request, mode, throwException);
            return new RoboticCmdPoco()
            {
                IdCmd = cmd.Id,
                StatusCmd = cmd.StatusCmd,
                ErrorMessage = cmd.Exception?.Message,
                ErrorCode = cmd.Exception.GetManagedExceptionErrorCode()
            };
        }

        public RobotSensorStatesPoco GetRobotSensors()
        {
            var response = _robot.GetSensorStates();
            // Copies only the three home-sensor states into the reply.
            return new RobotSensorStatesPoco
            {
                XHomeSensor = response.XHomeSensor,
                YHomeSensor = response.YHomeSensor,
                ZHomeSensor = response.ZHomeSensor
            };
        }
    }
}
