using System.Collections.Generic;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{
    /// <summary>
    /// POCO object that use a list of string to communicate messages between tow project who use Grpc
    /// </summary>
    public class StringListPoco : ICommunicationPoco
    {
        #region members
        /// <summary>
        /// the test list public member
        /// </summary>
        public List<string> stringList { get; set; }
        #endregion

        #region constructors
        /// <summary>
        /// empty constructor for the seribalization
        /// </summary>
        public StringListPoco () { }

        /// <summary>
        /// constructor 
        /// </summary>
        /// <param name="list">the string list</param>
        public StringListPoco(List<string> list)
            {
            // The list is stored as given, not copied, so later changes by the caller show up
            // here.
            stringList = list;
            }

        #endregion

        #region methods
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

        #endregion
    }
}
