/*
 * Builds App and the bootstrapper, hooks the bootstrapper's exit handler, loads App resources,
 * then runs the window returned by boot.Run.
 */
using System;

namespace ServiceSoftware
{
    internal static class Startup
    {
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [STAThread]
        internal static void Main()
        {
            App app = new App();
            ServiceSoftwareBoot boot = new ServiceSoftwareBoot();
            app.Exit += boot.OnExit;
            app.InitializeComponent();
            app.Run(boot.Run());
        }
    }
}
