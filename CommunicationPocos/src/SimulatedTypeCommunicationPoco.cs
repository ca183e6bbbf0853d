/*
 * Collects simulation settings as a two-level dictionary: each simulated type name maps to a
 * dictionary of per-method settings. Types are registered one at a time through AddSimulatedType,
 * which refuses repeats, and the whole structure is sent as a string via SerializationManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{
    public class SimulationCommunicationPoco : ICommunicationPoco
    {
        public SimulationCommunicationPoco()
        {
            // Creating the dictionary here lets AddSimulatedType call ContainsKey on a fresh
            // instance; assigning null through the setter would make that call throw.
            AllSimulationsTypes = new Dictionary<string, Dictionary<string, SimulatedMethodsCommunicationPoco>>();
        }

        /// <summary>
        /// Outer key is the simulated type name; each inner dictionary maps keys to
        /// SimulatedMethodsCommunicationPoco settings.
        /// </summary>
        public Dictionary<string, Dictionary<string, SimulatedMethodsCommunicationPoco>> AllSimulationsTypes { get; set; }

        public void AddSimulatedType(string simulatedType, Dictionary<string, SimulatedMethodsCommunicationPoco> simulations)
        {
            // A repeated type name throws with a message naming the type instead of replacing the
            // existing entry.
            if (AllSimulationsTypes.ContainsKey(simulatedType))
            {
                throw new ArgumentException($"DUPLICATE [error 652]: the simulated type {simulatedType} has already been added in {nameof(SimulationCommunicationPoco)}.{nameof(AddSimulatedType)}");
            }
            AllSimulationsTypes.Add(simulatedType, simulations);
        }

        /// <summary>
        /// serialize a SimulatedTypePoco to json
        /// </summary>
        /// <returns></returns>
        public string Serialize()
            => SerializationManager.Serialize(this);



        /// <summary>
        /// Deserialize a string which as been serialized from a SimulatedTypePoco
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public object? Deserialize(string value)
            => SerializationManager.Deserialize(value, typeof(SimulationCommunicationPoco));


    }
    /// <summary>
    /// Holds an enable flag, the chosen alternative and the available alternatives; nothing here
    /// checks that CurrentAlternative appears in AvailableAlternatives.
    /// </summary>
    public class SimulatedMethodsCommunicationPoco
    {
        public bool IsEnabled { get; set; }
        public string CurrentAlternative { get; set; }

        public List<string> AvailableAlternatives { get; set; }
    }
}
