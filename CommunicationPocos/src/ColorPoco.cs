/*
 * Holds a color as three byte channels, 0 to 255 each, converting to and from a string via
 * SerializationManager, given the runtime type on reading.
 */
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{
    public class ColorPoco: ICommunicationPoco
    {
        public byte Red { get; set; }
        public byte Green { get; set; }
        public byte Blue { get; set; }

        
        public string Serialize()
        {
            return SerializationManager.Serialize(this);
        }

        public object Deserialize(string value)
        {
            return SerializationManager.Deserialize(value,GetType());
        }
    }
}
