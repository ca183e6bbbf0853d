/*
 * Reports one feature's status, error code, message, level and whether it must be acknowledged,
 * and converts to and from a string through SerializationManager.
 */
using CommonException.Data;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;
using CommonDataEnumTypes;


namespace CommunicationPocos
{
    public class FeaturePoco : ICommunicationPoco
    {
        public Features Feature { get; set; }
        public FeatureStatus Status { get; set; }
        public ErrorCodes Error { get; set; }
        /// <summary>
        /// Read-only numeric view of Error, computed on each read by casting the enum; it has no
        /// setter, so it always follows whatever Error holds.
        /// </summary>
        public uint UintError
        {
            get
            {
                return (uint)Error;
            }
        }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// true if you need to call ok function of this featur
        /// </summary>
        public bool Acknowledgeable { get; set; }
        public FeatureLevel Level { get; set; }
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
