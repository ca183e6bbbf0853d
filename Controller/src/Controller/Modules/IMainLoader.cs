/*
 * Declares a loader that loads one library into a given injection container.
 */
using GalvoTro.Injection.Containers;

using ILibraries;

namespace Controller.Modules
{
    public interface IMainLoader
    {
        void Load(IInjectionContainer container, ILibrary library);
    }
}
