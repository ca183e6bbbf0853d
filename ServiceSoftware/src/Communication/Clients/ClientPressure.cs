/*
 * Forwards each pressure-module call to the server through the inherited ServerCall, passing the
 * method's arguments and casting the returned object to the declared result type. No state is kept
 * here, so every member is a fresh round trip, and ReadSavedVersion costs a full GetProperties
 * call. The casts unbox or convert references. A reply of another type throws
 * InvalidCastException, and a null reply throws on the non-nullable value casts.
 */
using CommonDataEnumTypes;
using CommunicationInterfaces;
using CommunicationPocos;
using GalvoTro.Communication.Grpc.Client;
using GalvoTro.Communication.Grpc.Shared;
using System;

namespace ServiceSoftware.Communication.Clients
{
	internal class ClientPressure : ClientModuleBase, IPressureCommunication
	{
		public ClientPressure(IClientProxy clientProxy) : base(clientProxy)
		{
		}

		public PressurePoco GetProperties()
			=> (PressurePoco)ServerCall();

		public void Initialize() => ServerCall();

		/// <summary>
		/// The pressure contract has no version call; the version is the one GetProperties reports.
		/// </summary>
		public string ReadSavedVersion()
			=> GetProperties().Version;

		public void SetRegulationTank(bool activation, ushort pressure)
			=> ServerCall(activation, pressure);

		public bool GetRegulationTankState()
			=> (bool)ServerCall();

		public void GetPressures() => ServerCall();

		/// <summary>
		/// The float cast unboxes the reply, so a boxed double from the server throws
		/// InvalidCastException instead of converting.
		/// </summary>
		public float ReadPressureTank()
			=> (float)ServerCall();

		public float ReadPressureThermocycler(ThermoID thermo)
			=> (float)ServerCall(thermo);

		/// <summary>
		/// Unboxing needs an exact match: the reply must be a boxed uint, and a boxed int of the
		/// same value still throws InvalidCastException.
		/// </summary>
		public uint ReadPressureSetpoint(ThermoID thermo)
			=> (uint)ServerCall(thermo);

		/// <summary>
		/// The four arguments are passed positionally in this order, so reordering them here
		/// changes what the server receives.
		/// </summary>
		public void SetRegulationThermocycler(ThermoID thermo, bool activation, ushort pressure, float slope)
			=> ServerCall(thermo, activation, pressure, slope);

		public void StopRegulationThermocycler(ThermoID thermo)
			=>ServerCall(thermo);

		public bool GetRegulationThermocyclerState(ThermoID thermo)
			=> (bool)ServerCall(thermo);

		public RoboticCmdPoco ThermocyclerLidLock(ThermoID thermo, bool lck, CallingMode mode)
			=> (RoboticCmdPoco)ServerCall(thermo, lck, mode);

		public int GetLidLockDuration(ThermoID thermo)
			=> (int)ServerCall(thermo);

		public bool ReadThermoPressureError(ThermoID thermo)
			=> (bool)ServerCall(thermo);

		/// <summary>
		/// The nullable cast lets a null reply come back as null instead of throwing, unlike the
		/// bool results elsewhere in this class.
		/// </summary>
		public bool? GetElectrovalveThermocycler(ThermoID thermo)
			=> (bool?)ServerCall(thermo);

		public PressureValvesPoco GetPressureValveConfiguration(ThermoID thermo)
			=> (PressureValvesPoco)ServerCall(thermo);

		public void CopyPressureValveConfigurationToBoard(ThermoID thermo)
			=>ServerCall(thermo);

		public void CopyPressureValveConfigurationToParameters(ThermoID thermo)
			=> ServerCall(thermo);

		public void PropertyChanged(PressurePoco pressurePoco)
		{
			
		}

		public RoboticCmdPoco CheckPressureCmdStatus(RoboticCmdPoco roboticCmdPoco)
			=> (RoboticCmdPoco)ServerCall(roboticCmdPoco);

		public bool IsTankInPressureRegulationRegulated()
			=> (bool)ServerCall();

		public bool IsTankInPressureRegulation()
			=> (bool)ServerCall();

		public bool IsThermoInRegulation(ThermoID thermo)
			=> (bool)ServerCall(thermo);

		public bool IsThermoInRegulationRegulated(ThermoID thermo)
			=> (bool)ServerCall(thermo);

		public void GetInOutTemperatures()
			=> ServerCall();

		public float ReadInternalTemperature()
			=> (float)ServerCall();

		public void SetGeneralFanActivation(bool activation)
			=> ServerCall(activation);

		public event Action<PressurePoco> OnPropertyChanged;
	}
}
