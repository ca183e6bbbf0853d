namespace Simulation.Base.SimulationSharedObjects;

using System;
using System.Threading;
using CommonDataEnumTypes;

/// <summary>
/// Classes inheriting from this interface share access to events for the HW alarm to be acknowledged.
/// </summary>
public interface ISimulationResetEvent
{
    /// <summary>
    /// Use to wait until a reset of the lid lock.
    /// </summary>
    ManualResetEvent LidLockManualResetEvent { get; }

    /// <summary>
    /// Event notifying that a move lid command has been detected.
    /// </summary>
    event Action<string> SimulationMoveLid;

    /// <summary>
    /// Notify that a reset of the specified lid lock has been did.
    /// </summary>
    /// <param name="thermo">thermo ID in which the driver has detected a lid lock error</param>
    /// <param name="request">request of open or close lid</param>
    void NotifyMoveLid(ThermoID thermo, LidRequest request);
}
