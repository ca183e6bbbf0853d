using System;
using System.Collections.Generic;

namespace Simulation.Base.SimulationSharedObjects;

/// <summary>
/// Classes inheriting from this interface share user actions concerning nct insertion.
/// </summary>
public interface ISimulationNctInsertRetrieveUserActions
{
    /// <summary>
    /// Load user actions simulated with events.
    /// </summary>
    event Action<bool> SimulationNctInserted;
    /// <summary>
    /// Raised when a simulated user retrieves an NCT.
    /// </summary>
    event Action SimulationNctRetrievedByUser;
    event Action SimulationNctPushBackByUser;
    /// <summary>
    /// Raised to ask for barcodes, which are answered through SimuSendBarcode.
    /// </summary>
    event Action SimuRequestBarcode;
    event Action<List<string>> SimuSendBarcode;
    /// <summary>
    /// Register functions to be called by user.
    /// </summary>
    void SimuNCTInserted();

    void SimuNCTRetrievedByUser();

    void SimuNCTPushBackByUser();

    /// <summary>
    /// Returns whether the barcode request could be passed on.
    /// </summary>
    bool RequestBarcodes();

    void SendBarcodes(List<string> barcodes);

    /// <summary>
    /// Reports whether the simulation tools are connected.
    /// </summary>
    void SimulationToolsConnection(bool connected);
}
