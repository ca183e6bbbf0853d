/*
 * Carries a focus position, its score and a point index as public fields, converting itself to and
 * from a string with the fully qualified SerializationManager.
 */
using CommonData;

namespace CommunicationPocos
{
    public class ZFocusPoco : GalvoTro.Communication.Grpc.Shared.ICommunicationPoco
    {
        public float Position;
        public float Score;
        public int IndexPt;
        /// <summary>
        /// Does no setup, so the fields keep their zero defaults until assigned.
        /// </summary>
        public ZFocusPoco()
        {}

        public string Serialize()
            => GalvoTro.Communication.Grpc.Tools.SerializationManager.Serialize(this);

        public object? Deserialize(string value)
            => GalvoTro.Communication.Grpc.Tools.SerializationManager.Deserialize(value, GetType());

    }
}
