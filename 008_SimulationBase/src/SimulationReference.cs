namespace Simulation.Base;

/// <summary>
/// Reference of a simulation.
/// </summary>
public enum SimulationReference
{
    /// <summary>
    /// Default simulated value, the simulation will always have the same behavior.
    /// </summary>
    StandardSimulation,

    /// <summary>
    /// An error has been simulated.
    /// </summary>
    ThrowException,

    /// <summary>
    /// A specified custom behavior has been simulated.
    /// </summary>
    CustomSimulation,

    /// <summary>
    /// Requires a user action, the simulation is halted until the user acts.
    /// </summary>
    UserInteraction,

    /// <summary>
    /// Real time simulation, which can be specific additional data files must be provided
    /// </summary>
    RealTimeSimulation,

    /// <summary>
    /// PCR temperature between the min and nominal value
    /// </summary>
    InternalTemperatureOk,

    /// <summary>
    /// PCR temperature is not the nominal and not too hot or too cold
    /// event gsm is sent: GsmInternalTemperatureNotOk
    /// </summary>
    InternalTemperatureWarning,

    /// <summary>
    /// PCR temperature is too cold or too hot
    /// event gsm is sent: GsmInternalTemperatureNotOk
    /// error is transmitted to the client: FunctionOperationFailed_Tinn_OutOfTemperatureRange_RobManipulatorSrv
    /// </summary>
    InternalTemperatureExcessive,

    /// <summary>
    /// The simulation return that the user insert two NCTs at the same time
    /// </summary>
    TwoNctInsertedAtSameTime,

    /// <summary>
    /// A value out of acceptable range has been simulated.
    /// </summary>
    OutOfRangeValue,

    /// <summary>
    /// To let a simulation play what it does, if not current simulation is defined.
    /// </summary>
    No,
}
