namespace Simulation.Base.Interfaces;

using CommonData.Data;
using CommonException.Data;

/// <summary>
/// Errors injected in methods in situation where a HW error would occur.
/// </summary>
public interface ISimulationErrorInjector
{
    /// <summary>
    /// Function used to inject errors in an ErrorInjector.
    /// These functions will return null, empty structures or will raise an exception.
    /// </summary>
    void InjectErrorCode(ErrorCodes errorCode);

    /// <summary>
    /// Get the list of available robotic fault.
    /// </summary>
    List<RoboticFault> GetRoboticFaultList();

    /// <summary>
    /// Get the robotic fault.
    /// </summary>
    RoboticFault? GetRoboticFunctionInFault();

    /// <summary>
    /// Reset the robotic function fault to null.
    /// </summary>
    void ResetRoboticFunctionInfault();

    /// <summary>
    /// Give if a robotic fault has been saved.
    /// </summary>
    /// <returns>True if a function was faulty</returns>
    bool IsTriggeredFunctionInFault();
}
