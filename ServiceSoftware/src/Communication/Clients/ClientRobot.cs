/*
 * Forwards each robot call to the server through the inherited ServerCall with the method's
 * arguments, casting the returned object to the declared type, and caches nothing between calls.
 * Default parameter values such as zOffset 0, saveZPosition true and throwException false are
 * filled in at the call site and sent like any other argument. Two members build on others:
 * ReadSavedVersion reads Version from a full GetProperties reply, and ReadSavedPinchState converts
 * the raw integer from ReadSavedPinchStateInt into a PinchStatus.
 */
using CommonDataEnumTypes;
using CommunicationInterfaces;
using CommunicationPocos;
using GalvoTro.Communication.Grpc.Client;
using GalvoTro.Communication.Grpc.Shared;
using System;


namespace ServiceSoftware.Communication.Clients
{
	internal class ClientRobot : ClientModuleBase, IRobotCommunication
	{
		public ClientRobot(IClientProxy clientProxy) : base(clientProxy)
		{
		}

		public RobotPoco GetProperties()
			=> (RobotPoco)ServerCall();

		public void Initialize() => ServerCall();

		/// <summary>
		/// The robot contract has no version call; the version is the one GetProperties reports.
		/// </summary>
		public string ReadSavedVersion()
			=> GetProperties().Version;

		public RoboticCmdPoco MovePinchCommand(PinchRequest request, CallingMode mode)
			=>(RoboticCmdPoco) ServerCall(request, mode);

		public RoboticCmdPoco CheckRobotCmdStatus(RoboticCmdPoco roboticCmd)
			=>(RoboticCmdPoco) ServerCall(roboticCmd);

		public void SetPinchState(PinchRequest state)
			=> ServerCall(state);

		public PinchStatus GetPinchState()
			=> (PinchStatus)ServerCall();

		public ChipInPinchPoco GetChipInPinchState()
			=> (ChipInPinchPoco)ServerCall();

		/// <summary>
		/// The int-to-enum cast performs no check, so a number matching no PinchStatus member comes
		/// through as an undefined enum value instead of failing. For example, 42 yields
		/// (PinchStatus)42 if no member has that value.
		/// </summary>
		public PinchStatus ReadSavedPinchState()
			=> (PinchStatus)ReadSavedPinchStateInt();

		/// <summary>
		/// The server exposes the raw pinch state as GetPinchStateInt.
		/// </summary>
		public int ReadSavedPinchStateInt()
			=> (int)ServerCall(methodName: "GetPinchStateInt");

		public RoboticCmdPoco MoveChip(RoboticLocation From, RoboticLocation To, MovementSet movementSet)
			=> (RoboticCmdPoco)ServerCall(From, To, movementSet);


		public RoboticCmdPoco GrabAndMoveChipToTile(RoboticLocation From, RoboticLocation To, float zOffset = 0)
			=> (RoboticCmdPoco)ServerCall(From, To, zOffset);


		public RoboticCmdPoco MoveHeldChip(RoboticLocation To, MovementSet movementSet)
			=> (RoboticCmdPoco)ServerCall(To, movementSet);

		public RoboticCmdPoco MoveGrabbedChipToZOffset(float zOffset, CallingMode Mode)
			=> (RoboticCmdPoco)ServerCall(zOffset, Mode);
		

		public RoboticCmdPoco GoToLocation(RoboticLocation To, bool approach)
			=> (RoboticCmdPoco)ServerCall(To, approach);

		public LocationPositionPoco GetRoboticLocationPosition(RoboticLocation location)
			=> (LocationPositionPoco)ServerCall(location);

		public LocationPositionPoco GetCurrentPosition()
			=> (LocationPositionPoco)ServerCall();

		/// <summary>
		/// The reply is unboxed, so it must be exactly a boxed int.
		/// </summary>
		public int ComputeAndSaveChipTilesZPositions(ChipType chip, float zB_Position, float zG_Position)
			=> (int) ServerCall(chip, zB_Position, zG_Position);

		public int ComputeAndSaveChipTilesXYPositions(Tile_XYPosition tile_xyPos, float value)
			=> (int)ServerCall(tile_xyPos, value);

		public void SaveCurrentPositionInParameters(RoboticLocation locationToSave, bool saveZPosition = true)
			=> ServerCall(locationToSave, saveZPosition);

		/// <summary>
		/// The argument order is position first and location second, the opposite of
		/// SaveCurrentPositionInParameters, where the location leads.
		/// </summary>
		public void OverridePositionParameterValue(LocationPositionPoco position, RoboticLocation locationToSave)
			 => ServerCall(position, locationToSave);

		public RobotPoco GetLidsStatuses()
			=> (RobotPoco)ServerCall();

		/// <summary>
		/// throwException is forwarded as a plain argument, and this wrapper itself catches
		/// nothing.
		/// </summary>
		public RoboticCmdPoco MoveLid(ThermoID thermo, LidRequest request, CallingMode mode, bool throwException= false)
			=>(RoboticCmdPoco) ServerCall(thermo, request, mode, throwException);

		public RobotSensorStatesPoco GetRobotSensors()
			=>(RobotSensorStatesPoco) ServerCall();

		public void PropertyChanged(RobotPoco robotPoco)
		{
			
		}

		public event Action<RobotPoco> OnPropertyChanged;
	}
}
