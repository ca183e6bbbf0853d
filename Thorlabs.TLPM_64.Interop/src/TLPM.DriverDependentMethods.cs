using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Runtime.InteropServices;

namespace Thorlabs.TLPM_64.Interop
{
    /// <summary>
    /// This class performs all device access.
    /// </summary>
    public partial class TLPM : IDisposable
    {
        /// <summary>
        /// Tri-state cache shared by every instance. 0 means the PM100D driver has not been probed
        /// yet, 1 means the probe loaded it, and 2 means a file was missing, the load failed or the
        /// probe threw. After ValidatePM100DDriverSupport has run it is never 0 again, because that
        /// method only writes 1 or 2.
        /// </summary>
        private static Int32 isPM100DDriverSupported = 0;
        /// <summary>
        /// Lock object for the probe. The boxed zero is created once, when the static field is
        /// initialised, so every caller locks on the same object. Assigning a new value to this
        /// field would give later callers a different lock.
        /// </summary>
        private static Object PM100DDriverSupportLock = 0;

        #region Methods that are not supported when using PM100D driver
        /// <summary>
        /// Measures the positive pulse width of a pulsed signal. This function is not supported when using PM100D driver.
        /// </summary>
        /// <param name="Positive_Pulse_Width">Pointer to place where positive pulse width shall be saved</param>
        /// <returns>
        ///     <list type="bullet">
        ///         <item>
        ///             <description>VI_SUCCESS: Measure positive pulse width Successful</description>
        ///         </item>
        ///         <item>
        ///             <description>VI_ERROR_INV_OBJECT: The given session or object reference is invalid.</description>
        ///         </item>
        ///     </list>
        /// </returns>
        public int measPosPulseWidth(out double Positive_Pulse_Width)
        {
            // This is thrown before any native call. With the PM100D driver no TLPM entry point is
            // reached and the device is left unchanged. The same guard opens every method that
            // only the TLPM driver offers. It throws a plain Exception with no status code, so
            // callers that need to branch can check IsUsingTLPMDriver first.
            if (!isTLPMdriver)
            {
                throw new Exception("measPosPulseWidth is not supported by PM100D_64.dll");
            }

            // _handle belongs to the TLPM session. The methods that serve both drivers pass
            // _handlePM100D on the other path.
            Int32 status = PInvokeTLPM.measPosPulseWidth(this._handle, out Positive_Pulse_Width);
            TestForError(status);
            return status;
        }

        /// <summary>
        /// Measures the negative duty cycle of a pulsed signal. This function is not supported when using PM100D driver.
        /// </summary>
        /// <param name="Negative_Duty_Cycle">Pointer to place where negative duty cycle shall be saved</param>
        /// <returns>
        ///     <list type="bullet">
        ///         <item>
        ///             <description>VI_SUCCESS: Measure negative duty cycle Successful</description>
        ///         </item>
        ///         <item>
        ///             <description>VI_ERROR_INV_OBJECT: The given session or object reference is invalid.</description>
        ///         </item>
        ///     </list>
        /// </returns>
        public int measNegDutyCycle(out double Negative_Duty_Cycle)
        {
            if (!isTLPMdriver)
            {
                throw new Exception("measNegDutyCycle is not supported by PM100D_64.dll");
            }

            Int32 status = PInvokeTLPM.measNegDutyCycle(this._handle, out Negative_Duty_Cycle);
            TestForError(status);
            return status;
        }

        /// <summary>
        /// Measures the positive duty cycle of a pulsed signal. This function is not supported when using PM100D driver.
        /// </summary>
        /// <param name="Positive_Duty_Cycle">Pointer to place where positive duty cycle shall be saved</param>
        /// <returns>
        ///     <list type="bullet">
        ///         <item>
        ///             <description>VI_SUCCESS: Measure positive duty cycle Successful</description>
        ///         </item>
        ///         <item>
        ///             <description>VI_ERROR_INV_OBJECT: The given session or object reference is invalid.</description>
        ///         </item>
        ///     </list>
        /// </returns>
        public int measPosDutyCycle(out double Positive_Duty_Cycle)
        {
            if (!isTLPMdriver)
            {
                throw new Exception("measPosDutyCycle is not supported by PM100D_64.dll");
            }

            Int32 status = PInvokeTLPM.measPosDutyCycle(this._handle, out Positive_Duty_Cycle);
            TestForError(status);
            return status;
        }

        /// <summary>
        /// Reset the Fast Array Measurement. This function is not supported when using PM100D driver.
        /// </summary>
        /// <returns>
        ///     <list type="bullet">
        ///         <item>
        ///             <description>VI_SUCCESS: Reset Fast Array Measurement Successful</description>
        ///         </item>
        ///         <item>
        ///             <description>VI_ERROR_INV_OBJECT: The given session or object reference is invalid.</description>
        ///         </item>
        ///     </list>
        /// </returns>
        public int resetFastArrayMeasurement()
        {
            if (!isTLPMdriver)
            {
                throw new Exception("resetFastArrayMeasurement is not supported by PM100D_64.dll");
            }

            Int32 status = PInvokeTLPM.resetFastArrayMeasurement(this._handle);
            TestForError(status);
            return status;
        }
        /// <summary>
        /// Configures the powermeasuring system to do fast array power measurements. This function is not supported when using PM100D driver.
        /// </summary>
        /// <returns>
        ///     <list type="bullet">
        ///         <item>
        ///             <description>VI_SUCCESS: Configure fast power measurement Successful</description>
        ///         </item>
        ///         <item>
        ///             <description>VI_ERROR_INV_OBJECT: The given session or object reference is invalid.</description>
        ///         </item>
        ///     </list>
        /// </returns>
        public int confPowerFastArrayMeasurement()
        {
            if (!isTLPMdriver)
            {
                throw new Exception("confPowerFastArrayMeasurement is not supported by PM100D_64.dll");
            }

            Int32 status = PInvokeTLPM.confPowerFastArrayMeasurement(this._handle);
            TestForError(status);
            return status;
        }
        /// <summary>
        /// Configures the powermeasuring system to do fast array current meeasurements.This function is not supported when using PM100D driver.
        /// </summary>
        /// <returns>
        ///     <list type="bullet">
        ///         <item>
        ///             <description>VI_SUCCESS: Configure fast array power measurement Successful</description>
        ///         </item>
        ///         <item>
        ///             <description>VI_ERROR_INV_OBJECT: The given session or object reference is invalid.</description>
        ///         </item>
        ///     </list>
        /// </returns>
        public int confCurrentFastArrayMeasurement()
        {
            if (!isTLPMdriver)
            {
                throw new Exception("confCurrentFastArrayMeasurement is not supported by PM100D_64.dll");
            }

            Int32 status = PInvokeTLPM.confCurrentFastArrayMeasurement(this._handle);
            TestForError(status);
            return status;
        }
        /// <summary>
        /// Configures the powermeasuring system to do fast array voltage meeasurements.This function is not supported when using PM100D driver.
        /// </summary>
        /// <returns>
        ///     <list type="bullet">
        ///         <item>
        ///             <description>VI_SUCCESS: Configure fast array voltage measurement Successful</description>
        ///         </item>
        ///         <item>
        ///             <description>VI_ERROR_INV_OBJECT: The given session or object reference is invalid.</description>
        ///         </item>
        ///     </list>
        /// </returns>
        public int confVoltageFastArrayMeasurement()
        {
            if (!isTLPMdriver)
            {
                throw new Exception("confVoltageFastArrayMeasurement is not supported by PM100D_64.dll");
            }

            Int32 status = PInvokeTLPM.confVoltageFastArrayMeasurement(this._handle);
            TestForError(status);
            return status;
        }
        /// <summary>
        /// Configures the powermeasuring system to do fast array power density meeasurements.This function is not supported when using PM100D driver.
        /// </summary>
        /// <returns>
        ///     <list type="bullet">
        ///         <item>
        ///             <description>VI_SUCCESS: Configure fast array power density measurement Successful</description>
        ///         </item>
        ///         <item>
        ///             <description>VI_ERROR_INV_OBJECT: The given session or object reference is invalid.</description>
        ///         </item>
        ///     </list>
        /// </returns>
        public int confPDensityFastArrayMeasurement()
        {
            if (!isTLPMdriver)
            {
                throw new Exception("confPDensityFastArrayMeasurement is not supported by PM100D_64.dll");
            }

            Int32 status = PInvokeTLPM.confPDensityFastArrayMeasurement(this._handle);
            TestForError(status);
            return status;
        }
        /// <summary>
        /// Configures the powermeasuring system to do fast array energy meeasurements.This function is not supported when using PM100D driver.
        /// </summary>
        /// <returns>
        ///     <list type="bullet">
        ///         <item>
        ///             <description>VI_SUCCESS: Configure fast array energy measurement Successful</description>
        ///         </item>
        ///         <item>
        ///             <description>VI_ERROR_INV_OBJECT: The given session or object reference is invalid.</description>
        ///         </item>
        ///     </list>
        /// </returns>
        public int confEnergyFastArrayMeasurement()
        {
            if (!isTLPMdriver)
            {
                throw new Exception("confEnergyFastArrayMeasurement is not supported by PM100D_64.dll");
            }

            Int32 status = PInvokeTLPM.confEnergyFastArrayMeasurement(this._handle);
            TestForError(status);
            return status;
        }
        /// <summary>
        /// Configures the powermeasuring system to do fast array energy density meeasurements.This function is not supported when using PM100D driver.
        /// </summary>
        /// <returns>
        ///     <list type="bullet">
        ///         <item>
        ///             <description>VI_SUCCESS: Configure fast array energy density measurement Successful</description>
        ///         </item>
        ///         <item>
        ///             <description>VI_ERROR_INV_OBJECT: The given session or object reference is invalid.</description>
        ///         </item>
        ///     </list>
        /// </returns>
        public int confEDensityFastArrayMeasurement()
        {
            if (!isTLPMdriver)
            {
                throw new Exception("confEDensityFastArrayMeasurement is not supported by PM100D_64.dll");
            }

            Int32 status = PInvokeTLPM.confEDensityFastArrayMeasurement(this._handle);
            TestForError(status);
            return status;
        }
        /// <summary>
        /// Gets the next Array of Measurementdata from the Buffer. This function is not supported when using PM100D driver.
        /// </summary>
        /// <param name="count">Pointer to place where number of sample taken will be saved</param>
        /// <param name="timestamps">Pointer to place where timestamps of sample acquired will be saved</param>
        /// <param name="values">Pointer to place where values of sample acquired will be saved</param>
        /// <returns>
        ///     <list type="bullet">
        ///         <item>
        ///             <description>VI_SUCCESS: Get next array measurement Successful</description>
        ///         </item>
        ///         <item>
        ///             <description>VI_ERROR_INV_OBJECT: The given session or object reference is invalid.</description>
        ///         </item>
        ///     </list>
        /// </returns>
        public int getNextFastArrayMeasurement(out UInt16 count, UInt32[] timestamps, float[] values)
        {
            if (!isTLPMdriver)
            {
                throw new Exception("getNextFastArrayMeasurement is not supported by PM100D_64.dll");
            }

            // count, timestamps and values are passed through unchanged and no length check
            // happens here. Both arrays must already be large enough for the samples the native
            // call writes.
            Int32 status = PInvokeTLPM.getNextFastArrayMeasurement(this._handle, out count, timestamps, values);
            TestForError(status);
            return status;
        }
        /// <summary>
        /// Gets the maximum samplerate which is available for the current type of sensorhead.This function is not supported when using PM100D driver.
        /// </summary>
        /// <param name="maxSampleRate">Pointer to place where maximum samplerate shall be saved</param>
        /// <returns>
        ///     <list type="bullet">
        ///         <item>
        ///             <description>VI_SUCCESS: Get Fast Array Measurement Max Samplerate Successful</description>
        ///         </item>
        ///         <item>
        ///             <description>VI_ERROR_INV_OBJECT: The given session or object reference is invalid.</description>
        ///         </item>
        ///     </list>
        /// </returns>
        public int getFastMaxSamplerate(out UInt32 maxSampleRate)
        {
            if (!isTLPMdriver)
            {
                throw new Exception("getFastMaxSamplerate is not supported by PM100D_64.dll");
            }

            Int32 status = PInvokeTLPM.getFastMaxSamplerate(this._handle, out maxSampleRate);
            TestForError(status);
            return status;
        }
        /// <summary>
        /// Configures the device to do power measurement sequence.This function is not supported when using PM100D driver.
        /// </summary>
        /// <param name="averagingLimit">Number of this sequential measurements with the same setup</param>
        /// <returns>
        ///     <list type="bullet">
        ///         <item>
        ///             <description>VI_SUCCESS: Configure power measurement sequence Successful</description>
        ///         </item>
        ///         <item>
        ///             <description>VI_ERROR_INV_OBJECT: The given session or object reference is invalid.</description>
        ///         </item>
        ///     </list>
        /// </returns>
        public int confPowerMeasurementSequence(UInt32 averagingLimit)
        {
            if (!isTLPMdriver)
            {
                throw new Exception("confPowerMeasurementSequence is not supported by PM100D_64.dll");
            }

            // averagingLimit is passed unchanged, and zero is not rejected here. The arrays later
            // handed to getMeasurementSequence must match this value.
            Int32 status = PInvokeTLPM.confPowerMeasurementSequence(this._handle, averagingLimit);
            TestForError(status);
            return status;
        }
        /// <summary>
        /// Configures the device to do power measurement sequence be triggered by power meter trigger input. This function is not supported when using PM100D driver.
        /// </summary>
        /// <param name="averagingLimit">Number of this sequential measurements with the same setup</param>
        /// <param name="triggerHorizontalPosition">Number of measurement to be hold before the trigger</param>
        /// <returns>
        ///     <list type="bullet">
        ///         <item>
        ///             <description>VI_SUCCESS: Configure power measurement sequence Hardwaretrigger mode Successful</description>
        ///         </item>
        ///         <item>
        ///             <description>VI_ERROR_INV_OBJECT: The given session or object reference is invalid.</description>
        ///         </item>
        ///     </list>
        /// </returns>
        public int confPowerMeasurementSequenceHWTrigger(UInt32 averagingLimit, UInt32 triggerHorizontalPosition)
        {
            if (!isTLPMdriver)
            {
                throw new Exception("confPowerMeasurementSequenceHWTrigger is not supported by PM100D_64.dll");
            }

            // triggerHorizontalPosition is not compared with averagingLimit here. Both values go
            // to the device as given.
            Int32 status = PInvokeTLPM.confPowerMeasurementSequenceHWTrigger(this._handle, averagingLimit, triggerHorizontalPosition);
            TestForError(status);
            return status;
        }
        /// <summary>
        /// Configures the device to do current measurement sequence.This function is not supported when using PM100D driver.
        /// </summary>
        /// <param name="averagingLimit">Number of this sequential measurements with the same setup</param>
        /// <returns>
        ///     <list type="bullet">
        ///         <item>
        ///             <description>VI_SUCCESS: Configure power measurement sequence Successful</description>
        ///         </item>
        ///         <item>
        ///             <description>VI_ERROR_INV_OBJECT: The given session or object reference is invalid.</description>
        ///         </item>
        ///     </list>
        /// </returns>
        public int confCurrentMeasurementSequence(UInt32 averagingLimit)
        {
            if (!isTLPMdriver)
            {
                throw new Exception("confCurrentMeasurementSequence is not supported by PM100D_64.dll");
            }

            Int32 status = PInvokeTLPM.confCurrentMeasurementSequence(this._handle, averagingLimit);
            TestForError(status);
            return status;
        }
        /// <summary>
        /// Configures the device to do current measurement sequence be triggered by power meter trigger input.This function is not supported when using PM100D driver.
        /// </summary>
        /// <param name="averagingLimit">Number of this sequential measurements with the same setup</param>
        /// <param name="triggerHorizontalPosition">Number of measurement to be hold before the trigger</param>
        /// <returns>
        ///     <list type="bullet">
        ///         <item>
        ///             <description>VI_SUCCESS: Configure current measurement sequence Hardwaretrigger mode Successful</description>
        ///         </item>
        ///         <item>
        ///             <description>VI_ERROR_INV_OBJECT: The given session or object reference is invalid.</description>
        ///         </item>
        ///     </list>
        /// </returns>
        public int confCurrentMeasurementSequenceHWTrigger(UInt32 averagingLimit, UInt32 triggerHorizontalPosition)
        {
            if (!isTLPMdriver)
            {
                throw new Exception("confCurrentMeasurementSequenceHWTrigger is not supported by PM100D_64.dll");
            }

            Int32 status = PInvokeTLPM.confCurrentMeasurementSequenceHWTrigger(this._handle, averagingLimit, triggerHorizontalPosition);
            TestForError(status);
            return status;
        }
        /// <summary>
        /// Starts measurement sequence. Dependent on the settings made with *confPowerMeasurementSequence*(), *confPowerMeasurementSequenceHWTrigger*(), *confCurrentMeasurementSequence*() or *confCurrentMeasurementSequence*() the measurement is started directly or saved until triggered.This function is not supported when using PM100D driver.
        /// </summary>
        /// <param name="AutoTriggerDelay">Specifies the time which will wait after the start of a measurement in HW trigger mode. After that, the result will be read even if no trigger signal was received after this time.</param>
        /// <param name="TriggerForced">Pointer to variable which will be error if no trigger was received.</param>
        /// <returns>
        ///     <list type="bullet">
        ///         <item>
        ///             <description>VI_SUCCESS: Start Measurement Sequence Successful</description>
        ///         </item>
        ///         <item>
        ///             <description>VI_ERROR_INV_OBJECT: The given session or object reference is invalid.</description>
        ///         </item>
        ///     </list>
        /// </returns>
        public int startMeasurementSequence(UInt32 AutoTriggerDelay, out bool TriggerForced)
        {
            if (!isTLPMdriver)
            {
                throw new Exception("startMeasurementSequence is not supported by PM100D_64.dll");
            }

            UInt16 _TriggerForced = 0;
            Int32 status = PInvokeTLPM.startMeasurementSequence(this._handle, AutoTriggerDelay, out _TriggerForced);
            // Any nonzero word from the driver becomes true. The conversion happens before the
            // status is checked, so TriggerForced holds whatever the native call left even when
            // the status reports an error.
            TriggerForced = Convert.ToBoolean(_TriggerForced);
            TestForError(status);
            return status;
        }
        /// <summary>
        /// Gets measurement sequence. The function will wait until a measurement sequence is available.This function is not supported when using PM100D driver.
        /// </summary>
        /// <param name="baseTime">Time base for the time stamps in ms</param>
        /// <param name="timeStamps">Pointer to an array of time stamps. The length of the array must be equal to averagingLimit defined in confPowerMeasurementSequence() or  confCurrentMeasurementSequence().</param>
        /// <param name="values">Pointer to an array of measurement values. The length of the array must be equal to averagingLimit defined in confPowerMeasurementSequence() or confCurrentMeasurementSequence().</param>
        /// <returns>
        ///     <list type="bullet">
        ///         <item>
        ///             <description>VI_SUCCESS: Get Measurement Sequence Successful</description>
        ///         </item>
        ///         <item>
        ///             <description>VI_ERROR_INV_OBJECT: The given session or object reference is invalid.</description>
        ///         </item>
        ///     </list>
        /// </returns>
        public int getMeasurementSequence(UInt32 baseTime, float[] timeStamps, float[] values)
        {
            if (!isTLPMdriver)
            {
                throw new Exception("getMeasurementSequence is not supported by PM100D_64.dll");
            }

            // Both arrays go to native code exactly as given. A null array, or one shorter than
            // the averagingLimit configured earlier, is not caught here.
            Int32 status = PInvokeTLPM.getMeasurementSequence(this._handle, baseTime, timeStamps, values);
            TestForError(status);
            return status;
        }
        /// <summary>
        /// Gets measurement sequence with given timeout time. The function will return after timeout time.This function is not supported when using PM100D driver.
        /// </summary>
        /// <param name="baseTime">Time base for the time stamps in ms</param>
        /// <param name="timeStamps">Pointer to an array of time stamps. The length of the array must be equal to averagingLimit defined in confPowerMeasurementSequenceHWTrigger() or  confCurrentMeasurementSequenceHWTrigger().</param>
        /// <param name="values">Pointer to an array of measurement values. The length of the array must be equal to averagingLimit defined in confPowerMeasurementSequenceHWTrigger() or confCurrentMeasurementSequenceHWTrigger().</param>
        /// <returns>
        ///     <list type="bullet">
        ///         <item>
        ///             <description>VI_SUCCESS: Get Measurement Sequence Successful</description>
        ///         </item>
        ///         <item>
        ///             <description>VI_ERROR_INV_OBJECT: The given session or object reference is invalid.</description>
        ///         </item>
        ///     </list>
        /// </returns>
        public int getMeasurementSequenceHWTrigger(UInt32 baseTime, float[] timeStamps, float[] values)
        {
            if (!isTLPMdriver)
            {
                throw new Exception("getMeasurementSequenceHWTrigger is not supported by PM100D_64.dll");
            }

            // The same array rule applies as for getMeasurementSequence, with averagingLimit taken
            // from the HWTrigger configuration call.
            Int32 status = PInvokeTLPM.getMeasurementSequenceHWTrigger(this._handle, baseTime, timeStamps, values);
            TestForError(status);
            return status;
        }
        #endregion

        #region Methods supported by both TLPM and PM100D driver
        /// <summary>
        /// Sets the direction of the digital IO pins at the back panel. Supported by both TLPM and PM100D drivers
        /// </summary>
        /// <param name="IO_0">Set IO direction pin 0</param>
        /// <param name="IO_1">Set IO direction pin 1</param>
        /// <param name="IO_2">Set IO direction pin 2</param>
        /// <param name="IO_3">Set IO direction pin 3</param>
        /// <returns>
        ///     <list type="bullet">
        ///         <item>
        ///             <description>VI_SUCCESS: Set IO direction Pin Successful</description>
        ///         </item>
        ///         <item>
        ///             <description>VI_ERROR_INV_OBJECT: The given session or object reference is invalid.</description>
        ///         </item>
        ///     </list>
        /// </returns>
        /// <remarks>
        /// For read and write operations TLPM controls the direction of the pins automatically.
        /// By using the function *setDigIoDirection() it has to be ensured that the pins
        /// are using the correct direction.
        /// </remarks>
        public int setDigIoDirection(Boolean IO_0, Boolean IO_1, Boolean IO_2, Boolean IO_3)
        {
            // Convert.ToUInt16 maps each bool to 1 or 0, the word form both drivers take. The pins
            // are passed in the order 0 to 3 on either path.
            Int32 status = (isTLPMdriver ? PInvokeTLPM.setDigIoDirection(this._handle, Convert.ToUInt16(IO_0), Convert.ToUInt16(IO_1), Convert.ToUInt16(IO_2), Convert.ToUInt16(IO_3))
                                      : PInvokePM100D.setDigIoDirection(this._handlePM100D, Convert.ToUInt16(IO_0), Convert.ToUInt16(IO_1), Convert.ToUInt16(IO_2), Convert.ToUInt16(IO_3)));
            TestForError(status);
            return status;
        }
        /// <summary>
        /// Gets the direction of the digital IO pins at the back panel. Supported by both TLPM and PM100D drivers
        /// </summary>
        /// <param name="IO_0">Pointer to place where IO direction pin 0 shall be saved</param>
        /// <param name="IO_1">Pointer to place where IO direction pin 1 shall be saved</param>
        /// <param name="IO_2">Pointer to place where IO direction pin 2 shall be saved</param>
        /// <param name="IO_3">Pointer to place where IO direction pin 3 shall be saved</param>
        /// <returns>
        ///     <list type="bullet">
        ///         <item>
        ///             <description>VI_SUCCESS: Get IO direction Pin Successful</description>
        ///         </item>
        ///         <item>
        ///             <description>VI_ERROR_INV_OBJECT: The given session or object reference is invalid.</description>
        ///         </item>
        ///     </list>
        /// </returns>
        public int getDigIoDirection(out Boolean IO_0, out Boolean IO_1, out Boolean IO_2, out Boolean IO_3)
        {
            UInt16 _IO_0, _IO_1, _IO_2, _IO_3;
            // Both drivers fill the same four words, so the conversion below does not depend on
            // which driver ran.
            Int32 status = (isTLPMdriver ? PInvokeTLPM.getDigIoDirection(this._handle, out _IO_0, out _IO_1, out _IO_2, out _IO_3) : PInvokePM100D.getDigIoDirection(this._handlePM100D, out _IO_0, out _IO_1, out _IO_2, out _IO_3));
            // Any nonzero word reads as true and zero as false. The out values are set before the
            // status check, so they hold whatever the native call wrote even when the status is an
            // error.
            IO_0 = Convert.ToBoolean(_IO_0);
            IO_1 = Convert.ToBoolean(_IO_1);
            IO_2 = Convert.ToBoolean(_IO_2);
            IO_3 = Convert.ToBoolean(_IO_3);
            TestForError(status);
            return status;
        }
        /// <summary>
        /// Sets the level of the digital IO pins at the back panel. Supported by both TLPM and PM100D drivers
        /// </summary>
        /// <param name="IO_0">Set IO output pin 0</param>
        /// <param name="IO_1">Set IO output pin 1</param>
        /// <param name="IO_2">Set IO output pin 2</param>
        /// <param name="IO_3">Set IO output pin 3</param>
        /// <returns>
        ///     <list type="bullet">
        ///         <item>
        ///             <description>VI_SUCCESS: Set IO Output Pin Successful</description>
        ///         </item>
        ///         <item>
        ///             <description>VI_ERROR_INV_OBJECT: The given session or object reference is invalid.</description>
        ///         </item>
        ///     </list>
        /// </returns>
        public int setDigIoOutput(Boolean IO_0, Boolean IO_1, Boolean IO_2, Boolean IO_3)
        {
            Int32 status = (isTLPMdriver ? PInvokeTLPM.setDigIoOutput(this._handle, Convert.ToUInt16(IO_0), Convert.ToUInt16(IO_1), Convert.ToUInt16(IO_2), Convert.ToUInt16(IO_3))
                                      : PInvokePM100D.setDigIoOutput(this._handlePM100D, Convert.ToUInt16(IO_0), Convert.ToUInt16(IO_1), Convert.ToUInt16(IO_2), Convert.ToUInt16(IO_3)));
            TestForError(status);
            return status;
        }
        /// <summary>
        /// Gets the level of the digital IO pins at the back panel. Supported by both TLPM and PM100D drivers
        /// </summary>
        /// <param name="IO_0">Pointer to place where IO output pin 0 shall be saved</param>
        /// <param name="IO_1">Pointer to place where IO output pin 1 shall be saved</param>
        /// <param name="IO_2">Pointer to place where IO output pin 2 shall be saved</param>
        /// <param name="IO_3">Pointer to place where IO output pin 3 shall be saved</param>
        /// <returns>
        ///     <list type="bullet">
        ///         <item>
        ///             <description>VI_SUCCESS: Get IO Output Pin Successful</description>
        ///         </item>
        ///         <item>
        ///             <description>VI_ERROR_INV_OBJECT: The given session or object reference is invalid.</description>
        ///         </item>
        ///     </list>
        /// </returns>
        public int getDigIoOutput(out Boolean IO_0, out Boolean IO_1, out Boolean IO_2, out Boolean IO_3)
        {
            UInt16 _IO_0, _IO_1, _IO_2, _IO_3;
            Int32 status = (isTLPMdriver ? PInvokeTLPM.getDigIoOutput(this._handle, out _IO_0, out _IO_1, out _IO_2, out _IO_3) : PInvokePM100D.getDigIoOutput(this._handlePM100D, out _IO_0, out _IO_1, out _IO_2, out _IO_3));
            IO_0 = Convert.ToBoolean(_IO_0);
            IO_1 = Convert.ToBoolean(_IO_1);
            IO_2 = Convert.ToBoolean(_IO_2);
            IO_3 = Convert.ToBoolean(_IO_3);
            TestForError(status);
            return status;
        }
        /// <summary>
        /// Gets the level of the digital IO pins at the back panel. Supported by both TLPM and PM100D drivers
        /// </summary>
        /// <param name="IO_0">Pointer to place where IO port pin 0 shall be saved</param>
        /// <param name="IO_1">Pointer to place where IO port pin 1 shall be saved</param>
        /// <param name="IO_2">Pointer to place where IO port pin 2 shall be saved</param>
        /// <param name="IO_3">Pointer to place where IO port pin 3 shall be saved</param>
        /// <returns>
        ///     <list type="bullet">
        ///         <item>
        ///             <description>VI_SUCCESS: Get IO Port Successful</description>
        ///         </item>
        ///         <item>
        ///             <description>VI_ERROR_INV_OBJECT: The given session or object reference is invalid.</description>
        ///         </item>
        ///     </list>
        /// </returns>
        public int getDigIoPort(out Boolean IO_0, out Boolean IO_1, out Boolean IO_2, out Boolean IO_3)
        {
            UInt16 _IO_0, _IO_1, _IO_2, _IO_3;
            Int32 status = (isTLPMdriver ? PInvokeTLPM.getDigIoPort(this._handle, out _IO_0, out _IO_1, out _IO_2, out _IO_3) : PInvokePM100D.getDigIoPort(this._handlePM100D, out _IO_0, out _IO_1, out _IO_2, out _IO_3));
            IO_0 = Convert.ToBoolean(_IO_0);
            IO_1 = Convert.ToBoolean(_IO_1);
            IO_2 = Convert.ToBoolean(_IO_2);
            IO_3 = Convert.ToBoolean(_IO_3);
            TestForError(status);
            return status;
        }
        /// <summary>
        /// The power meter supports more than one special function to use its digital I/Os as TTL signals. only Pin4 has an analog trigger function. Normal direction operation MODE can be selected as OUT or IN depending on the instrument. The TLPM driver will automatically set the direction depending upon the operations (read or write).This function is not supported when using PM100D driver.
        /// </summary>
        /// <param name="Pin_Number">Pin number</param>
        /// <param name="Pin_Mode">Pin mode</param>
        /// <returns>
        ///     <list type="bullet">
        ///         <item>
        ///             <description>VI_SUCCESS: Set DigIO Pin mode Successful</description>
        ///         </item>
        ///         <item>
        ///             <description>VI_ERROR_INV_OBJECT: The given session or object reference is invalid.</description>
        ///         </item>
        ///         <item>
        ///             <description>VI_ERROR_PARAMETER1 (0x80040005L): Invalid pin number</description>
        ///         </item>
        ///         <item>
        ///             <description>VI_ERROR_PARAMETER22 (0x80040005L): Invalid mode. Please set pin mode as TLPM_4CTRL_ANALOG_TRIGGER_MODE for trigger </description>
        ///         </item>
        ///     </list>
        /// </returns>
        public int setDigIoPinMode(Int16 Pin_Number, UInt16 Pin_Mode)
        {
            if (!isTLPMdriver)
            {
                throw new Exception("setDigIoPinMode is not supported by PM100D_64.dll");
            }

            Int32 status = PInvokeTLPM.setDigIoPinMode(this._handle, Pin_Number, Pin_Mode);
            // This calls the TLPM checker directly. The guard above has already established that
            // isTLPMdriver is true, so it matches what the private TestForError would do.
            PInvokeTLPM.TestForError(this._handle, status);
            return status;
        }
        /// <summary>
        /// The power meter supports more than one special function to use its digital I/Os as TTL signals. only Pin4 has an analog trigger function. This function reads back the mode settings of the pins which were made by the function setDigIoPinMode().This function is not supported when using PM100D driver.
        /// </summary>
        /// <param name="Pin_Number">Pin number</param>
        /// <param name="Pin_Mode">Pointer to place where Pin mode shall be saved</param>
        /// <returns>
        ///     <list type="bullet">
        ///         <item>
        ///             <description>VI_SUCCESS: Get DigIO Pin mode Successful</description>
        ///         </item>
        ///         <item>
        ///             <description>VI_ERROR_INV_OBJECT: The given session or object reference is invalid.</description>
        ///         </item>
        ///     </list>
        /// </returns>
        public int getDigIoPinMode(Int16 Pin_Number, out UInt16 Pin_Mode)
        {
            if (!isTLPMdriver)
            {
                throw new Exception("getDigIoPinMode is not supported by PM100D_64.dll");
            }

            Int32 status = PInvokeTLPM.getDigIoPinMode(this._handle, Pin_Number, out Pin_Mode);
            PInvokeTLPM.TestForError(this._handle, status);
            return status;
        }
        /// <summary>
        /// Sets the level of the digital IO pins at the back panel. This function will fail when the DigIO mode is not set as OUT. This function is not supported when using PM100D driver.
        /// </summary>
        /// <param name="IO_0">Set IO output pin 0</param>
        /// <param name="IO_1">Set IO output pin 1</param>
        /// <param name="IO_2">Set IO output pin 2</param>
        /// <param name="IO_3">Set IO output pin 3</param>
        /// <returns>
        ///     <list type="bullet">
        ///         <item>
        ///             <description>VI_SUCCESS: Set IO Pin output Successful</description>
        ///         </item>
        ///         <item>
        ///             <description>VI_ERROR_INV_OBJECT: The given session or object reference is invalid.</description>
        ///         </item>
        ///     </list>
        /// </returns>
        public int setDigIoPinOutput(Boolean IO_0, Boolean IO_1, Boolean IO_2, Boolean IO_3)
        {
            if (!isTLPMdriver)
            {
                throw new Exception("setDigIoPinOutput is not supported by PM100D_64.dll");
            }

            Int32 status = PInvokeTLPM.setDigIoPinOutput(this._handle, Convert.ToUInt16(IO_0), Convert.ToUInt16(IO_1), Convert.ToUInt16(IO_2), Convert.ToUInt16(IO_3));
            PInvokeTLPM.TestForError(this._handle, status);
            return status;
        }
        /// <summary>
        /// Gets the level of the digital IO pins at the back panel. This function will fail when the DigIO mode is not set as OUT. This function is not supported when using PM100D driver.
        /// </summary>
        /// <param name="IO_0">Pointer to place where IO output pin 0 shall be saved</param>
        /// <param name="IO_1">Pointer to place where IO output pin 1 shall be saved</param>
        /// <param name="IO_2">Pointer to place where IO output pin 2 shall be saved</param>
        /// <param name="IO_3">Pointer to place where IO output pin 3 shall be saved</param>
        /// <returns>
        ///     <list type="bullet">
        ///         <item>
        ///             <description>VI_SUCCESS: Get IO Pin output Successful</description>
        ///         </item>
        ///         <item>
        ///             <description>VI_ERROR_INV_OBJECT: The given session or object reference is invalid.</description>
        ///         </item>
        ///     </list>
        /// </returns>
        public int getDigIoPinOutput(out Boolean IO_0, out Boolean IO_1, out Boolean IO_2, out Boolean IO_3)
        {
            if (!isTLPMdriver)
            {
                throw new Exception("getDigIoPinOutput is not supported by PM100D_64.dll");
            }

            UInt16 _IO_0, _IO_1, _IO_2, _IO_3;
            // Only the TLPM driver is called here. Unlike getDigIoOutput, this method has no
            // PM100D path.
            Int32 status = PInvokeTLPM.getDigIoPinOutput(this._handle, out _IO_0, out _IO_1, out _IO_2, out _IO_3);
            IO_0 = Convert.ToBoolean(_IO_0);
            IO_1 = Convert.ToBoolean(_IO_1);
            IO_2 = Convert.ToBoolean(_IO_2);
            IO_3 = Convert.ToBoolean(_IO_3);
            PInvokeTLPM.TestForError(this._handle, status);
            return status;
        }
        /// <summary>
        /// Gets the level of the digital IO pins at the back panel. This function will fail when the DigIO mode is not set as IN. This function is not supported when using PM100D driver.
        /// </summary>
        /// <param name="IO_0">Pointer to place where IO input pin 0 shall be saved</param>
        /// <param name="IO_1">Pointer to place where IO input pin 1 shall be saved</param>
        /// <param name="IO_2">Pointer to place where IO input pin 2 shall be saved</param>
        /// <param name="IO_3">Pointer to place where IO input pin 3 shall be saved</param>
        /// <returns>
        ///     <list type="bullet">
        ///         <item>
        ///             <description>VI_SUCCESS: Get IO Pin input Successful</description>
        ///         </item>
        ///         <item>
        ///             <description>VI_ERROR_INV_OBJECT: The given session or object reference is invalid.</description>
        ///         </item>
        ///     </list>
        /// </returns>
        public int getDigIoPinInput(out Boolean IO_0, out Boolean IO_1, out Boolean IO_2, out Boolean IO_3)
        {
            if (!isTLPMdriver)
            {
                throw new Exception("getDigIoPinInput is not supported by PM100D_64.dll");
            }

            UInt16 _IO_0, _IO_1, _IO_2, _IO_3;
            Int32 status = PInvokeTLPM.getDigIoPinInput(this._handle, out _IO_0, out _IO_1, out _IO_2, out _IO_3);
            IO_0 = Convert.ToBoolean(_IO_0);
            IO_1 = Convert.ToBoolean(_IO_1);
            IO_2 = Convert.ToBoolean(_IO_2);
            IO_3 = Convert.ToBoolean(_IO_3);
            PInvokeTLPM.TestForError(this._handle, status);
            return status;
        }
        /// <summary>
        /// Queries the instrument's error queue. Supported by both TLPM and PM100D drivers
        /// </summary>
        /// <param name="Error_Number">Pointer to place where error number shall be saved</param>
        /// <param name="Error_Message">Pointer to string buffer where error message shall be copied</param>
        /// <returns>
        /// Returns an Error status
        /// </returns>
        public int errorQuery(out Int32 Error_Number, StringBuilder Error_Message)
        {
            // The StringBuilder is marshalled as a writable native buffer. Its Capacity, which the
            // caller sets before the call, bounds how many characters the driver can copy in. The
            // same holds for every StringBuilder parameter in this class.
            Int32 status = (isTLPMdriver ? PInvokeTLPM.errorQuery(this._handle, out Error_Number, Error_Message)
                                      : PInvokePM100D.errorQuery(this._handlePM100D, out Error_Number, Error_Message));
            TestForError(status);
            return status;
        }
        /// <summary>
        /// Resets the instrument to a known state. Supported by both TLPM and PM100D drivers
        /// </summary>
        /// <returns>
        /// Returns an Error status
        /// </returns>
        public int reset()
        {
            Int32 status = (isTLPMdriver ? PInvokeTLPM.reset(this._handle)
                                      : PInvokePM100D.reset(this._handlePM100D));
            TestForError(status);
            return status;
        }
        /// <summary>
        /// This operation causes the instrument to perform a self-test and reports the results. Supported by both TLPM and PM100D drivers
        /// </summary>
        /// <param name="Self_Test_Result">Pointer to place where Test result shall be saved</param>
        /// <param name="Description">Pointer to string buffer where error description shall be copied</param>
        /// <returns>
        /// Returns an Error status
        /// </returns>
        public int selfTest(out Int16 Self_Test_Result, StringBuilder Description)
        {
            Int32 status = (isTLPMdriver ? PInvokeTLPM.selfTest(this._handle, out Self_Test_Result, Description)
                                      : PInvokePM100D.selfTest(this._handlePM100D, out Self_Test_Result, Description));
            TestForError(status);
            return status;
        }
        /// <summary>
        /// Returns the revision numbers of the instrument driver and instrument firmware.
        /// </summary>
        /// <param name="Instrument_Driver_Revision">Pointer to string buffer where Driver revision shall be copied</param>
        /// <param name="Firmware_Revision">Pointer to string buffer where Firmware revision shall be copied</param>
        /// <returns>
        /// Returns an Error status
        /// </returns>
        public int revisionQuery(StringBuilder Instrument_Driver_Revision, StringBuilder Firmware_Revision)
        {
            Int32 status = (isTLPMdriver ? PInvokeTLPM.revisionQuery(this._handle, Instrument_Driver_Revision, Firmware_Revision)
                                      : PInvokePM100D.revisionQuery(this._handlePM100D, Instrument_Driver_Revision, Firmware_Revision));
            TestForError(status);
            return status;
        }
        /// <summary>
        /// This function returns the Power Meter Information consisting of Manufacturer, 
        /// Device Name, Serial Number and Firmware Revision.
        /// </summary>
        /// <param name="Manufacturer_Name">Manufacturer</param>
        /// <param name="Device_Name">Device Name. </param>
        /// <param name="Serial_Number">Serial Number</param>
        /// <param name="Firmware_Revision">Firmware Revision.</param>
        /// <returns>
        /// Returns an Error status
        /// </returns>
        public int identificationQuery(StringBuilder Manufacturer_Name,
                                         StringBuilder Device_Name,
                                         StringBuilder Serial_Number,
                                         StringBuilder Firmware_Revision)
        {
            // All four StringBuilders are filled by the driver. Each one needs enough Capacity for
            // its field before the call.
            Int32 status = (isTLPMdriver ? PInvokeTLPM.identificationQuery(this._handle, Manufacturer_Name, Device_Name, Serial_Number, Firmware_Revision)
                                      : PInvokePM100D.identificationQuery(this._handlePM100D, Manufacturer_Name, Device_Name, Serial_Number, Firmware_Revision));
            TestForError(status);
            return status;
        }
        /// <summary>
        /// Retrieve the message which is stored in the memory of the sensor when the sensor was calibratet.
        /// </summary>
        /// <param name="Message">Pointer to string buffer where calibration message shall be copied</param>
        /// <returns>
        /// Returns an Error status
        /// </returns>
        public int getCalibrationMsg(StringBuilder Message)
        {
            Int32 status = (isTLPMdriver ? PInvokeTLPM.getCalibrationMsg(this._handle, Message)
                                      : PInvokePM100D.getCalibrationMsg(this._handlePM100D, Message));
            TestForError(status);
            return status;
        }
        /// <summary>
        /// Set a new name which will be shown in the display.This function is not supported when using PM100D driver.
        /// </summary>
        /// <param name="Name">New display name</param>
        /// <returns>
        /// Returns an Error status
        /// </returns>
        public int setDisplayName(string Name)
        {
            if (!isTLPMdriver)
            {
                throw new Exception("setDisplayName is not supported by PM100D_64.dll");
            }

            Int32 status = PInvokeTLPM.setDisplayName(this._handle, Name);
            TestForError(status);
            return status;
        }
        /// <summary>
        /// Returns the current name shown in the display.This function is not supported when using PM100D driver.
        /// </summary>
        /// <param name="Name">Pointer to string buffer where display name shall be copied</param>
        /// <returns>
        /// Returns an Error status
        /// </returns>
        public int getDisplayName(StringBuilder Name)
        {
            if (!isTLPMdriver)
            {
                throw new Exception("getDisplayName is not supported by PM100D_64.dll");
            }

            Int32 status = PInvokeTLPM.getDisplayName(this._handle, Name);
            TestForError(status);
            return status;
        }
        /// <summary>
        /// This operation writes the sensor type and serial number into the passed values. 
        /// </summary>
        /// <param name="Sensor_Name">Sensor head Name.</param>
        /// <param name="Sensor_Serial_Number">Sensor head Serial Number.</param>
        /// <param name="Sensor_Calibration_Message">Sensor Calibration data.</param>
        /// <param name="Sensor_Type">Type of the Sensor</param>
        /// <param name="Sensor_Subtype">Subtype of the Sensor</param>
        /// <param name="Sensor_Flags">Flag of the Sensor</param>
        /// <returns>
        /// Returns an Error status
        /// </returns>
        public int getSensorInfo(StringBuilder Sensor_Name, StringBuilder Sensor_Serial_Number, StringBuilder Sensor_Calibration_Message, out Int16 Sensor_Type, out Int16 Sensor_Subtype, out Int16 Sensor_Flags)
        {
            Int32 status = (isTLPMdriver ? PInvokeTLPM.getSensorInfo(this._handle, Sensor_Name, Sensor_Serial_Number, Sensor_Calibration_Message, out Sensor_Type, out Sensor_Subtype, out Sensor_Flags)
                                      : PInvokePM100D.getSensorInfo(this._handlePM100D, Sensor_Name, Sensor_Serial_Number, Sensor_Calibration_Message, out Sensor_Type, out Sensor_Subtype, out Sensor_Flags));
            TestForError(status);
            return status;
        }
        /// <summary>
        /// This instrument driver by default performs a query operation to check for an instrument error condition after every call to an Instrument Specific function. This function enables/disables query of error from the instrument. Supported by both TLPM and PM100D drivers
        /// </summary>
        /// <param name="Mode">switch on or off the check for error</param>
        /// <returns>
        /// Returns an Error status
        /// </returns>
        public int errorQueryMode(bool Mode)
        {
            // true is sent as 1 and false as 0. The setting applies only to the session of the
            // driver in use.
            Int32 status = (isTLPMdriver ? PInvokeTLPM.errorQueryMode(this._handle, Convert.ToUInt16(Mode))
                                      : PInvokePM100D.errorQueryMode(this._handlePM100D, Convert.ToUInt16(Mode)));
            TestForError(status);
            return status;
        }
        /// <summary>
        ///  This function sends the SCPI command to the instrument.  Supported by both TLPM and PM100D driver
        /// </summary>
        /// <param name="Command">Command string to send to the instrument</param>
        /// <returns>
        /// Returns an Error status
        /// </returns>
        public int writeRaw(String Command)
        {
            Int32 status = (isTLPMdriver ? PInvokeTLPM.writeRaw(this._handle, Command)
                                      : PInvokePM100D.writeRaw(this._handlePM100D, Command));
            TestForError(status);
            return status;
        }
        /// <summary>
        /// Returns the pure response string from an instrument. 
        /// </summary>
        /// <param name="Buffer">Pointer to buffer string where response shall be saved</param>
        /// <param name="Size">Buffer Size</param>
        /// <param name="Return_Count">Pointer to place where number of bytes returned would be saved</param>
        /// <returns>
        /// Returns an Error status
        /// </returns>
        public int readRaw(StringBuilder Buffer, uint Size, out uint Return_Count)
        {
            // Size reaches native code separately from Buffer and is not compared with
            // Buffer.Capacity here. The caller has to keep Size within the buffer it allocated.
            // Return_Count receives how many bytes were actually returned.
            Int32 status = (isTLPMdriver ? PInvokeTLPM.readRaw(this._handle, Buffer, Size, out Return_Count)
                                      : PInvokePM100D.readRaw(this._handlePM100D, Buffer, Size, out Return_Count));
            TestForError(status);
            return status;
        }
        /// <summary>
        /// Sets the communication timeout value.
        /// </summary>
        /// <param name="Value">timeout value</param>
        /// <returns>
        /// Returns an Error status
        /// </returns>
        public int setTimeoutValue(uint Value)
        {
            Int32 status = (isTLPMdriver ? PInvokeTLPM.setTimeoutValue(this._handle, Value)
                                      : PInvokePM100D.setTimeoutValue(this._handlePM100D, Value));
            TestForError(status);
            return status;
        }
        /// <summary>
        /// Gets the communication timeout value.
        /// </summary>
        /// <param name="Value">Pointer to place where the timeout value shall be saved</param>
        /// <returns>
        /// Returns an Error status
        /// </returns>
        public int getTimeoutValue(out uint Value)
        {
            Int32 status = (isTLPMdriver ? PInvokeTLPM.getTimeoutValue(this._handle, out Value)
                                      : PInvokePM100D.getTimeoutValue(this._handlePM100D, out Value));
            TestForError(status);
            return status;
        }
        /// <summary>
        /// Check if the TLPM driver is used for communication
        /// </summary>
        /// <returns>
        /// Returns if the TLPM driver is used for communication
        /// </returns>
        public bool IsUsingTLPMDriver()
        {
            // Callers can test this before calling the methods that throw when the PM100D driver
            // is in use.
            return isTLPMdriver;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Release the device instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already closed the native sessions, so the runtime is told not to
            // run a finalizer for this object.
            System.GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Returns whether the system support PM100D driver
        /// </summary>
        public static bool GetPM100DriverSupport()
        {
            // The probe runs on the first call only. Later calls reuse the cached state.
            ValidatePM100DDriverSupport();

            // After validation the state is 1 or 2, so this returns true only when the probe
            // managed to load the driver.
            if (isPM100DDriverSupported == 2)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        #region Private Methods
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // The session is closed through the same driver that every other call on this
                // instance uses, chosen by isTLPMdriver.
                if (isTLPMdriver)
                {
                    PInvokeTLPM.close(this._handle);
                }
                else
                {
                    PInvokePM100D.close(this._handlePM100D);
                    this._handlePM100D = new HandleRef(null, IntPtr.Zero);
                }

                // The TLPM handle is cleared to a null wrapper and a zero pointer so it no longer
                // refers to the closed session.
                this._handle = new HandleRef(null, IntPtr.Zero);
                // Any exception from this PM100D close is swallowed. Dispose still goes on to mark
                // the object disposed and does not throw from this block.
                try
                {
                    // A PM100D handle that was never assigned, or one already cleared after a close, has a
                    // null Wrapper and is skipped. The close also runs only when the cached probe
                    // result is 1. If the driver was never probed or could not be loaded, its
                    // entry points are not called here.
                    if (this._handlePM100D.Wrapper != null && isPM100DDriverSupported == 1)
                    {
                        PInvokePM100D.close(this._handlePM100D);
                        // This runs only after the close returned. If the close throws, the handle
                        // keeps its old value.
                        this._handlePM100D = new HandleRef(null, IntPtr.Zero);
                    }
                }
                catch
                {

                }
            }

            // This is set whether or not this call closed anything. A second Dispose skips every
            // close call, so the sessions are released at most once through this method.
            this._disposed = true;
        }

        /// <summary>
        /// Every status goes to the error check of the driver this instance uses, together with
        /// that driver's handle. A failure is therefore interpreted against the session that
        /// produced it. The public methods reach their return statement only if this check returns.
        /// </summary>
        private void TestForError(Int32 status)
        {

            if (isTLPMdriver)
            {
                PInvokeTLPM.TestForError(_handle, status);
            }
            else
            {
                PInvokePM100D.TestForError(_handlePM100D, status);
            }
        }

        private static void ValidatePM100DDriverSupport()
        {
            // The state is read before the lock is taken. Once a probe has stored 1 or 2, later
            // calls return without locking or touching the file system.
            // ValidatePM100DDriverSupport never resets the value, so installing or removing the
            // driver while the process runs is not seen.
            if (isPM100DDriverSupported == 0)
            {
                lock (PM100DDriverSupportLock)
                {
                    try
                    {
                        string system = System.Environment.SystemDirectory;
                        // instrsup.dll must exist in the system directory. Without it the PM100D
                        // driver is treated as unsupported even when its own file is present.
                        string instrsup_path = system + @"\instrsup.dll";
                        // dllPM100D is resolved against the folder that holds this assembly, not
                        // the current directory. The PM100D driver file has to sit next to the
                        // wrapper to be found.
                        string pm100D_path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), dllPM100D);

                        // Both files must exist before any load is attempted. If either is
                        // missing, the state goes straight to 2 and LoadLibrary is never called.
                        if (File.Exists(instrsup_path) && File.Exists(pm100D_path))
                        {
                            // Finding the file does not prove the driver is usable. Loading it
                            // checks that the library and the modules it depends on can actually
                            // be mapped into this process, which includes matching its bitness.
                            IntPtr lib_handle = NativeMethods.LoadLibrary(pm100D_path);

                            // A zero handle means the load failed. The driver then counts as
                            // unsupported even though its file is present.
                            if (IntPtr.Zero == lib_handle)
                            {
                                isPM100DDriverSupported = 2;
                            }
                            else
                            {
                                isPM100DDriverSupported = 1;
                            }
                            // The library is loaded only as a test and released straight away.
                            // This probe does not keep it loaded for later calls.
                            NativeMethods.FreeLibrary(lib_handle);
                        }
                        else
                        {
                            isPM100DDriverSupported = 2;
                        }
                    }
                    catch
                    {
                        // Any exception during the probe is recorded as unsupported. This covers
                        // resolving the assembly location, building paths and loading.
                        // GetPM100DriverSupport therefore does not throw from here, and a failed
                        // probe is not retried.
                        isPM100DDriverSupported = 2;
                    }
                }
            }
        }
        #endregion
    }
}
