/*
 * Reports one thermo unit's id, module status and version string as a payload that
 * SerializationManager converts to and from a string.
 */
using System;
using CTS = CommonDataEnumTypes;
using CD = CommonData.Data;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{
    public class ThermoPoco : ICommunicationPoco
    {
        #region public members
        public CTS.ThermoID Id { get; set; }
        public CTS.ModuleStatus Status { get; set; }
        public string Version { get; set; }
        #endregion


        #region methods

        public string Serialize()
            => SerializationManager.Serialize(this);
        /// <summary>
        /// GetType() is the runtime type, so a derived instance is rebuilt as that derived type.
        /// </summary>
        public object? Deserialize(string value)
            => SerializationManager.Deserialize(value, GetType());

        #endregion
    }

}
