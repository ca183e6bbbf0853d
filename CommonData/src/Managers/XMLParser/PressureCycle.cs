using System.Collections.Generic;
using System.Xml.Serialization;

namespace CommonData.Managers.XMLParser
{
    public class PressureCycle
    {
        /// <summary>
        /// List of steps of the pressure program.
        /// </summary>
        public List<PStep> StepsList { get; set; }

        /// <summary>
        /// Temperature of the pressure cycle.
        /// </summary>
        public Temperature Temperature { get; set; }

        public PressureCycle()
        {
            this.StepsList = new List<PStep>();
            this.Temperature = new Temperature();
        }
    }

    public class PStep
    {
        /// <summary>
        /// Id of the step.
        /// </summary>
        [XmlAttribute("Id")]
        public byte Id { get; set; }

        /// <summary>
        /// Duration of the step.
        /// </summary>
        public ushort Duration { get; set; }

        /// <summary>
        /// Value of the pressure.
        /// </summary>
        public ushort Pressure { get; set; }

        /// <summary>
        /// Value of the slope of the pressure cycle.
        /// </summary>
        public float Slope { get; set; }
    }

    public class Temperature
    {
        /// <summary>
        /// Duration of the pressure cycle.
        /// </summary>
        public ushort Duration { get; set; }

        /// <summary>
        /// Value of the temperature.
        /// </summary>
        public float Value { get; set; }
    }
}
