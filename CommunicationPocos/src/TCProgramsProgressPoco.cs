using System.Collections.Generic;
using GalvoTro.Communication.Grpc.Tools;
using GalvoTro.Communication.Grpc.Shared;

namespace CommunicationPocos
{
    /// <summary>
    /// Step progress and remaining time for thermocyclers 1 and 2, kept in separate fields per
    /// unit.
    /// </summary>
    public class TCProgramsProgressPoco : ICommunicationPoco
    {
        /// <summary>
        /// A ushort count per entry, so each value stays within 0 to 65535.
        /// </summary>
        public List<ushort> CurrentStepsCountTC1 { get; set; }


        public List<ushort> CurrentStepsCountTC2 { get; set; }
        

        /// <summary>
        /// Pairs with CurrentStepsCountTC1; for example, 3 of 10 steps done gives current 3 and
        /// total 10.
        /// </summary>
        public List<ushort> TotalStepsCountTC1 { get; set; }
        

        public List<ushort> TotalStepsCountTC2 { get; set; }
        

        /// <summary>
        /// The time unit is not fixed by this class.
        /// </summary>
        public double TimeLeftTC1 { get; set; }
        

        public double TimeLeftTC2 { get; set; }


        /// <summary>
        /// this method is sued to build the Poco with json, and send it via GRPC
        /// </summary>
        /// <returns></returns>
        public string Serialize()
            => SerializationManager.Serialize(this);

        /// <summary>
        /// this method take a deserialized object and return the orignal object
        /// </summary>
        /// <param name="value">the jsoned Poco object value</param>
        /// <returns>object</returns>
        public object? Deserialize(string value)
            => SerializationManager.Deserialize(value, this.GetType());


    }
}
