/*
 * Wraps a real thermocycler controller so it can run against hardware or in simulation. Most
 * commands pass through RoboticManager.Execute, and SimulateMethod from the base class receives
 * the real call plus alternatives keyed by SimulationReference. Activation and setpoint calls also
 * record their values in local lists. Once UpdateStates sets the simulated flag, the read methods
 * answer from those lists instead of the inner controller. SendLaunchCycle starts a timer sized
 * from the stored Thermocycles, and GetCycleStates reports from that timer, so a launch must come
 * before the state polls for timed completion.
 */
using CommonData.Managers.XMLParser;
using CommonDataEnumTypes;
using CommonException;

using GalvoTro.Injection;

using Robotic.BoardCommunication;
using Robotic.InputOutputSensors;
using Robotic.RoboticCommand;
using Robotic.Thermocycler;

using Simulation.Base;
using Simulation.Base.Helper;
using Simulation.Base.Interfaces;

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace Simulation.Robotic.Modules
{
  /// <summary>
  /// Implements the same interface as the IThermo it receives and forwards to it, and passes the
  /// simulation invoker to the base class.
  /// </summary>
  public class ThermoSimulation : SimulationDecoratorBase, IThermo
  {
    private readonly IThermo _thermo;
    private readonly IInputOutputSensors _inputOutPutSensors;


    /// <summary>
    /// Two probes, one per thermocycler module, picked by the byte value of ThermoID. Each answers
    /// true only when its ModuleSimulated reference applies.
    /// </summary>
    private Func<bool>[] _thermocyclerModuleN_Simulation;

    /// <summary>
    /// Expected length of the running cycle in seconds, counted from startCmd. The value -1 means
    /// no timed cycle, which lets SendLaunchCycle start the timer only once and lets GetCycleStates
    /// reset it when it expires.
    /// </summary>
    private int _thermocycleDuration = -1;
    private DateTime startCmd;

    /// <summary>
    /// Local activation mirror: slot 0 is sup, slot 1 is the fan, and slots 2–7 are PIDs 1–6. PID n
    /// therefore lives at slot n+1, and each heating plate's PID pair occupies two adjacent slots.
    /// </summary>
    private List<bool> _activationStates = new List<bool> { false, false, false, false, false, false, false, false };
    /// <summary>
    /// Last setpoint for each PID, with PID n at slot n-1. ReadTempPID returns these values while
    /// simulated readings are on.
    /// </summary>
    private List<float> _temperaturesPID = new List<float> { 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f };

    /// <summary>
    /// Set by UpdateStates. While it is true, the read methods answer from the local lists and skip
    /// the inner controller.
    /// </summary>
    private bool _simulatedTemps;

    /// <summary>
    /// Holds the last canned error code chosen by ReadErrorPID.
    /// </summary>
    private byte _errorPidCodeCustomSimulation;

    public IBoardDriver ThermoBoardDriver
    {
      get => _thermo.ThermoBoardDriver;
      set
      {
        _thermo.ThermoBoardDriver = value;
      }
    }

    public ThermoSimulation(IThermo thermo, IInputOutputSensors inputOutPutSensors, ISimulationInvoker invoker) : base(invoker)
    {
      _thermo = thermo;
      _inputOutPutSensors = inputOutPutSensors;

      // Order matters: IsModuleInSimulationMode picks position 0 or 1 by the byte value of
      // ThermoID.
      _thermocyclerModuleN_Simulation = new Func<bool>[]
      {
        ThermocyclerModule1_Simulation,
        ThermocyclerModule2_Simulation,
      };
    }

    public ThermoID ThermoID
    {
      get => _thermo.ThermoID;
      set
      {
        _thermo.ThermoID = value;


        // The sensor module receives the IsModuleInSimulationMode method itself, not a boolean, so
        // it re-evaluates simulation mode each time it asks. ThermoID is read back after the inner
        // set, so the stored value decides which flag is assigned.
        if (_inputOutPutSensors != null)
        {
          if (ThermoID == ThermoID.TC1)
            _inputOutPutSensors.IsTC1ModuleSimulated = IsModuleInSimulationMode;
          else if (ThermoID == ThermoID.TC2)
            _inputOutPutSensors.IsTC2ModuleSimulated = IsModuleInSimulationMode;
        }
      }
    }

    public List<ThermoCycle> Thermocycles
    {
      get => _thermo.Thermocycles;
      set
      {
        _thermo.Thermocycles = value;
      }
    }

    public event Action<IManagedException> NotifyFeaturesInFault
    {
      // Subscribers are attached straight to the inner controller, so this wrapper never raises
      // the event itself.
      add => _thermo.NotifyFeaturesInFault += value;

      remove => _thermo.NotifyFeaturesInFault -= value;
    }

    public void Initialize()
    {
      // The real path runs the inner initialization. ModuleInitializationByRobot waits two seconds
      // and clears every ModuleStatus flag. Success only clears InFault and sets READY, without
      // touching hardware.
      SimulateMethod(() =>
      {
        RoboticManager.Execute(() => _thermo.Initialize());
      },
      (SimulationReference.ModuleInitializationByRobot, () =>
      {
        Thread.Sleep(2000);
        foreach (ModuleStatus value in Enum.GetValues(typeof(ModuleStatus)))
        {
          ChangeStatus(false, value);
        }
      }),
      (SimulationReference.Success, () =>
      {
        ChangeStatus(false, ModuleStatus.InFault);
        ChangeStatus(true, ModuleStatus.READY);
      }));
    }

    public void StopAll()
    {
      _thermo.StopAll();
    }

    public ModuleStatus Status => _thermo.Status;
    public bool IsReady => _thermo.IsReady;
    public bool IsStopped => _thermo.IsStopped;

    /// <summary>
    /// The null-conditional makes this a no-op when no inner controller was given.
    /// </summary>
    public void ChangeStatus(bool value, params object[] newStatus) => _thermo?.ChangeStatus(value, newStatus);

    public void CheckStatus(MethodInfo methodInfo)
    {
      _thermo.CheckStatus(methodInfo);
    }

    public void SetTemperatureParameters(float minTemp, float maxTemp, float regulationTolerance, uint stabilizationTime, uint maxTimeError)
    {
      // This call and the cycle-programming calls below keep no local state; they only run the
      // inner call through RoboticManager.Execute.
      RoboticManager.Execute(() => _thermo.SetTemperatureParameters(minTemp, maxTemp, regulationTolerance, stabilizationTime, maxTimeError));
    }

    public void SetCycleStep(HeatingPlateID HP, byte cycleStep, ushort duration, float tempsol, float slopesol)
    {
      RoboticManager.Execute(() => _thermo.SetCycleStep(HP, cycleStep, duration, tempsol, slopesol));
    }

    public void GetCycleStep(HeatingPlateID HP, byte cycleStep)
    {
      RoboticManager.Execute(() => _thermo.GetCycleStep(HP, cycleStep));
    }

    public void SetCycleLoop(HeatingPlateID HP, byte cycleLoop, byte niteration, byte idStartLoop, byte idEndLoop)
    {
      RoboticManager.Execute(() => _thermo.SetCycleLoop(HP, cycleLoop, niteration, idStartLoop, idEndLoop));
    }

    public void LaunchCycle(HeatingPlateID HP, byte NbLoops, byte idEndCycle, bool activation)
    {
      RoboticManager.Execute(() => _thermo.LaunchCycle(HP, NbLoops, idEndCycle, activation));
    }

    public void StopAllCycles()
    {
      RoboticManager.Execute(() => _thermo.StopAllCycles());
    }

    public void UpdateStates(bool force = false)
    {
      // A simulated module never reaches hardware; setting the flag alone switches every read to
      // local state.
      if (IsModuleInSimulationMode())
      {
        _simulatedTemps = true;
        return;
      }

      // Clearing the flag before the real refresh keeps reads on hardware. The Success alternative
      // instead turns simulated readings on.
      SimulateMethod(() =>
      {
        _simulatedTemps = false;
        RoboticManager.Execute(() => _thermo.UpdateStates(force));
      },
        (SimulationReference.Success, () =>
        {
          _simulatedTemps = true;
        }));
    }

    public bool ReadRegulationStatePID(char pid)
    {
      // While simulated, regulation is always reported as reached.
      if (_simulatedTemps)
        return true;

      return RoboticManager.Execute(() => _thermo.ReadRegulationStatePID(pid));
    }

    public bool ReadRegulationStateHP(HeatingPlateID HP)
    {
      if (_simulatedTemps)
        return true;

      return RoboticManager.Execute(() => _thermo.ReadRegulationStateHP(HP));
    }

    public bool ReadActivationPID(char pid)
    {
      if (_simulatedTemps)
      {
        // PID characters '1'..'6' map to activation slots 2..7, so '3' reads slot 4. Any other
        // character reports inactive.
        return pid switch
        {
          '1' => _activationStates[2],
          '2' => _activationStates[3],
          '3' => _activationStates[4],
          '4' => _activationStates[5],
          '5' => _activationStates[6],
          '6' => _activationStates[7],
          _ => false
        };
      }

      return RoboticManager.Execute(() => _thermo.ReadActivationPID(pid));
    }

    public byte ReadErrorPID(char pid)
    {
      // A simulated module reports code 0 without consulting hardware or the alternatives.
      if (IsModuleInSimulationMode())
        return 0;

      // Success, Failure1 and Failure2 yield codes 0, 4 and 8, and each code is also stored in
      // _errorPidCodeCustomSimulation.
      return SimulateMethod(() => RoboticManager.Execute(() => _thermo.ReadErrorPID(pid)),
        (SimulationReference.Success, () =>
        {
          _errorPidCodeCustomSimulation = 0;
          return _errorPidCodeCustomSimulation;
        }),
        (SimulationReference.Failure1, () =>
        {
          _errorPidCodeCustomSimulation = 4;
          return _errorPidCodeCustomSimulation;
        }),
        (SimulationReference.Failure2, () =>
        {
          _errorPidCodeCustomSimulation = 8;
          return _errorPidCodeCustomSimulation;
        }));
    }

    public float ReadTempPID(char pid)
    {
      if (_simulatedTemps)
      {
        // Characters '1'..'6' return the value last stored by SetTemperature, or 0 after a
        // deactivation. Other characters give 0.
        return pid switch
        {
          '1' => _temperaturesPID[0],
          '2' => _temperaturesPID[1],
          '3' => _temperaturesPID[2],
          '4' => _temperaturesPID[3],
          '5' => _temperaturesPID[4],
          '6' => _temperaturesPID[5],
          _ => 0.0f
        };
      }

      return RoboticManager.Execute(() => _thermo.ReadTempPID(pid));
    }

    public ushort ReadPwmPID(char pid)
    {
      if (_simulatedTemps)
        return (ushort)(pid - '0'); // retourne le numéro de pid !?

      return RoboticManager.Execute(() => _thermo.ReadPwmPID(pid));
    }

    public void SetActivationStates(bool sup, bool fan, bool pid1, bool pid2, bool pid3, bool pid4, bool pid5, bool pid6)
    {
      // Replacing the whole list keeps the same eight-slot layout as the field.
      _activationStates = new List<bool> { sup, fan, pid1, pid2, pid3, pid4, pid5, pid6 };

      RoboticManager.Execute(() => _thermo.SetActivationStates(sup, fan, pid1, pid2, pid3, pid4, pid5, pid6));
    }

    public int SendCycleSteps(HeatingPlateID HP)
    {
      return RoboticManager.Execute(() => _thermo.SendCycleSteps(HP));
    }

    public int SendCycleLoops(HeatingPlateID HP)
    {
      return RoboticManager.Execute(() => _thermo.SendCycleLoops(HP));
    }

    public void SendLaunchCycle(bool HP1State, bool HP2State, bool HP3State)
    {
      // Each heating plate drives two consecutive PIDs: HP1 sets slots 2–3 (PIDs 1–2), HP2 slots
      // 4–5 and HP3 slots 6–7. Sup and fan are forced on.
      _activationStates[0] = true;   // sup
      _activationStates[1] = true;// fan
      _activationStates[2] = HP1State;
      _activationStates[3] = HP1State;
      _activationStates[4] = HP2State;
      _activationStates[5] = HP2State;
      _activationStates[6] = HP3State;
      _activationStates[7] = HP3State;

      if (HP1State || HP2State || HP3State)
      {
        // The timer starts only when none is running, so relaunching during a cycle keeps the
        // first start time and duration.
        if (_thermocycleDuration < 0)
        {
          ComputeThermocycleDuration();
          startCmd = DateTime.UtcNow;
        }
      }
      else
      {
        // Launching with every plate off cancels the timer. GetCycleStates then returns the same
        // tuple it gives after expiry.
        _thermocycleDuration = -1;
      }
      RoboticManager.Execute(() => _thermo.SendLaunchCycle(HP1State, HP2State, HP3State));
    }

    public void SetTemperature(char pid, float temperature)
    {
      // '0' addresses all six PIDs, while '1'..'6' address one slot each, so '4' writes slot 3.
      // Other characters only reach the inner controller.
      if (pid == '0')
      {
        _temperaturesPID[0] = temperature;
        _temperaturesPID[1] = temperature;
        _temperaturesPID[2] = temperature;
        _temperaturesPID[3] = temperature;
        _temperaturesPID[4] = temperature;
        _temperaturesPID[5] = temperature;
      }
      else if (pid >= '1' && pid <= '6')
      {
        _temperaturesPID[pid - '1'] = temperature;
      }

      RoboticManager.Execute(() => _thermo.SetTemperature(pid, temperature));
    }

    public void SetPIDRegulation(char pid, bool activation)
    {
      if (pid >= '1' && pid <= '6')
      {
        // '/' is the character just before '0', so pid - '/' equals the digit plus one: '1' gives
        // slot 2 and '6' gives slot 7, matching the activation layout. Deactivating also zeroes
        // that PID's stored temperature at slot digit-1.
        _activationStates[pid - '/'] = activation;

        if (!activation)
          _temperaturesPID[pid - '1'] = 0.0f;
      }

      RoboticManager.Execute(() => _thermo.SetPIDRegulation(pid, activation));
    }

    public float GetPIDSetPoints(char pid)
    {
      if (IsModuleInSimulationMode())
      {
        // NextSingle yields values in [0,1), so each simulated setpoint for PIDs '1'..'6' lies in
        // [0,100) and changes on every call.
        var random = new Random();
        return pid switch
        {
          '1' => (random.NextSingle() * 100),
          '2' => (random.NextSingle() * 100),
          '3' => (random.NextSingle() * 100),
          '4' => (random.NextSingle() * 100),
          '5' => (random.NextSingle() * 100),
          '6' => (random.NextSingle() * 100),
          _ => 0.0f
        };
      }

      return RoboticManager.Execute(() => _thermo.GetPIDSetPoints(pid));
    }

    public void SetHPRegulation(HeatingPlateID HP, bool activation)
    {
      // A plate with integer value n owns activation slots 2n+2 and 2n+3 and temperature slots 2n
      // and 2n+1. For example, n=1 gives activation slots 4 and 5 and temperature slots 2 and 3.
      _activationStates[(int)HP * 2 + 2] = activation;
      _activationStates[(int)HP * 2 + 3] = activation;

      if (!activation)
      {
        _temperaturesPID[(int)HP * 2] = 0.0f;
        _temperaturesPID[(int)HP * 2 + 1] = 0.0f;
      }

      RoboticManager.Execute(() => _thermo.SetHPRegulation(HP, activation));
    }

    public (bool started, ushort numberLoops, bool complete, byte id) GetCycleStates(HeatingPlateID HP)
    {
      if (IsModuleInSimulationMode())
      {
        // Passing null means no plate is forced into error.
        return SimulatedGetCycleState(null);
      }
      else
      {
        // Failure1 makes only HP2 fail; every other plate still gets timer-based states.
        return SimulateMethod(() => RoboticManager.Execute(() => _thermo.GetCycleStates(HP)),
          (SimulationReference.Success, () => SimulatedGetCycleState(null)),
          (SimulationReference.Failure1, () => SimulatedGetCycleState(HeatingPlateID.HP2)));
      }

      (bool ExecInProgress, ushort temp, bool execStatus, byte error) SimulatedGetCycleState(HeatingPlateID? errorHP)
      {
        // Comparing the plain enum with a null errorHP is false. The failing plate has both of its
        // PID slots switched off and reports (false, 1, true, 5).
        if (HP == errorHP)
        {
          _activationStates[(int)HP * 2 + 2] = false;
          _activationStates[(int)HP * 2 + 3] = false;
          return (false, 1, true, 5);

        }
        else if (_thermocycleDuration < 0)
        {
          // Reached when no cycle is timed: it was never launched, was cancelled, or has already
          // expired.
          return (true, 1, false, 0);
        }
        else if (DateTime.UtcNow >= startCmd.AddSeconds(_thermocycleDuration))
        {
          // Example: with a 160 s duration launched at time T, polls before T+160 return (false,
          // 1, false, 0). The first poll at or after T+160 resets the timer and returns (true, 1,
          // false, 0).
          _thermocycleDuration = -1;
          return (true, 1, false, 0);
        }
        else
        {
          return (false, 1, false, 0);
        }
      }
    }

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
    {
      add => _thermo.PropertyChanged += value;

      remove => _thermo.PropertyChanged -= value;
    }

    private void ComputeThermocycleDuration()
    {
      // The result is the largest of the three plates' totals, so the timer lasts until the
      // longest plate would finish.
      _thermocycleDuration = 0;
      int currentLoopDuration = 0;
      // Indexes 0..2 are read, so Thermocycles needs at least three entries. A null plate or a
      // null step list is skipped.
      for (int heatingPlateIndex = 0; heatingPlateIndex < 3; heatingPlateIndex++)
      {
        if (Thermocycles[heatingPlateIndex] != null && Thermocycles[heatingPlateIndex].StepsList != null)
        {
          // Example: steps 1, 2 and 3 lasting 10, 20 and 30 s, with one loop over steps 2–3
          // repeated 3 times, give 10 + 20×3 + 30×3 = 160 s.
          foreach (Step step in Thermocycles[heatingPlateIndex].StepsList)
          {
            if (Thermocycles[heatingPlateIndex].LoopsList != null)
            {
              foreach (Loop loop in Thermocycles[heatingPlateIndex].LoopsList)
              {
                // If current step is in current loop, add duration for (repetitions-1)
                if (step.Id >= loop.IdStartLoop && step.Id <= loop.IdEndLoop)
                  currentLoopDuration += step.Duration * (loop.NbIter - 1);
              }
              currentLoopDuration += step.Duration; // Add duration for the step itself
            }
          }
          // Maximal duration for the current heating plate
          _thermocycleDuration = Math.Max(_thermocycleDuration, currentLoopDuration);
          // Reset so the next plate's total starts from zero.
          currentLoopDuration = 0;
        }
      }
    }

    public void SetFeaturesInFault(IManagedException reason)
    {
      _thermo.SetFeaturesInFault(reason);
    }

    private bool IsModuleInSimulationMode()
    {
      // Without an inner controller, the module counts as not simulated.
      return _thermo != null ? _thermocyclerModuleN_Simulation[(byte)ThermoID]() : false;
    }

    public bool ThermocyclerModule1_Simulation()
    {
      // The real path answers false, and the ModuleSimulated alternative answers true.
      return SimulateMethod(() => false, (SimulationReference.ModuleSimulated, () => { return true; }));
    }
    public bool ThermocyclerModule2_Simulation()
    {
      // Same probe as above, for the second module.
      return SimulateMethod(() => false, (SimulationReference.ModuleSimulated, () => { return true; }));
    }

    public IRoboticCmd WaitEndCmd(IRoboticCmd cmd, int timeout, bool throwException = false)
    {
      return RoboticManager.Execute(() => _thermo.WaitEndCmd(cmd, timeout, throwException));
    }

    public void ActivateFan(bool activate)
    {
      // The fan slot is updated before the direct call, so GetFanState reflects it while simulated
      // readings are on.
      _activationStates[1] = activate;
      _thermo.ActivateFan(activate);
    }
    public FanStatus GetFanState()
    {
      if (_simulatedTemps)
        return _activationStates[1] ? FanStatus.On : FanStatus.Off;
      return _thermo.GetFanState();
    }
    /// <summary>
    /// The lid states and the parameter and offset methods below go straight to the inner
    /// controller, bypassing both RoboticManager.Execute and simulation.
    /// </summary>
    public LidLockStatus GetLidLockState()
    {
      return _thermo.GetLidLockState();
    }
    public LidUnlockStatus GetLidUnlockState()
    {
      return _thermo.GetLidUnlockState();
    }
    public (float, float) GetOtherTemperatures()
    {
      // NextSingle yields values in [0,1), so the simulated pair lies in [34.5,35.5) and
      // [23.4,24.4) and differs on each call.
      if(_simulatedTemps)
        return (34.5f + new Random().NextSingle(), 23.4f + new Random().NextSingle());
      return _thermo.GetOtherTemperatures();
    }
    public void LoadParameters()
    {
      _thermo.LoadParameters();
    }
    public (float, float) GetTemperatureRange()
    {
      return _thermo.GetTemperatureRange();
    }
    public float[] GetOffsetsTemperature()
    {
      return _thermo.GetOffsetsTemperature();
    }
    public void SaveOffsetsTemperature(float[] values)
    {
      _thermo.SaveOffsetsTemperature(values);
    }
    public void ImportOffsetsTemperature(string fullName)
    {
      _thermo.ImportOffsetsTemperature(fullName);
    }
    public void ExportOffsetsTemperature(float[] values, string fullName)
    {
      _thermo.ExportOffsetsTemperature(values, fullName);
    }

    public void ResetOffsetsTemperature()
    {
      _thermo.ResetOffsetsTemperature();
    }
    public void ChangeThermoRegulationTimeout(uint? newMaxTimeError)
    {
      _thermo.ChangeThermoRegulationTimeout(newMaxTimeError);
    }
  }
}
