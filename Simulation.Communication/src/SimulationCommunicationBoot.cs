/*
 * Registers the simulation communication service as a single shared instance, then resolves it
 * once at startup so it subscribes to simulation events early; failures are only traced.
 */
using System;
using GalvoTro.Injection.BootStrappers;
using GalvoTro.Injection.Configuration;
using GalvoTro.Injection.Containers;
using CommunicationInterfaces;

namespace Simulation.Communication
{
	public class SimulationCommunicationBoot : BootStrapperCore
	{
		public override void Register(IInjectionContainerRegister container)
		{
			container.Register<ISimulationCommunication, ServerSimulationCommunication>(LifeTime.Singleton);
		}

		public override void Initialize(IInjectionContainer container)
		{
			try
			{
				// The result is discarded; resolving only forces construction, and with it the
				// event subscriptions.
				container.Resolve<ISimulationCommunication>();
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.TraceError(ex.Message);
			}
		}
	}
}
