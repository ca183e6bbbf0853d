using System;
using System.Reflection;
using CommonData.EnumTypes;
using CommonDataEnumTypes;
using CommonException.Data;
using CommonException;
using System.ComponentModel;


namespace Robotic
{
    /// <summary>
    /// Managed subcomponents of the instrument
    /// The aims of theses modules is to manage tasks into the instrument
    /// They are linked to the Core module and represent a kind of grouping of the subcomponents (Loading, Pressure,...)
    /// </summary>
    public interface IModuleBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the current status of the module
        /// </summary>
        ModuleStatus Status { get; }

        /// <summary>
        /// Check the status of the module
        /// </summary>
        /// <param name="methodInfo">The method to call</param>
        void CheckStatus(MethodInfo methodInfo);

        /// <summary>
        /// Change status of the module and raise the status changed event
        /// </summary>
        /// <param name="value">If the module should be in fault</param>
        /// <param name="newStatus">The new status, the current status if null</param>
        void ChangeStatus(bool value, params object[] newStatus);

        /// <summary>
        /// Method to initialize the module
        /// </summary>
        void Initialize();

        /// <summary>
        /// Stop all threads related to this module and wait until all threads are stopped
        /// </summary>
        void StopAll();

        /// <summary>
        /// Gets a boolean indicating if the module is ready
        /// </summary>
        bool IsReady { get; }

        /// <summary>
        /// Gets a boolean indicating if the module is stopped
        /// </summary>
        bool IsStopped { get; }

        /// <summary>
        /// Set module as not ready
        /// </summary>
        void SetFeaturesInFault(IManagedException reason);

        /// <summary>
        /// Event raised to notify connected that module is notready
        /// </summary>
        event Action<IManagedException> NotifyFeaturesInFault;
    }

    /// <summary>
    /// This is a marker for ISubModule interface
    /// This interface provides a property Module that has three roles
    ///     - Describes the SubModule as submolule of a parent  module
    ///     - Gives a reference to the parent Module
    ///     - Set a event on the SetFeatureInFault of the parent to be notified automatically
    /// It is used by Module and SubModule for object activator needs
    /// When the constructor of a SubModule is called by the Module and has a parameter
    /// which is submodule it automatically inject the parent module
    /// </summary>
    public interface ISubModule
    {
        /// <summary>
        /// Gets or sets the parent module
        /// </summary>
        IModuleBase Module { get; set; }
    }
}
