using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{
    /// <summary>
    /// Wraps a single string so that it can be sent as a communication object.
    /// </summary>
    public class StringPoco : ICommunicationPoco
    {
        /// <summary>
        /// public memeber
        /// </summary>
        public string myString {get; set; }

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
