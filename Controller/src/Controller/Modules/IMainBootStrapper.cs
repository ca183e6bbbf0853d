/*
 * Declares a disposable bootstrapper that takes libraries through AddLibrary, which returns a
 * bool, and then registers, loads and starts them.
 */
using GalvoTro.Injection.Containers;

using ILibraries;

using System;

namespace Controller.Modules
{
    public interface IMainBootStrapper : IDisposable
    {
        bool AddLibrary(ILibrary library);

        void RegisterLibraries();

        void LoadLibraries();

        void StartLibraries();
    }
}
