/*
 * Reports what occupies the insertion area by refreshing the sensors and matching the external,
 * flap and internal flags against fixed patterns. Every query calls
 * ReadInsertAreaAndDoorSensors(false) before it reads the flags. Six of the eight flag
 * combinations each match exactly one query. External and internal both set, with the flap either
 * way, matches none, so every query returns false.
 */
using Robotic.InputOutputSensors;
using System;

namespace Robotic.Loading
{
    public class InsertionArea : IInsertionArea, ISubModule

    {
        ILoading _module;
        readonly IInputOutputSensors _inputOutputSensors;

        private bool ExternalSensor => _inputOutputSensors.ExternalSensor;
        private bool InternalSensor => _inputOutputSensors.InternalSensor;
        private bool FlapSensor     => _inputOutputSensors.FlapSensor;
           
        public IModuleBase Module
        {
            get { return _module; }
            set { _module = (ILoading)value; }
        }

        /// <inheritdoc/>
        public Func<bool> IsParentModuleSimulated { get; set; } = () => false;

        /// <inheritdoc/>
        /// <remarks>Only the simulation decorator hands the insert to its GUI; the hardware never does.</remarks>
        public bool IsNctHandledBySimulationGUI() => false;

        public InsertionArea(IInputOutputSensors inputOutputSensors)
        { 
            _inputOutputSensors = inputOutputSensors;
        }

        public bool IsInsertionAreaEmpty()
        {
            _inputOutputSensors.ReadInsertAreaAndDoorSensors(false);
            // Empty needs the flap sensor set; all three sensors clear is reported by
            // IsUnknownObjectInserted instead.
            return (!ExternalSensor && FlapSensor && !InternalSensor);
        }

        public bool IsNctInserted()
        {
            _inputOutputSensors.ReadInsertAreaAndDoorSensors(false);
            return (!ExternalSensor && !FlapSensor && InternalSensor);
        }

        public bool IsNctInRetrievePositionWithFlapInside()
        {
            _inputOutputSensors.ReadInsertAreaAndDoorSensors(false);
            return (ExternalSensor && !FlapSensor && !InternalSensor);
        }

        public bool IsNctInRetrievePositionWithFlapOutside()
        {
            _inputOutputSensors.ReadInsertAreaAndDoorSensors(false);
            return (ExternalSensor && FlapSensor && !InternalSensor);
        }

        public bool IsNctInInsertionAreaWithFlapOutside()
        {
            _inputOutputSensors.ReadInsertAreaAndDoorSensors(false);
            return (!ExternalSensor && FlapSensor && InternalSensor);
        }

        public bool IsUnknownObjectInserted()
        {
            _inputOutputSensors.ReadInsertAreaAndDoorSensors(false);
            // All three sensors clear counts as an unknown object, unlike the empty pattern, which
            // needs the flap sensor set.
            return (!ExternalSensor && !FlapSensor && !InternalSensor);
        }

    }
}
