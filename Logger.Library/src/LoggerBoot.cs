/*
 * Registers the logger's flusher and server log handler in the injection container as singletons.
 */
using GalvoTro.Injection.BootStrappers;
using GalvoTro.Injection.Configuration;
using GalvoTro.Injection.Containers;
using Logger.Communication;
using Logger.Library.Interfaces;
using CommunicationInterfaces;

namespace Logger.Library
{
    internal class LoggerBoot : BootStrapperCore
    {
        public override void Register(IInjectionContainerRegister container)
        {
            // One shared flusher instance means its lock covers every caller resolving it.
            container.Register<ILoggerFlusher, LoggerFlusher>(LifeTime.Singleton);
            container.Register<ILogHandlerCommunication, ServerLogHandler>(LifeTime.Singleton);
        }
    }
}
