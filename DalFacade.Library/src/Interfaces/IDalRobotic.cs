/*
 * Declares the stored robotic state as get/set pairs: instrument mode, chip-in-pinch and its
 * return location, thermocyclers, two flags and a drop Z offset. A separate disposable loader
 * exposes the SQLite file and connection string and is filled through Load.
 */
using CommonDataEnumTypes;
using ILibraries.Parameters;
using CommonException;
using System;
using System.Data.SQLite;
using System.IO;
using GalvoTro.Tracer;

namespace DalFacade.Library.Interfaces
{	
	public interface IDalRoboticFacade : IDisposable
	{
		InstrumentMode GetInstrumentMode();
		void SetInstrumentMode(InstrumentMode instrumentMode);

		bool GetChipInPinch();		
		void SetChipInPinch(bool chipInPinch);

		RoboticLocation? GetChipInPinchReturnLocation();
		void SetChipInPinchReturnLocation(RoboticLocation? roboticLocation);
		
		ThermoID? LastorDefaultThermocyclerLaunched();
		void SetLastThermocyclerLaunched(ThermoID thermoID);

		bool GetFlagFBF007();
		void SetFlagFBF007(bool value);
		bool GetFlagLM();
		void SetFlagLM(bool value);

		void SetZOffsetDropHeldChip(float? zOffsetDropHeld);
		float? GetZOffsetDropHeldChip();

		void DisableThermocycler(ThermoID? thermoID);
		ThermoID? GetDisabledThermocycler();
	}

	public interface IDalRoboticLoader : IDisposable
	{
		FileInfo FileInfo { get; }

		SQLiteConnectionStringBuilder ConnectionStringBuilder { get; }

		/// <summary>
		/// Fills FileInfo and ConnectionStringBuilder from the database parameters.
		/// </summary>
		void Load(DatabaseParameter parameter);
    }
}
