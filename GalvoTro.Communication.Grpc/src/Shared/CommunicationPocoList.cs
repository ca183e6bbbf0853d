using System;
using System.Collections.Generic;
using System.Linq;

namespace GalvoTro.Communication.Grpc.Shared
{
    /// <summary>
    /// Carries a list of communication pocos as the text each poco serializes itself to; the
    /// receiver rebuilds every element with the element type it expects.
    /// </summary>
    public class CommunicationPocoList
    {
        public CommunicationPocoList()
        {
            Content = new List<string>();
        }

        public CommunicationPocoList(IEnumerable<ICommunicationPoco> pocos)
        {
            Content = pocos.Select(poco => poco.Serialize()).ToList();
        }

        public List<string> Content { get; set; }

        public IEnumerable<object> DeserializeContent(Type elementType)
        {
            return Content.Select(data => ((ICommunicationPoco)Activator.CreateInstance(elementType)).Deserialize(data));
        }
    }
}
