using System.Collections.Generic;
using CommonData.Data;
using CommonDataEnumTypes;
using CommonException.Data;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{
    /// <summary>
    ///  hold loading status informations
    /// </summary>
    public class LoadingPoco: ICommunicationPoco
    {
        /// <summary>
        ///  loading status
        /// </summary>
        public ModuleStatus Status { get; set; }

        /// <summary>
        /// Serialize this instance into a string
        /// </summary>
        public string Serialize()
        {
            // Only the module status is sent.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// Deserialize a string from the serialization of this instance
        /// </summary>
        /// <param name="value"></param>
        public object Deserialize(string value)
        {
            // Returns a new LoadingPoco.
            return SerializationManager.Deserialize(value,GetType());
        }
    }

    /// <summary>
    /// hold roboticAxis configuration in DB for motor z of loading
    /// </summary>
    public class LoadingPositionPoco : ICommunicationPoco
    {
        /// <summary>
        /// roboticAxis ID to be updated
        /// </summary>
        public RoboticAxisID axis { get; set; }

        /// <summary>
        /// enableParameter in RoboticAxis entity
        /// </summary>
        public int EnumLocation { get; set; }

        /// <summary>
        /// Robotic location position
        /// </summary>
        public float PositionMm { get; set; }

        /// <summary>
        /// true if field is editable
        /// </summary>
        public bool Adjustable { get; set; }

        /// <summary>
        /// Serialize this instance into a string
        /// </summary>
        public string Serialize()
        {
            // The property named axis is lowercase, so its JSON key follows that spelling;
            // renaming it changes the wire format. EnumLocation is a plain int holding a location
            // value.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// Deserialize a string from the serialization of this instance
        /// </summary>
        /// <param name="value"></param>
        public object Deserialize(string value)
        {
            // Returns a new LoadingPositionPoco read from the JSON.
            return SerializationManager.Deserialize(value, GetType());
        }
    }

    /// <summary>
    /// hold roboticAxis configuration in DB for motor z of loading
    /// </summary>
    public class LoadingPositionsPoco : ICommunicationPoco
    {
        /// <summary>
        /// list of roboticAxis to be updated
        /// </summary>
        public List<LoadingPositionPoco> positions { get; set; }

        /// <summary>
        /// basket lift fork transition
        /// </summary>
        public float DistanceLiftForkUpDown { get; set; }


        /// <summary>
        /// Serialize this instance into a string using JSON format.
        /// </summary>
        public string Serialize()
        {
            // The lowercase positions name becomes the JSON key; a null list is sent as null.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// Deserialize a JSON from the serialization of this instance and sets the instance's properties.
        /// </summary>
        /// <param name="value">The JSON serialized object.</param>
        public object Deserialize(string value)
        {
            // Returns a new LoadingPositionsPoco with its list rebuilt.
            return SerializationManager.Deserialize(value, GetType());
        }
    }


    /// <summary>
    ///  hold loading status informations
    /// </summary>
    public class LoadingSensorStatesPoco : ICommunicationPoco
    {
        /// <summary>
        /// Home external sensor
        /// </summary>
        public bool LiftHomeSensor { get; set; }

        /// <summary>
        /// Home internal sensor
        /// </summary>
        public bool BasketHomeSensor { get; set; }

        /// <summary>
        /// fork home sensor
        /// </summary>
        public bool ForkHomeSensor { get; set; }

        /// <summary>
        /// Internal sensor
        /// </summary>
        public bool InternalSensor { get; set; }

        /// <summary>
        /// Flap sensor
        /// </summary>
        public bool FlapSensor { get; set; }

        /// <summary>
        /// External sensor
        /// </summary>
        public bool ExternalSensor { get; set; }

        /// <summary>
        /// Serialize this instance into a string using JSON format.
        /// </summary>
        public string Serialize()
        {
            // All six sensor flags are sent, whatever their values.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// Deserialize a JSON from the serialization of this instance and sets the instance's properties.
        /// </summary>
        /// <param name="value">The JSON serialized object.</param>
        public object Deserialize(string value)
        {
            // Returns a new LoadingSensorStatesPoco.
            return SerializationManager.Deserialize(value, GetType());
        }
    }

    /// <summary>
    /// Hold informations of the 3 Cradle's Barcodes.
    /// </summary>
    public class LoadingBarcodesPoco : ICommunicationPoco
    {

        /// <summary>
        /// Serialize this instance into a string using JSON format.
        /// </summary>
        public string Serialize()
        {
            // Barcodes always starts as three null entries, so unread cradle slots are sent as
            // null strings.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// Deserialize a JSON from the serialization of this instance and sets the instance's properties.
        /// </summary>
        /// <param name="value">The JSON serialized object.</param>
        public object Deserialize(string value)
        {
            // A JSON array of any length replaces the default; nothing here enforces three
            // entries.
            return SerializationManager.Deserialize(value, GetType());
        }

        /// <summary>
        /// Three slots, one per cradle, each null until it is filled.
        /// </summary>
        public string[] Barcodes { get; set; } = new string[3];
    }
}
