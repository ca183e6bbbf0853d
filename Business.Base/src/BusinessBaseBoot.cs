#region USING_DIRECTIVES

using System;
using System.Diagnostics;
using Business.Base.Interfaces;
using GalvoTro.Injection.BootStrappers;
using GalvoTro.Injection.Configuration;
using GalvoTro.Injection.Containers;

#endregion

namespace Business.Base
{
    public class BusinessBaseBoot : BootStrapperCore
    {
        #region METHODS

        public override void Register(IInjectionContainerRegister container)
        {
            container.Register<IBusinessServices, BusinessServices>(LifeTime.Singleton);
        }

        public override void Initialize(IInjectionContainer container)
        {
            try
            {
                // Resolving here builds the one service at startup, so registration or
                // constructor errors appear now. It is a singleton: the REST API, the gRPC server
                // and the loading events share its state (pending insertion, chip-plate status).
                container.Resolve<IBusinessServices>();
            }
            catch (Exception ex)
            {
                // Only the message is traced, without the stack trace, and startup carries on even
                // when resolution fails.
                Trace.TraceError(ex.Message);
            }
        }

        #endregion
    }
}
