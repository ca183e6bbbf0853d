/*
 * Holds the calibration progress shown by the optical view: step counts, channel counts, a
 * percentage, the LED in progress and the selected increment. Every change goes through
 * NotifierBase.Notify so bound controls refresh. Most setters return early when the value is
 * unchanged, so only real changes raise notifications; LedInProgress always notifies.
 * UpdateProgressInformation writes the step and channel totals and derives the percentage from
 * them. UpdateChannelsProgressInformation only moves the performed-channel count, so channel
 * progress is reported separately from step progress.
 */
using GalvoTro.WPF.Core;
using System;
namespace ServiceSoftware.Views.Optical
{
    public class CalibrationProgressInformation : NotifierBase
    {
        #region Members

        private int _calibrationProgress;
        private int _performedCalibrationSteps;
        private int _performedCalibrationChannels;
        private int _totalCalibrationSteps;
        private int _totalCalibrationChannels;
        private string _ledInProgress;
        private string _selectedIncrementValue;

        /// <summary>
        /// This is a plain public field, not a property, so assigning it raises no notification and
        /// bindings won't see changes.
        /// </summary>
        public float IncrementValueToSend;

        #endregion

        public int CalibrationProgress
        {
            get => _calibrationProgress;
            set
            {
                if (_calibrationProgress == value)
                {
                    return;
                }

                _calibrationProgress = value;
                Notify(nameof(CalibrationProgress));
            }
        }
        public int PerformedCalibrationSteps
        {
            get => _performedCalibrationSteps;
            set
            {
                if (value == _performedCalibrationSteps)
                {
                    return;
                }

                _performedCalibrationSteps = value;
                Notify(nameof(PerformedCalibrationSteps));
            }
        }

        public int PerformedCalibrationChannels
        {
            get => _performedCalibrationChannels;
            set
            {
                if (value == _performedCalibrationChannels)
                {
                    return;
                }

                _performedCalibrationChannels = value;
                Notify(nameof(PerformedCalibrationChannels));
            }
        }
        public int TotalCalibrationSteps
        {
            get => _totalCalibrationSteps;
            set
            {
                if (_totalCalibrationSteps == value)
                {
                    return;
                }

                _totalCalibrationSteps = value;
                Notify(nameof(TotalCalibrationSteps));
            }
        }

        public int TotalCalibrationChannels
        {
            get => _totalCalibrationChannels;
            set
            {
                if (_totalCalibrationChannels == value)
                {
                    return;
                }

                _totalCalibrationChannels = value;
                Notify(nameof(TotalCalibrationChannels));
            }
        }

        public string LedInProgress
        {
            get => _ledInProgress;
            set
            {
                // Unlike the other setters there is no equality check, so assigning the same text
                // still raises a notification.
                _ledInProgress = value;
                Notify(nameof(LedInProgress));
            }
        }

        public string SelectedIncrementValue
        {
            get => _selectedIncrementValue;
            set
            {
                if (_selectedIncrementValue == value)
                {
                    return;
                }

                _selectedIncrementValue = value;
                Notify(nameof(SelectedIncrementValue));
            }
        }

        public string[] IncrementsRelativeMove
        {
            get
            {
                // A new array is built on every read, so any edits to a returned array are not
                // kept.
                return new[] { "0.001", "0.01", "0.1", "1.0", "10.0", "100.0" };
            }
        }

        public CalibrationProgressInformation()
        {
            // The fields already default to 0, so these setters hit their equality checks and
            // return without notifying.
            this.CalibrationProgress = 0;
            this.PerformedCalibrationSteps = 0;
            this.TotalCalibrationSteps = 0;
            this.TotalCalibrationChannels = 0;
        }

        /// <summary>
        /// Handles iteration finished event
        /// </summary>
        public void UpdateProgressInformation(int performedSteps, int totalSteps, int totalChannels, string ledInProgress)
        {
            this.PerformedCalibrationSteps = performedSteps;
            this.TotalCalibrationSteps = totalSteps;
            this.TotalCalibrationChannels = totalChannels;

            // Dividing by a total of zero is avoided: any total of 0 or below gives 0 percent. The
            // float cast keeps the division from being integer division, where 3 / 8 would give 0.
            if (totalSteps > 0)
            {
                // Math.Round rounds halves to the even neighbour: 1 of 8 steps gives 12.5, which
                // becomes 12, while 3 of 8 gives 37.5, which becomes 38.
                this.CalibrationProgress = System.Convert.ToInt32(Math.Round(((float)performedSteps) / totalSteps * 100f));
            }
            else
            {
                this.CalibrationProgress = 0;
            }

            // This is set after the counts and percentage, and it always notifies, even when the
            // LED text is unchanged.
            this.LedInProgress = ledInProgress;
        }

        /// <summary>
        /// Handles leds calibration finished event
        /// </summary>
        public void UpdateChannelsProgressInformation(int performedChannels)
        {
            // Only the performed count changes here; the channel total comes from
            // UpdateProgressInformation.
            this.PerformedCalibrationChannels = performedChannels;
        }
    }
}
