using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using CommonData.Data;
using CommunicationInterfaces;
using DalFacade.Library.Interfaces;
using GalvoTro.Communication.Grpc.Server;
using CommunicationPocos;
using DalFacade.Library.Interfaces.SupervisionPoco;
using GalvoTro.Injection.BootStrappers;
using Robotic.Loading;
using Robotic.Optical;
using Simulation.Base.Helper;
using Simulation.Base.Interfaces;
using Simulation.Base.SimulationSharedObjects;
using Supervision.Management.Managers;


namespace Simulation.Communication
{
	/// <summary>
	///		Implement the simulation communication interface
	/// </summary>
	public class ServerSimulationCommunication : ServerModuleBase, ISimulationCommunication
	{
		#region fields

		private readonly ISimulationAccessor _simulationAccessor;
		private readonly ISimulationErrorInjector _simulationErrorInjector;
		private readonly IDalSupervisionFacade _dalSupervisionFacade;
		private readonly IDalRoboticFacade _dalRoboticFacade;
		private readonly ILocationManager _locationManager;
		private readonly IInsertionArea _insertionArea;
		private readonly ILoading _loading;
		private readonly ICameraBoardDriver _cameraBoardDriver;
		private readonly ISimulationResetEvent _simulationResetEvent;
		private readonly ISimulationNctInsertRetrieveUserActions _simulationNctInsertRetrieveUserActions;
		private readonly ISimulationLoaderUserActions _simulationLoaderUserActions;
		private readonly ISimulationSensorsUserActions _simulationSensorsrUserActions;		
		private readonly ISimulationBoardDriverUserAction _simulationBoardDriverUserAction;
		#endregion

		#region events

		public event Action<CommonDataEnumTypes.LoaderLocation>? NotifyUserToMoveNctFromLoaderToWt;
		public event Action<CommonDataEnumTypes.LoaderLocation>? NotifyUserToMoveNctFromWtToLoader;
		public event Action<string>? NotifyUserMoveLid;
		public event Action? NotifyUserToRetrieveNct;
		public event Action? NotifyUserBarcodeRequest;
		public event Action<SimulationSensorsPoco>? NotifyUserSensorsChanged;

		#endregion 

		#region ctor & dtor

		public ServerSimulationCommunication(
			IServerProxy serverProxy,
			ISimulationAccessor simulationAccessor,
			IDalSupervisionFacade dalSupervisionFacade,
			IDalRoboticFacade dalRoboticFacade,
			ILocationManager locationManager,
			IInsertionArea insertionArea,
			ILoading loading,
			ICameraBoardDriver cameraBoardDriver,
			ISimulationResetEvent simulationResetEvent,
			ISimulationLoaderUserActions simulationLoaderUserActions,
			ISimulationNctInsertRetrieveUserActions simulationNctInsertRetrieveUserActions,
			ISimulationBoardDriverUserAction simulationBoardDriverUserAction,
			ISimulationSensorsUserActions simulationSensorsrUserActions,
			ISimulationErrorInjector simulationErrorInjector)
			: base(serverProxy)
		{
			_simulationAccessor = simulationAccessor;
			_simulationErrorInjector = simulationErrorInjector;
			_dalSupervisionFacade = dalSupervisionFacade;
			_dalRoboticFacade = dalRoboticFacade;
			_locationManager = locationManager;
			_insertionArea=insertionArea;
			_loading = loading;
			_cameraBoardDriver = cameraBoardDriver;
			_simulationResetEvent = simulationResetEvent;
			_simulationSensorsrUserActions = simulationSensorsrUserActions;
			_simulationNctInsertRetrieveUserActions = simulationNctInsertRetrieveUserActions;
			_simulationLoaderUserActions = simulationLoaderUserActions;
			_simulationBoardDriverUserAction = simulationBoardDriverUserAction;
			// Simulator events that need a user action are re-raised through the public Notify*
			// events. Nothing reaches the interface unless these handlers are attached.
			_simulationLoaderUserActions.SimulationNCTFromLoaderToWT += SimulationLoaderUserActions_SimulationNCTFromLoaderToWT;
			_simulationLoaderUserActions.SimulationNCTFromWtToLoader += SimulationLoaderUserActions_SimulationNCTFromWtToLoader;
			_simulationLoaderUserActions.SimulationNctToRetrieveByUser += SimulationLoaderUserActions_SimulationNctToRetrieveByUser;
			_simulationResetEvent.SimulationMoveLid += SimulationResetEvent_SimulationMoveLid;
			_simulationNctInsertRetrieveUserActions.SimuRequestBarcode += BarcodeRequest;
			_simulationSensorsrUserActions.SensorsModified += OnSensorsModified;
		}

		/// <summary>
		/// Detaches the same handlers attached in the constructor.
		/// </summary>
		~ServerSimulationCommunication()
		{
			_simulationLoaderUserActions.SimulationNCTFromLoaderToWT -= SimulationLoaderUserActions_SimulationNCTFromLoaderToWT;
			_simulationLoaderUserActions.SimulationNCTFromWtToLoader -= SimulationLoaderUserActions_SimulationNCTFromWtToLoader;
			_simulationResetEvent.SimulationMoveLid -= SimulationResetEvent_SimulationMoveLid;
			_simulationLoaderUserActions.SimulationNctToRetrieveByUser -= SimulationLoaderUserActions_SimulationNctToRetrieveByUser;
			_simulationNctInsertRetrieveUserActions.SimuRequestBarcode -= BarcodeRequest;
			_simulationSensorsrUserActions.SensorsModified -= OnSensorsModified;
		}

		private void OnSensorsModified(
			bool insertAreaInternalSensor,
			bool insertAreaFlapSensor,
			bool insertAreaExternalSensor,
			CommonDataEnumTypes.LidStatus closedLid1Sensor,
			CommonDataEnumTypes.LidStatus closedLid2Sensor,
			CommonDataEnumTypes.LidLockStatus lockedLid1Sensor,
			CommonDataEnumTypes.LidLockStatus lockedLid2Sensor,
			CommonDataEnumTypes.LidUnlockStatus unlockedLid1Sensor,
			CommonDataEnumTypes.LidUnlockStatus unlockedLid2Sensor,
			CommonDataEnumTypes.DoorStatus unlockedDoorSensor)
		{
			// Packs the ten separate sensor values into one object so the interface gets a single
			// argument.
			var sensors = new SimulationSensorsPoco
			{
				InsertAreaInternalSensor = insertAreaInternalSensor,
				InsertAreaFlapSensor = insertAreaFlapSensor,
				InsertAreaExternalSensor = insertAreaExternalSensor,
				ClosedLid1Sensor = closedLid1Sensor,
				ClosedLid2Sensor = closedLid2Sensor,
				LockedLid1Sensor = lockedLid1Sensor,
				LockedLid2Sensor = lockedLid2Sensor,
				UnlockedLid1Sensor = unlockedLid1Sensor,
				UnlockedLid2Sensor = unlockedLid2Sensor,
				UnlockedDoorSensor = unlockedDoorSensor
			};
			// Has no effect when nobody has subscribed.
			NotifyUserSensorsChanged?.Invoke(sensors);
		}

		#endregion

		#region public methods

		/// <summary>
		///		Reload the simulation file
		///	</summary>
		public SimulationCommunicationPoco? ReloadSimulation()
		{
			// Returns null on failure instead of throwing, so callers must handle a null result.
			try
			{
				return _simulationAccessor.GetAllLoadedSimulation();
			}
			catch (Exception ex)
			{
				Trace.TraceError($"Error while reloading simulation file: {ex}", ex);
				return null;
			}
		}

		/// <summary>
		///		Continue moving lid when in manual mode.
		/// </summary>
		public void MoveLidNextStep()
		{
			// Signals the event that the simulated lid step waits on, letting it go on past the
			// manual confirmation.
			_simulationResetEvent.LidLockManualResetEvent.Set();
		}

		/// <summary>
		///		Check is some lid actions are waiting for user confirmation.
		/// </summary>
		/// <returns></returns>
		public bool GetCurrentWaitingUserActionForMoveLid()
		{
			// WaitOne(0) only tests the event without blocking. An unsignalled event means a lid
			// step is still waiting for MoveLidNextStep, so the result is inverted to mean
			// "waiting".
			return !_simulationResetEvent.LidLockManualResetEvent.WaitOne(0);
		}

		private void SimulationResetEvent_SimulationMoveLid(string LidController)
		{
			NotifyUserMoveLid?.Invoke(LidController);
		}

		/// <summary>
		///		Update/refresh the simulation with the ones from the Gui.
		/// </summary>
		public void UpdateSimulation(SimulationUpdatePoco updateSimulation)
		{
			// Failures are only traced. The caller gets no sign that the configuration was not
			// applied.
			try
			{
				_simulationAccessor.UpdateConfiguration(
						updateSimulation.DecoratorName,
						updateSimulation.MethodName,
						updateSimulation.IsSimuEnabled,
						SimulationReferenceConverter.Convert(updateSimulation.CurrentAlternative));
			}
			catch (Exception ex)
			{
				Trace.TraceError($"Error while updating simulation: {updateSimulation.MethodName}. ERROR: {ex}", ex);
			}
		}

		/// <summary>
		///		Cleaning methods before beginning of new test case  
		/// </summary>
		public void CleanupInstrumentData()
		{
			// Clear database content (NCTs, chips...)
			_dalSupervisionFacade.ClearDatabase();

			// Reset all location "allocation"
			_locationManager.CleanUpBooking();

			// Set sensors to original status
			_simulationSensorsrUserActions.SetInsertAreaSensors(false, true, false);

			// Reset the current insert area status
			_loading.CleanupCurrentInsertAreaStatus();

			// Reset the chip in pinch state for next test case
			_dalRoboticFacade.SetChipInPinch(false);
			// Clears the return location together with the pinch flag, so no stale location is
			// left for the next test case.
			_dalRoboticFacade.SetChipInPinchReturnLocation(null);
		}

		/// <summary>
		///		Simulate NCT insert.
		/// </summary>
		public void InsertNCT()
		{
			_simulationNctInsertRetrieveUserActions.SimuNCTInserted();
		}

		/// <summary>
		///		Simulate barcode file input  
		/// </summary>
		public void SendBarcodes(NCTPoco nct)
		{
			// Only the chip list of the NCT is used. Its ID is ignored.
			_simulationNctInsertRetrieveUserActions.SendBarcodes(nct.ChipsList);
		}

		/// <summary>
		///		Simulate a OCD event.
		/// </summary>
		public void SendRaiseOCDEvent(CommonDataEnumTypes.RoboticAxisID axis)
		{
			_simulationBoardDriverUserAction.RaiseOCDEvent(axis);
		}

		/// <summary>
		///		Simulate NCT retrieve.
		/// </summary>
		public void RetrieveNctByUser()
		{
			_simulationNctInsertRetrieveUserActions.SimuNCTRetrievedByUser();
		}

		/// <summary>
		///		Simulate NCT push-back.
		/// </summary>
		public void PushBackNctByUser()
		{
			_simulationNctInsertRetrieveUserActions.SimuNCTPushBackByUser();
		}

		/// <summary>
		///		Raise an event which will send a notification to the user.
		/// </summary>
		public void BarcodeRequest()
		{
			// Public so it can also be attached to the simulator's barcode request event in the
			// constructor.
			NotifyUserBarcodeRequest?.Invoke();
		}

		/// <summary>
		///		Inject an error code in a simulation tool.
		/// </summary>
		public void InjectErrorCode(uint errorCode)
		{
			// The cast from uint to the enum does not check the range, so a number with no named
			// error code is passed through unchanged.
			_simulationErrorInjector.InjectErrorCode((CommonException.Data.ErrorCodes) errorCode);
		}

		/// <summary>
		///		Get a complete list of all robotic faults to inject.
		/// </summary>
		public RoboticFaultsPoco GetRoboticFaultList()
		{
			var errorCodes= _simulationErrorInjector.GetRoboticFaultList();
			// Wraps the list in the transport object expected by the communication interface.
			return  new RoboticFaultsPoco()
			{
				RoboticFaults = errorCodes
			};
		}

		/// <summary>
		///		Check if there is a NCT in retrieve position with flap inside or if there is a NCT
		///		in retrieve position with flap outside, return true if either case is ok, returns false if neither.
		/// </summary>
		public bool IsThereNctInRetrievePosition()
		{
			try
			{
				// The flap-outside check runs first, and the flap-inside check only runs if the
				// first is false. Any exception from either check is reported as "no NCT" rather
				// than sent back to the caller.
				return _insertionArea.IsNctInRetrievePositionWithFlapOutside() || _insertionArea.IsNctInRetrievePositionWithFlapInside();
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		///		Continue process when in manual mode.
		/// </summary>
		public void LoaderNextStep()
		{
			// Signals the event that the simulated loader step waits on, releasing it.
			_simulationLoaderUserActions.LoaderResetEvent.Set();
		}

		/// <summary>
		///		Notify the user to move the NCT from loader to wt
		/// </summary>
		private void SimulationLoaderUserActions_SimulationNCTFromLoaderToWT(CommonDataEnumTypes.LoaderLocation stage)
		{
			NotifyUserToMoveNctFromLoaderToWt?.Invoke(stage);
		}

		/// <summary>
		///		Notify the user to move the NCT from wt to loader
		/// </summary>
		private void SimulationLoaderUserActions_SimulationNCTFromWtToLoader(CommonDataEnumTypes.LoaderLocation stage)
		{
			NotifyUserToMoveNctFromWtToLoader?.Invoke(stage);
		}

		/// <summary>
		///		Simulate NCT to retrieve
		/// </summary>
		private void SimulationLoaderUserActions_SimulationNctToRetrieveByUser()
		{
			NotifyUserToRetrieveNct?.Invoke();
		}

		/// <summary>
		///		Check if there is currently a user action of the loader  
		/// </summary>
		public bool GetCurrentWaitingUserActionForLoader()
		{
			// Same non-blocking probe as for the lid. True means the loader step has not yet been
			// released by LoaderNextStep.
			return !_simulationLoaderUserActions.LoaderResetEvent.WaitOne(0);
		}

		/// <summary>
		///		Returns the list of all chips barcodes inside a specified NCT location. 
		/// </summary>
		public NCTPoco GetBarCodesOnLocation(CommonDataEnumTypes.LoaderLocation nctLocation)
		{
			// There is one slot per chip position, so index 0, 1 and 2 always exist. A position
			// with no matching chip keeps "" rather than being removed, so the interface can tell
			// positions apart by index.
			var chipsFound = new NCTPoco
			{
				ChipsList = new() { "", "", "" }
			};
			
			foreach (var nct in _locationManager.GetNctLoaded())
			{
				if (nct.LoaderLocationId == nctLocation)
				{
					// If more than one loaded NCT has this location, each overwrites the ID and
					// any slot it fills, so the last one enumerated wins.
					chipsFound.NCT_ID = nct.Id.ToString();

					// At the insert location, slots follow the chip's current drawer bay.
					// Elsewhere they follow the loader position the chip came from.
					if (nctLocation == CommonDataEnumTypes.LoaderLocation.InsertPosition)
					{
						foreach (var chips in _locationManager.GetChipsByNct(nct.Id))
						{
							// Chips with no current location are skipped.
							if (chips.CurrentLocation is {} currentLocation)
							{
								switch (currentLocation)
								{
									case CommonDataEnumTypes.RoboticLocation.NCT_1:
										chipsFound.ChipsList![0] = chips.BarCode;
										break;
									case CommonDataEnumTypes.RoboticLocation.NCT_2:
										chipsFound.ChipsList![1] = chips.BarCode;
										break;
									case CommonDataEnumTypes.RoboticLocation.NCT_3:
										chipsFound.ChipsList![2] = chips.BarCode;
										break;
								}
							}
						}
					}
					else
					{
						foreach (IChipDal chips in _locationManager.GetChipsByNct(nct.Id))
						{
							// Only chips currently on the loader are reported. A chip without a
							// current or original location is skipped and leaves its slot empty.
							if (chips.CurrentLocation == CommonDataEnumTypes.RoboticLocation.Loader &&
							    chips.CurrentLocation != null)
							{
								if (chips.OriginalLocation != null)
								{
									switch (chips.OriginalLocation)
									{
										case CommonDataEnumTypes.RoboticLocation.NCT_1:
											chipsFound.ChipsList![0] = chips.BarCode;
											break;
										case CommonDataEnumTypes.RoboticLocation.NCT_2:
											chipsFound.ChipsList![1] = chips.BarCode;
											break;
										case CommonDataEnumTypes.RoboticLocation.NCT_3:
											chipsFound.ChipsList![2] = chips.BarCode;
											break;
									}
								}
							}
						}
					}
				}
			}
			return chipsFound;
		}

		/// <summary>
		///		Manually refresh all the sensors on the GUI  
		/// </summary>
		public void RefreshSensorsGui()
		{
			_simulationSensorsrUserActions.NotifySensorsModified();
		}

		/// <summary>
		///		Set the insert area sensors in case where the insertion area is empty.
		/// </summary>
		public void SetInsertAreaSensorsInCase5InsertionAreaEmpty()
		{
			_simulationSensorsrUserActions.SetInsertAreaSensorsInCase5InsertionAreaEmpty();
		}

		/// <summary>
		///		Set the insert area sensors in case where an NCT is inserted.
		/// </summary>
		public void SetInsertAreaSensorsInCase4NctInserted()
		{
			_simulationSensorsrUserActions.SetInsertAreaSensorsInCase4NctInserted();
		}

		/// <summary>
		///		Set the insert area sensors in case where an NCT is in retrieve position.
		/// </summary>
		public void SetInsertAreaSensorsInCase2or8NctInRetrievePosition()
		{
			_simulationSensorsrUserActions.SetInsertAreaSensorsInCase2or8NctInRetrievePosition();
		}

		/// <summary>
		///		Set the insert area sensors in case where an NCT is in retrieve position coming from the lift.
		/// </summary>
		public void SetInsertAreaSensorsInCase8NctInRetrievePositionFromLift()
		{
			_simulationSensorsrUserActions.SetInsertAreaSensorsInCase8NctInRetrievePositionFromLift();
		}

		/// <summary>
		///		Set the insert area sensors in case where an NCT is in insertion area coming from the lift.
		/// </summary>
		public void SetInsertAreaSensorsInCase6NctInInsertionAreaFromLift()
		{
			_simulationSensorsrUserActions.SetInsertAreaSensorsInCase6NctInInsertionAreaFromLift();
		}

		/// <summary>
		///		Set the insert area sensors after a push-back from retrieve position.
		/// </summary>
		public void SetInsertAreaSensorsAfterPushBackFromRetrieve()
		{
			_simulationSensorsrUserActions.SetInsertAreaSensorsAfterPushBackFromRetrieve();
		}

		/// <summary>
		///		Manually sets the insert area sensors.
		/// </summary>
		public void SetInsertAreaSensors(bool externalSensor, bool flapSensor, bool internalSensor)
		{
			_simulationSensorsrUserActions.SetInsertAreaSensors(externalSensor, flapSensor, internalSensor);
		}

		/// <summary>
		///		Set lid sensors to closed position
		/// </summary>
		public void SetClosedLidSensors(CommonDataEnumTypes.LidStatus closedLid1Sensor, CommonDataEnumTypes.LidStatus closedLid2Sensor)
		{
			// Lid 1 is set before lid 2. Each setter is a separate call, so the two sensors are
			// not changed together.
			_simulationSensorsrUserActions.SetLid1Sensor(closedLid1Sensor);
			_simulationSensorsrUserActions.SetLid2Sensor(closedLid2Sensor);
		}
		
		/// <summary>
		///		Set lid sensors to locked/unlocked position.
		/// </summary>
		public void SetLockedUnlockedLidSensors(
			CommonDataEnumTypes.LidLockStatus lockTC1,
			CommonDataEnumTypes.LidLockStatus lockTC2,
			CommonDataEnumTypes.LidUnlockStatus unlockTC1,
			CommonDataEnumTypes.LidUnlockStatus unlockTC2)
		{
			// Each lid's lock and unlock sensors are set together, lid 1 first.
			_simulationSensorsrUserActions.SetLidLock1Sensors(lockTC1, unlockTC1);
			_simulationSensorsrUserActions.SetLidLock2Sensors(lockTC2, unlockTC2);
		}

		/// <summary>
		///		Set the locked / unlocked sensor of the door.
		/// </summary>
		public void SetLockedUnlockedDoorSensor(CommonDataEnumTypes.DoorStatus status)
		{
			_simulationSensorsrUserActions.SetLockedUnlockedDoorSensor(status);
		}

		/// <summary>
		///		Set the simulation tools power.
		/// </summary>
		public void SimulationToolsConnection(bool connected)
		{
			_simulationNctInsertRetrieveUserActions.SimulationToolsConnection(connected);
		}
		#endregion
	}
}
