using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using CommonData.Managers.EnvironmentHelpers;

using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;

using DalFacade.Library.Interfaces;

using ExtensionMethods;

using Parameters.Interface;
using Parameters.Manager;

using Robotic.BoardCommunication;
using Robotic.InputOutputSensors;
using Robotic.RoboticCommand;

namespace Robotic.Robot
{
    /// <summary>
    /// Robot module.
    /// </summary>
    [DeclareStatus(typeof(RobotStatus))]
    public partial class Robot : ModuleBase, IRobot
    {
        /// <summary>
        /// Chamber width in mm.
        /// </summary>
        private const float CHAMBER_WIDTH = 14.71f;
        /// <summary>
        /// These four constants are in millimetres. CHAMBER_WIDTH_PITCH is 14.71 + 0.49 = 15.2 mm,
        /// and TILE_WIDTH_PITCH is 7.125 - 1.667 = 5.458 mm.
        /// </summary>
        private const float HORIZONTAL_DIST_BETWEEN_CHAMBERS = 0.49f;
        private const float SENSOR_WIDTH = 7.125f;
        private const float TILES_OVERLAP = 1.667f;

        /// <summary>
        /// Full chamber pitch in X axis, i.e. 14.71 chamber width plus horizontal distance between chambers.
        /// </summary>
        private const float CHAMBER_WIDTH_PITCH =
            CHAMBER_WIDTH +
            HORIZONTAL_DIST_BETWEEN_CHAMBERS;

        /// <summary>
        /// Full tile pitch in X axis, i.e. 5458.0 um (sensor width minus the overlap).
        /// </summary>
        private const float TILE_WIDTH_PITCH = SENSOR_WIDTH - TILES_OVERLAP;

        // Chip height 8.51 mm 
        private const float CHAMBER_HEIGHT = (float)8.51;

        // Chip between chambers 0.49 mm 
        private const float VERTICAL_DIST_BETWEEN_CHAMBERS = (float)0.49;

        // Full chamber pitch in Y 9 mm
        private const float CHAMBER_HEIGHT_PITCH = CHAMBER_HEIGHT + VERTICAL_DIST_BETWEEN_CHAMBERS;

        #region Attributes
        /// <summary>
        /// Keyed by RoboticLocation. It holds the stored locations plus the four lid approach
        /// entries, which are computed in LoadRobotParameters rather than read from parameters.
        /// </summary>
        private Dictionary<RoboticLocation, (float X, float Y, float Z)> _locations = new Dictionary<RoboticLocation, (float X, float Y, float Z)>();

        /// <summary>
        /// Preset Z Axis flying position in mm.
        /// </summary>
        private float _zAxisFlyingPosition;

        private float _XConflictAreaStart;
        private float _YConflictAreaStart;
        private IBoardDriver _robotBoardDriver;

        private IPinch _pinch;

        /// <summary>
        /// Position of Ruby tile B1_1, loaded by GetRubyPositionParameter. The Z interpolation
        /// takes its Y as the reference row centre.
        /// </summary>
        private (float X, float Y, float Z) _rubyB11;

        /// <summary>
        ///     Ruby row reference for the Z position calculation, e.g. 1 means the physical row A.
        /// </summary>
        /// <remarks>
        /// The chip is flipped 90° to the right with reference to the firmware perception.
        /// The tubes placement therefore refers to the firmware columns 1 and 2, even when looking physically
        /// they are in the first two rows, i.e. A and B.
        ///
        /// See also \docs\Developer\Top_left_corner_RubyS4NiO_Chips_and_corresponding_firmware_coordinates.png.
        ///
        /// Note that after flipping the chip the column numbers are simply reversed, with column 1 the first column.
        ///
        /// The Z Tile B1_1 position of the chip is always referenced to the column index of these tubes.
        /// </remarks>
        private int _rubyRowReference;

        #region Bool Variables for positions XYZ adjusted
        /// <summary>
        /// Cached copies of the TileLocationAdjustement flags, refreshed by
        /// GetRubyPositionParameter. All seven must be true before every Ruby tile is marked
        /// adjusted.
        /// </summary>
        private bool _zTileAdjusted;
        private bool _x1TileAdjusted;
        private bool _y1TileAdjusted;
        private bool _x2TileAdjusted;
        private bool _y2TileAdjusted;
        private bool _x3TileAdjusted;
        private bool _y3TileAdjusted;
        #endregion

        private IDalRoboticFacade _dalRoboticFacade;

        private readonly IInputOutputSensors _inputOutputSensors;
        #endregion Attributes

        #region Properties

        /// <inheritdoc />
        public IBoardDriver RobotBoardDriver
        {
            get => _robotBoardDriver;

            set => setRobotBoardDriver(value);
        }

        /// <inheritdoc />
        public IPinch Pinch => _pinch;

        /// <summary>
        /// Hardware functions accessible driver.
        /// </summary>
        public IAxisDriverFactory AxisDriverFactory { get; set; }

        /// <summary>
        /// Sensor states.
        /// </summary>
        public (bool XHomeSensor, bool YHomeSensor, bool ZHomeSensor) GetSensorStates() => (_axisDrivers.X.HomeSensorActive(), _axisDrivers.Y.HomeSensorActive(), _axisDrivers.Z.HomeSensorActive());

        /// <summary>
        /// All axis drivers.
        /// </summary>
        public RobotAxisDrivers AxisDrivers => _axisDrivers;
        private RobotAxisDrivers _axisDrivers = new RobotAxisDrivers();

        public Func<bool> LoadingModuleIsBasketAtWorkingAreaPosition { get; set; }

        #region Lid

        /// <summary>
        /// Both values come from the last ReadLidSensors call, so read them only through
        /// GetLidState, which refreshes the sensors first.
        /// </summary>
        private CommonDataEnumTypes.LidStatus ClosedLid1Sensor => _inputOutputSensors.ClosedLid1Sensor;

        private CommonDataEnumTypes.LidStatus ClosedLid2Sensor => _inputOutputSensors.ClosedLid2Sensor;


        #endregion Lid

        #region SetAxisConfig
        /// <summary>
        /// Sets X axis config to load a reconized chip.
        /// </summary>
        private void SetXAxisConfig()
        {
            // The conversion and microstep values are assigned before LoadAxisParameters runs.
            // Module is assigned last.
            AxisDrivers.X.UnitConversionMMValue = 3175;
            AxisDrivers.X.UnitConversionFullStepValue = 100000;
            AxisDrivers.X.MicrostepsValue = 128;
            AxisDrivers.X.ErrorCodeBase = ErrorCodes.BaseErrorAxisX;
            AxisDrivers.X.LoadAxisParameters();
            AxisDrivers.X.Module = this;
        }

        /// <summary>
        /// Sets Y axis config to load a recognized chip.
        /// </summary>
        private void SetYAxisConfig()
        {
            AxisDrivers.Y.UnitConversionMMValue = 3175;
            AxisDrivers.Y.UnitConversionFullStepValue = 100000;
            AxisDrivers.Y.MicrostepsValue = 128;
            AxisDrivers.Y.ErrorCodeBase = ErrorCodes.BaseErrorAxisY;
            AxisDrivers.Y.LoadAxisParameters();
            AxisDrivers.Y.Module = this;
        }

        /// <summary>
        /// Sets Z axis config to load a recognized chip.
        /// </summary>
        private void SetZAxisConfig()
        {
            AxisDrivers.Z.UnitConversionMMValue = 254;
            AxisDrivers.Z.UnitConversionFullStepValue = 10000;
            AxisDrivers.Z.MicrostepsValue = 128;
            AxisDrivers.Z.ErrorCodeBase = ErrorCodes.BaseErrorAxisZ;
            AxisDrivers.Z.LoadAxisParameters();
            AxisDrivers.Z.Module = this;
        }

        private void setRobotBoardDriver(IBoardDriver value)
        {
            _robotBoardDriver = value;
        }
        #endregion SetAxisConfig

        /// <summary>
        /// Load robot parameters.
        /// </summary>
        private void LoadRobotParameters()
        {
            // The dictionary is recreated on every load, so calling this again cannot hit a
            // duplicate key when Add runs.
            _locations = new Dictionary<RoboticLocation, (float X, float Y, float Z)>();
            try
            {
                foreach (RoboticLocation loc in Enum.GetValues(typeof(RoboticLocation)))
                {
                    // Negative enum values are the approach locations. They have no parameter of
                    // their own and are derived below, so the stored locations must all have
                    // non-negative values.
                    if ((int)loc >= 0) // Approach locations are computed below
                    {
                        string paramName = $"Robotic.Locations.{loc}";
                        var (x, y, z) = ParametersManager.GetParameter(paramName).GetValue().GetPositions();
                        _locations.Add(loc, (x, y, z));
                    }
                }

                // The conflict-area start and the flying height must be read before the approach
                // locations are built, because each approach takes its Y and Z from them.
                _zAxisFlyingPosition = ParametersManager.GetParameter("Robot.Z.FlyingPosition").GetValue().GetSingle();
                _XConflictAreaStart = ParametersManager.GetParameter("Robot.X.LiftConflictAreaStart").GetValue().GetSingle();
                _YConflictAreaStart = ParametersManager.GetParameter("Robot.Y.LiftConflictAreaStart").GetValue().GetSingle();

                // Each approach location keeps the lid's X, uses the conflict-area Y start and
                // sits at flying Z. This assumes TCopenlid1 to 4 were loaded above; if one is
                // missing, a KeyNotFoundException lands in the catch.
                var lidClosed = _locations[RoboticLocation.TC1_LidClosed];
                _locations.Add(RoboticLocation.TC1_LidClosedApproach, (lidClosed.X, _YConflictAreaStart, _zAxisFlyingPosition));
                var lidOpen = _locations[RoboticLocation.TC1_LidOpen];
                _locations.Add(RoboticLocation.TC1_LidOpenApproach, (lidOpen.X, _YConflictAreaStart, _zAxisFlyingPosition));

                lidClosed = _locations[RoboticLocation.TC2_LidClosed];
                _locations.Add(RoboticLocation.TC2_LidClosedApproach, (lidClosed.X, _YConflictAreaStart, _zAxisFlyingPosition));
                lidOpen = _locations[RoboticLocation.TC2_LidOpen];
                _locations.Add(RoboticLocation.TC2_LidOpenApproach, (lidOpen.X, _YConflictAreaStart, _zAxisFlyingPosition));
            }
            catch (Exception e)
            {
                // Any failure here, including a missing or unreadable parameter, is reported as
                // ParameterLoadingError. The original message goes only to the trace.
                Trace.TraceError($"Impossible to read robot parameter : {e.Message}");
                throw new ManagedException(ErrorCodes.ErrorLoadingParameter, "Impossible to load a parameter");
            }
        }

        #region MoveLid

        /// <summary>
        /// Move lid (request: closed or open).
        /// </summary>
        /// <param name="thermo">Thermocycler id (1 or 2)</param>
        /// <param name="action">Open or close lid</param>
        /// <param name="throwException">Throw exception flag</param>
        private void MoveThermocyclerLid(ThermoID thermo, LidRequest action, bool throwException = false)
        {
            // Opening starts at the approach of the lid's own position and drags the lid to the X
            // of its partner location. Closing does the reverse: lid1 pairs with lid3, and lid2
            // pairs with lid4.
            RoboticLocation approach, thermoLid, grabbingLoc;

            if (thermo == ThermoID.TC1)
            {
                if (action == LidRequest.Open)
                {
                    approach = RoboticLocation.TC1_LidClosedApproach;
                    thermoLid = RoboticLocation.TC1_LidClosed;
                    grabbingLoc = RoboticLocation.TC1_LidOpen;
                }
                else  // Close lid1
                {
                    approach = RoboticLocation.TC1_LidOpenApproach;
                    thermoLid = RoboticLocation.TC1_LidOpen;
                    grabbingLoc = RoboticLocation.TC1_LidClosed;
                }
            }
            else if (thermo == ThermoID.TC2)
            {
                if (action == LidRequest.Open)
                {
                    approach = RoboticLocation.TC2_LidClosedApproach;
                    thermoLid = RoboticLocation.TC2_LidClosed;
                    grabbingLoc = RoboticLocation.TC2_LidOpen;
                }
                else  // Close lid2
                {
                    approach = RoboticLocation.TC2_LidOpenApproach;
                    thermoLid = RoboticLocation.TC2_LidOpen;
                    grabbingLoc = RoboticLocation.TC2_LidClosed;
                }
            }
            else
            {
                throw new InvalidOperationException($"{nameof(MoveThermocyclerLid)} - Invalid ThermoCycler ID {thermo}");
            }

            // The approach move leaves Y at the conflict-area start and Z at flying height, so the
            // Y move that follows is the one that engages the lid.
            GoToLocation(approach, false, CallingMode.Blocking, throwException);
            // configSet4 is used only for the lid drag, and configSet0 is restored at the end. If
            // any move throws, configSet4 stays active.
            SetAllAxisMPS(MovementSet.LidMovement);
            // X is put in free wheel before the Y engage move. The X move after it is absolute, so
            // it re-establishes the position.
            AxisDrivers.X.FreeWheel(CallingMode.Blocking);
            AxisDrivers.Y.AbsoluteMoveMm(_locations[thermoLid].Y, CallingMode.Blocking, throwException);
            AxisDrivers.X.AbsoluteMoveMm(_locations[grabbingLoc].X, CallingMode.Blocking, throwException);
            // Backing Y out to the approach Y releases the lid before the movement set is
            // restored.
            AxisDrivers.Y.AbsoluteMoveMm(_locations[approach].Y, CallingMode.Blocking, throwException);
            SetAllAxisMPS(MovementSet.NoChip);
        }

        /// <summary>
        /// Open thermocycler lid.
        /// </summary>
        /// <param name="thermo">Thermocycler id (1 or 2)</param>
        private void OpenThermocyclerLid(ThermoID thermo)
        {
            MoveThermocyclerLid(thermo, LidRequest.Open, true);
        }

        /// <summary>
        /// Close thermocycler lid.
        /// </summary>
        /// <param name="thermo">Thermocycler id (1 or 2)</param>
        private void CloseThermocyclerLid(ThermoID thermo)
        {
            MoveThermocyclerLid(thermo, LidRequest.Close, true);
        }

        /// <summary>
        /// Check if a position is in Lift Conflict Area
        /// </summary>
        /// <param name="X">X position</param>
        /// <param name="Y">Y position</param>
        /// <returns>True if the position is in lift conflict area</returns>
        private bool IsInConflictArea(float X, float Y) => X > _XConflictAreaStart && Y > _YConflictAreaStart;

        #endregion MoveLid
        #endregion Properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Robot"/> class.
        /// </summary>
        /// <param name="axisDriverFactory">Access driver factory</param>
        /// <param name="pinch">Pinch instance</param>
        /// <param name="dalRoboticFacade">Dal facade for robot (Headers using Database)</param>
        /// <param name="parameterManager">Parameters file manager</param>
        /// <param name="cmdManager">Command manager</param>
        /// <param name="inputOutputSensors">Input output sensors</param>
        public Robot(
            IAxisDriverFactory axisDriverFactory,
            IPinch pinch,
            IDalRoboticFacade dalRoboticFacade,
            IParametersManager parameterManager,
            IRoboticCmdManager cmdManager,
            IInputOutputSensors inputOutputSensors) : base(parameterManager, cmdManager)
        {
            AxisDriverFactory = axisDriverFactory;
            _pinch = pinch;
            _dalRoboticFacade = dalRoboticFacade;
            _inputOutputSensors = inputOutputSensors;

            // The three axis drivers are created here, but they are not configured until
            // LoadParameters runs.
            AxisDrivers.X = AxisDriverFactory.AxisDriver(RoboticAxisID.RobotAxisX);
            AxisDrivers.Y = AxisDriverFactory.AxisDriver(RoboticAxisID.RobotAxisY);
            AxisDrivers.Z = AxisDriverFactory.AxisDriver(RoboticAxisID.RobotAxisZ);
        }
        #endregion Constructor

        #region Methods

        /// <summary>
        /// The axes must be configured before the location parameters are loaded. This must be
        /// called before any motion that reads _locations.
        /// </summary>
        public void LoadParameters()
        {
            SetXAxisConfig();
            SetYAxisConfig();
            SetZAxisConfig();
            LoadRobotParameters();
        }

        public IRoboticCmd WaitEndCmd(IRoboticCmd cmd, int timeout, bool throwException = false)
        {
            return CommandManager.WaitEndCmd(cmd, timeout, throwException);
        }

        #region Initialize
        /// <summary>
        /// Homing order matters. Z is homed and lifted to flying height first, so the later Y and X
        /// homing moves run with the head raised.
        /// </summary>
        public override void Initialize()
        {
            Trace.TraceInformation("Robot.Initialize - Start");

            base.Initialize();

            // Initialize Z axis
            AxisDrivers.Z.HomeSearch(CallingMode.Blocking);
            // Move Z axis to flying position
            MoveToFlyingPosition(CallingMode.Blocking);
            // Initialize Y axis
            AxisDrivers.Y.HomeSearch(CallingMode.Blocking);
            // Initialize X axis
            AxisDrivers.X.HomeSearch(CallingMode.Blocking);

            // Check if the instrument start with a chip in pinch
            if (GetInstrumentStateChipInPinch(out RoboticLocation? locationReturn))
            {
                Trace.TraceInformation($"{nameof(Robot)}.{nameof(Initialize)} - Start with a chip in pinch. Return to : {locationReturn}");

                // Waiting the loading module is at the normal position (working areas) before to return the chip
                // Do not waiting more than 15 sec
                Stopwatch autoOpenDoorStopWatch = new Stopwatch();
                autoOpenDoorStopWatch.Start();
                // The basket is polled every 100 ms for up to 15 s. This throws if
                // LoadingModuleIsBasketAtWorkingAreaPosition is not set.
                while (LoadingModuleIsBasketAtWorkingAreaPosition.Invoke() == false)
                {
                    if (autoOpenDoorStopWatch.ElapsedMilliseconds > 15000)
                    {
                        Trace.TraceError($"{nameof(Robot)}.{nameof(Initialize)}. Error when a chip is in pinch. Time out waiting the basket loading module at working area position. Can not return the chip to the working area");
                        throw new ManagedException(ErrorCodes.InitRobotWithChipInPinchWANotReady, "Error init robot module when a chip is in pinch.The basket loading module is not at working area position");
                    }
                    Thread.Sleep(100);
                }

                GetZOffsetDropHeldChip(out float? zOffsetDropHeldChip);
                // A missing stored offset is treated as 0 mm, which means the drop goes to the
                // location's own Z.
                zOffsetDropHeldChip ??= 0f;

                // locationReturn.Value throws if the chip flag is set but no return location was
                // stored.
                MoveDropHeldChip(locationReturn.Value, MovementSet.ScanChip, zOffsetDropHeldChip.Value, CallingMode.Blocking, true);

                Trace.TraceInformation($"{nameof(Robot)}.{nameof(Initialize)}. End process with a chip in pinch. The chip sucessfull return to : {locationReturn}");
            }

            // Open Pinch
            Pinch.MovePinch(PinchRequest.Open, CallingMode.Blocking, true);

            // Force Close Pinch
            Pinch.MovePinch(PinchRequest.Close, CallingMode.Blocking, true);

            // Clearing the initialization flag leaves the robot READY, so the commands marked
            // AuthorizedStatus(READY) become available.
            ChangeStatus(false, ModuleStatus.Initialized);

            Trace.TraceInformation("Robot.Initialize - End");
        }
        #endregion Initialize

        #region MoveToFlyingPosition
        /// <summary>
        /// Move the Z axis to the flying position defined in the parameters
        /// </summary>
        /// <param name="Mode">Synchro mode</param>
        /// <returns>Robotic command execution status</returns>
        public IRoboticCmd MoveToFlyingPosition(CallingMode Mode, bool throwException = false)
        {
            Trace.TraceInformation("MoveToFlyingPosition");

            return AxisDrivers.Z.AbsoluteMoveMm(_zAxisFlyingPosition, Mode, throwException);
        }
        #endregion MoveToFlyingPosition

        #region Compute Positions


        /// <summary>
        /// Returns -1 for any chip type other than RubyS4NiO or CorningS4NiO. The Debug.Assert
        /// fires only in debug builds.
        /// </summary>
        public int ComputeAndSaveChipTilesZPositions(ChipType chip, float zB_Position, float zG_Position)
        {
            Trace.TraceInformation($"{nameof(ComputeAndSaveChipTilesZPositions)}, Chip: {chip}, Save ZB: {zB_Position}, Save ZG: {zG_Position}");

            if (chip == ChipType.Ruby)
            {
                return ComputeRubyZPositions(zB_Position, zG_Position);
            }
            else if (chip == ChipType.S4NiO)
            {
                return ComputeS4NiOZPositions(zB_Position, zG_Position);
            }
            else
            {
                Debug.Assert(false);
                return -1;
            }
        }


        /// <summary>
        /// Adjusts one reference coordinate, then re-interpolates the X and Y of every Ruby tile
        /// from the three references A1_1, A2_1 and H1_1. Z values are kept as they are.
        /// </summary>
        public int ComputeAndSaveChipTilesXYPositions(Tile_XYPosition tile_xyPosToAdjust, float value)
        {
            Trace.TraceInformation($"{nameof(ComputeAndSaveChipTilesXYPositions)}, Position adjusted: {tile_xyPosToAdjust}, New value: {value:0.000}");

            RoboticLocation xandyPositionsToExtractFromParams;

            // X1 and Y1 belong to A1_1, X2 and Y2 belong to A2_1, and every other value, meaning
            // X3 and Y3, belongs to H1_1.
            switch (tile_xyPosToAdjust)
            {
                case Tile_XYPosition.X1:
                case Tile_XYPosition.Y1:
                    xandyPositionsToExtractFromParams = RoboticLocation.RubyTile_A1_1;
                    break;
                case Tile_XYPosition.X2:
                case Tile_XYPosition.Y2:
                    xandyPositionsToExtractFromParams = RoboticLocation.RubyTile_A2_1;
                    break;
                default:
                    xandyPositionsToExtractFromParams = RoboticLocation.RubyTile_H1_1;
                    break;
            }

            /// Update TilePos Parameter Value & CheckTilePosAdjusted
            #region Update values and update CheckAdjusted Parameters
            bool AllRefLocationsAdjusted = ParametersManager.GetParameter("Robotic.TileLocationAdjustement.ZAdjusted").GetValue().GetBoolean();
            // The "all adjusted" result starts from the Z flag and is cleared by any X or Y flag
            // that is still false. The position being adjusted now always counts as true.
            string log_AdjustedValues = $"Z: {AllRefLocationsAdjusted}, ";

            // This relies on Tile_XYPosition declaring X1 through Y3 contiguously and in order.
            // Each one needs an "{position}Adjusted" parameter.
            for (Tile_XYPosition position = Tile_XYPosition.X1; position <= Tile_XYPosition.Y3; position++)
            {
                IParameter xAdjusted = ParametersManager.GetParameter($"Robotic.TileLocationAdjustement.{position}Adjusted");

                if (position == tile_xyPosToAdjust) // parameter has been changed
                {
                    IParameter parameterToModify = ParametersManager.GetParameter($"Robotic.Locations.{xandyPositionsToExtractFromParams}");
                    (float X, float Y, float Z) = parameterToModify.GetValue().GetPositions();

                    // Update parameter value
                    switch (tile_xyPosToAdjust)
                    {
                        case Tile_XYPosition.X1:
                        case Tile_XYPosition.X2:
                        case Tile_XYPosition.X3:
                            X = value;
                            break;
                        default:
                            Y = value;
                            break;
                    }
                    // Positions are stored as "X;Y;Z" with three decimals, so each saved value is
                    // rounded to 0.001 mm.
                    parameterToModify.Value = $"{X:0.000};{Y:0.000};{Z:0.000}";
                    ParametersManager.SetParameter(parameterToModify);

                    // Update adjusted value
                    xAdjusted.Value = true;
                    xAdjusted.IsAdjusted = true;
                    log_AdjustedValues = log_AdjustedValues + $"{position}: {xAdjusted.Value}, ";
                    ParametersManager.SetParameter(xAdjusted);

                    // The adjusted reference is persisted before the interpolation below reads it
                    // back from the parameters.
                    ParametersManager.Update();
                }
                else // parameter has not been changed, keep previous value
                {
                    bool extractedValueAsBool = xAdjusted.GetValue().GetBoolean();
                    if (!extractedValueAsBool)
                    {
                        AllRefLocationsAdjusted = false;
                    }
                    log_AdjustedValues = log_AdjustedValues + $"{position}: {extractedValueAsBool}, ";
                }
            }
            #endregion

            Trace.TraceInformation($"{nameof(ComputeAndSaveChipTilesXYPositions)}, AllRefLocationsAdjusted: {AllRefLocationsAdjusted}", log_AdjustedValues);

            // Extract Tile Position Values
            #region Extract Parameter Values
            (float xA1i, float yA1, float _) = ParametersManager.GetParameter($"Robotic.Locations.{RoboticLocation.RubyTile_A1_1}").GetValue().GetPositions();
            (float xA2i, float yA2, float _) = ParametersManager.GetParameter($"Robotic.Locations.{RoboticLocation.RubyTile_A2_1}").GetValue().GetPositions();
            (float xH1i, float yH1, float _) = ParametersManager.GetParameter($"Robotic.Locations.{RoboticLocation.RubyTile_H1_1}").GetValue().GetPositions();
            #endregion

            // Calculate Interpolation parameters
            #region InterpolationParameters
            float XDeltaRaw = ((xH1i - xA2i) / (7 /*nb rows between A2 and H1*/));
            float YDeltaRaw = ((yH1 - yA2) / (7 /*nb rows between A2 and H1*/));

            float XDeltaCol = xA2i - xA1i;
            float YDeltaCol = yA2 - yA1;

            Trace.TraceInformation($"{nameof(ComputeAndSaveChipTilesXYPositions)}, " +
                $"Interpolation parameters calculated: XDeltaRaw={XDeltaRaw:0.000}, YDeltaRaw={YDeltaRaw:0.000}, XDeltaCol={XDeltaCol:0.000}, YDeltaCol={YDeltaCol:0.000}");

            #endregion

            // Covers letters A to H, rows 1 and 2, and columns 1 to 3, giving 48 tile parameters.
            // Each tile needs a parameter named like RubyTile_C2_3.
            for (int LetterAsciiCode = 'A'; LetterAsciiCode <= 'H'; LetterAsciiCode++)
            {
                for (int row = 1; row < 3; row++)
                {
                    for (int col = 1; col < 4; col++)
                    {
                        string tileRef = (((char)LetterAsciiCode).ToString()) + row.ToString() + "_" + col.ToString();
                        string parameterName = $"Robotic.Locations.RubyTile_" + tileRef;
                        IParameter parameterToModify = ParametersManager.GetParameter(parameterName);
                        (_, _, float zTile) = parameterToModify.GetValue().GetPositions();

                        // The tiles A1_2, A2_2 and H2_2, and the reference tiles A1_1, A2_1 and
                        // H1_1, keep their stored X and Y. They still receive the IsAdjusted value
                        // set below.
                        if (tileRef != "A1_2" && tileRef != "A2_2" && tileRef != "H2_2"
                            && tileRef != "A1_1" && tileRef != "A2_1" && tileRef != "H1_1")
                        {
                            int tileIndexX = LetterAsciiCode - 'A';
                            int tileIndexY = row - 1;
                            int columnMultiplier = col - 2;
                            // Column 2 is the centre, so column 1 is one tile pitch to the left
                            // and column 3 one pitch to the right. For example, C2_3 gives x = xA1
                            // + 1·XDeltaCol + 2·XDeltaRaw + 1·5.458.
                            float xTile = xA1i + tileIndexY * (XDeltaCol) + tileIndexX * (XDeltaRaw) + columnMultiplier * TILE_WIDTH_PITCH;
                            float yTile = yA1 + tileIndexY * (YDeltaCol) + tileIndexX * (YDeltaRaw);
                            parameterToModify.Value = $"{xTile:0.000};{yTile:0.000};{zTile:0.000}";
                        }
                        // A tile is marked adjusted only when Z and all six X and Y references
                        // have been adjusted.
                        parameterToModify.IsAdjusted = AllRefLocationsAdjusted;
                        ParametersManager.SetParameter(parameterToModify);
                    }
                }
            }

            ParametersManager.Update();
            return 0;
        }

        public void SaveCurrentPositionInParameters(RoboticLocation locationToSave, bool saveZPosition = true)
        {
            (float X, float Y, float Z) currentPosition = GetCurrentPositionMm();

            UpdateLocationParameterValue(
                currentPosition, 
                locationToSave,
                savePosition: (true, true, saveZPosition));
        }

        /// <summary>
        /// Record current position to the required location in parameters (X,Y,Z)
        /// </summary>
        /// <param name="locationToSave"> Robotic location <see cref="RoboticLocation"/> </param>
        public void UpdateLocationParameterValue((float X, float Y, float Z) position, RoboticLocation locationToSave, (bool saveX, bool saveY, bool saveZ)? savePosition = null)
        {
            // This throws an InvalidCastException if the manager returns an IParameter that is not
            // a Parameter.
            Parameter parameter = (Parameter)ParametersManager.GetParameter($"Robotic.Locations.{locationToSave}");

            // Nullable tuple default initialisation.
            if (!savePosition.HasValue) savePosition = (true, true, true);

            (float oldX, float oldY, float oldZ) = parameter.GetValue().GetPositions();
            float newX = savePosition.Value.saveX ? position.X : oldX;
            float newY = savePosition.Value.saveY ? position.Y : oldY;
            float newZ = savePosition.Value.saveZ ? position.Z : oldZ;

            parameter.Value = $"{newX:0.000};{newY:0.000};{newZ:0.000}";
            // Any save through this method marks the location as adjusted and persists it
            // immediately.
            parameter.IsAdjusted = true;

            ParametersManager.SetParameter(parameter);
            ParametersManager.Update();
        }
        #endregion  Compute Positions

        #region ComputeRubyZPositions
        /// <summary>
        /// Returns 0 on success and -2 if any parameter cannot be read. Row reference 2 means B11
        /// is the row B reference.
        /// </summary>
        public int GetRubyPositionParameter()
        {
            try
            {
                _rubyB11 = ParametersManager.GetParameter($"Robotic.Locations.{RoboticLocation.RubyTile_B1_1}").GetValue().GetPositions();
                _rubyRowReference = 2;
                _zTileAdjusted = ParametersManager.GetParameter("Robotic.TileLocationAdjustement.ZAdjusted").GetValue().GetBoolean();
                _x1TileAdjusted = ParametersManager.GetParameter("Robotic.TileLocationAdjustement.X1Adjusted").GetValue().GetBoolean();
                _y1TileAdjusted = ParametersManager.GetParameter("Robotic.TileLocationAdjustement.Y1Adjusted").GetValue().GetBoolean();
                _x2TileAdjusted = ParametersManager.GetParameter("Robotic.TileLocationAdjustement.X2Adjusted").GetValue().GetBoolean();
                _y2TileAdjusted = ParametersManager.GetParameter("Robotic.TileLocationAdjustement.Y2Adjusted").GetValue().GetBoolean();
                _x3TileAdjusted = ParametersManager.GetParameter("Robotic.TileLocationAdjustement.X3Adjusted").GetValue().GetBoolean();
                _y3TileAdjusted = ParametersManager.GetParameter("Robotic.TileLocationAdjustement.Y3Adjusted").GetValue().GetBoolean();
            }
            catch (Exception e)
            {
                Trace.TraceError("ComputeRubyZPositions error: " + e.Message);
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Compute 3-axes positions for each tile of Ruby chip device.
        /// </summary>
        /// <param name="zB_Position">coordinate z of B11 tile in mm</param>
        /// <param name="zG_Position">coordinate z of G11 tile in mm</param>
        /// <returns>0 if succeed, -2 if error on loading parameters, -3 if compute error.</returns>
        public int ComputeRubyZPositions(float zB_Position, float zG_Position)
        {
            // The coefficient helper can return -2 for bad geometry, but any non-zero value from
            // it is reported here as -3.
            if (GetRubyPositionParameter() != 0)
            {
                return -2;
            }

            if (ComputeLinearCorrectionCoefficients(zB_Position, zG_Position, out float slope, out float b0) != 0)
            {
                return -3;
            }

            // Z depends only on the letter, so all six tiles of one letter share the same Z. Their
            // stored X and Y are kept.
            for (int letterAsciiCode = 'A'; letterAsciiCode <= 'H'; letterAsciiCode++)
            {
                float zTile = ComputeRubyTileZPosition(letterAsciiCode - 'A' + 1, slope, b0);

                for (int row = 1; row < 3; row++)
                {
                    for (int col = 1; col < 4; col++)
                    {
                        string tileRef = (((char)letterAsciiCode).ToString()) + row.ToString() + "_" + col.ToString();
                        string parameterName = $"Robotic.Locations.RubyTile_" + tileRef;
                        IParameter parameterToModify = ParametersManager.GetParameter(parameterName);
                        (float xTile, float yTile, _) = parameterToModify.GetValue().GetPositions();
                        parameterToModify.Value = $"{xTile:0.000};{yTile:0.000};{zTile:0.000}";
                        ParametersManager.SetParameter(parameterToModify);
                    }
                }
            }
            // Z is always marked adjusted here. The tiles are marked adjusted only when the X and
            // Y references already are. The optical Z fine-offset parameter is also flagged.
            SetZReferencePointToAdjusted();
            if (AreReferencePositionsAdjusted())
            {
                SetTilePositionsToAdjusted();
            }
            SetZFineOffsetCorrectionToAdjusted();

            ParametersManager.Update();
            return 0;
        }

        private void SetZReferencePointToAdjusted()
        {
            _zTileAdjusted = true;
            IParameter parameterZAdjusted = ParametersManager.GetParameter("Robotic.TileLocationAdjustement.ZAdjusted");
            parameterZAdjusted.Value = _zTileAdjusted;
            parameterZAdjusted.IsAdjusted = true;
            ParametersManager.SetParameter(parameterZAdjusted);
        }

        private void SetZFineOffsetCorrectionToAdjusted()
        {
            IParameter parameterZFineOffsetCorrectionAdjusted = ParametersManager.GetParameter("Optical.LedsBlock.ZOffset.ZFineOffsetCorrection");
            parameterZFineOffsetCorrectionAdjusted.IsAdjusted = true;
            ParametersManager.SetParameter(parameterZFineOffsetCorrectionAdjusted);
        }

        /// <summary>
        /// This uses the cached flags, so GetRubyPositionParameter and SetZReferencePointToAdjusted
        /// must have run first.
        /// </summary>
        private bool AreReferencePositionsAdjusted()
        {
            return _zTileAdjusted && _x1TileAdjusted && _y1TileAdjusted && _x2TileAdjusted && _y2TileAdjusted && _x3TileAdjusted && _y3TileAdjusted;
        }

        private void SetTilePositionsToAdjusted()
        {
            for (int letterAsciiCode = 'A'; letterAsciiCode <= 'H'; letterAsciiCode++)
            {
                for (int row = 1; row < 3; row++)
                {
                    for (int col = 1; col < 4; col++)
                    {
                        string tileRef = (((char)letterAsciiCode).ToString()) + row.ToString() + "_" + col.ToString();
                        string parameterName = $"Robotic.Locations.RubyTile_" + tileRef;
                        IParameter parameterToModify = ParametersManager.GetParameter(parameterName);
                        parameterToModify.IsAdjusted = true;
                        ParametersManager.SetParameter(parameterToModify);
                    }
                }
            }
        }

        /// <summary>
        /// Fits Z as a linear function of Y through the row B and row G centres. With reference row
        /// 2, row B is at B11.Y and row G is at B11.Y - 5·9 = B11.Y - 45, so slope = (zB - zG) /
        /// 45.
        /// </summary>
        private int ComputeLinearCorrectionCoefficients(float zB_Position, float zG_Position, out float slope, out float b0)
        {
            slope = 1; b0 = 0;

            float yCenterWarningChamber = _rubyB11.Y - ((2 /* row B */ - _rubyRowReference) * CHAMBER_HEIGHT_PITCH);
            float yCenterReferenceChamber = _rubyB11.Y - ((7 /* row G */ - _rubyRowReference) * CHAMBER_HEIGHT_PITCH);

            // Returns -2, and leaves slope 1 and b0 0, if the two rows coincide or either centre Y
            // is zero or negative.
            if (yCenterWarningChamber == yCenterReferenceChamber || yCenterWarningChamber <= 0 || yCenterReferenceChamber <= 0) return -2;
            slope = (zB_Position - zG_Position) / (yCenterWarningChamber - yCenterReferenceChamber);
            b0 = zB_Position - slope * yCenterWarningChamber;
            return 0;
        }

        /// <summary>
        /// S4NiO chambers have no tile location (no RoboticLocation member, no
        /// "Robotic.Locations.*" parameter, see S4NiOChamber), so there is no position to compute
        /// or save: returns -2, the "parameters cannot be loaded" result, and changes nothing.
        /// </summary>
        public int ComputeS4NiOZPositions(float zB_Position, float zG_Position)
        {
            Trace.TraceError($"{nameof(ComputeS4NiOZPositions)} error: no S4NiO tile location is defined (ZB: {zB_Position}, ZG: {zG_Position})");
            return -2;
        }
        #endregion  ComputeRubyZPositions

        #region GoToLocation

        /// <summary>
        /// Before any action that implies displacement in the XY plan
        /// the Ruby chip adapter Y position must be below a maximum value
        /// to avoid collisions with thermocycler lids.
        /// </summary>
        private void ExitIfInConflictArea()
        {
            // Raising Y to the conflict-area start moves the head out of the area before any XY
            // move begins.
            if (IsInConflictArea(AxisDrivers.X.GetPositionMm(), AxisDrivers.Y.GetPositionMm()))
            {
                // Source of the probable issue:
                // - XY axis already in Y axis problematic area - this could happen due to the use of Free Wheel commands - 
                // - It will be better to use always absolute command mouvement
                AxisDrivers.Y.AbsoluteMoveMm(_YConflictAreaStart, CallingMode.Blocking, true);
            }
        }

        private void MoveXY(RoboticLocation targetLoc, Action actionDuringMove)
        {
            // Leaving the conflict area first ensures that both branches below start from a
            // non-conflicting Y.
            ExitIfInConflictArea();

            bool doAdditionalYmove;
            float destY;
            // A destination inside the area is reached in two stages: first go to the area's Y
            // start together with X, then make a final Y-only move once X is in place.
            if (IsInConflictArea(_locations[targetLoc].X, _locations[targetLoc].Y))
            {
                destY = _YConflictAreaStart;
                doAdditionalYmove = true;
            }
            else
            {
                destY = _locations[targetLoc].Y;
                doAdditionalYmove = false;
            }

            IRoboticCmd xAbsoluteMoveMmCommand;
            IRoboticCmd yAbsoluteMoveMmCommand;

            // MoveXY(...) aims to move the X and Y axes in mirroring (to avoid collision) directions.
            // From the resting position (in the middle of the instrument) there is no risk of collision between the instrument ("groin") and the various slides.
            // To go to the last destination (if in a conflict zone) we will first move Y without collision (as if we were at the resting position). Only then, we move the XY axes in mirroring directions.
            // For non-confictual destinations, we immediatly move the XY axes in mirroring directions.

            if (AxisDrivers.Y.GetPositionMm() > _YConflictAreaStart)
            {
                // Firstly Move Y
                yAbsoluteMoveMmCommand = AxisDrivers.Y.AbsoluteMoveMm(destY, CallingMode.Nonblocking);

                // Then move X
                xAbsoluteMoveMmCommand = AxisDrivers.X.AbsoluteMoveMm(_locations[targetLoc].X, CallingMode.Nonblocking);
            }
            else
            {
                // Otherwise Move X then Y (mirroring direction)
                xAbsoluteMoveMmCommand = AxisDrivers.X.AbsoluteMoveMm(_locations[targetLoc].X, CallingMode.Nonblocking);
                yAbsoluteMoveMmCommand = AxisDrivers.Y.AbsoluteMoveMm(destY, CallingMode.Nonblocking);
            }

            // This action runs while both axes move, before the waits. Any exception it raises
            // skips the waits.
            actionDuringMove?.Invoke();

            // A timeout of -1 means there is no time limit. Both waits complete before any error
            // is reported, so neither axis is left unobserved.
            xAbsoluteMoveMmCommand = WaitEndCmd(xAbsoluteMoveMmCommand, -1/*infinite*/);
            yAbsoluteMoveMmCommand = WaitEndCmd(yAbsoluteMoveMmCommand, -1/*infinite*/);

            if (xAbsoluteMoveMmCommand.IsTerminatedWithError || yAbsoluteMoveMmCommand.IsTerminatedWithError)
            {
                if (xAbsoluteMoveMmCommand.IsTerminatedWithError && yAbsoluteMoveMmCommand.IsTerminatedWithError)
                {
                    throw new AggregateException(xAbsoluteMoveMmCommand.Exception, yAbsoluteMoveMmCommand.Exception);
                }
                else if (xAbsoluteMoveMmCommand.IsTerminatedWithError) throw xAbsoluteMoveMmCommand.Exception;
                else if (yAbsoluteMoveMmCommand.IsTerminatedWithError) throw yAbsoluteMoveMmCommand.Exception;
            }

            if (doAdditionalYmove)
            {
                // Move Y to the real destination
                yAbsoluteMoveMmCommand = AxisDrivers.Y.AbsoluteMoveMm(_locations[targetLoc].Y, CallingMode.Blocking, true);
            }
        }
        #endregion GoToLocation

        #region CheckAndCloseOpenedLid -- SCALA ONLY --
        /// <summary>
        /// Using the state of output sensors checks if the thermocycler lid is open and closes it
        /// </summary>
        public void CheckAndCloseOpenedLid(ThermoID thermo)
        {
            if (GetLidState(thermo) != LidStatus.Closed)
            {
                // Lid not detected closed - this means that it is open and needs to be closed - this might happen when coming from a manual intervention
                string message = $"The thermocycler {thermo} lid is detected not closed";
                Trace.TraceInformation($"{nameof(CheckAndCloseOpenedLid)} - Error: 0x{(uint)ErrorCodes.Lid_is_not_closed:X} - {message}");

                MoveLid(thermo, LidRequest.Close, CallingMode.Blocking, true);
            }
        }
        #endregion CheckAndCloseOpenedLid

        /// <summary>
        /// Compute the Ruby tile Z position as a linear function of the Y position of the row.
        /// </summary>
        /// <param name="row">Chip row number (1 for row A)</param>
        /// <param name="slope">linear correction coefficient of a + bx</param>
        /// <param name="b0">linear correction coefficient of a + bx</param>
        /// <returns>Ruby chip Z position in mm</returns>
        public float ComputeRubyTileZPosition(int row, float slope, float b0)
        {
            // Uses a 9 mm row pitch from the B11 reference. For example, row 1 (A) gives y = B11.Y
            // + 9, and row 7 (G) gives y = B11.Y - 45.
            float yCenterReferenceChamber = _rubyB11.Y - ((row - _rubyRowReference) * CHAMBER_HEIGHT_PITCH);
            return slope * yCenterReferenceChamber + b0;
        }

        /// <summary>
        /// Save instrument state chip in pinch
        /// </summary>
        /// <param name="chipInPinch"><see langword="true"/> or <see langword="false"/></param>
        /// <param name="locationToReturnIfError">Location to return if a move chip command error occurs</param>
        /// <param name="zOffsetPickUp">'Z' offset at the pick up (in mm)</param>
        public void SaveInstrumentStateChipInPinch(bool chipInPinch, RoboticLocation? locationToReturnIfError, float? zOffsetPickUp = 0)
        {
            _dalRoboticFacade.SetChipInPinch(chipInPinch);

            if (chipInPinch == false)
            {
                _dalRoboticFacade.SetChipInPinchReturnLocation(locationToReturnIfError);
                _dalRoboticFacade.SetZOffsetDropHeldChip(zOffsetPickUp);
            }
        }

        /// <summary>
        /// Get the instrument state chip in pinch from the data read in db
        /// </summary>
        /// <param name="locationToReturnIfError">Location where the chip in pinch has been saved if error</param>
        /// <returns><see langword="true"/> or <see langword="false"/></returns>
        public bool GetInstrumentStateChipInPinch(out RoboticLocation? locationToReturnIfError)
        {
            locationToReturnIfError = _dalRoboticFacade.GetChipInPinchReturnLocation();
            return _dalRoboticFacade.GetChipInPinch();
        }

        /// <summary>
        /// Get the 'Z' offset drop hold chip ('Z' flying position excluded)  in headers
        /// </summary>
        /// <param name="zOffset">zOffset</param>
        public void GetZOffsetDropHeldChip(out float? zOffset)
        {
            zOffset = _dalRoboticFacade.GetZOffsetDropHeldChip();
        }

        #region Commands

        #region MoveChip
        /// <summary>
        /// Move Chip Command
        /// </summary>
        /// <param name="From">Origin</param>
        /// <param name="To">Destination</param>
        /// <param name="movementSet">Movement configuration</param>
        /// <param name="Mode">How to call the command</param>
        /// <param name="throwException">Indicate if a throw an exception must be done in case of error</param>
        /// <returns>Robotic Command reference</returns>
        [AuthorizedStatus(ModuleStatus.READY)]
        public IRoboticCmd MoveChip(RoboticLocation From, RoboticLocation To, MovementSet movementSet, CallingMode Mode, bool throwException = false)
        {
            Trace.TraceInformation($"{nameof(MoveChip)} from: {From}, to: {To}");

            int startTimeStamp = Environment.TickCount;

            // Launch command
            IRoboticCmd command = CommandManager.RunCmd(() =>
            {
                // Save instrument state chip in pinch in database
                if (From >= RoboticLocation.WorkingTray_1 && From <= RoboticLocation.WorkingTray_3) // chip in instrument
                {
                    SaveInstrumentStateChipInPinch(false, From, 0);
                }
                else if (To >= RoboticLocation.WorkingTray_1 && To <= RoboticLocation.WorkingTray_3) // chip out instrument
                {
                    SaveInstrumentStateChipInPinch(false, To, 0);
                }
                else
                {
                    SaveInstrumentStateChipInPinch(false, null, 0);

                    Trace.TraceError($"{nameof(Robot)}.MoveChipCommand. " +
                        $"Error in move chip command from {From} to {To}. Can not save the working area return location.");
                    throw new ManagedException(ErrorCodes.MoveChipCanNotSaveReturnLocation, $"Error in move chip command. Can not save the working area return location");
                }

                // PickUpChip and MoveDropHeldChip run nested inside this command and are waited on
                // inline. Their errors are rethrown so that the outer command fails.
                IRoboticCmd cmd = PickUpChip(From, movementSet, 0, CallingMode.Blocking, throwException);
                if (cmd.IsTerminatedWithError == true)
                {
                    throw cmd.Exception;
                }

                cmd = MoveDropHeldChip(To, movementSet, 0, CallingMode.Blocking, throwException);
                if (cmd.IsTerminatedWithError == true)
                {
                    throw cmd.Exception;
                }
            });

            if (Mode == CallingMode.Nonblocking) return command;

            command = WaitEndCmd(command, -1, throwException);

            if (EnvironmentManager.DebugModeUsed())
            {
                Trace.TraceInformation("ETA.Robotic.MoveChip",
                    "RealDuration(s)=" + ((Environment.TickCount - startTimeStamp) / 1000f).ToString("0.000", System.Globalization.CultureInfo.InvariantCulture),
                    string.Empty,
                    $"from: {From} to: {To}");
            }

            return command;
        }
        #endregion MoveChip

        #region GrabAndMoveChipToTile
        /// <summary>
        /// Move Chip Command.
        /// </summary>
        /// <param name="From">Origin.</param>
        /// <param name="To">Destination.</param>
        /// <param name="zOffsetStart">Z offset at the start of the move (in mm).</param>
        /// <param name="zOffsetEnd">Z offset at the end of the move (in mm).</param>
        /// <param name="Mode">How to call the command.</param>
        /// <param name="throwException">Indicate if a throw an exception must be done in case of error.</param>
        /// <returns>Robotic Command reference.</returns>
        [AuthorizedStatus(ModuleStatus.READY)]
        public IRoboticCmd GrabAndMoveChipToTile(RoboticLocation From, RoboticLocation To, float zOffsetStart, float zOffsetEnd, CallingMode Mode, bool throwException = false)
        {
            Trace.TraceInformation($"{nameof(GrabAndMoveChipToTile)} from: {From} with zOffset: {zOffsetStart}mm, to: {To} with zOffset: {zOffsetEnd}mm");

            // Locations are reloaded on every call, so recent parameter changes take effect
            // without calling LoadParameters.
            LoadRobotParameters();

            int startTimeStamp = Environment.TickCount;

            // Launch command
            IRoboticCmd command = CommandManager.RunCmd(() =>
            {
                // If a chip is already held, the pickup and the saving of a return location are
                // skipped, and the held chip is just moved.
                if (!GetInstrumentStateChipInPinch(out _))
                {
                    // Save instrument state chip in pinch in database
                    if (From >= RoboticLocation.WorkingTray_1 && From <= RoboticLocation.WorkingTray_3) // chip in instrument
                    {
                        SaveInstrumentStateChipInPinch(false, From, zOffsetStart);
                    }
                    else
                    {
                        SaveInstrumentStateChipInPinch(false, null, 0);

                        Trace.TraceError($"{nameof(Robot)}.{nameof(GrabAndMoveChipToTile)}. " +
                            $"Error in move chip to scan from {From}. Can not save the working area return location.");
                        throw new ManagedException(ErrorCodes.MoveChipToScanCanNotSaveReturnLocation, $"Error in move chip to scan command. Can not save the working area return location");
                    }

                    // Pick up scanning chip
                    IRoboticCmd cmd = PickUpChip(From, MovementSet.ScanChip, zOffsetStart, CallingMode.Blocking, throwException);
                    if (cmd.IsTerminatedWithError)
                    {
                        throw cmd.Exception;
                    }
                }

                // Move scanning chip to destination tile
                IRoboticCmd cmdMoveGrabbedChip = MoveGrabbedChip(To, MovementSet.ScanChip, zOffsetEnd, CallingMode.Blocking, throwException);
                if (cmdMoveGrabbedChip.IsTerminatedWithError)
                {
                    throw cmdMoveGrabbedChip.Exception;
                }
            });

            if (Mode == CallingMode.Nonblocking) return command;

            command = WaitEndCmd(command, -1, throwException);

            if (EnvironmentManager.DebugModeUsed())
            {
                Trace.TraceInformation("ETA.Robotic.GrabAndMoveChipToTile",
                   "RealDuration(s)=" + ((Environment.TickCount - startTimeStamp) / 1000f).ToString("0.000", System.Globalization.CultureInfo.InvariantCulture),
                   string.Empty,
                   $"From: {From} To: {To}");
            }

            return command;
        }
        #endregion GrabAndMoveChipToTile

        #region MoveDropHeldChip
        /// <summary>
        /// Move the held chip to a specific chip tile position with a specific micro planetary movement set and drop it.
        /// </summary>
        /// <param name="To">Destination</param>
        /// <param name="movementSet">Movement configuration</param>
        /// <param name="zOffsetDropHeld">Z offset at the end of the move (in mm)</param>
        /// <param name="Mode">How to call the command</param>
        /// <param name="throwException">Indicate if a throw an exception must be done in case of error</param>
        /// <returns>Robotic Command reference</returns>
        [AuthorizedStatus(ModuleStatus.READY)]
        public IRoboticCmd MoveDropHeldChip(RoboticLocation To, MovementSet movementSet, float zOffsetDropHeld, CallingMode Mode, bool throwException = false)
        {
            Trace.TraceInformation($"{nameof(MoveDropHeldChip)} to: {To}, movementSet: {movementSet} with zOffset: {zOffsetDropHeld}mm");

            int startTimeStamp = Environment.TickCount;

            // Launch command
            IRoboticCmd command;

            // This precondition is checked when the command is submitted, not when it runs, so it
            // throws even in NoWait mode.
            if (!GetInstrumentStateChipInPinch(out RoboticLocation? locationToReturnIfError))
            {
                throw new InvalidOperationException("Trying to lay down a chip without holding a chip!");
            }

            command = CommandManager.RunCmd(() =>
            {
                // drop move
                try
                {
                    SetAllAxisMPS(movementSet);
                    MoveToFlyingPosition(CallingMode.Blocking, true);
                    MoveXY(To, null);
                    // The drop height is the location's Z plus the offset, so a positive offset
                    // stops above the stored position.
                    AxisDrivers.Z.AbsoluteMoveMm(_locations[To].Z + zOffsetDropHeld, CallingMode.Blocking, true);
                    Pinch.MovePinch(PinchRequest.Open, CallingMode.Blocking, true);
                }
                catch (ManagedException managedException)
                {
                    // Failures before release are tagged ChipInPinch, and failures after release
                    // are tagged ChipReleased, so a handler knows whether the chip is still held.
                    managedException.ContextReference = ContextReference.ChipInPinch;
                    throw;
                }

                // flying move
                try
                {
                    // The held state is cleared right after the pinch opens. This also clears the
                    // saved return location and offset, so a restart will not try to return the
                    // chip again.
                    SaveInstrumentStateChipInPinch(false, null, null);

                    SetAllAxisMPS(movementSet);
                    MoveToFlyingPosition(CallingMode.Blocking, true);
                    ExitIfInConflictArea();
                    Pinch.MovePinch(PinchRequest.Close, CallingMode.Blocking, true);
                }
                catch (ManagedException managedException)
                {
                    managedException.ContextReference = ContextReference.AfterDropChip;
                    throw;
                }
            });

            if (Mode == CallingMode.Nonblocking) return command;

            command = WaitEndCmd(command, -1, throwException);

            if (EnvironmentManager.DebugModeUsed())
            {
                Trace.TraceInformation("ETA.Robotic.MoveDropHeldChip",
                    "RealDuration(s)=" + ((Environment.TickCount - startTimeStamp) / 1000f).ToString("0.000", System.Globalization.CultureInfo.InvariantCulture),
                    string.Empty,
                    $"MovementSet: {movementSet}");
            }

            return command;
        }
        #endregion MoveDropHeldChip

        #region MoveGrabbedChip
        /// <summary>
        /// Move grabbed Chip to ruby tiles to specific chip tile position with a specific micro planetary movement set.
        /// </summary>
        /// <param name="To">Destination</param>
        /// <param name="movementSet">Movement configuration</param>
        /// <param name="zOffsetEnd">Z offset at the end of the move (in mm)</param>
        /// <param name="Mode">How to call the command</param>
        /// <param name="throwException">Indicate if a throw an exception must be done in case of error</param>
        /// <returns>Robotic Command reference</returns>
        [AuthorizedStatus(ModuleStatus.READY)]
        public IRoboticCmd MoveGrabbedChip(RoboticLocation To, MovementSet movementSet, float zOffsetEnd, CallingMode Mode, bool throwException = false)
        {
            Trace.TraceInformation($"{nameof(MoveGrabbedChip)} to: {To}, {nameof(movementSet)}: {movementSet}, offset: {zOffsetEnd}");

            int startTimeStamp = Environment.TickCount;

            // Launch command
            IRoboticCmd command;

            // Only the stored chip flag is checked. The Z move then goes to the target Z plus
            // zOffsetEnd and keeps the chip held.
            if (!GetInstrumentStateChipInPinch(out _))
            {
                throw new InvalidOperationException("Trying to move a chip without holding a chip!");
            }

            command = CommandManager.RunCmd(() =>
            {
                // move 

                try
                {
                    SetAllAxisMPS(movementSet);
                    MoveXY(To, null);
                    AxisDrivers.Z.AbsoluteMoveMm(_locations[To].Z + zOffsetEnd, CallingMode.Blocking, true);
                }
                catch (ManagedException managedException)
                {
                    managedException.ContextReference = ContextReference.ChipInPinch;
                    throw;
                }
            });

            if (Mode == CallingMode.Nonblocking) return command;

            command = WaitEndCmd(command, -1, throwException);

            if (EnvironmentManager.DebugModeUsed())
            {
                Trace.TraceInformation("ETA.Robotic.MoveGrabbedChip",
                    "RealDuration(s)=" + ((Environment.TickCount - startTimeStamp) / 1000f).ToString("0.000", System.Globalization.CultureInfo.InvariantCulture),
                    string.Empty,
                    $"MovementSet: {movementSet}");
            }

            return command;
        }
        #endregion MoveGrabbedChip

        #region PickUpChip
        /// <summary>
        /// Pick up Chip From Loading position to ruby tiles to specific chip tile position with a specific micro planetary movement set.
        /// </summary>
        /// <param name="From">Origin</param>
        /// <param name="movementSet">Movement configuration</param>
        /// <param name="zOffsetStart">Z offset at the start of the move (in mm)</param>
        /// <param name="Mode">How to call the command</param>
        /// <param name="throwException">Indicate if a throw an exception must be done in case of error</param>
        /// <returns>Robotic Command reference</returns>
        [AuthorizedStatus(ModuleStatus.READY)]
        public IRoboticCmd PickUpChip(RoboticLocation From, MovementSet movementSet, float zOffsetStart, CallingMode Mode, bool throwException = false)
        {
            Trace.TraceInformation($"{nameof(PickUpChip)} from: {From}, {nameof(movementSet)}: {movementSet}");

            int startTimeStamp = Environment.TickCount;

            // Launch command
            IRoboticCmd command;

            // Refuses to start when the stored state already says a chip is held.
            if (GetInstrumentStateChipInPinch(out _))
            {
                throw new InvalidOperationException("Trying to grab a chip while holding a chip!");
            }

            command = CommandManager.RunCmd(() =>
            {
                // pickup move
                try
                {
                    SetAllAxisMPS(MovementSet.NoChip);
                    MoveToFlyingPosition(CallingMode.Blocking, true);
                    // The pinch opens while X and Y travel, so the open adds no time of its own.
                    MoveXY(From, () => Pinch.MovePinch(PinchRequest.Open, CallingMode.Blocking, true));
                    AxisDrivers.Z.AbsoluteMoveMm(_locations[From].Z + zOffsetStart, CallingMode.Blocking, true);
                    Pinch.MovePinch(PinchRequest.Close, CallingMode.Blocking, true);
                }
                catch (ManagedException managedException)
                {
                    managedException.ContextReference = ContextReference.BeforeGrabChip;
                    throw;
                }

                // flying move
                try
                {
                    // The flag is set only after the pinch has closed. The return location saved
                    // earlier by the caller, with the flag false, is kept.
                    SaveInstrumentStateChipInPinch(true, null);

                    SetAllAxisMPS(movementSet);
                    MoveToFlyingPosition(CallingMode.Blocking, true);
                    ExitIfInConflictArea();
                }
                catch (ManagedException managedException)
                {
                    managedException.ContextReference = ContextReference.ChipInPinch;
                    throw;
                }
            });

            if (Mode == CallingMode.Nonblocking) return command;

            command = WaitEndCmd(command, -1, throwException);

            if (EnvironmentManager.DebugModeUsed())
            {
                Trace.TraceInformation("ETA.Robotic.PickUpChip",
                    "RealDuration(s)=" + ((Environment.TickCount - startTimeStamp) / 1000f).ToString("0.000", System.Globalization.CultureInfo.InvariantCulture),
                    string.Empty,
                    $"MovementSet: {movementSet}");
            }

            return command;
        }
        #endregion PickUpChip

        #region GoToLocation
        /// <summary>
        /// Go to Location
        /// </summary>
        /// <param name="To">Location id <see cref="RoboticLocation"/></param>
        /// <param name="approach">Approach mode (only valid for lids positions)</param>
        /// <param name="Mode">How to call the command</param>
        /// <param name="throwException">Indicate if a throw an exception must be done in case of error</param>
        /// <returns>Robotic Command reference</returns>
        [AuthorizedStatus(ModuleStatus.READY)]
        public IRoboticCmd GoToLocation(RoboticLocation To, bool approach, CallingMode Mode, bool throwException = false)
        {
            // Lids use
            RoboticLocation[] lidLocations = new RoboticLocation[4] { 
                RoboticLocation.TC1_LidClosed, 
                RoboticLocation.TC2_LidClosed, 
                RoboticLocation.TC1_LidOpen, 
                RoboticLocation.TC2_LidOpen};

            RoboticLocation[] lidApproachLocations = new RoboticLocation[4] {
                RoboticLocation.TC1_LidClosedApproach,
                RoboticLocation.TC2_LidClosedApproach,
                RoboticLocation.TC1_LidOpenApproach,
                RoboticLocation.TC2_LidOpenApproach };

            Trace.TraceInformation($"{nameof(GoToLocation)} to: {To}");

            // Launch command
            IRoboticCmd command = CommandManager.RunCmd(() =>
            {
                SetAllAxisMPS(MovementSet.NoChip);

                MoveToFlyingPosition(CallingMode.Blocking, true);

                // Use of identification for lid locations
                int lidIndex;
                RoboticLocation toLoc;
                // A lid location is replaced by its approach entry, which keeps the lid's X and
                // uses the conflict Y start and flying Z.
                if (((lidIndex = Array.IndexOf(lidLocations, To)) >= 0))
                {
                    // We have Lid position, let's take approach coordinates
                    toLoc = lidApproachLocations[lidIndex];
                }
                else
                {
                    // Use normal location
                    toLoc = To;
                }

                MoveXY(toLoc, null);

                // For thermoLids move the Z axis only if approach is not requested
                if (!approach || lidIndex >= 0)
                {
                    // Move Z to destination (!approach means its Z-axis movement following thermo lid axis move after closing)
                    IRoboticCmd cmd = AxisDrivers.Z.AbsoluteMoveMm(_locations[toLoc].Z, CallingMode.Blocking);
                    if (cmd.IsTerminatedWithError) throw cmd.Exception;

                    // When approach is false on a lid target, the head then moves Y to the lid and
                    // lowers to the lid's Z.
                    if (!approach && lidIndex >= 0) // This part is integrated to GoToLocation because of the thermocycler lids sensor failures. This integration will allow the system to check the Y position of the lid.
                    {
                        cmd = AxisDrivers.Y.AbsoluteMoveMm(_locations[lidLocations[lidIndex]].Y, CallingMode.Blocking);
                        if (cmd.IsTerminatedWithError) throw cmd.Exception;
                        cmd = AxisDrivers.Z.AbsoluteMoveMm(_locations[lidLocations[lidIndex]].Z, CallingMode.Blocking);
                        if (cmd.IsTerminatedWithError) throw cmd.Exception;
                    }
                }
            }
            );

            if (Mode == CallingMode.Nonblocking) return command;

            return WaitEndCmd(command, -1, throwException);
        }
        #endregion GoToLocation

        #region MoveLid
        /// <summary>
        /// Move lid
        /// </summary>
        /// <param name="thermo">Thermocycler ID <see cref="ThermoID"/></param>
        /// <param name="request">Lid request <see cref="LidRequest"/></param>
        /// <param name="Mode">How to call the command</param>
        /// <param name="throwException">Indicate if a throw an exception must be done in case of error</param>
        /// <returns>Robotic Command reference</returns>
        [AuthorizedStatus(ModuleStatus.READY)]
        public IRoboticCmd MoveLid(ThermoID thermo, LidRequest request, CallingMode Mode, bool throwException = false)
        {
            // Launch command
            IRoboticCmd command = CommandManager.RunCmd(() =>
            {
                // Only open and close do anything. Any other request value finishes without
                // moving.
                try
                {
                    if (request == LidRequest.Open)
                    {
                        OpenThermocyclerLid(thermo);
                    }
                    else if (request == LidRequest.Close)
                    {
                        CloseThermocyclerLid(thermo);
                    }
                }
                catch (ManagedException roboticManagedException)
                {
                    // The error code is kept and the message is replaced. Exceptions other than
                    // ManagedException pass through unchanged.
                    throw new ManagedException(roboticManagedException.Code, $"Failure of the Thermocycler {thermo} lid");
                }
            }
            );

            if (Mode == CallingMode.Nonblocking) return command;

            return WaitEndCmd(command, -1, throwException);
        }
        #endregion MoveLid

        #region MoveToLidApproachPosition
        /// <summary>
        /// Move lid to approach position location
        /// </summary>
        /// <param name="thermo"> <see cref="ThermoID"/></param>
        /// <param name="request">Lid request <see cref="LidRequest"/></param>
        /// <param name="Mode">How to call the command</param>
        /// <param name="throwException">Indicate if a throw an exception must be done in case of error</param>
        /// <returns>Robotic Command reference</returns>       
        [AuthorizedStatus(ModuleStatus.READY)]
        public IRoboticCmd MoveToLidApproachPosition(ThermoID thermo, LidRequest request, CallingMode Mode, bool throwException = false)
        {
            RoboticLocation location;

            if (thermo == ThermoID.TC1)
            {
                location = request == LidRequest.Open ? RoboticLocation.TC1_LidClosedApproach : RoboticLocation.TC1_LidOpenApproach;
            }
            else if (thermo == ThermoID.TC2)
            {
                location = request == LidRequest.Open ? RoboticLocation.TC2_LidClosedApproach : RoboticLocation.TC2_LidOpenApproach;
            }
            else
            {
                throw new InvalidOperationException($"{nameof(MoveThermocyclerLid)} - Invalid ThermoCycler ID {thermo}");
            }

            // Approach locations are not lid locations, so GoToLocation ends at the approach X,
            // the conflict Y start and the approach Z.
            IRoboticCmd command = GoToLocation(location, false, Mode, throwException); 
            if (Mode == CallingMode.Nonblocking) return command;

            return WaitEndCmd(command, -1, throwException);
        }
        #endregion MoveLid

        public LidStatus GetLidState(ThermoID thermo)
        {
            // The sensors are read first so that the cached lid values are current. An
            // unrecognised thermocycler id returns Unknown, which CheckAndCloseOpenedLid treats as
            // not closed.
            _inputOutputSensors.ReadLidSensors();
            LidStatus state;
            switch (thermo)
            {
                case ThermoID.TC1:
                    state = ClosedLid1Sensor;
                    break;
                case ThermoID.TC2:
                    state = ClosedLid2Sensor;
                    break;
                default:
                    state = LidStatus.NotClosed;
                    break;
            }
            return state;
        }

        #endregion Commands

        #region Private functions
        /// <summary>
        /// Sets the all axis mps.
        /// </summary>
        /// <param name="moveSet">Movement set.</param>
        public void SetAllAxisMPS(MovementSet moveSet)
        {
            AxisDrivers.X.SetAccDecSpeedMPS(moveSet);
            AxisDrivers.Y.SetAccDecSpeedMPS(moveSet);
            AxisDrivers.Z.SetAccDecSpeedMPS(moveSet);
        }

        /// <summary>
        /// Gets the robotic location position.
        /// </summary>
        /// <param name="location">Location.</param>
        /// <returns>The robotic location position.</returns>
        public (float X, float Y, float Z) GetRoboticLocationPosition(RoboticLocation location)
        {
            // The locations are reloaded first. If the parameter lookup fails, the error is only
            // traced and the positions of a new default Parameter are returned.
            LoadRobotParameters();
            Parameter parameter = new Parameter();

            try
            {
                parameter = (Parameter)ParametersManager.GetParameter($"Robotic.Locations.{location}");
            }
            catch (Exception e)
            {
                Trace.TraceError("GetRoboticLocationPosition error: " + e.Message);
            }

            return parameter.GetValue().GetPositions();
        }

        /// <summary>
        /// Get current X, Y and Z positions
        /// </summary>
        /// <returns>Tuple of current positions</returns>
        public (float X, float Y, float Z) GetCurrentPositionMm() => (AxisDrivers.X.GetPositionMm(), AxisDrivers.Y.GetPositionMm(), AxisDrivers.Z.GetPositionMm());
        #endregion

        /// <summary>
        /// Not supported outside of the simulation setting.
        /// </summary>
        public bool RobotModule_Simulation()
        {
            throw new NotImplementedException("RobotModule_Simulation : function should only be used for simulation setting");
        }
        #endregion Methods



    }
}
