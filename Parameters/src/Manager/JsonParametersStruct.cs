using System.Collections.Generic;

namespace Parameters.Manager
{
    /// <summary>
    /// JsonStruct
    /// Is a list of parameters + hashkey ( SHA256 String Format )
    /// </summary>
    public class JsonParametersStruct
    {
        /// <summary>
        /// Element type is the concrete Parameter so System.Text.Json can deserialize it; an
        /// interface type could not be instantiated.
        /// </summary>
        public List<Parameter> Parameters { get; set; }
        public string Key { get; set; }
    }
}
