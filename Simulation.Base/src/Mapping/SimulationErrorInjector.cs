using CommonData.Data;
using CommonException.Data;
using Simulation.Base.Interfaces;

namespace Simulation.Base.Mapping;

/// <summary>
/// Injects error codes in order to simulate errors.
/// </summary>
public class SimulationErrorInjector : ISimulationErrorInjector
{
    /// <summary>
    /// Each robotic fault links an error code to the module and method that would report it.
    /// </summary>
    private List<RoboticFault> RoboticFaultList;

    private RoboticFault? _functionInFault;

    public SimulationErrorInjector()
    {
        CreateRoboticFaultList();
    }

    /// <summary>
    /// Fills in the robotic fault list that will be used to return the fault corresponding to the simulated error code.
    /// </summary>
    private void CreateRoboticFaultList()
    {
        // The first entry whose ErrorCode matches wins; an error code not in this list leaves no
        // fault injected.
        RoboticFaultList = new()
        {
            new RoboticFault{ErrorCode = ErrorCodes.TempWarning, AbnormalSituationCode = "FOP007", MethodName = "SetExpoTime", ModuleName = "ICameraBoardDriver"},
            new RoboticFault{ErrorCode = ErrorCodes.CaptureWarning, AbnormalSituationCode = "FOP006", MethodName = "GetImage", ModuleName = "ICameraBoardDriver"},
            new RoboticFault { ErrorCode = ErrorCodes.IllumEnvWarning,AbnormalSituationCode = "FPO003", MethodName = "IsNewImageAvailable", ModuleName = "ICameraBoardDriver" },
            new RoboticFault { ErrorCode = ErrorCodes.AbnormalLedTemperature, AbnormalSituationCode = "FPO004",MethodName = "BData_B_ReadLedRegul", ModuleName = "IBoardDriver" },
        };
    }

    /// <inheritdoc />
    public void InjectErrorCode(ErrorCodes errorCode) =>
        _functionInFault = RoboticFaultList.FirstOrDefault(a => a.ErrorCode == errorCode);


    // For test purpose
    /// <inheritdoc />
    public RoboticFault? GetRoboticFunctionInFault()
    {
        // Reads and resets lock on this instance, but InjectErrorCode and
        // IsTriggeredFunctionInFault do not take the lock.
        lock (this)
        {
            return _functionInFault;
        }
    }

    /// <inheritdoc />
    public void ResetRoboticFunctionInfault()
    {
        lock (this)
        {
            _functionInFault = null;
        }
    }

    /// <inheritdoc />
    public bool IsTriggeredFunctionInFault() => (_functionInFault != null);

    /// <inheritdoc />
    public List<RoboticFault> GetRoboticFaultList() => RoboticFaultList;
}
