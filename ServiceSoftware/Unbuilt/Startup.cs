/*
 * Entry point: creates the WPF app and bootstrapper, hooks exit cleanup, loads app resources, then
 * runs the window the bootstrapper builds.
 */
using System;
using System.Windows;

namespace ServiceSoftware
{
    internal static class Startup
    {
        [STAThread]
        internal static void Main()
        {
            var app = new App();
            var serviceSoftwareBootstrapper = new ServiceSoftwareBoot();
            app.Exit += serviceSoftwareBootstrapper.OnExit;
            app.InitializeComponent();
            app.Run(serviceSoftwareBootstrapper.Run() as Window);
        }
    }
}
