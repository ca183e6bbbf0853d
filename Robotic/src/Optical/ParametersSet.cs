/*
 * Holds camera exposure and gain values, each with a minimum and maximum. Every setter also sets
 * ParametersSetUpdated, which callers can read and reset themselves. RangeParametersSet fills only
 * the bounds through its constructor, so its flag starts true.
 */
namespace Robotic.Optical
{
    /// <summary>
    /// Defines the <see cref="ParametersSet"/>.
    /// </summary>
    public class ParametersSet 
    {
        #region Properties

        private double exposureTime;

        /// <summary>
        /// Gets or sets the Exposure.
        /// </summary>
        public double ExposureTime
        {
            get { return exposureTime; }
            set
            {
                exposureTime = value;
                this.Notify();
            }
        }

        private double exposureTimeMin;

        public double ExposureTimeMin
        {
            get { return exposureTimeMin; }
            set
            {
                exposureTimeMin = value;
                this.Notify();
            }
        }

        private double exposureTimeMax;

        public double ExposureTimeMax
        {
            get { return exposureTimeMax; }
            set
            {
                exposureTimeMax = value;
                this.Notify();
            }
        }

        private int gain;

        /// <summary>
        /// Gets or sets the Gain.
        /// </summary>
        public int Gain
        {
            get { return gain; }
            set
            {
                gain = value;
                this.Notify();
            }
        }

        private int gainMin;

        /// <summary>
        /// Gets or sets the GainMin.
        /// </summary>
        public int GainMin
        {
            get { return gainMin; }
            set
            {
                gainMin = value; 
                this.Notify();
            }
        }

        private int gainMax;

        /// <summary>
        /// Gets or sets the GainMax.
        /// </summary>
        public int GainMax
        {
            get { return gainMax; }
            set
            {
                gainMax = value;
                this.Notify();
            }
        }

        private bool parametersSetUpdated;

        /// <summary>
        /// Marks the set as changed even when the same value is written again. It never clears the
        /// flag.
        /// </summary>
        private void Notify()
        {
            this.parametersSetUpdated = true;
        }

        /// <summary>
        /// The public setter is the only way to clear the changed mark.
        /// </summary>
        public bool ParametersSetUpdated
        {
            get { return parametersSetUpdated;}
            set { parametersSetUpdated = value;}
        }

        #endregion Properties
    }

    /// <summary>
    /// ExposureTime and Gain keep their default 0. Only the bounds are meaningful.
    /// </summary>
    public class RangeParametersSet : ParametersSet
    {
        /// <summary>
        /// Arguments give the maximum before the minimum, for both exposure and gain.
        /// </summary>
        public RangeParametersSet(double exposureTimeMax, double exposureTimeMin, int gainMax, int gainMin)
        {
            this.ExposureTimeMax = exposureTimeMax;
            this.ExposureTimeMin = exposureTimeMin;
            this.GainMin = gainMin;
            this.GainMax = gainMax;
        }
    }
}
