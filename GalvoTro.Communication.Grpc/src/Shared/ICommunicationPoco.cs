/*
 * Payload type that converts itself to and from a string.
 */
namespace GalvoTro.Communication.Grpc.Shared;

public interface ICommunicationPoco
{
    string Serialize();
    object Deserialize(string value);
}
