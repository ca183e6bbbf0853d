using System.Collections.Generic;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;
using CTS = CommonDataEnumTypes;

namespace CommunicationPocos
{
    /// <summary>
    /// POCO object that use a list of thermo ids to communicate messages between tow project who use Grpc
    /// </summary>
    public class ThermoListPoco : ICommunicationPoco
    {
        #region members
        /// <summary>
        /// the thermo list public member
        /// </summary>
        public List<CTS.ThermoID> thermoList { get; set; }
        #endregion

        #region constructors
        /// <summary>
        /// empty constructor for the seribalization
        /// </summary>
        public ThermoListPoco () { }

        /// <summary>
        /// constructor 
        /// </summary>
        /// <param name="list">the thermo id list</param>
        public ThermoListPoco(List<CTS.ThermoID> list)
            {
            // The list is stored as given, not copied, so later changes by the caller show up in
            // this object.
            thermoList = list;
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
