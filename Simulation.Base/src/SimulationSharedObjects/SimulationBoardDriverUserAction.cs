using System;

namespace Simulation.Base.SimulationSharedObjects;

public class SimulationBoardDriverUserAction : ISimulationBoardDriverUserAction
{
    // Describes the OCDevent requested manualy by the user on simulation pane.

    public event Action<CommonDataEnumTypes.RoboticAxisID>? SimulationOCDEvent;

    /// <summary>
    /// Only raises the event; nothing runs when no handler is attached.
    /// </summary>
    public void RaiseOCDEvent(CommonDataEnumTypes.RoboticAxisID axis)
    {
        SimulationOCDEvent?.Invoke(axis);
    }
}
