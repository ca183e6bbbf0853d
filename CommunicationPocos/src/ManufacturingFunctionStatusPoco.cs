/*
 * Records the outcome of one manufacturing function run on a robotic module: a success flag, error
 * text, optional settings mode and execution time, converted to and from a string through
 * SerializationManager.
 */
using CommonData.Data;
using CommonDataEnumTypes;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;
using System;

namespace CommunicationPocos
{
    public class ManufacturingFunctionStatusPoco : ICommunicationPoco
    {
        public ManufacturingFunction Function { get; set; }
        public RoboticModuleName Module { get; set; }
        public SettingsMode? SettingsMode { get; set; }
        public bool Status { get; set; }
        public string ErrorMessage { get; set; }
        public DateTime? ExecutionTime { get; set; }

        /// <summary>
        /// Leaves every property at its type default, so Status is false and the nullable members
        /// are null.
        /// </summary>
        public ManufacturingFunctionStatusPoco() { }

        /// <summary>
        /// Starts a not-yet-successful record for the given function and module: Status false, with
        /// settings mode, error message and execution time all null.
        /// </summary>
        public ManufacturingFunctionStatusPoco(ManufacturingFunction function, RoboticModuleName module)
        {
            Function = function;
            Module = module;
            Status = false;
            SettingsMode = null;
            ErrorMessage = null;
            ExecutionTime = null;
        }

        /// <summary>
        /// Copies each argument into its property as given, with no checks, so null values pass
        /// through unchanged.
        /// </summary>
        public ManufacturingFunctionStatusPoco(ManufacturingFunction function, RoboticModuleName module, SettingsMode? settingsMode, bool status, string errorMessage, DateTime? executionTime)
        {
            Function = function;
            Module = module;
            SettingsMode = settingsMode;
            Status = status;
            ErrorMessage = errorMessage;
            ExecutionTime = executionTime;
        }

        public string Serialize()
        {
            return SerializationManager.Serialize(this);
        }

        public object Deserialize(string value)
        {
            return SerializationManager.Deserialize(value, GetType());
        }
    }
}
