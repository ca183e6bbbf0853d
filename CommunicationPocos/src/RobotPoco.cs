/*
 * Carries a robot module's status, version, pinch movement duration and lid statuses, converting
 * itself to a string and back through SerializationManager.
 */
using System;
using CTS = CommonDataEnumTypes;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{
    public class RobotPoco : ICommunicationPoco
    {

        public CTS.ModuleStatus Status { get; set; }
        public string Version { get; set; }

        public int PinchMovementDuration { get; set; }

        public CTS.LidStatus[] LidStatuses { get; set; }

        public string Serialize()
            => SerializationManager.Serialize(this);
        /// <summary>
        /// GetType() gives the runtime type, so a subclass instance deserializes as that subclass.
        /// </summary>
        public object? Deserialize(string value)
            => SerializationManager.Deserialize(value, GetType());
    }

}
