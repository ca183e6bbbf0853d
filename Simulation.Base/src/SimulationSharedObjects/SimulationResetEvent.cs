using System;
using System.Threading;

namespace Simulation.Base.SimulationSharedObjects;

public class SimulationResetEvent : ISimulationResetEvent
{
    /// <summary>
    /// Created signaled, so waiters pass until someone resets it.
    /// </summary>
    public ManualResetEvent LidLockManualResetEvent { get; } = new(true);
    // Describes the lid movement asked by the user on simulation pane
    // Never reset automatically, must be explicitly reset.
    public event Action<string>? SimulationMoveLid;

    public void NotifyMoveLid(CommonDataEnumTypes.ThermoID thermo, CommonDataEnumTypes.LidRequest request)
    {
        // Message reads like "Open lid for Thermo1", built from the enum names.
        SimulationMoveLid?.Invoke($"{request} lid for {thermo}");
    }
}
