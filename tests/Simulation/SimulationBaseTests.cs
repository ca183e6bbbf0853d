using GalvoTro.Injection.Containers.Implementation;
using Simulation.Base;
using Simulation.Base.Helper;
using Simulation.Base.Interfaces;
using Xunit;

namespace Tests.Simulation;

public class SimulationBaseTests
{
    public class ProbeSimulation : SimulationDecoratorBase
    {
        public ProbeSimulation(ISimulationInvoker invoker) : base(invoker) { }
        public bool Probe_Simulation() => SimulateMethod(defaultMethod: () => false, simulation: (SimulationReference.SimulationON, () => true));
        public bool Open() => SimulateMethod(() => false, (SimulationReference.SimulationON, () => true));
    }

    [Fact]
    public void ListedDecoratorAnswersFromTheSimulationAndRefusesAMethodItDoesNotList()
    {
        var container = new InjectionContainer();
        new SimulationBaseBoot().Register(container);
        container.Resolve<ISimulationAccessor>().LoadConfiguration(SimulationFileLoaderHelper.ReadAsSimulationJsonFile(
            """{"SimulationConfiguredByTypeName": {"ProbeSimulation": {"AlternativesByMethodName": {"Probe_Simulation": {"IsEnabled": true, "CurrentAlternative": "SimulationON", "AvailableAlternatives": ["SimulationON"]}}}}}"""));
        var probe = container.Resolve<ProbeSimulation>();

        Assert.True(probe.Probe_Simulation());
        Assert.Throws<KeyNotFoundException>(() => probe.Open());
    }
}
