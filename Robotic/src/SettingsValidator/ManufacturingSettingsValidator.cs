/*
 * Runs factory checks on a pressure module and two thermocyclers, and keeps one pass/fail record
 * per function, module and settings mode, both in memory and in boolean status parameters.
 * LoadParameters fills the in-memory list from the stored flags. Each check reads its settings
 * from the parameters manager, drives the hardware through IPressure or IThermo, and polls
 * readings. It then writes its result through UpdateFunctionStatus, which updates the list and,
 * for existing entries, the matching status parameter. Cleanup runs in finally blocks, and a
 * shared cancel flag is polled between steps. The import and export methods move the adjustable
 * "Manufacturing." parameter subsets to and from files, with a hash check on import.
 */
#region Namespaces

using Castle.Core.Internal;
using CommonData.Data;
using CommonData.Managers;
using CommonData.Managers.EnvironmentHelpers;
using CommonData.Managers.XMLParser;
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using CommunicationPocos;
using Parameters.Interface;
using Parameters.Manager;
using Robotic.Pressure;
using Robotic.Thermocycler;
using System.Diagnostics;

#endregion

namespace Robotic.SettingsValidator;

/// <summary>
/// The status list and the cancel flag are shared by the caller's thread and by the background
/// tasks that CheckTankPressurization, CheckThermocyclerPressurization and CheckBimetalSafety start
/// with Task.Run.
/// </summary>
public class ManufacturingSettingsValidator : IManufacturingSettingsValidator
{
	// Services
	private readonly IPressure _pressure;
	/// <summary>
	/// Only the bimetal check uses this factory, to get the IThermo for each selected ThermoID.
	/// </summary>
	private readonly IThermoFactory _thermoFactory;
	/// <summary>
	/// Supplies every test setting and stores every status flag; writes become persistent only when
	/// Update is called.
	/// </summary>
	private readonly IParametersManager _parametersManager;

	// Constants for parameter prefixes
	private const string _rootParamManufacturingSettings = "Manufacturing.";
	/// <summary>
	/// Suffix that ends every status parameter name built by BuildParamName.
	/// </summary>
	private const string _paramStatus = ".Status";

	// Events
	public event Action ManufacturingStatusChanged;
	/// <summary>
	/// Raised from the finally blocks of the full pressure, tank and thermocycler pressurization
	/// sequences, so it fires after success, failure, cancellation or an exception once their try
	/// block is entered; the bimetal check raises it once per thermocycler.
	/// </summary>
	public event Action ManufacturingActionCompleted;

	// FunctionStatus List
	public List<ManufacturingFunctionStatusPoco> FunctionStatusList => _functionStatusList;
	/// <summary>
	/// Holds at most one entry per function, module and settings mode, because SetFunctionStatus
	/// looks for a match before adding; FunctionStatusList hands out this same live list, not a
	/// copy.
	/// </summary>
	private readonly List<ManufacturingFunctionStatusPoco> _functionStatusList = new List<ManufacturingFunctionStatusPoco>();

	/// <summary>
	/// Import and export match names with StartsWith, so the trailing dots limit a prefix to whole
	/// name segments, while the serial-number entry works as a plain prefix.
	/// </summary>
	private List<string> paramsListForImportExportPressure = new List<string>
	{
		"Manufacturing.TankPressure.",
		"Manufacturing.Ramp.",
		"Manufacturing.SerialNumber.PressureModule"
	};

	/// <summary>
	/// With its trailing dot, "TemperatureCompensation." does not match names under
	/// "TemperatureCompensationControl.", which have their own prefix; "SerialNumber.TC" has no
	/// dot, so it matches both the TC1 and TC2 serial numbers.
	/// </summary>
	private List<string> paramsListForImportExportThermocycler = new List<string>
	{
		"Manufacturing.TemperatureCompensation.",
		"Manufacturing.TemperatureCompensationControl.",
		"Manufacturing.PressureHolding.",
		"Manufacturing.Pressurization.",
		"Manufacturing.SafetySwitch.",
		"Manufacturing.SerialNumber.TC"
	};

	public ManufacturingSettingsValidator(IPressure pressure, IThermoFactory thermoFactory, IParametersManager parametersManager)
	{
		_pressure = pressure;
		_thermoFactory = thermoFactory;
		_parametersManager = parametersManager;
	}

	#region Parameters and Status Management
	/// <summary>
	/// Walks every ManufacturingFunction value and routes it to the loader that knows how many
	/// entries it has and which modules and modes they use; values without a case are skipped and
	/// get no entry.
	/// </summary>
	public void LoadParameters()
	{
		// The first parameter that cannot be read stops the whole load, and entries already loaded
		// in this pass keep their new values.
		try
		{
			// Iterate over all the functions and load their status and parameters
			foreach (ManufacturingFunction function in Enum.GetValues(typeof(ManufacturingFunction)))
			{
				// Grouped by status layout: pressure tests have one entry under the Pressure
				// module, and thermocycler tests have one entry per thermocycler, for all modes or
				// for InStorage only.
				switch (function)
				{
					// Pressure tests, targeting one thermocycler (TC1 / TC2)
					case ManufacturingFunction.CheckFullPressureUpAndDownTC1:
					case ManufacturingFunction.CheckFullPressureUpAndDownTC2:
						LoadPressureUpAndDown(function);
						break;

					// Tank pressurization test (global)
					case ManufacturingFunction.CheckTankPressurization:
						LoadTankPressurization(function);
						break;

					// Thermocycler tests (pressurization, pressure holding)
					case ManufacturingFunction.CheckThermocyclerPressurization:
					case ManufacturingFunction.CheckThermocyclerPressureHolding:
						LoadThermocyclerFunctions(function);
						break;

					// Thermocycler bench tests (temperature compensation, safety switch)
					case ManufacturingFunction.CheckTemperatureCompensation:
					case ManufacturingFunction.CheckBimetalSafety:
						LoadThermocyclerBenchFunctions(function);
						break;
				}

			}
		}
		catch (Exception e)
		{
			// Only the trace keeps the original exception text; callers get ErrorLoadingParameter
			// with a generic message.
			Trace.TraceError("Impossible to read manufacturing parameter : " + e.Message);
			throw new ManagedException(ErrorCodes.ErrorLoadingParameter, "Impossible to load a parameter");
		}

	}

	// Status param for PressureUpAndDown is always by tank
	private void LoadPressureUpAndDown(ManufacturingFunction manufFunction)
	{
		// For PressureTest, we use the fixed module Pressure
		string tc =  manufFunction == ManufacturingFunction.CheckFullPressureUpAndDownTC1 ? ".TC1" : ".TC2";
	
		// Build the parameter name for the status
		string paramName = BuildParamName(manufFunction, SettingsMode.InStorage, tc); 

		// Load the status from the parameter
		bool functionStatus = GetBoolParameter(paramName);

		// Update the function status list
		LoadFunctionStatus(manufFunction, RoboticModuleName.Pressure, SettingsMode.InStorage, functionStatus);
	}

	// Status param for TankPressurization is always by tank
	private void LoadTankPressurization(ManufacturingFunction manufFunction)
	{
		// For TankPressurization, we use the fixed module Pressure and we always use the mode inStorage
		string paramName =  BuildParamName(manufFunction, SettingsMode.InStorage); 

		// Load the status from the parameter
		bool functionStatus = GetBoolParameter(paramName);

		// Update the function status list
		LoadFunctionStatus(manufFunction, RoboticModuleName.Pressure, SettingsMode.InStorage, functionStatus);
	}

	// Status param for thermocycler tests depends on the selected thermocycler and the settings mode
	private void LoadThermocyclerFunctions(ManufacturingFunction manufFunction)
	{
		// Gives two entries per SettingsMode value, one per thermocycler; each module is paired
		// with the name suffix its status parameter uses.
		foreach (SettingsMode settingsMode in Enum.GetValues(typeof(SettingsMode)))
		{
			foreach (var (module, tc) in new[]
			{
				(RoboticModuleName.Thermocycler1, ".TC1"),
				(RoboticModuleName.Thermocycler2, ".TC2")
			})
			{
				// Build the parameter name for the status
				string paramName = BuildParamName(manufFunction, settingsMode, tc);

				// Load the status from the parameter
				bool functionStatus = GetBoolParameter(paramName);

				// Update the function status list
				LoadFunctionStatus(manufFunction, module, settingsMode, functionStatus);
			}
		}
	}

	// Status param for thermocycler bench tests depends on the selected thermocycler but uses mode InStorage always
	private void LoadThermocyclerBenchFunctions(ManufacturingFunction manufFunction)
	{
		// Bench tests are stored for InStorage only, so each function gets exactly two entries,
		// one per thermocycler.
		foreach (var (module, tc) in new[]
		{
			(RoboticModuleName.Thermocycler1, ".TC1"),
			(RoboticModuleName.Thermocycler2, ".TC2")
		})
		{
			// Build the parameter name for the status
			string paramName = BuildParamName(manufFunction, SettingsMode.InStorage, tc);

			// Load the status from the parameter
			bool functionStatus = GetBoolParameter(paramName);

			// Update the function status list
			LoadFunctionStatus(manufFunction, module, SettingsMode.InStorage, functionStatus);
		}
	}

	// Build the parameter name for the status
	private static string BuildParamName(ManufacturingFunction function, SettingsMode mode, string tc = null)
	{
		// The middle segment of the name is the enum's description, not its identifier, so
		// renaming a description moves the function to a different stored parameter.
		string baseName = function.GetEnumDescription();

		// Example: if the description is "D", mode InStorage and tc ".TC1" give
		// "Manufacturing.D.InStorage.TC1.Status"; with no tc this is
		// "Manufacturing.D.InStorage.Status".
		return $"{_rootParamManufacturingSettings}{baseName}.{mode}{tc ?? ""}{_paramStatus}";
	}

	// Load the status from the parameter
	private bool GetBoolParameter(string paramName)
	{
		// The value is read as a JSON boolean; GetBoolean throws InvalidOperationException for any
		// other kind, and LoadParameters turns that into a load error.
		return _parametersManager.GetParameter(paramName).GetValue().GetBoolean();
	}

	// Update the function status list
	private void UpdateFunctionStatus(ManufacturingFunction function, RoboticModuleName module, SettingsMode settingsMode, bool status, string errorMessage = null)
	{
		// Always stamps ExecutionTime with the current UTC time and creates a missing entry;
		// ResetFunctionStatus is the only path that overrides these defaults.
		SetFunctionStatus(function, module, settingsMode, status, errorMessage);
	}

	// Keep the in-memory entry when the stored status has not changed
	private void LoadFunctionStatus(ManufacturingFunction function, RoboticModuleName module, SettingsMode settingsMode, bool status)
	{
		// Matches on all three keys, which is the same lookup SetFunctionStatus uses.
		var existingStatus = _functionStatusList
			.FirstOrDefault(x => x.Function == function && x.Module == module && x.SettingsMode == settingsMode);
		// If the stored flag equals the entry, the entry keeps its error message and execution
		// time from the last run; otherwise UpdateFunctionStatus clears the message and stamps the
		// current time.
		if (existingStatus != null && existingStatus.Status == status)
			return;
		// For an existing entry this also writes the just-read flag back to its parameter and
		// calls Update.
		UpdateFunctionStatus(function, module, settingsMode, status);
	}

	/// <summary>
	/// Sets an existing entry to false with no message and no execution time, and writes false to
	/// its parameter; a missing entry is not created.
	/// </summary>
	public void ResetFunctionStatus(ManufacturingFunction function, RoboticModuleName module, SettingsMode settingsMode)
	{
		SetFunctionStatus(function, module, settingsMode, status: false, errorMessage: null, updateExecutionTime: false, createIfMissing: false);
	}


	// Get the list of manufacturing functions and their status (records only)
	public List<ManufacturingFunctionStatusPoco> GetManufacturingFunctionsStatus()
	{
		// Reloads the stored flags first, so this can throw the ManagedException from
		// LoadParameters.
		LoadParameters();

		// Each entry is copied into a new object, so callers can change the result without
		// touching the shared list.
		return _functionStatusList.Select(f => new ManufacturingFunctionStatusPoco
		{
			Function = f.Function,
			Module = f.Module,
			SettingsMode = f.SettingsMode,
			Status = f.Status,
			ErrorMessage = f.ErrorMessage,
			ExecutionTime = f.ExecutionTime
		}).ToList();
	}

	// Update the function status list
	private void SetFunctionStatus(ManufacturingFunction function, RoboticModuleName module, SettingsMode settingsMode, bool status, string errorMessage, bool updateExecutionTime = true, bool createIfMissing = true)
	{
		// Search for an existing status
		var existingStatus = _functionStatusList
			.FirstOrDefault(x => x.Function == function && x.Module == module && x.SettingsMode == settingsMode);

		// A new entry is only added to memory: the early return skips SetFunctionStatusParameter,
		// so the status parameter is written only when an entry already existed.
		if (existingStatus == null)
		{
			// If it doesn't exist and we're allowed to create one
			if (createIfMissing)
			{
				// Function and module go through the constructor; the rest is set by the
				// initializer.
				_functionStatusList.Add(new ManufacturingFunctionStatusPoco(function, module)
				{
					Status = status,
					SettingsMode = settingsMode,
					ErrorMessage = errorMessage,
					ExecutionTime = updateExecutionTime ? DateTime.UtcNow : default(DateTime?)
				});
			}
			return;
		}
		else
		{
			// Update existing status
			existingStatus.Status = status;
			existingStatus.SettingsMode = settingsMode;
			existingStatus.ErrorMessage = errorMessage;
			// Null when updateExecutionTime is false, so a reset entry shows no run time.
			existingStatus.ExecutionTime = updateExecutionTime ? DateTime.UtcNow : default(DateTime?);
		}

		// Makes the in-memory change persistent by writing the matching status parameter.
		SetFunctionStatusParameter(function, module, settingsMode, status);
	}

	// Sends the status of the manufacturing function to the parameter
	private void SetFunctionStatusParameter(ManufacturingFunction function, RoboticModuleName module, SettingsMode mode, bool status)
	{
		// Build the parameter name for the status
		string tc = module switch
		{
			RoboticModuleName.Thermocycler2 => ".TC2",
			RoboticModuleName.Thermocycler1 => ".TC1",
			_ => ""
		};

		// Located here as we don't get the info from the module
		if(tc.IsNullOrEmpty())
		{
			// Entries under the Pressure module do not name a thermocycler, so the suffix comes
			// from the function instead; CheckTankPressurization keeps an empty suffix, giving the
			// same name LoadTankPressurization reads.
			if (function == ManufacturingFunction.CheckFullPressureUpAndDownTC1)
			{
				tc = ".TC1";
			}
			else if (function == ManufacturingFunction.CheckFullPressureUpAndDownTC2)
			{
				tc = ".TC2";
			}
		}

		// Built the same way the loaders build it, so what is written here is what LoadParameters
		// reads back.
		string paramName = BuildParamName(function, mode, tc);

		// Get the parameter
		IParameter parameter = _parametersManager.GetParameter(paramName);

		// Update the parameter
		if (parameter != null)
		{
			// Stored as a bool; a name with no parameter is skipped silently.
			parameter.Value = status;
			_parametersManager.SetParameter(parameter);
			// Update runs once for each status change, so every result is persisted at once.
			_parametersManager.Update();
		}
	}
	#endregion

	#region Manufacturing Real method
	/// <summary>
	/// Executes and monitors the CheckFullPressureUpAndDown function.
	/// Emits ManufacturingActionCompleted at the end.
	/// </summary>
	public void CheckFullPressureUpAndDown(ThermoListPoco selectedThermosPoco)
	{
		// Runs on the caller's thread and blocks it for the whole sequence, which can take several
		// minutes per thermocycler.
		var thermocyclerList = selectedThermosPoco.thermoList;
		Trace.TraceInformation("ManufacturingSettingsValidator - CheckFullPressureUpAndDown: Sequence start");
		// Clears any earlier cancel request; CancelCurrentAction only takes effect after this
		// point.
		_cancelRequested = false;

		// Extract tank pressure settings from parameters
		string baseParam = _rootParamManufacturingSettings + "Ramp.Parameters";
		// Read before the try, so a failure here leaves the hardware untouched and raises no
		// completion event.
		ushort tankTargetPressure = _parametersManager.GetParameter($"{baseParam}.TankTargetPressure").GetValue().GetUInt16();
		ushort tankTolerancePressure = _parametersManager.GetParameter($"{baseParam}.TankTolerancePressure").GetValue().GetUInt16();

		// Timeout for tank pressurization (ms)
		int tankTimeoutMs = 120000;

		// Any return inside, including a cancel, still runs the outer finally, which stops tank
		// regulation and raises ManufacturingActionCompleted.
		try
		{
			if (_cancelRequested) return;
			// Load pressure steps dynamically for the ramp
			Trace.TraceInformation("ManufacturingSettingsValidator - CheckFullPressureUpAndDown: Loading pressure steps");
			// With a count of 7 the steps are Step1_Slope, Step2_Hold, Step3_Slope, Step4_Hold,
			// Step5_Slope, Step6_Hold, Step7_Slope.
			var steps = LoadPressureSteps($"{baseParam}", 7, hasHoldSteps: true);

			// 1. Pressurize the tank first
			if (_cancelRequested) return;
			string errorMsg = string.Empty;
			Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckFullPressureUpAndDown)}: Pressurizing tank to {tankTargetPressure} mbar (tolerance {tankTolerancePressure})");
			// The tank must be under pressure before any thermocycler ramp, because the ramps
			// below only start after this wait succeeds.
			_pressure.SetRegulationTank(true, tankTargetPressure);
			if (_cancelRequested) return;
			// The threshold is the target minus the tolerance, computed as an int, for example
			// 3000 - 200 = 2800 mbar. The wait blocks for up to 120000 ms (2 minutes), and a
			// cancel is noticed only after it returns.
			bool tankOk = _pressure.PressureCheck.CheckAndWaitTankPressureToReach(tankTargetPressure - tankTolerancePressure, tankTimeoutMs);
			if (_cancelRequested) return;
			if (!tankOk)
			{
				// Stopped here at once; the outer finally sends the same stop again.
				_pressure.SetRegulationTank(false, tankTargetPressure);
				errorMsg = "Tank pressure is not within the required tolerance.";
				Trace.TraceWarning($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckFullPressureUpAndDown)}: {errorMsg}");

				// Add error result for each CheckFullPressureUpAndDown in the popup
				if (thermocyclerList.Contains(ThermoID.TC1))
				{
					// Both selected thermocyclers get the same tank error, stored under the
					// Pressure module with the function that names each thermocycler.
					UpdateFunctionStatus(ManufacturingFunction.CheckFullPressureUpAndDownTC1, RoboticModuleName.Pressure, SettingsMode.InStorage, false, errorMsg);
				}
				if (thermocyclerList.Contains(ThermoID.TC2))
				{
					UpdateFunctionStatus(ManufacturingFunction.CheckFullPressureUpAndDownTC2, RoboticModuleName.Pressure, SettingsMode.InStorage, false, errorMsg);
				}
				return;
			}
			Trace.TraceInformation("ManufacturingSettingsValidator - CheckFullPressureUpAndDown: Tank pressurized successfully");

			// Perform thermocycler steps for each selected thermocycler
			foreach (ThermoID thermoId in thermocyclerList)
			{
				// A cancel here returns before this thermocycler's lid is locked, so its inner
				// finally does not run.
				if (_cancelRequested) return;
				Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckFullPressureUpAndDown)}: Starting steps for {thermoId}");
				// Cleared for each thermocycler so that one thermocycler's failure does not carry
				// over to the next.
				errorMsg = string.Empty;
				try
				{
					// Lock the lid
					_pressure.ThermocyclerLidLock(thermoId, true, CallingMode.Blocking);
					Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckFullPressureUpAndDown)}: Lid locked for {thermoId}");

					if (_cancelRequested) return;
					// Reset for each thermocycler, so the first ramp's expected time is measured
					// from 0 mbar.
					float previousSetpoint = 0f;
					foreach (var step in steps)
					{
						if (_cancelRequested) return;
						Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckFullPressureUpAndDown)}: Starting step '{step.Name}' for {thermoId}");
						// A null HoldDuration marks a slope step; LoadPressureSteps sets it only
						// on hold steps.
						if (step.HoldDuration == null)
						{
							// Slope/ramp step
							DateTime start = DateTime.UtcNow;
							// The start time is taken before the regulation command, so the
							// measured ramp time includes the command itself.
							_pressure.SetRegulationThermocycler(thermoId, true, step.PressureSetpoint, step.SlopeValue);
							Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckFullPressureUpAndDown)}: Ramping to {step.PressureSetpoint} mbar at {step.SlopeValue} mbar/s (tolerance {step.PressureTolerance}%)");
							if (_cancelRequested) return;
							// Tolerance is a percentage of the setpoint: 1000 mbar at 2 % gives 20
							// mbar, so readings from 980 to 1020 count as reached.
							float absoluteTolerance = step.PressureSetpoint * step.PressureTolerance / 100f;
							bool reached = false;
							// Wait for pressure to reach setpoint with tolerance
							const int ramptimeOut = 600;
							// Capped at 600 s. Because it polls every 500 ms, the arrival is seen
							// up to about half a second late, and that delay is part of
							// actualTime.
							while ((DateTime.UtcNow - start).TotalSeconds < ramptimeOut)
							{
								if (_cancelRequested) return;
								Thread.Sleep(500);
								// The board is refreshed before each read so that
								// ReadPressureThermocycler returns a new sample.
								_pressure.GetPressuresInformationFromBoard();
								float pressure = _pressure.ReadPressureThermocycler(thermoId);
								if (Math.Abs(pressure - step.PressureSetpoint) <= absoluteTolerance)
								{
									reached = true;
									Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckFullPressureUpAndDown)}: Target pressure reached {pressure} mbar for '{step.Name}' on {thermoId}");
									break;
								}
							}
							DateTime end = DateTime.UtcNow;
							if (!reached)
							{
								errorMsg = $"[{step.Name}] Thermocycler {thermoId}: Target pressure {step.PressureSetpoint} mbar not reached.";
								Trace.TraceWarning($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckFullPressureUpAndDown)}: {errorMsg}");
								// This break leaves the step loop, so the remaining steps are
								// skipped and the thermocycler is marked failed.
								break;
							}
							if (_cancelRequested) return;
							// Slope time check
							float expectedTime = Math.Abs(step.PressureSetpoint - previousSetpoint) / step.SlopeValue;  // = Slope Time Calculation
							float actualTime = (float)(end - start).TotalSeconds;
							float tol = step.SlopeTolerance;
							// A SlopeTolerance of zero or less turns the ramp-time check off.
							if (step.SlopeTolerance > 0f && Math.Abs(actualTime - expectedTime) > tol)
							{
								errorMsg = $"[{step.Name}] Thermocycler {thermoId}: Ramp time {actualTime} s deviates from expected {expectedTime} s beyond tolerance {step.SlopeTolerance} s.";
								Trace.TraceWarning($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckFullPressureUpAndDown)}: {errorMsg}");
								break;
							}
							// Hold steps do not change previousSetpoint, so the next ramp is timed
							// from the last ramp's target, for example 1000 to 2000 mbar at 50
							// mbar/s gives 20 s.
							previousSetpoint = step.PressureSetpoint;
						}
						else
						{
							// Hold step
							if (_cancelRequested) return;
							// The pressure measured when the hold starts is the reference, because
							// hold steps carry a PressureSetpoint of 0.
							float setpoint = _pressure.ReadPressureThermocycler(thermoId);
							DateTime start = DateTime.UtcNow;
							Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckFullPressureUpAndDown)}: Starting hold '{step.Name}' for {thermoId} (duration {step.HoldDuration}s, max drop {step.MaxPressureDrop} mbar)");

							// HoldDuration is in seconds here.
							while ((DateTime.UtcNow - start).TotalSeconds < step.HoldDuration)
							{
								if (_cancelRequested) return;
						
								Thread.Sleep(1000);
								_pressure.GetPressuresInformationFromBoard();
								float pressure = _pressure.ReadPressureThermocycler(thermoId);
								// Uses the absolute difference, so a rise fails just like a drop,
								// and a null MaxPressureDrop lets no change at all. A failure does
								// not end the hold: the loop runs to the full duration, the last
								// message is kept, and later steps still run.
								if (Math.Abs(setpoint - pressure) > (step.MaxPressureDrop ?? 0f))
								{
									errorMsg = $"[{step.Name}] Thermocycler {thermoId}: Pressure drop exceeded tolerance ({setpoint - pressure} mbar).";
									Trace.TraceWarning($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckFullPressureUpAndDown)}: {errorMsg}");
								}
							}
						}
						Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckFullPressureUpAndDown)}: Step '{step.Name}' finished for {thermoId}");
					}

					// Emit the result as soon as the sequence ends
					bool success = errorMsg == string.Empty;
					// A thermocycler passes only if no step left a message; any ID other than TC1
					// is recorded under the TC2 function.
					UpdateFunctionStatus(thermoId == ThermoID.TC1 ? ManufacturingFunction.CheckFullPressureUpAndDownTC1 : ManufacturingFunction.CheckFullPressureUpAndDownTC2, RoboticModuleName.Pressure, SettingsMode.InStorage, success, errorMsg);
					if (success)
					{
						Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckFullPressureUpAndDown)}: Sequence succeeded for {thermoId}");
					}
					else
					{
						Trace.TraceWarning($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckFullPressureUpAndDown)}: Sequence failed for {thermoId}: {errorMsg}");
					}
				}
				catch (Exception ex)
				{
					Trace.TraceError($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckFullPressureUpAndDown)}: Exception for {thermoId}: {ex.Message}");
					// UI update in case of unexpected exception
					UpdateFunctionStatus(thermoId == ThermoID.TC1 ? ManufacturingFunction.CheckFullPressureUpAndDownTC1 : ManufacturingFunction.CheckFullPressureUpAndDownTC2, RoboticModuleName.Pressure, SettingsMode.InStorage, false, ex.Message);
					// The rethrow skips any remaining thermocyclers; the inner and outer finally
					// blocks still release this thermocycler and the tank.
					throw;
				}
				finally
				{
					// Guaranteed cleanup
					Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckFullPressureUpAndDown)}: Stopping regulation and unlocking lid for {thermoId}");
					// Cleanup order is stop regulation, zero the setpoints, then unlock the lid,
					// so the lid is released only after regulation is off; this also runs on a
					// cancel return.
					_pressure.StopRegulationThermocycler(thermoId);
					// Clear setpoints
					_pressure.SetRegulationThermocycler(thermoId, false, 0, 0);
					_pressure.ThermocyclerLidLock(thermoId, false, CallingMode.Blocking);
				}
			}
		}
		finally
		{
			Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckFullPressureUpAndDown)}: Stopping tank regulation");
			// Turn off tank regulation after steps
			_pressure.SetRegulationTank(false, tankTargetPressure);
			Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckFullPressureUpAndDown)}: Sequence end");
			// Raised whether the sequence passed, failed, was cancelled or threw.
			ManufacturingActionCompleted?.Invoke();
		}
	}

	public event Action ActionCompleted;

	/// <summary>
	/// Shared by every sequence: each one clears it at start and polls it between steps and in its
	/// wait loops.
	/// </summary>
	private bool _cancelRequested;
	public void CancelCurrentAction()
	{
		// Only sets the flag. A running sequence stops at its next check, which can come after a
		// blocking wait such as the 2-minute tank wait has ended.
		_cancelRequested = true;
	}

	/// <summary>
	/// Tank pressurization function. Emits ManufacturingActionCompleted at the end.
	/// </summary>
	public void CheckTankPressurization()
	{
		// Cleared before the task is queued, so a cancel issued after this call returns is seen by
		// the task.
		_cancelRequested = false;

		// Launch on a separate thread to avoid blocking the caller
		Task.Run(() =>
		{
			Trace.TraceInformation("ManufacturingSettingsValidator - CheckTankPressurization: Sequence start");
			// Extract the tank pressure settings from the parameters
			ushort tankTargetPressure = _parametersManager.GetParameter("Manufacturing.TankPressure.Parameters.TankTargetPressure").GetValue().GetUInt16();
			int monitoringDurationMs = _parametersManager.GetParameter("Manufacturing.TankPressure.Parameters.Duration").GetValue().GetInt32();
			float maxPressureTolerance = _parametersManager.GetParameter("Manufacturing.TankPressure.Parameters.MaxPressureDrop").GetValue().GetSingle();

			// Timeout for tank pressurization (ms)
			int tankTimeoutMs = 120000;

			string errorMessage = string.Empty;

			// Any return inside, including a cancel, runs the finally, which stops the tank and
			// raises the completion event.
			try
			{
				// Marks the test false with no message when it starts, so a reader sees false
				// while it runs, and this false stays if the run is cancelled.
				UpdateFunctionStatus(ManufacturingFunction.CheckTankPressurization, RoboticModuleName.Pressure, SettingsMode.InStorage, false);
				// Pressurize the tank to the target
				Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckTankPressurization)}: Pressurizing tank to {tankTargetPressure} mbar");
				_pressure.SetRegulationTank(true, tankTargetPressure);

				// Monitoring as soon as the setpoint is reached or timeout
				if (_cancelRequested) return;
				Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckTankPressurization)}: Waiting for tank to reach setpoint (timeout {tankTimeoutMs} ms)");
				// Unlike the ramp sequences, this waits for the full target with no tolerance
				// subtracted.
				bool tankPressureOk = _pressure.PressureCheck.CheckAndWaitTankPressureToReach(tankTargetPressure, tankTimeoutMs);
				if (_cancelRequested) return;
				if (!tankPressureOk)
				{
					errorMessage = "Tank pressure did not reach the setpoint within the allowed time.";
					Trace.TraceWarning($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckTankPressurization)}: {errorMessage}");
					UpdateFunctionStatus(ManufacturingFunction.CheckTankPressurization, RoboticModuleName.Pressure, SettingsMode.InStorage, false, errorMessage);
					// Leaving here records the failure above and lets the finally switch the tank
					// off.
					return;
				}
				Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckTankPressurization)}: Tank pressurized successfully");
				// Pressure loss is measured from the reading taken once the target is reached.
				float initialPressure = _pressure.ReadPressureTank();
				DateTime monitoringStart = DateTime.UtcNow;
				Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckTankPressurization)}: Starting monitoring for {monitoringDurationMs / 1000} seconds (max loss {maxPressureTolerance} mbar)");

				// Samples every 5 s while the elapsed time is below the duration: 60000 ms gives
				// samples at 0, 5, ... 55 s, 12 in all.
				while ((DateTime.UtcNow - monitoringStart).TotalMilliseconds < monitoringDurationMs)
				{
					if (_cancelRequested) return;

					_pressure.GetPressuresInformationFromBoard();

					float currentPressure = _pressure.ReadPressureTank();

					// Only a loss counts. Example: initial 3000, current 2940 and a maximum of 50
					// give a loss of 60, which is more than 50 and fails.
					if (initialPressure - currentPressure > maxPressureTolerance)
					{
						// Regulation stops at the moment of failure; the finally block stops it
						// again.
						_pressure.SetRegulationTank(false, tankTargetPressure); // To ensure that the pressure is stopped in case of abort
						errorMessage = "Tank pressure loss exceeded the maximum allowed.";
						Trace.TraceWarning($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckTankPressurization)}: {errorMessage} (initial: {initialPressure}, current: {currentPressure})");
						break;
					}
					Thread.Sleep(5000);
				}

				// Result
				bool success = errorMessage == string.Empty;
				// A cancel skips this line, so a cancelled run keeps the false status set at the
				// start.
				UpdateFunctionStatus(ManufacturingFunction.CheckTankPressurization, RoboticModuleName.Pressure, SettingsMode.InStorage, success, errorMessage);
				if (success)
				{
					Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckTankPressurization)}: Sequence succeeded");
				}
				else
				{
					Trace.TraceWarning($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckTankPressurization)}: Sequence failed: {errorMessage}");
				}
			}
			finally
			{
				Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckTankPressurization)}: Stopping tank regulation");
				// Stop the tank pressure at the end of monitoring or in case of an error
				_pressure.SetRegulationTank(false, tankTargetPressure);
				Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckTankPressurization)}: Sequence end");
				// Raised from the background task, so handlers run on a thread-pool thread, not on
				// the caller's thread.
				ManufacturingActionCompleted?.Invoke();
			}
		});
	}

	/// <summary>
	/// Thermocycler pressurization test function.
	/// </summary>
	/// <param name="selectedThermosPoco">Description of selected thermocyclers</param>
	/// <param name="settingsMode">Mode de réglage</param>
	public void CheckThermocyclerPressurization(ThermoListPoco selectedThermosPoco, SettingsMode settingsMode)
	{
		// Cleared before the task is queued; the method returns at once, and results arrive
		// through the status list and the completion event.
		_cancelRequested = false;

		// Launch on a separate thread to avoid blocking the caller
		Task.Run(() =>
		{
			Trace.TraceInformation("ManufacturingSettingsValidator - CheckThermocyclerPressurization: Sequence start");
			// The selection is read inside the task, so it uses the list's contents when the task
			// starts.
			var thermocyclerList = selectedThermosPoco.thermoList;
			// Extract the tank pressure settings from the parameters
			string baseParam = _rootParamManufacturingSettings + "Pressurization.Parameters";
			ushort tankTargetPressure = _parametersManager.GetParameter($"{baseParam}.TankTargetPressure").GetValue().GetUInt16();
			ushort tankTolerancePressure = _parametersManager.GetParameter($"{baseParam}.TankTolerancePressure").GetValue().GetUInt16();

			// Timeout for tank pressurization (ms)
			int tankTimeoutMs = 120000;

			string errorMsg = string.Empty;

			// A cancel here returns before the try, so the tank is never touched and no completion
			// event is raised.
			if (_cancelRequested) return;
			try
			{
				// Load pressure steps dynamically for the ramp
				Trace.TraceInformation("ManufacturingSettingsValidator - CheckThermocyclerPressurization: Loading pressure steps");
				// With a count of 3 the steps are Step1_Slope, Step2_Hold, Step3_Slope.
				var steps = LoadPressureSteps($"{baseParam}", 3, hasHoldSteps: true);
				if (_cancelRequested) return;

				// 1. Pressurize the tank first
				Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressurization)}: Pressurizing tank to {tankTargetPressure} mbar (tolerance {tankTolerancePressure})");
				_pressure.SetRegulationTank(true, tankTargetPressure);
				// Same threshold as the full pressure test: the target minus the tolerance, with
				// up to 120000 ms of blocking.
				bool tankOk = _pressure.PressureCheck.CheckAndWaitTankPressureToReach(tankTargetPressure - tankTolerancePressure, tankTimeoutMs);
				if (_cancelRequested) return;
				if (!tankOk)
				{
					_pressure.SetRegulationTank(false, tankTargetPressure); // To ensure that the pressure is stopped in case of abort
					// A cancel that arrives after the failed wait returns without recording the
					// tank error.
					if (_cancelRequested) return;
					errorMsg = "Tank pressure is not within the required tolerance.";
					Trace.TraceWarning($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressurization)}: {errorMsg}");

					// Add error result for each TC in thermocyclerList in the popup
					if (thermocyclerList.Contains(ThermoID.TC1))
					{
						// Unlike the full pressure test, the tank error is stored under each
						// thermocycler's own module and the caller's settings mode.
						UpdateFunctionStatus(ManufacturingFunction.CheckThermocyclerPressurization, RoboticModuleName.Thermocycler1, settingsMode, false, errorMsg);
					}
					if (thermocyclerList.Contains(ThermoID.TC2))
					{
						UpdateFunctionStatus(ManufacturingFunction.CheckThermocyclerPressurization, RoboticModuleName.Thermocycler2, settingsMode, false, errorMsg);
					}
					return;
				}
				Trace.TraceInformation("ManufacturingSettingsValidator - CheckThermocyclerPressurization: Tank pressurized successfully");

				// Perform thermocycler steps for each selected thermocycler
				foreach (ThermoID thermoId in thermocyclerList)
				{
					// Checked between thermocyclers; returning here skips the lid lock and the
					// per-thermocycler finally.
					if (_cancelRequested) return;
					Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressurization)}: Starting steps for {thermoId}");
					errorMsg = string.Empty;
					try
					{
						// Lock the lid
						_pressure.ThermocyclerLidLock(thermoId, true, CallingMode.Blocking);
						Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressurization)}: Lid locked for {thermoId}");

						if (_cancelRequested) return;
						// Each thermocycler's ramps are timed from 0 mbar again.
						float previousSetpoint = 0f;
						foreach (var step in steps)
						{
							if (_cancelRequested) return;
							Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressurization)}: Starting step '{step.Name}' for {thermoId}");
							if (step.HoldDuration == null)
							{
								// Slope/ramp step
								if (_cancelRequested) return;
								DateTime start = DateTime.UtcNow;
								_pressure.SetRegulationThermocycler(thermoId, true, step.PressureSetpoint, step.SlopeValue);
								Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressurization)}: Ramping to {step.PressureSetpoint} mbar at {step.SlopeValue} mbar/s (tolerance {step.PressureTolerance}%)");
								if (_cancelRequested) return;
								// Same percentage tolerance as the full pressure test, for example
								// 2 % of 1000 mbar gives a 20 mbar band.
								float absoluteTolerance = step.PressureSetpoint * step.PressureTolerance / 100f;
								bool reached = false;
								// Wait for pressure to reach setpoint with tolerance
								const int rampTimeOutSeconds = 600;
								// The ramp must arrive within 600 s, polled every 500 ms.
								while ((DateTime.UtcNow - start).TotalSeconds < rampTimeOutSeconds)
								{
									if (_cancelRequested) return;
									Thread.Sleep(500);
									_pressure.GetPressuresInformationFromBoard();
									float pressure = _pressure.ReadPressureThermocycler(thermoId);
									if (Math.Abs(pressure - step.PressureSetpoint) <= absoluteTolerance)
									{
										reached = true;
										Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressurization)}: Target pressure reached {pressure} mbar for '{step.Name}' on {thermoId}");
										break;
									}
								}
								// A cancel after the wait returns before any ramp result is
								// recorded.
								if (_cancelRequested) return;
								DateTime end = DateTime.UtcNow;
								if (!reached)
								{
									errorMsg = $"[{step.Name}] Thermocycler {thermoId}: Target pressure {step.PressureSetpoint} mbar not reached.";
									Trace.TraceWarning($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressurization)}: {errorMsg}");
									break;
								}
								if (_cancelRequested) return;
								// Slope time check
								float expectedTime = Math.Abs(step.PressureSetpoint - previousSetpoint) / step.SlopeValue;  // = Slope Time Calculation
								float actualTime = (float)(end - start).TotalSeconds;
								float tol = step.SlopeTolerance;
								if (step.SlopeTolerance > 0f && Math.Abs(actualTime - expectedTime) > tol)
								{
									errorMsg = $"[{step.Name}] Thermocycler {thermoId}: Ramp time {actualTime} s deviates from expected {expectedTime} s beyond tolerance {step.SlopeTolerance} s.";
									Trace.TraceWarning($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressurization)}: {errorMsg}");
									break;
								}
								previousSetpoint = step.PressureSetpoint;
							}
							else
							{
								// Hold step
								if (_cancelRequested) return;
								float setpoint = _pressure.ReadPressureThermocycler(thermoId);
								DateTime start = DateTime.UtcNow;
								Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressurization)}: Starting hold '{step.Name}' for {thermoId} (duration {step.HoldDuration}s, max drop {step.MaxPressureDrop} mbar)");
								// HoldDuration is in seconds here.
								while ((DateTime.UtcNow - start).TotalSeconds < step.HoldDuration)
								{
									if (_cancelRequested) return;
									Thread.Sleep(1000);
									_pressure.GetPressuresInformationFromBoard();
									float pressure = _pressure.ReadPressureThermocycler(thermoId);
									// Here too, a rise beyond the limit also fails; the hold
									// continues to its end, the last message is kept, and later
									// steps still run.
									if (Math.Abs(setpoint - pressure) > (step.MaxPressureDrop ?? 0f))
									{
										errorMsg = $"[{step.Name}] Thermocycler {thermoId}: Pressure drop exceeded tolerance ({setpoint - pressure} mbar).";
										Trace.TraceWarning($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressurization)}: {errorMsg}");
									}
								}
							}
							Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressurization)}: Step '{step.Name}' finished for {thermoId}");
						}

						// Vérifier le résultat réel du scénario
						if (_cancelRequested) return;
						// A cancel just before this point returns without recording a result, so
						// the entry keeps its earlier value.
						bool success = errorMsg == string.Empty;
						// The status goes to the thermocycler's module under the caller's settings
						// mode; any ID other than TC1 maps to Thermocycler2.
						UpdateFunctionStatus(ManufacturingFunction.CheckThermocyclerPressurization, thermoId == ThermoID.TC1 ? RoboticModuleName.Thermocycler1 : RoboticModuleName.Thermocycler2, settingsMode, success, errorMsg);
						if (success)
						{
							Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressurization)}: Sequence succeeded for {thermoId}");
						}
						else
						{
							Trace.TraceWarning($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressurization)}: Sequence failed for {thermoId}: {errorMsg}");
						}
					}
					catch (Exception ex)
					{
						Trace.TraceError($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressurization)}: Exception for {thermoId}: {ex.Message}");
						UpdateFunctionStatus(ManufacturingFunction.CheckThermocyclerPressurization, thermoId == ThermoID.TC1 ? RoboticModuleName.Thermocycler1 : RoboticModuleName.Thermocycler2, settingsMode, false, ex.Message);
						// The rethrow faults the background task, which this method does not
						// return, so the caller learns of the failure only through the recorded
						// status and the trace.
						throw;
					}
					finally
					{
						// Guaranteed cleanup
						Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressurization)}: Stopping regulation and unlocking lid for {thermoId}");
						// Stops regulation, zeroes the setpoints, and unlocks the lid last; this
						// also runs on cancel returns inside the try.
						_pressure.StopRegulationThermocycler(thermoId);
						// Clear setpoints
						_pressure.SetRegulationThermocycler(thermoId, false, 0, 0);
						_pressure.ThermocyclerLidLock(thermoId, false, CallingMode.Blocking);
					}
				}
			}
			finally
			{
				Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressurization)}: Stopping tank regulation");
				// Stop the tank regulation at the end of steps
				_pressure.SetRegulationTank(false, tankTargetPressure);
				Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressurization)}: Sequence end");
				ManufacturingActionCompleted?.Invoke();
			}
		});
	}
	#endregion

	#region Thermocycler Tests
	/// <summary>
	/// Runs on the caller's thread, checks no cancel flag, and raises no completion event, unlike
	/// the other pressure sequences.
	/// </summary>
	public void CheckThermocyclerPressureHolding(ThermoListPoco selectedThermosPoco, SettingsMode settingsMode)
	{
		Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressureHolding)}: Sequence start");
		var thermocyclerList = selectedThermosPoco.thermoList;
		// Extract the tank pressure settings from the parameters
		string baseParam = _rootParamManufacturingSettings + "PressureHolding.Parameters";
		ushort tankTargetPressure = _parametersManager.GetParameter($"{baseParam}.TankTargetPressure").GetValue().GetUInt16();
		ushort tankTolerancePressure = _parametersManager.GetParameter($"{baseParam}.TankTolerancePressure").GetValue().GetUInt16();

		// Timeout for tank pressurization (ms)
		int tankTimeoutMs = 120000;

		string errorMsg = string.Empty;
		try
		{

			// Load pressure steps dynamically for the ramp
			Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressureHolding)}: Loading pressure steps");
			// With a count of 2 the steps are Step1_Slope followed by Step2_Hold.
			var steps = LoadPressureSteps($"{baseParam}", 2, hasHoldSteps: true);

			// 1. Pressurize the tank first
			Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressureHolding)}: Pressurizing tank to {tankTargetPressure} mbar (tolerance {tankTolerancePressure})");
			_pressure.SetRegulationTank(true, tankTargetPressure);
			// Blocks for up to 120000 ms, waiting until the tank reaches the target minus the
			// tolerance.
			bool tankOk = _pressure.PressureCheck.CheckAndWaitTankPressureToReach(tankTargetPressure - tankTolerancePressure, tankTimeoutMs);
			if (!tankOk)
			{
				_pressure.SetRegulationTank(false, tankTargetPressure); // To ensure that the pressure is stopped in case of abort
				errorMsg = "Tank pressure is not within the required tolerance.";
				Trace.TraceWarning($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressureHolding)}: {errorMsg}");

				// Add error result for each TC in thermocyclerList in the popup
				if (thermocyclerList.Contains(ThermoID.TC1))
				{
					UpdateFunctionStatus(ManufacturingFunction.CheckThermocyclerPressureHolding, RoboticModuleName.Thermocycler1, settingsMode, false, errorMsg);
				}
				if (thermocyclerList.Contains(ThermoID.TC2))
				{
					UpdateFunctionStatus(ManufacturingFunction.CheckThermocyclerPressureHolding, RoboticModuleName.Thermocycler2, settingsMode, false, errorMsg);
				}
				// The finally below still sends a tank stop after this return.
				return;
			}
			Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressureHolding)}: Tank pressurized successfully");

			// Perform thermocycler steps for each selected thermocycler
			foreach (ThermoID thermoId in thermocyclerList)
			{
				Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressureHolding)}: Starting steps for {thermoId}");
				errorMsg = string.Empty;
				try
				{
					// Lock the lid
					_pressure.ThermocyclerLidLock(thermoId, true, CallingMode.Blocking);
					Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressureHolding)}: Lid locked for {thermoId}");

					// The first ramp for each thermocycler is timed from 0 mbar.
					float previousSetpoint = 0f;
					foreach (var step in steps)
					{
						Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressureHolding)}: Starting step '{step.Name}' for {thermoId}");
						if (step.HoldDuration == null)
						{
							// Slope/ramp step
							DateTime start = DateTime.UtcNow;
							_pressure.SetRegulationThermocycler(thermoId, true, step.PressureSetpoint, step.SlopeValue);
							Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressureHolding)}: Ramping to {step.PressureSetpoint} mbar at {step.SlopeValue} mbar/s (tolerance {step.PressureTolerance}%)");
							float absoluteTolerance = step.PressureSetpoint * step.PressureTolerance / 100f;
							bool reached = false;
							// Wait for pressure to reach setpoint with tolerance
							const int rampTimeOutSeconds = 600;
							// Same 600 s arrival limit with 500 ms polling as the other ramp
							// sequences.
							while ((DateTime.UtcNow - start).TotalSeconds < rampTimeOutSeconds)
							{
								Thread.Sleep(500);
								_pressure.GetPressuresInformationFromBoard();

								float pressure = _pressure.ReadPressureThermocycler(thermoId);
								if (Math.Abs(pressure - step.PressureSetpoint) <= absoluteTolerance)
								{
									reached = true;
									Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressureHolding)}: Target pressure reached {pressure} mbar for '{step.Name}' on {thermoId}");
									break;
								}
							}
							DateTime end = DateTime.UtcNow;
							if (!reached)
							{
								errorMsg = $"[{step.Name}] Thermocycler {thermoId}: Target pressure {step.PressureSetpoint} mbar not reached.";
								Trace.TraceWarning($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressureHolding)}: {errorMsg}");
								break;
							}
							// Slope time check
							float expectedTime = Math.Abs(step.PressureSetpoint - previousSetpoint) / step.SlopeValue;
							float actualTime = (float)(end - start).TotalSeconds;
							if (step.SlopeTolerance > 0f && Math.Abs(actualTime - expectedTime) > step.SlopeTolerance)
							{
								errorMsg = $"[{step.Name}] Thermocycler {thermoId}: Ramp time {actualTime} s deviates from expected {expectedTime} s beyond tolerance {step.SlopeTolerance} s.";
								Trace.TraceWarning($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressureHolding)}: {errorMsg}");
								break;
							}
							previousSetpoint = step.PressureSetpoint;
						}
						else
						{
							// Hold step
							float setpoint = _pressure.ReadPressureThermocycler(thermoId);
							DateTime start = DateTime.UtcNow;
							Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressureHolding)}: Starting hold '{step.Name}' for {thermoId} (duration {step.HoldDuration}s, max drop {step.MaxPressureDrop} mbar)");

							// The hold time is counted in seconds from the pressure captured just
							// before.
							while ((DateTime.UtcNow - start).TotalSeconds < step.HoldDuration)
							{
								Thread.Sleep(1000);
								_pressure.GetPressuresInformationFromBoard();

								float pressure = _pressure.ReadPressureThermocycler(thermoId);
								// Any change larger than MaxPressureDrop, up or down, records a
								// failure, but the hold keeps going to its full duration.
								if (Math.Abs(setpoint - pressure) > (step.MaxPressureDrop ?? 0f))
								{
									errorMsg = $"[{step.Name}] Thermocycler {thermoId}: Pressure drop exceeded tolerance ({setpoint - pressure} mbar).";
									Trace.TraceWarning($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressureHolding)}: {errorMsg}");
								}
							}
						}
						Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressureHolding)}: Step '{step.Name}' finished for {thermoId}");
					}

					// Final result check
					bool success = errorMsg == string.Empty;
					// A thermocycler passes only if no ramp or hold step left a message.
					UpdateFunctionStatus(ManufacturingFunction.CheckThermocyclerPressureHolding, thermoId == ThermoID.TC1 ? RoboticModuleName.Thermocycler1 : RoboticModuleName.Thermocycler2, settingsMode, success, errorMsg);
					if (success)
					{
						Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressureHolding)}: Sequence succeeded for {thermoId}");
					}
					else
					{
						Trace.TraceWarning($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressureHolding)}: Sequence failed for {thermoId}: {errorMsg}");
					}
				}
				catch (Exception ex)
				{
					Trace.TraceError($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressureHolding)}: Exception for {thermoId}: {ex.Message}");
					UpdateFunctionStatus(ManufacturingFunction.CheckThermocyclerPressureHolding, thermoId == ThermoID.TC1 ? RoboticModuleName.Thermocycler1 : RoboticModuleName.Thermocycler2, settingsMode, false, ex.Message);
					// The rethrow reaches this method's caller directly, after the finally blocks
					// release the lid and the tank.
					throw;
				}
				finally
				{
					// Guaranteed cleanup
					Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressureHolding)}: Stopping regulation and unlocking lid for {thermoId}");
					// Cleanup per thermocycler: stop, zero the setpoints, then unlock the lid.
					_pressure.StopRegulationThermocycler(thermoId);
					// Clear setpoints
					_pressure.SetRegulationThermocycler(thermoId, false, 0, 0);
					_pressure.ThermocyclerLidLock(thermoId, false, CallingMode.Blocking);
				}
			}
		}
		finally
		{
			Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressureHolding)}: Stopping tank regulation");
			// Stop tank regulation at the end of steps
			_pressure.SetRegulationTank(false, tankTargetPressure);
			Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckThermocyclerPressureHolding)}: Sequence end");
		}
	}

	public void CheckTemperatureCompensation(ThermoListPoco selectedThermosPoco)
	{
		var thermocyclerList = selectedThermosPoco.thermoList;
	}

	public void CalibrateTemperatureCompensation(ThermoListPoco selectedThermosPoco)
	{
		var thermocyclerList = selectedThermosPoco.thermoList;
	}
	/// <summary>
	/// Loads a thermocycling program file and returns both the parsed program and its step list,
	/// taken from the same parser after parsing.
	/// </summary>
	private (ThermoCycle, List<Step>) ParseXMLThermo(FileInfo fileInfo)
	{
		ParserXML parserXML = new();
		// A missing file throws FileNotFoundException, which the bimetal check records as a
		// failure for that thermocycler.
		if (!fileInfo.Exists)
		{
			throw new FileNotFoundException($"XML file '{fileInfo.FullName}' not found.");
		}
		string xmlContent = File.ReadAllText(fileInfo.FullName);
		// Parsing must come before the conversion on the next line, which reads from this same
		// parser instance.
		parserXML.ParseXMLContentToThermocyclingProgram(xmlContent);
		return (parserXML.ThermocyclingProgram, parserXML.ConvertThermocyclingProgramToListOfStep());
	}

	/// <summary>
	/// Starts a background task and returns at once; each selected thermocycler is tested in turn,
	/// and its result arrives through the status list and the completion event.
	/// </summary>
	public void CheckBimetalSafety(ThermoListPoco selectedThermosPoco)
	{
		_cancelRequested = false;

		// Launch on a separate thread to avoid blocking the caller
		Task.Run(() =>
		{
			Trace.TraceInformation("ManufacturingSettingsValidator - CheckBimetalSafety: Sequence start");
			var thermocyclerList = selectedThermosPoco.thermoList;
			string baseParam = _rootParamManufacturingSettings + "BimetalSafety.Parameters";
			// Only the file name is read here; it is joined to the instrument XML folder before
			// parsing.
			string xmlFile = _parametersManager.GetParameter($"{baseParam}.XML_File").GetValue().GetString();
			float temperatureTrigger = _parametersManager.GetParameter($"{baseParam}.TemperatureTrigger").GetValue().GetSingle();
			float temperatureTolerance = _parametersManager.GetParameter($"{baseParam}.TemperatureTolerance").GetValue().GetSingle();
			// The trigger window includes its limits: a trigger of 90 with a tolerance of 2
			// accepts from 88 to 92.
			float minCheckTemperature = temperatureTrigger - temperatureTolerance;
			float maxCheckTemperature = temperatureTrigger + temperatureTolerance;
			// Applied to the thermocycler for this test and cleared with null in the finally
			// block.
			uint maxTimeError = _parametersManager.GetParameter($"{baseParam}.MaxTimeError").GetValue().GetUInt32();

			// A cancel here ends the task before any thermocycler is touched, and no completion
			// event is raised.
			if (_cancelRequested) return;

			foreach(ThermoID thermoId in thermocyclerList)
			{
				Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckBimetalSafety)}: Starting sequence for {thermoId}");
				string errorMessage = string.Empty;
				// Obtained before the try, so a cancel on the next line returns without entering
				// this thermocycler's finally.
				IThermo thermo = _thermoFactory.Thermo(thermoId);
				if (_cancelRequested) return;
				try
				{
					Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckBimetalSafety)}: Setting MaxTimeError to {maxTimeError} for {thermoId}");
					// Set before the cycle is loaded, so the regulation timeout already applies
					// when the cycle starts.
					thermo.ChangeThermoRegulationTimeout(maxTimeError);
					if (_cancelRequested) return;
					Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckBimetalSafety)}: Loading cycle from XML file '{xmlFile}' for {thermoId}");
					// The lists are filled with three nulls first because List indexer assignment
					// needs the index to exist; assigning slot 0 of an empty list would throw
					// ArgumentOutOfRangeException.
					List<ThermoCycle> thermocycles = new List<ThermoCycle> { null, null, null };
					List<List<Step>> listOfCycleStep = new List<List<Step>> { null, null, null };
					(thermocycles[0], listOfCycleStep[0]) = ParseXMLThermo(new FileInfo(Path.Combine(EnvironmentManager.QX700InstrumentControllerXmlFolder.FullName, xmlFile)));
					// All three slots share the same program and step list objects, so every
					// heating plate runs the one parsed program.
					listOfCycleStep[1] = listOfCycleStep[0];
					listOfCycleStep[2] = listOfCycleStep[0];
					thermocycles[1] = thermocycles[0];
					thermocycles[2] = thermocycles[0];
					// The thermocycler takes the three-slot program list, and the sends below read
					// from it.
					thermo.Thermocycles = thermocycles;

					if (_cancelRequested) return;
					Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckBimetalSafety)}: Sending cycle steps and loops to all heating plates for {thermoId}");
					// Steps go to all three plates before any loops, and both are sent before the
					// launch.
					thermo.SendCycleSteps(HeatingPlateID.HP1);
					thermo.SendCycleSteps(HeatingPlateID.HP2);
					thermo.SendCycleSteps(HeatingPlateID.HP3);
					thermo.SendCycleLoops(HeatingPlateID.HP1);
					thermo.SendCycleLoops(HeatingPlateID.HP2);
					thermo.SendCycleLoops(HeatingPlateID.HP3);

					if (_cancelRequested) return;
					Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckBimetalSafety)}: Launching cycle for {thermoId}");
					thermo.SendLaunchCycle(true, true, true);

					if (_cancelRequested) return;
					Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckBimetalSafety)}: Monitoring temperature and bimetal error for {thermoId} (trigger: {temperatureTrigger}±{temperatureTolerance}°C)");
					bool bimetalTriggered = false;
					// Ends only when the bimetal trigger is seen, when all three plates have
					// finished their cycles, or on cancel; it polls once per second with no other
					// time limit.
					while (true)
					{
						if (_cancelRequested) return;
						// States are refreshed before reading, so the temperatures and error bytes
						// below come from one update.
						thermo.UpdateStates(false);
						float tempHP1 = thermo.ReadTempPID('1');
						float tempHP2 = thermo.ReadTempPID('3');
						float tempHP3 = thermo.ReadTempPID('5');
						byte errorHP1 = thermo.ReadErrorPID('1');
						byte errorHP2 = thermo.ReadErrorPID('3');
						byte errorHP3 = thermo.ReadErrorPID('5');
						// Masking with 0x08 keeps one bit: an error byte of 0x0C gives 0x08 and
						// counts as set, while 0x04 gives 0 and does not.
						bool bimetalErrorHP1 = (errorHP1 & 0x08) != 0;
						bool bimetalErrorHP2 = (errorHP2 & 0x08) != 0;
						bool bimetalErrorHP3 = (errorHP3 & 0x08) != 0;

						// Check if the bimetal error is triggered for any heating plate
						// ±temperatureTolerance
						// Check that any error bit 3 is set while temperature remains within the tolerance
						if ((bimetalErrorHP1 && tempHP1 >= minCheckTemperature && tempHP1 <= maxCheckTemperature) ||
							(bimetalErrorHP2 && tempHP2 >= minCheckTemperature && tempHP2 <= maxCheckTemperature) ||
							(bimetalErrorHP3 && tempHP3 >= minCheckTemperature && tempHP3 <= maxCheckTemperature))
						{
							Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckBimetalSafety)}: Bimetal triggered for {thermoId} (HP1: {bimetalErrorHP1}, HP3: {bimetalErrorHP2}, HP5: {bimetalErrorHP3})");
							// The trigger counts only if the flag is set while that same reading
							// lies inside the window; a flag seen outside the window keeps the
							// loop polling.
							bimetalTriggered = true;
							break;
						}
						if (_cancelRequested) return;
						// Check if all cycles are finished
						bool cyclesFinish1 = thermo.GetCycleStates(HeatingPlateID.HP1).Item1;
						bool cyclesFinish2 = thermo.GetCycleStates(HeatingPlateID.HP2).Item1;
						bool cyclesFinish3 = thermo.GetCycleStates(HeatingPlateID.HP3).Item1;
						// All three plates must report Item1 true; while any is still running,
						// polling continues.
						if (cyclesFinish1 && cyclesFinish2 && cyclesFinish3)
						{
							Trace.TraceWarning($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckBimetalSafety)}: All cycles finished for {thermoId} without bimetal trigger");
							break;
						}
						Thread.Sleep(1000);
					}
						// Reaching the end of the cycles without a trigger is the failure case for
						// this test.
						if (!bimetalTriggered)
						{
							errorMessage = "Bimetal safety was not triggered during the cycle.";
						}

					// A cancel after the loop returns without recording this thermocycler's
					// result.
					if (_cancelRequested) return;
					// Result check
					UpdateFunctionStatus(ManufacturingFunction.CheckBimetalSafety, thermoId == ThermoID.TC1 ? RoboticModuleName.Thermocycler1 : RoboticModuleName.Thermocycler2, SettingsMode.InStorage, bimetalTriggered, errorMessage);
					if (bimetalTriggered)
					{
						Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckBimetalSafety)}: Sequence succeeded for {thermoId}");
					}
					else
					{
						Trace.TraceWarning($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckBimetalSafety)}: Sequence failed for {thermoId}: {errorMessage}");
					}
				}
				catch (Exception ex)
				{
					Trace.TraceError($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckBimetalSafety)}: Exception for {thermoId}: {ex.Message}");
					UpdateFunctionStatus(ManufacturingFunction.CheckBimetalSafety, thermoId == ThermoID.TC1 ? RoboticModuleName.Thermocycler1 : RoboticModuleName.Thermocycler2, SettingsMode.InStorage, false, ex.Message);
					// The rethrow ends the task, so any remaining thermocyclers are not tested;
					// the finally below still stops this one's cycles.
					throw;
				}
				finally
				{
					Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckBimetalSafety)}: Stopping all cycles and restoring MaxTimeError for {thermoId}");
					// Stop the cycles and restore the time-out
					thermo.StopAllCycles();
					thermo.ChangeThermoRegulationTimeout(null);
					// Raised inside the per-thermocycler finally, so selecting two thermocyclers
					// raises it twice.
					ManufacturingActionCompleted?.Invoke();
				}
			}
			Trace.TraceInformation($"{nameof(ManufacturingSettingsValidator)} - {nameof(CheckBimetalSafety)}: Sequence end");
		});
	}
	#endregion

	#region Thermocycler Support Methods
	/// <summary>
	/// Reads stepCount steps from the parameters, alternating Slope and Hold by index; with
	/// hasHoldSteps false only the odd slope steps are returned, and they keep their odd numbers in
	/// the names.
	/// </summary>
	private List<PressureStep> LoadPressureSteps(string baseParam, int stepCount, bool hasHoldSteps)
	{
		List<PressureStep> steps = new List<PressureStep>();

		// Indices start at 1, so odd positions, 1, 3, 5 and so on, are slopes and the first step
		// is always a ramp.
		for (int i = 1; i <= stepCount; i++)
		{
			// In the ramp, odd steps are slope; even steps are hold
			string stepType = (i % 2 == 1) ? "Slope" : "Hold";

			string stepBase = $"{baseParam}.Step{i}_{stepType}";
			if (stepType == "Slope")
			{
				// A JSON null name falls back to "StepN_Slope"; slope steps leave HoldDuration
				// null, which is how the sequences recognise them.
				steps.Add(new PressureStep
				{
					Name = _parametersManager.GetParameter($"{stepBase}.Name").GetValue().GetString() ?? $"Step{i}_Slope",
					PressureSetpoint = _parametersManager.GetParameter($"{stepBase}.PressureSetpoint").GetValue().GetUInt16(),
					PressureTolerance = _parametersManager.GetParameter($"{stepBase}.PressureTolerance").GetValue().GetSingle(),
					SlopeValue = _parametersManager.GetParameter($"{stepBase}.SlopeValue").GetValue().GetSingle(),
					SlopeTolerance = _parametersManager.GetParameter($"{stepBase}.SlopeTolerance").GetValue().GetSingle(),
					HoldDuration = null,
					MaxPressureDrop = null
				});
			}
			else if (hasHoldSteps)
			{
				// Hold steps carry only a duration, read in seconds by the sequences, and a
				// maximum drop; their zero setpoint is never used as a target.
				steps.Add(new PressureStep
				{
					Name = _parametersManager.GetParameter($"{stepBase}.Name").GetValue().GetString() ?? $"Step{i}_Hold",
					PressureSetpoint = 0, // Not used for hold
					PressureTolerance = 0,
					SlopeValue = 0,
					SlopeTolerance = 0,
					HoldDuration = _parametersManager.GetParameter($"{stepBase}.Duration").GetValue().GetInt32(),
					MaxPressureDrop = _parametersManager.GetParameter($"{stepBase}.MaxPressureDrop").GetValue().GetSingle()
				});
			}
		}
		// Steps come back in index order, and the sequences run them in that order.
		return steps;
	}

	public void ImportManufacturingPressureParameters(string filename)
	{
		ImportManufacturingParameters(filename, isPressure: true);
	}
	public void ImportManufacturingThermocylerParameters(string filename)
	{
		ImportManufacturingParameters(filename, isPressure: false);
	}
	public void ExportManufacturingPressureParameters(string filename)
	{
		ExportManufacturingParameters(filename, isPressure: true);
	}

	/// <summary>
	/// tcID limits the export to parameter names that contain it, ignoring case.
	/// </summary>
	public void ExportManufacturingThermocyclerParameters(string filename, string tcID)
	{
		ExportManufacturingParameters(filename, isPressure: false, tcID);
	}

	/// <summary>
	/// tcID renames the imported thermocycler parameters so that they apply to that thermocycler.
	/// </summary>
	public void ImportManufacturingThermocyclerParameters(string filename, string tcID)
	{
		ImportManufacturingParameters(filename, isPressure: false, tcID);
	}
	public void ExportManufacturingThermocylerParameters(string filename)
	{
		ExportManufacturingParameters(filename, isPressure: false);
	}
	/// <summary>
	/// Loads a parameter file, checks its hash, keeps only the adjustable parameters under the
	/// chosen prefixes, applies them, and persists them with a single Update.
	/// </summary>
	public void ImportManufacturingParameters(string filename, bool isPressure, string tcID = "")
	{
		// File errors propagate unchanged, before any parameter is touched.
		byte[] bytes = File.ReadAllBytes(filename);
		(List<IParameter> parameters, string hashKey) = _parametersManager.ParseJsonData(bytes);
		var parametersList = parameters;

		// The hash is computed again from the parsed parameters; a mismatch throws before anything
		// is applied.
		if (_parametersManager.ComputeHashKey(parameters) != hashKey)
			throw new ManagedException(ErrorCodes.LoadedCorruptedParameters, "Instrument parameters are corrupted");

		// The prefix set decides which part of the file is accepted; parameters outside it are
		// dropped without notice.
		var paramsList = isPressure ? paramsListForImportExportPressure : paramsListForImportExportThermocycler;

		// Filter → only matching + adjustable
		parametersList = parametersList.FindAll(a =>
			paramsList.Any(x => a.Name.StartsWith(x)) &&
			a.Kind == ParameterKind.Adjustable);

		// A file with nothing usable for the chosen module is rejected instead of being applied as
		// a no-op.
		if (parametersList.Count <= 0)
			throw new ManagedException($"No {(isPressure ? "pressure" : "thermocycler")} parameters found!");

		// The pressure loop declares its variable as Parameter, so each element is cast, and an
		// IParameter of any other class throws InvalidCastException.
		if (isPressure)
		{
			// Pressure: unchanged behavior
			foreach (Parameter p in parametersList)
				_parametersManager.SetParameter(p);
		}
		else
		{
			// Thermocycler: replace TC with ID if passed
			foreach (IParameter p in parametersList)
			{
				// An empty tcID keeps the names as they are in the file.
				if (!string.IsNullOrEmpty(tcID))
				{
					p.Name = ReplaceTC1OrTC2(p.Name, tcID);
				}
				_parametersManager.SetParameter(p);
			}
		}

		// A single Update after all values are set, so an exception thrown during SetParameter
		// happens before anything is persisted here.
		_parametersManager.Update();
	}

	/// <summary>
	/// Example: "Manufacturing.SerialNumber.TC1" with tcID "TC2" becomes
	/// "Manufacturing.SerialNumber.TC2"; a null tcID removes the token.
	/// </summary>
	private string ReplaceTC1OrTC2(string name, string tcID)
	{
		string replacement = tcID ?? "";

		// TC1 is checked first, so in a name containing both tokens only the TC1 occurrences are
		// replaced.
		if (name.Contains("TC1"))
			return name.Replace("TC1", replacement);

		if (name.Contains("TC2"))
			return name.Replace("TC2", replacement);

		return name;
	}

	/// <summary>
	/// Collects the adjustable parameters under each prefix, optionally keeps only those naming
	/// tcID, and writes the serialized result to the file.
	/// </summary>
	public void ExportManufacturingParameters(string filename, bool isPressure, string tcID = "")
	{
		var paramsList = isPressure ? paramsListForImportExportPressure : paramsListForImportExportThermocycler;

		List<IParameter> list = new List<IParameter>();

		foreach (var prefix in paramsList)
		{
			// Looked up one prefix at a time; the trailing dots on the prefixes keep the groups
			// from overlapping.
			var found = _parametersManager.GetAdjustableParametersList(prefix);

			// Filter by tcID only for thermocycler
			if (!string.IsNullOrEmpty(tcID))
			{
				// The comparison ignores case, so "tc1" matches names with "TC1"; parameters with
				// a null name are dropped.
				found = found
					.Where(p => p.Name?.Contains(tcID, StringComparison.OrdinalIgnoreCase) == true)
					.ToList();
			}

			list.AddRange(found);
		}

		// Nothing is written when the selection is empty, so an existing file is left as it was.
		if (list.Count <= 0)
			throw new ManagedException($"No {(isPressure ? "pressure" : "thermocycler")} parameters found!");

		// Serialize and write to file
		var bytes = _parametersManager.GetSerializedParameters(list);
		// Replaces any existing file with this name.
		File.WriteAllBytes(filename, bytes);
	}

	/// <summary>
	/// Overwrites one parameter with a string value, marks it adjusted, and persists it at once.
	/// </summary>
	public void SetManufacturingParameter(string paramName, string paramValue)
	{
		IParameter param = _parametersManager.GetParameter(paramName);
		// Marked adjusted before the value changes, so the stored parameter records that it was
		// set by hand.
		param.IsAdjusted = true;

		// The value is assigned as a string whatever the parameter's type.
		param.Value = paramValue;
		_parametersManager.SetParameter(param);
		_parametersManager.Update();
	}

	/// <summary>
	/// Returns the parameter object itself; the interface overload below returns the value as text
	/// instead.
	/// </summary>
	public IParameter GetManufacturingParameter(string param)
	{
		return _parametersManager.GetParameter(param);
	}

	string IManufacturingSettingsValidator.GetManufacturingParameter(string paramPoco)
	{
		// String convertion for frontend
		var value = _parametersManager.GetParameter(paramPoco).GetValue();
		// Booleans become "True" or "False", strings lose their quotes, and numbers keep their
		// JSON text, so 12.5 gives "12.5"; objects, arrays and null come back as raw JSON such as
		// "null".
		return value.ValueKind switch
		{
			System.Text.Json.JsonValueKind.String => value.GetString(),
			System.Text.Json.JsonValueKind.True => bool.TrueString,
			System.Text.Json.JsonValueKind.False => bool.FalseString,
			System.Text.Json.JsonValueKind.Number => value.GetRawText(),
			_ => value.GetRawText() // Fallback to the raw JSON text if it's not one of the above cases
		};
	}
	#endregion
}
