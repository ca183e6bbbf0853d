namespace Simulation.Base.SimulationSharedObjects;

using System;
using CommonDataEnumTypes;

/// <summary>
/// Classes inheriting from this interface share user actions concerning the board driver.
/// </summary>
public interface ISimulationBoardDriverUserAction
{
    /// <summary>
    /// Load user actions simulated with events.
    /// </summary>
    event Action<RoboticAxisID> SimulationOCDEvent;

    /// <summary>
    /// Register functions to be called by user.
    /// </summary>
    void RaiseOCDEvent(RoboticAxisID axis);
}
