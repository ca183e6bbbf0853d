/*
 * Bundles a thermo id, its thermocycling status and the XMLParser pressure cycles, thermo cycles
 * and step lists into one payload that SerializationManager converts to and from a string.
 */
using System.Collections.Generic;
using CTS = CommonDataEnumTypes;
using CD = CommonData;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{
    public class RoboticPoco : ICommunicationPoco
    {

        public CTS.ThermoID ThermoId { get; set; }
        public CTS.ThermocyclingStatus ThermocyclingStatus { get; set; }


        /// <summary>
        /// PartitionCycle and ReleaseCycle share the PressureCycle type.
        /// </summary>
        public CD.Managers.XMLParser.PressureCycle PartitionCycle { get; set; }
        public List<CD.Managers.XMLParser.ThermoCycle> ThermoCycles { get; set; }
        public CD.Managers.XMLParser.PressureCycle ReleaseCycle { get; set; }
        /// <summary>
        /// Nested lists with an outer list of step lists; nothing here checks its count against
        /// ThermoCycles.
        /// </summary>
        public List<List<CD.Managers.XMLParser.Step>> ThermoCyclesStepLists { get; set; }

        public string Serialize()
            => SerializationManager.Serialize(this);
        public object? Deserialize(string value)
            => SerializationManager.Deserialize(value, GetType());
    }
}
