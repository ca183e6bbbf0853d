/*
 * Thermocycler log contract: Start for one thermocycler, start and end marks for partition,
 * amplifying and release steps, and StopAndSave. The amplifying start takes three heating plate
 * flags and its end takes a result tuple.
 */
namespace Supervision.Management.WorkActions.Helpers
{
    internal interface IThermoLogFile
    {
        void Start(CommonDataEnumTypes.ThermoID thermoId);
        void StopAndSave();
        void StartPartitionStep();
        void EndPartitionStep();
        void StartAmplifyingStep(bool startHP1, bool startHP2, bool startHP3);
        void EndAmplifyingStep((CommonDataEnumTypes.ThermoID thermoId, CommonDataEnumTypes.HeatingPlateID heatingPlateId, bool wasAmplifyingChip, bool wasTerminated) values);
        void StartReleaseStep();
        void EndReleaseStep();    
    }
}
