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

    /// <summary>
    /// Numbered alternatives whose meaning is given by each decorator (e.g. Reference0 a forced
    /// success, Reference1 a simulated answer or a failure, Reference2 a forced fault).
    /// </summary>
    Reference0,
    Reference1,
    Reference2,
    Reference3,

    /// <summary>
    /// The module is simulated as a whole: its _Simulation probe answers true.
    /// </summary>
    SimulationON,

    /// <summary>
    /// The thermocycler module is simulated as a whole.
    /// </summary>
    ModuleSimulated,

    /// <summary>
    /// The module answers from its simulated output (e.g. an axis keeps its position in memory).
    /// </summary>
    OUTPUT,

    /// <summary>
    /// The robot is reset in simulation instead of being initialized (its probe answers true).
    /// </summary>
    Reset,

    /// <summary>
    /// The simulated command fails.
    /// </summary>
    Error,

    /// <summary>
    /// The call succeeds, or fails with the first or the second simulated error code.
    /// </summary>
    Success,
    Failure1,
    Failure2,

    /// <summary>
    /// A sensor read succeeds on the first try, or fails on the second one.
    /// </summary>
    Success_1st_try,
    Error_2nd_try,

    /// <summary>
    /// The simulation is played by the controller itself, or goes through the external simulation
    /// tools (e.g. the LED pulser of the simulation folder).
    /// </summary>
    Internal,
    Client,

    /// <summary>
    /// The thermocycler initialization waits as if the robot initialized it.
    /// </summary>
    ModuleInitializationByRobot,

    /// <summary>
    /// The board driver answers in simulation for debugging.
    /// </summary>
    DEBUG_SIMULATION,

    /// <summary>
    /// The board driver or the barcode reader answers from the simulation client (user actions,
    /// injected over-current detections).
    /// </summary>
    FACTORY_DEFENSE,

    /// <summary>
    /// The NCT insertion is handled by the simulation client.
    /// </summary>
    NctHandledBySimulationGUI,

    /// <summary>
    /// The licence is opened as not cyphered.
    /// </summary>
    Opening,

    /// <summary>
    /// The simulated image of a scanned chip is given after the scan pause.
    /// </summary>
    SwitchColorScanChipGreen,

    /// <summary>
    /// The internal temperature is below the warning level, above it, or above the maximum.
    /// </summary>
    Temperature_Warning,
    Temperature_Max_1st,
    Temperature_Max_2nd,

    /// <summary>
    /// Pressure scenarios: a normal run, a module in error, a normal run whose pressure
    /// initialization fails, whose pump overshoots, whose thermocycler pressure undershoots, or
    /// whose thermocycler is too warm to be regulated.
    /// </summary>
    Normal,
    ModuleInError,
    NormalButInitPressureFailed,
    NormalButOverShoot,
    NormalButUnderShoot,
    NormalButWarmer,

    /// <summary>
    /// Closing or opening a thermocycler lid fails.
    /// </summary>
    CloseOpenLid_Should_Fail,
}
