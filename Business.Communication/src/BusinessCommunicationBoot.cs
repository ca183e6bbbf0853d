/*
 * Binds IBusinessCommunication to ServerBusiness at registration, then resolves it once at
 * initialization so the instance is built and its constructor wires it to the business events.
 */
using System;
using CommunicationInterfaces;
using GalvoTro.Injection.BootStrappers;
using GalvoTro.Injection.Containers;

namespace Business.Communication
{
    public class BusinessCommunicationBoot : BootStrapperCore
    {
        public override void Register(IInjectionContainerRegister container)
        {
            container.Register<IBusinessCommunication, ServerBusiness>();
        }

        public override void Initialize(IInjectionContainer container)
        {
            try
            {
                container.Resolve<IBusinessCommunication>();
            }
            catch (Exception e)
            {
                // A failed resolve is only traced by its message, and Initialize still returns
                // normally.
                System.Diagnostics.Trace.TraceError(e.Message);
            }
        }
    }
}
