/*
 * Exposes single-axis motion control to remote clients. Each public method takes a RoboticAxisID,
 * maps it to the matching axis driver owned by the robot, the LED block or the loading module, and
 * forwards the call. Move and home commands return the driver command's id, status, exception
 * message and error code packed into a RoboticCmdPoco, so a caller can follow the command by id.
 * Stop, free-wheel, setting and query methods act on the driver directly. An axis ID outside the
 * seven handled values raises a ManagedException before any driver is touched.
 */
using CommonException;
using GalvoTro.Communication.Grpc.Server;
using Robotic.BoardCommunication;
using Robotic.Loading;
using Robotic.Robot;
using Robotic.RoboticCommand;
using CommunicationInterfaces;
using CommonData;
using CommonException.Extensions;
using CommonDataEnumTypes;
using CommunicationPocos;
using Robotic.Optical;

namespace Robotic.Communication
{
    public class ServerAxisDriver : ServerModuleBase, IAxisDriverCommunication
    {

        private readonly IRobot _robot;
        private readonly ILedsBlock _ledsBlock;
        private readonly ILoading _loading;

        /// <summary>
        /// The server proxy goes to ServerModuleBase. The three modules supply the drivers that
        /// GetAxisDriver chooses from.
        /// </summary>
        public ServerAxisDriver(IRobot robot, ILedsBlock ledsBlock, ILoading loading, IServerProxy serverProxy)
            : base(serverProxy)
        {
            _robot = robot;
            _ledsBlock = ledsBlock;
            _loading = loading;
        }

        ~ServerAxisDriver()
        {

        }

        /// <summary>
        /// X, Y and Z come from the robot, the LED axis from the LED block, and lift, fork and
        /// basket from the loading module. Every public method here depends on this lookup.
        /// </summary>
        private IAxisDriver GetAxisDriver(RoboticAxisID axisID)
        {
            switch (axisID)
            {
                case RoboticAxisID.RobotAxisX:
                    return _robot.AxisDrivers.X;
                case RoboticAxisID.RobotAxisY:
                    return _robot.AxisDrivers.Y;
                case RoboticAxisID.RobotAxisZ:
                    return _robot.AxisDrivers.Z;
                case RoboticAxisID.OpticalAxisLeds:
                    return _ledsBlock.LedsAxisDriver;
                case RoboticAxisID.LoadingAxisLift:
                    return _loading.AxisDrivers.Lift;
                case RoboticAxisID.LoadingAxisFork:
                    return _loading.AxisDrivers.Fork;
                case RoboticAxisID.LoadingAxisBasket:
                    return _loading.AxisDrivers.Basket;
                default:
                    throw new ManagedException($"{nameof(ServerRobot)}, {nameof(GetAxisDriver)} - Unknown axis ID : {axisID} !!!");
            }
        }

        /// <summary>
        /// AbsPos arrives unsigned and is cast to int. In an unchecked context a value above
        /// int.MaxValue wraps negative, for example 3000000000 becomes -1294967296.
        /// </summary>
        public RoboticCmdPoco AbsoluteMove(RoboticAxisID Axis, uint AbsPos, CallingMode Mode)
        {
            var robCmd = GetAxisDriver(Axis).AbsoluteMove((int)AbsPos, Mode, false);
            // ErrorMessage stays null when the command holds no exception. ErrorCode is taken from
            // that same exception through the GetManagedExceptionErrorCode extension.
            return new RoboticCmdPoco
            {
                IdCmd = robCmd.Id,
                StatusCmd = robCmd.StatusCmd,
                ErrorMessage = robCmd.Exception?.Message,
                ErrorCode = robCmd.Exception.GetManagedExceptionErrorCode()
            };
        }

        public RoboticCmdPoco AbsoluteMoveMm(RoboticAxisID Axis, float AbsPosMm, CallingMode Mode)
        {
            var robCmd = GetAxisDriver(Axis).AbsoluteMoveMm(AbsPosMm, Mode, false);
            return new RoboticCmdPoco
            {
                IdCmd = robCmd.Id,
                StatusCmd = robCmd.StatusCmd,
                ErrorMessage = robCmd.Exception?.Message,
                ErrorCode = robCmd.Exception.GetManagedExceptionErrorCode()
            };
        }

        /// <summary>
        /// Pos is unsigned, so the direction of the move travels separately in Direction, which is
        /// passed through unchanged. Pos is cast to int the same way as in AbsoluteMove.
        /// </summary>
        public RoboticCmdPoco RelativeMove(RoboticAxisID Axis, uint Pos, byte Direction, CallingMode Mode)
        {
            var robCmd = GetAxisDriver(Axis).RelativeMove((int)Pos, Direction, Mode, false);
            return new RoboticCmdPoco
            {
                IdCmd = robCmd.Id,
                StatusCmd = robCmd.StatusCmd,
                ErrorMessage = robCmd.Exception?.Message,
                ErrorCode = robCmd.Exception.GetManagedExceptionErrorCode()
            };
        }

        public RoboticCmdPoco RelativeMoveMm(RoboticAxisID Axis, float PosMm, byte Direction, CallingMode Mode)
        {
            var robCmd = GetAxisDriver(Axis).RelativeMoveMm(PosMm, Direction, Mode, false);
            return new RoboticCmdPoco
            {
                IdCmd = robCmd.Id,
                StatusCmd = robCmd.StatusCmd,
                ErrorMessage = robCmd.Exception?.Message,
                ErrorCode = robCmd.Exception.GetManagedExceptionErrorCode()
            };
        }

        public RoboticCmdPoco HomeSearch(RoboticAxisID Axis, CallingMode Mode)
        {
            var robCmd = GetAxisDriver(Axis).HomeSearch(Mode);
            return new RoboticCmdPoco
            {
                IdCmd = robCmd.Id,
                StatusCmd = robCmd.StatusCmd,
                ErrorMessage = robCmd.Exception?.Message,
                ErrorCode = robCmd.Exception.GetManagedExceptionErrorCode()
            };
        }

        public RoboticCmdPoco GoHomePosition(RoboticAxisID Axis, CallingMode Mode)
        {
            var robCmd = GetAxisDriver(Axis).GoHomePosition(Mode);
            return new RoboticCmdPoco
            {
                IdCmd = robCmd.Id,
                StatusCmd = robCmd.StatusCmd,
                ErrorMessage = robCmd.Exception?.Message,
                ErrorCode = robCmd.Exception.GetManagedExceptionErrorCode()
            };
        }
        /// <summary>
        /// Always calls the driver with CallingMode.Blocking, unlike the move methods, which take
        /// the mode from the caller.
        /// </summary>
        public void FreeWheel(RoboticAxisID Axis)
        {
            GetAxisDriver(Axis).FreeWheel(CallingMode.Blocking);
        }

        public void SoftStopAndHold(RoboticAxisID Axis)
        {
            GetAxisDriver(Axis).SoftStopAndHold(CallingMode.Blocking);
        }

        public bool IsFreeWheel(RoboticAxisID Axis)
        {
            // AxisFreeWheel is compared with true, so if the property is a nullable bool, a null
            // value reads as false.
            return GetAxisDriver(Axis).AxisFreeWheel == true;
        }

        public bool IsPositionOK(RoboticAxisID Axis)
        {
            return GetAxisDriver(Axis).AxisPositionOK;
        }

        public bool HomeSensorActive(RoboticAxisID Axis)
        {
            return GetAxisDriver(Axis).HomeSensorActive();
        }

        /// <summary>
        /// The value comes straight from the driver, in millimetres, as the method name states.
        /// </summary>
        public float GetPositionMm(RoboticAxisID Axis)
        {
            return GetAxisDriver(Axis).GetPositionMm();
        }
        public void SetMPS(RoboticAxisID Axis, MovementSet MPS)
        {
            GetAxisDriver(Axis).SetAccDecSpeedMPS(MPS);
        }
    }
}
