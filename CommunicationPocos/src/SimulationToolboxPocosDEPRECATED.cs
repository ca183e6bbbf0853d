using System.Linq;
using CTS = CommonDataEnumTypes;
using CD = CommonData;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{
    /// <summary>
    /// Simulated insertion area, lid and door sensor states set from a simulation toolbox.
    /// </summary>
    public class SimulationSensorsPoco : ICommunicationPoco
    {
        /// <summary>
        /// insertion area
        /// </summary>
        public bool InsertAreaInternalSensor { get; set; }
        /// <summary>
        /// Like the other insertion area flags, this is false unless it is set.
        /// </summary>
        public bool InsertAreaFlapSensor { get; set; }
        public bool InsertAreaExternalSensor { get; set; }


        /// <summary>
        /// lid sensors
        /// </summary>
        public CTS.LidStatus ClosedLid1Sensor { get; set; }
        /// <summary>
        /// Lid 2 has its own closed, locked and unlocked sensors, matching those of lid 1.
        /// </summary>
        public CTS.LidStatus ClosedLid2Sensor { get; set; }
        public CTS.LidLockStatus LockedLid1Sensor { get; set; }
        public CTS.LidLockStatus LockedLid2Sensor { get; set; }
        public CTS.LidUnlockStatus UnlockedLid1Sensor { get; set; }
        public CTS.LidUnlockStatus UnlockedLid2Sensor { get; set; }

        /// <summary>
        /// door sensor
        /// </summary>
        public CTS.DoorStatus UnlockedDoorSensor { get; set; }



        /// <summary>
        /// serialize a SimulatedTypePoco to json
        /// </summary>
        /// <returns></returns>
        public string Serialize()
            => SerializationManager.Serialize(this);



        /// <summary>
        /// Deserialize a string which as been serialized from a SimulatedTypePoco
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public object? Deserialize(string value)
            => SerializationManager.Deserialize(value, typeof(SimulationSensorsPoco));


    }

    /// <summary>
    /// Requests a lid move on one thermocycler in simulation; the property names are lower case and
    /// may appear that way in the text form.
    /// </summary>
    public class SimulationMoveLidPocofff : ICommunicationPoco
    {
        public CTS.ThermoID thermo { get; set; }
        /// <summary>
        /// The action asked for on the lid of the thermocycler given above.
        /// </summary>
        public CTS.LidRequest request {get; set; }

        /// <summary>
        /// serialize a SimulatedTypePoco to json
        /// </summary>
        /// <returns></returns>
        public string Serialize()
            => SerializationManager.Serialize(this);

        /// <summary>
        /// Deserialize a string which as been serialized from a SimulatedTypePoco
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public object? Deserialize(string value)
            => SerializationManager.Deserialize(value, typeof(SimulationMoveLidPocofff));
    }
    
    
    
     /// <summary>
     /// Updates the simulation of one method on one decorator; it follows the shape of
     /// SimulatedMethodsCommunicationPoco.
     /// </summary>
     public class SimulationUpdatePoco : ICommunicationPoco
    {
       /// <summary>
       /// Together with MethodName, this identifies which simulated method is changed.
       /// </summary>
       public string DecoratorName { get; set; }
       public string MethodName { get; set; }
       public bool IsSimuEnabled { get; set; }
       /// <summary>
       /// The alternative to activate; it is set apart from IsSimuEnabled.
       /// </summary>
       public string CurrentAlternative { get; set; }

        /// <summary>
        /// serialize a SimulatedTypePoco to json
        /// </summary>
        /// <returns></returns>
        public string Serialize()
            => SerializationManager.Serialize(this);

        /// <summary>
        /// Deserialize a string which as been serialized from a SimulatedTypePoco
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public object? Deserialize(string value)
            => SerializationManager.Deserialize(value, typeof(SimulationUpdatePoco));
    }
}
