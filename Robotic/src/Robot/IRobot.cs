/*
 * Contract for the robot module, which drives the robot axes and a pinch sub-module to move chips
 * and lids between RoboticLocation positions. Motion methods return an IRoboticCmd that callers
 * can pass to WaitEndCmd. They take a CallingMode and a throwException flag that defaults to
 * false. Position helpers compute tile Z or XY positions and return an int. The chip-in-pinch
 * state is saved by one method and read back by another.
 */
using CommonData.EnumTypes;
using CommonDataEnumTypes;
using CommonException;
using Robotic.BoardCommunication;
using Robotic.RoboticCommand;
using System.ComponentModel;

namespace Robotic.Robot
{
    public interface IRobot:IModuleBase, INotifyPropertyChanged
    {
        RobotAxisDrivers AxisDrivers { get; }
        IBoardDriver RobotBoardDriver { get; set; }

        IPinch Pinch { get; }
        IRoboticCmd WaitEndCmd(IRoboticCmd cmd,int timeout, bool throwException=false);

        /// <summary>
        /// A nullable hook set from outside. ILoading.IsBasketAtWorkingAreaPosition has the
        /// matching shape and can be assigned here, so the robot can ask about the basket without
        /// depending on ILoading.
        /// </summary>
        Func<bool>? LoadingModuleIsBasketAtWorkingAreaPosition { get; set; }
        IRoboticCmd MoveToFlyingPosition(CallingMode Mode, bool throwException = false);
        int ComputeAndSaveChipTilesZPositions(ChipType chip, float zB_Position, float zG_Position);
        int ComputeAndSaveChipTilesXYPositions(Tile_XYPosition tile_xyPos, float value);
        int ComputeRubyZPositions(float zB_Position, float zG_Position);
        int ComputeS4NiOZPositions(float zB_Position, float zG_Position);
        void CheckAndCloseOpenedLid(ThermoID thermo);
        float ComputeRubyTileZPosition(int r, float slope, float b0);
        int GetRubyPositionParameter();
        void SaveCurrentPositionInParameters(RoboticLocation locationToSave,bool saveZPosition = true);
        /// <summary>
        /// When savePosition is null, which is the default, no per-axis choice is passed. Otherwise
        /// each flag selects whether X, Y or Z is saved.
        /// </summary>
        void UpdateLocationParameterValue((float X, float Y, float Z) position, RoboticLocation locationToSave,(bool saveX, bool saveY, bool saveZ)? savePosition = null);
        void SaveInstrumentStateChipInPinch(bool chipInPinch,RoboticLocation? locationToReturnIfError, float? zOffsetPickUp=null);
        /// <summary>
        /// Read-side partner of SaveInstrumentStateChipInPinch: the returned bool and the out
        /// location have the same types as that method's first two arguments.
        /// </summary>
        bool GetInstrumentStateChipInPinch(out RoboticLocation? locationToReturnIfError);
        void GetZOffsetDropHeldChip(out float? zOffset);
        IRoboticCmd MoveChip(RoboticLocation From, RoboticLocation To, MovementSet movementSet ,CallingMode Mode, bool throwException=false);
        IRoboticCmd MoveLid(ThermoID thermo, LidRequest request, CallingMode Mode, bool throwException=false);
        IRoboticCmd MoveToLidApproachPosition(ThermoID thermo, LidRequest request, CallingMode Mode, bool throwException=false);
        LidStatus GetLidState(ThermoID thermo);
     
        IRoboticCmd GrabAndMoveChipToTile(RoboticLocation From, RoboticLocation To, float zOffsetStart, float zOffsetEnd, CallingMode Mode, bool throwException=false);
        
         /// <summary>
         /// Each of these chip moves takes its own Z offset. The drop uses the held-chip offset,
         /// the grabbed move uses the end offset and the pick-up uses the start offset.
         /// </summary>
         IRoboticCmd MoveDropHeldChip(RoboticLocation To, MovementSet movementSet, float zOffsetDropHeld, CallingMode Mode, bool throwException=false);
         IRoboticCmd MoveGrabbedChip(RoboticLocation To, MovementSet movementSet, float zOffsetEnd, CallingMode Mode, bool throwException=false); 
         IRoboticCmd PickUpChip(RoboticLocation From, MovementSet movementSet, float zOffsetStart, CallingMode Mode, bool throwException=false);

        IRoboticCmd GoToLocation(RoboticLocation To, bool approach, CallingMode Mode, bool throwException=false);
        void SetAllAxisMPS(MovementSet moveSet);
        (float X, float Y, float Z) GetRoboticLocationPosition(RoboticLocation location);
        (float X, float Y, float Z) GetCurrentPositionMm();
        (bool XHomeSensor, bool YHomeSensor, bool ZHomeSensor) GetSensorStates();
        /// <summary>
        /// Simulation flag of the robot submodule
        /// </summary>
        /// <returns> true if the submodule is in simulation, false instead </returns>
        bool RobotModule_Simulation();
        void LoadParameters();
    }
}
