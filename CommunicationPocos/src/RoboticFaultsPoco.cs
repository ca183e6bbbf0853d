/*
 * Wraps a list of RoboticFault entries in a payload that SerializationManager turns into a string
 * and back.
 */
using System.Collections.Generic;
using CommonData.Data;
using CTS = CommonDataEnumTypes;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{
    public class RoboticFaultsPoco : ICommunicationPoco
    {
        /// <summary>
        /// Not initialized here, so it is null on a new instance until set.
        /// </summary>
        public List<RoboticFault> RoboticFaults { get; set; }

        public string Serialize()
            => SerializationManager.Serialize(this);

        public object? Deserialize(string value)
            => SerializationManager.Deserialize(value, this.GetType());
    }
}
