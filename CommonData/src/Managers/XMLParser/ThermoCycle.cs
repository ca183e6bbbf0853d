using System.Collections.Generic;
using System.Xml.Serialization;

namespace CommonData.Managers.XMLParser
{
    public class ThermoCycle
    {
        /// <summary>
        /// List of steps of the thermocycling program.
        /// </summary>
        public List<Step> StepsList { get; set; }

        /// <summary>
        /// List of loops of the thermocycling program.
        /// </summary>
        public List<Loop> LoopsList { get; set; }

        public ThermoCycle()
        {
            this.StepsList = new List<Step>();
            this.LoopsList = new List<Loop>();
        }
    }

    public class Step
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
        /// Value of the high plate temperature.
        /// </summary>
        public float TempHP { get; set; }

        /// <summary>
        /// Value of the slope of the thermal cycle.
        /// </summary>
        public float SlopeHP { get; set; }
    }

    public class Loop
    {
        /// <summary>
        /// Id of the loop.
        /// </summary>
        [XmlAttribute("Id")]
        public byte Id { get; set; }

        /// <summary>
        /// Number of iterations of the loop.
        /// </summary>
        public byte NbIter { get; set; }

        /// <summary>
        /// Id of the start step of the loop.
        /// </summary>
        public byte IdStartLoop { get; set; }

        /// <summary>
        /// Id of the end step of the loop.
        /// </summary>
        public byte IdEndLoop { get; set; }
    }
}
