/*
 * Relays user actions from the simulation pane about inserting, retrieving and pushing back an
 * NCT, and about exchanging barcodes. Each NCT action first updates the insertion-area sensors
 * through the injected sensor object, whose own change event fires, and then raises its matching
 * event here. A tool-connected flag, set through SimulationToolsConnection, is carried by
 * SimulationNctInserted.
 */
using System;
using System.Collections.Generic;

namespace Simulation.Base.SimulationSharedObjects;

public class SimulationNctInsertRetrieveUserActions : ISimulationNctInsertRetrieveUserActions
{
    public event Action<bool>? SimulationNctInserted;

    public event Action? SimulationNctRetrievedByUser;

    public event Action? SimulationNctPushBackByUser;

    public event Action? SimuRequestBarcode;

    public event Action<List<string>>? SimuSendBarcode;

    private readonly ISimulationSensorsUserActions _simulationSensorsUserActions;

    /// <summary>
    /// This is false until SimulationToolsConnection sets it.
    /// </summary>
    private bool _simulationToolConnected;

    public SimulationNctInsertRetrieveUserActions(ISimulationSensorsUserActions simulationSensorsUserActions)
    {
        _simulationSensorsUserActions = simulationSensorsUserActions;
        _simulationToolConnected = false;
    }

    /// <summary>
    /// Updates sensors, then raises SimulationNctInserted with the tool-connected state.
    /// </summary>
    public void SimuNCTInserted()
    {
        _simulationSensorsUserActions.SetInsertAreaSensorsInCase4NctInserted();

        SimulationNctInserted?.Invoke(_simulationToolConnected);
    }

    public void SimuNCTRetrievedByUser()
    {
        _simulationSensorsUserActions.SetInsertAreaSensorsInCase5InsertionAreaEmpty();

        SimulationNctRetrievedByUser?.Invoke();
    }

    public void SimuNCTPushBackByUser()
    {
        _simulationSensorsUserActions.SetInsertAreaSensorsAfterPushBackFromRetrieve();

        SimulationNctPushBackByUser?.Invoke();
    }

    /// <summary>
    /// Returns false when no handler is attached to SimuRequestBarcode, and true once the attached
    /// handlers have been called.
    /// </summary>
    public bool RequestBarcodes()
    {
        if (SimuRequestBarcode == null)
        {
            return false;
        }

        SimuRequestBarcode?.Invoke();
        return true;
    }

    public void SendBarcodes(List<string> barcodes)
    {
        SimuSendBarcode?.Invoke(barcodes);
    }

    public void SimulationToolsConnection(bool connected)
    {
        _simulationToolConnected = connected;
    }
}
