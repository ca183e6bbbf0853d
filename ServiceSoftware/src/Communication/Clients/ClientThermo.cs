using CommonDataEnumTypes;
using CommunicationInterfaces;
using CommunicationPocos;
using GalvoTro.Communication.Grpc.Client;
using GalvoTro.Communication.Grpc.Shared;
using System;

namespace ServiceSoftware.Communication.Clients
{
	/// <summary>
	/// Forwards thermocycler calls to the server through the inherited ServerCall, most of them
	/// keyed by a ThermoID, and casts each reply to the declared type. ReadSavedVersion is just
	/// GetVersion, and no state is held between calls.
	/// </summary>
	internal class ClientThermo : ClientModuleBase, IThermoCommunication
	{
		public ClientThermo(IClientProxy clientProxy) : base(clientProxy)
		{
		}

		public ThermoPoco GetProperties(ThermoID thermo)
			=> (ThermoPoco)ServerCall(thermo);

		public void Initialize(ThermoID thermo)
			=> ServerCall(thermo);

		public string GetVersion(ThermoID thermo)
			=> (string)ServerCall(thermo);

		/// <summary>
		/// The thermocycler contract serves the version as GetVersion.
		/// </summary>
		public string ReadSavedVersion(ThermoID thermo)
			=> GetVersion(thermo);

		public void UpdateStatesThermo()
			=> ServerCall();

		/// <summary>
		/// The PID selector goes over the wire as a byte. In the default unchecked context a char
		/// above 255 keeps only its low byte, so 'A' (65) arrives as 65, and U+0141 also arrives as
		/// 65.
		/// </summary>
		public PIDPoco GetPIDStatus(ThermoID thermo, char pid)
			=> (PIDPoco)ServerCall(thermo, (byte)pid) ;

		public void SetTemperature(ThermoID thermo, char pid, float temperature)
			=> ServerCall(thermo, (byte)pid, temperature) ;

		public void SetPIDRegulation(ThermoID thermo, char pid, bool activation)
			=> ServerCall(thermo, (byte)pid, activation) ;

		public void ActivateFan(ThermoID thermo, bool activate)
			=> ServerCall(thermo, activate) ;

		public FanStatus GetFanStatus(ThermoID thermo)
			=> (FanStatus)ServerCall(thermo) ;

		public float GetHeatsinkTemperature(ThermoID thermo)
			=> (float) ServerCall(thermo) ;

		public LidLockUnlockPoco GetLidLockStatuses(ThermoID thermo)
			=> (LidLockUnlockPoco) ServerCall(thermo) ;

		public void PropertyChanged(ThermoPoco thermoPoco)
		{
			
		}

		public event Action<ThermoPoco> OnPropertyChanged;
		/// <summary>
		/// The command comes first and the thermocycler second here, reversed from most members of
		/// this class, where ThermoID leads.
		/// </summary>
		public RoboticCmdPoco CheckThermoCmdStatus(RoboticCmdPoco roboticCmdPoco, ThermoID thermo)
			=> (RoboticCmdPoco)ServerCall(roboticCmdPoco, thermo);

		public OffsetTCPoco GetOffsetsTemperature(ThermoID thermo)
			=> (OffsetTCPoco)ServerCall(thermo);

		public void ResetOffsetsTemperature(ThermoID thermo)
			=>ServerCall(thermo);
		
		public void SaveOffsetsTemperature(ThermoID thermo, OffsetTCPoco offsets)
			=>ServerCall(thermo, offsets);

		/// <summary>
		/// Import sends just the thermocycler and the name wrapper and returns nothing, while
		/// export also sends an OffsetTCPoco.
		/// </summary>
		public void ImportOffsetsTemperature(ThermoID thermoID, StringPoco fullName)
			=> ServerCall(thermoID, fullName);
		
		public void ExportOffsetsTemperature(ThermoID thermoID, OffsetTCPoco offsets, StringPoco fullName)
			=> ServerCall(thermoID, offsets, fullName);
	}
}
