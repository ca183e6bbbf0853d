/*
 * Exposes the global instrument and robotic modules by name, commands to stop them, and events for
 * instrument state changes and stop-all requests.
 */
using Robotic;
using CommonDataEnumTypes;

namespace Supervision.Management.Managers
{
    public interface IModuleReference
    {
        IGlobalInstrument GlobalInstrument { get; }
        IModuleBase GetModule(RoboticModuleName roboticModuleName);
        void StopInstrument();
        void StopAllRoboticModules();

        event Action<InstrumentState> InstrumentStateChanged;
        event Action InstrumentStopAllRequested;
    }
}
