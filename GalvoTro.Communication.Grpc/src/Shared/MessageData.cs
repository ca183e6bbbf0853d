/*
 * Immutable pair of a type name and that value's serialized text, used for call arguments and
 * replies.
 */
using System.Text;
using Newtonsoft.Json;

namespace GalvoTro.Communication.Grpc.Shared
{
    public class MessageData
    {
        public MessageData(string dataType, string data)
        {
            DataType = dataType;
            Data = data;
        }

        public string DataType { get; }
        public string Data { get; }

        /// <summary>
        /// A null or empty DataType marks no value; ToString then prints only this flag.
        /// </summary>
        public bool IsEmpty => string.IsNullOrEmpty(DataType);
        
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine($"MessageData:");
            if (IsEmpty)
            {
                sb.AppendLine($"IsEmpty: True");
            }
            else
            {
                sb.AppendLine($"{nameof(DataType)}: {DataType}");
                sb.AppendLine($"{nameof(Data)}: {Data}");
            }
         
            return sb.ToString();
        }
    }
}
