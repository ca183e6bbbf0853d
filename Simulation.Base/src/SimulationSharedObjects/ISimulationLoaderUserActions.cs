namespace Simulation.Base.SimulationSharedObjects;

using System;
using System.Threading;
using CommonDataEnumTypes;

/// <summary>
/// Classes inheriting from this interface share user actions concerning loader.
/// </summary>
public interface ISimulationLoaderUserActions
{
    /// <summary>
    /// Load user actions simulated with events.
    /// </summary>
    event Action<LoaderLocation> SimulationNCTFromLoaderToWT;
    /// <summary>
    /// Raised when a simulated user moves an NCT from the WT back to a loader location.
    /// </summary>
    event Action<LoaderLocation> SimulationNCTFromWtToLoader;
    event Action SimulationNctToRetrieveByUser;

    /// <summary>
    /// Register functions to be called by user.
    /// </summary>
    void NotifyUserMoveNCTFromLoaderToWt(LoaderLocation roboticLocation);

    /// <summary>
    /// Raises SimulationNCTFromWtToLoader for the given location.
    /// </summary>
    void NotifyUserMoveNCTFromWtToLoader(LoaderLocation roboticLocation);

    void NotifyUserToRetrieveOrPushBackNCT();

    /// <summary>
    /// Lets loader simulation block until a simulated user action releases it.
    /// </summary>
    ManualResetEvent LoaderResetEvent { get; }
}
