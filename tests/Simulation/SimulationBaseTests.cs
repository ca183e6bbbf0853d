/*
 * Checks two behaviours of the simulation base. A decorator answers from its simulated alternative
 * only for methods that the loaded configuration lists under its type name, and runs the default
 * delegate for the others. An error thrown inside RoboticManager.Execute reaches the caller with
 * its code unchanged and leaves the module's Status at InFault.
 */
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using GalvoTro.Injection.Containers.Implementation;
using Robotic;
using Simulation.Base;
using Simulation.Base.Helper;
using Simulation.Base.Interfaces;
using Simulation.Robotic;
using Xunit;

namespace Tests.Simulation;

public class SimulationBaseTests
{
    public class ProbeSimulation : SimulationDecoratorBase
    {
        public ProbeSimulation(ISimulationInvoker invoker) : base(invoker) { }
        /// <summary>
        /// The default delegate returns false and the SimulationON alternative returns true, so the
        /// returned bool shows which of the two ran.
        /// </summary>
        public bool Probe_Simulation() => SimulateMethod(defaultMethod: () => false, simulation: (SimulationReference.SimulationON, () => true));
        public bool Open() => SimulateMethod(() => false, (SimulationReference.SimulationON, () => true));
    }

    [Fact]
    public void ListedDecoratorAnswersFromTheSimulationAndRunsTheRealCallForAMethodItDoesNotList()
    {
        var container = new InjectionContainer();
        new SimulationBaseBoot().Register(container);
        // The configuration is loaded before the decorator is resolved, and it is keyed by the
        // class name ProbeSimulation and the method name Probe_Simulation.
        container.Resolve<ISimulationAccessor>().LoadConfiguration(SimulationFileLoaderHelper.ReadAsSimulationJsonFile(
            """{"SimulationConfiguredByTypeName": {"ProbeSimulation": {"AlternativesByMethodName": {"Probe_Simulation": {"IsEnabled": true, "CurrentAlternative": "SimulationON", "AvailableAlternatives": ["SimulationON"]}}}}}"""));
        var probe = container.Resolve<ProbeSimulation>();

        Assert.True(probe.Probe_Simulation());
        // Open appears nowhere in the JSON, so its default delegate runs and it returns false.
        Assert.False(probe.Open());
    }

    public class ProbeModule : ModuleBase
    {
        public ProbeModule() : base(null, null) { }
        public void Open() => throw new ManagedException(ErrorCodes.PinchNotOpened, "pinch");
    }

    [Fact]
    public void ModuleErrorKeepsItsCodeAndPutsTheModuleInFaultWhenNoFaultHandlerListens()
    {
        var module = new ProbeModule();

        // No fault handler is registered in this test, which is the case the test name describes.
        var error = Assert.Throws<ManagedException>(() => RoboticManager.Execute(() => module.Open()));

        Assert.Equal(ErrorCodes.PinchNotOpened, error.Code);
        Assert.Equal(ModuleStatus.InFault, module.Status);
    }
}
