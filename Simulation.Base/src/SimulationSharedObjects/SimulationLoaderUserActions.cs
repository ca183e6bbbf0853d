using System;
using System.Threading;

namespace Simulation.Base.SimulationSharedObjects;

public class SimulationLoaderUserActions : ISimulationLoaderUserActions
{
    // Describes the event NCTPresence transition done manually by the user
    // on simulation pane for loader.
    public event Action<CommonDataEnumTypes.LoaderLocation>? SimulationNCTFromLoaderToWT;

    // Describes the event NCTPresence transition done manually by the user
    // on simulation pane for loader.
    public event Action<CommonDataEnumTypes.LoaderLocation>? SimulationNCTFromWtToLoader;
    /// <summary>
    /// Created signaled; waiters block only after an explicit reset.
    /// </summary>
    public ManualResetEvent LoaderResetEvent { get; } = new(true);

    // Describes the event NctToRetrieve transition done manually by the user
    // on simulation pane for loader.
    public event Action? SimulationNctToRetrieveByUser;

    public void NotifyUserMoveNCTFromLoaderToWt(CommonDataEnumTypes.LoaderLocation roboticLocation)
    {
        SimulationNCTFromLoaderToWT?.Invoke(roboticLocation);
    }

    public void NotifyUserMoveNCTFromWtToLoader(CommonDataEnumTypes.LoaderLocation roboticLocation)
    {
        SimulationNCTFromWtToLoader?.Invoke(roboticLocation);
    }

    /// <summary>
    /// One event covers both retrieve and push back; the handler must tell them apart.
    /// </summary>
    public void NotifyUserToRetrieveOrPushBackNCT()
    {
        SimulationNctToRetrieveByUser?.Invoke();
    }
}
