using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;
using System.Threading.Tasks;

namespace CommunicationPocos
{
    /// <summary>
    /// Wraps a Task in a communication object; what it holds after a round trip depends on how
    /// SerializationManager handles a Task.
    /// </summary>
    public class TaskPoco: ICommunicationPoco
    {
        /// <summary>
        /// public memeber
        /// </summary>
        public Task? Task { get; set; }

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
