/*
 * Gives callers one power meter API whichever of two native libraries is in use. Every method
 * reads the isTLPMdriver flag, which is set elsewhere in the class. It then forwards its arguments
 * either to PInvokeTLPM with _handle or to PInvokePM100D with _handlePM100D, so the matching
 * handle must already be open. Features that only the TLPM library offers throw a plain Exception
 * on the PM100D path, before any native call. After each native call the status code is checked
 * and returned unchanged, and on/off settings cross the boundary as ushort 0 or 1 rather than as
 * .NET bool.
 */
using System;
using System.Text;

namespace Thorlabs.TLPM_64.Interop
{
    public partial class TLPM : IDisposable
    {
        // ---- CurrentRef ----

        public int setCurrentRef(double Current_Reference_Value)
        {
            // The ternary picks the library and its handle together. Passing _handle to
            // PInvokePM100D, or the reverse, would hand a library a session it did not open. The
            // reference value goes through unchanged, with no range check here, so an unaccepted
            // value shows up only as the returned status.
            int output = isTLPMdriver
                ? PInvokeTLPM.setCurrentRef(_handle, Current_Reference_Value)
                : PInvokePM100D.setCurrentRef(_handlePM100D, Current_Reference_Value);
            // The status is checked through TestForError before it is returned, so any reaction to
            // a failing call happens here. The int the caller gets back is the exact code the
            // native function produced, on either path.
            TestForError(output);
            return output;
        }

        /// <summary>
        /// Attribute goes through unchanged and selects which stored value the driver reports into
        /// the out parameter. Its range is not checked here, so an unaccepted Attribute surfaces
        /// only as the native status.
        /// </summary>
        public int getCurrentRef(short Attribute, out double Current_Reference_Value)
        {
            int output = isTLPMdriver
                ? PInvokeTLPM.getCurrentRef(_handle, Attribute, out Current_Reference_Value)
                : PInvokePM100D.getCurrentRef(_handlePM100D, Attribute, out Current_Reference_Value);
            TestForError(output);
            return output;
        }

        /// <summary>
        /// Convert.ToUInt16 turns true into 1 and false into 0, the form the native setter takes
        /// for on/off states. Every bool setter in this class uses the same conversion.
        /// </summary>
        public int setCurrentRefState(bool Current_Reference_State)
        {
            int output = isTLPMdriver
                ? PInvokeTLPM.setCurrentRefState(_handle, Convert.ToUInt16(Current_Reference_State))
                : PInvokePM100D.setCurrentRefState(_handlePM100D, Convert.ToUInt16(Current_Reference_State));
            TestForError(output);
            return output;
        }

        /// <summary>
        /// The native getter writes a 16-bit flag, not a .NET bool, so the raw value lands in
        /// bool_out first and is converted afterwards.
        /// </summary>
        public int getCurrentRefState(out bool Current_Reference_State)
        {
            ushort bool_out;
            int output = isTLPMdriver
                ? PInvokeTLPM.getCurrentRefState(_handle, out bool_out)
                : PInvokePM100D.getCurrentRefState(_handlePM100D, out bool_out);
            // Convert.ToBoolean treats any nonzero value as true: 1 and 2 both read as true, and
            // only 0 reads as false. The conversion runs before the status check, so the out value
            // is set from whatever the native call wrote, even when the status reports a failure.
            Current_Reference_State = Convert.ToBoolean(bool_out);
            TestForError(output);
            return output;
        }

        // ---- EnergyRange ----

        public int setEnergyRange(double Energy_to_Measure)
        {
            // Energy_to_Measure is passed to the driver as it is, and the instrument decides
            // natively how it maps to a range. getEnergyRange is the way to read back the range
            // that resulted.
            int output = isTLPMdriver
                ? PInvokeTLPM.setEnergyRange(_handle, Energy_to_Measure)
                : PInvokePM100D.setEnergyRange(_handlePM100D, Energy_to_Measure);
            TestForError(output);
            return output;
        }

        public int getEnergyRange(short Attribute, out double Energy_Value)
        {
            // The out value comes straight from whichever library is active. Attribute behaves the
            // same way as in every other getter in this class.
            int output = isTLPMdriver
                ? PInvokeTLPM.getEnergyRange(_handle, Attribute, out Energy_Value)
                : PInvokePM100D.getEnergyRange(_handlePM100D, Attribute, out Energy_Value);
            TestForError(output);
            return output;
        }

        // ---- EnergyRef ----

        public int setEnergyRef(double Energy_Reference_Value)
        {
            // The reference value and its on/off state are separate native calls. This method
            // issues no implicit setEnergyRefState, so a caller wanting a reference to take effect
            // sets both.
            int output = isTLPMdriver
                ? PInvokeTLPM.setEnergyRef(_handle, Energy_Reference_Value)
                : PInvokePM100D.setEnergyRef(_handlePM100D, Energy_Reference_Value);
            TestForError(output);
            return output;
        }

        public int getEnergyRef(short Attribute, out double Energy_Reference_Value)
        {
            int output = isTLPMdriver
                ? PInvokeTLPM.getEnergyRef(_handle, Attribute, out Energy_Reference_Value)
                : PInvokePM100D.getEnergyRef(_handlePM100D, Attribute, out Energy_Reference_Value);
            TestForError(output);
            return output;
        }

        /// <summary>
        /// true is sent as 1 and false as 0, as with the current reference state.
        /// </summary>
        public int setEnergyRefState(bool Energy_Reference_State)
        {
            int output = isTLPMdriver
                ? PInvokeTLPM.setEnergyRefState(_handle, Convert.ToUInt16(Energy_Reference_State))
                : PInvokePM100D.setEnergyRefState(_handlePM100D, Convert.ToUInt16(Energy_Reference_State));
            TestForError(output);
            return output;
        }

        public int getEnergyRefState(out bool Energy_Reference_State)
        {
            // Holds the native 16-bit flag until it is turned into the bool out parameter.
            ushort bool_out;
            int output = isTLPMdriver
                ? PInvokeTLPM.getEnergyRefState(_handle, out bool_out)
                : PInvokePM100D.getEnergyRefState(_handlePM100D, out bool_out);
            // Any nonzero flag becomes true. This runs before the status check, matching the other
            // state getters.
            Energy_Reference_State = Convert.ToBoolean(bool_out);
            TestForError(output);
            return output;
        }

        // ---- FreqRange ----

        public int getFreqRange(out double Lower_Frequency, out double Upper_Frequency)
        {
            // Both frequency bounds are written by one native call into the two out parameters, so
            // the pair always comes from the same call.
            int output = isTLPMdriver
                ? PInvokeTLPM.getFreqRange(_handle, out Lower_Frequency, out Upper_Frequency)
                : PInvokePM100D.getFreqRange(_handlePM100D, out Lower_Frequency, out Upper_Frequency);
            TestForError(output);
            return output;
        }

        // ---- FreqMode ----

        public int setFreqMode(ushort Frequency_Mode)
        {
            // The guard runs before any native call, so on the PM100D path neither handle is
            // touched. The message names the library that lacks the function. This is a thrown
            // System.Exception, not a status code, so callers must catch it rather than inspect a
            // return value.
            if (!isTLPMdriver) throw new Exception("setFreqMode is not supported by PM100D_64.dll");
            int output = PInvokeTLPM.setFreqMode(_handle, Frequency_Mode);
            TestForError(output);
            return output;
        }

        /// <summary>
        /// Frequency_Mode comes back as the raw ushort the driver wrote. Nothing maps it to named
        /// modes here.
        /// </summary>
        public int getFreqMode(out ushort Frequency_Mode)
        {
            if (!isTLPMdriver) throw new Exception("getFreqMode is not supported by PM100D_64.dll");
            int output = PInvokeTLPM.getFreqMode(_handle, out Frequency_Mode);
            TestForError(output);
            return output;
        }

        // ---- PowerAutorange ----

        public int setPowerAutoRange(bool Power_Autorange_Mode)
        {
            // The setter says AutoRange and the getter below says Autorange. Each matches the
            // native entry point it calls, so renaming either one means renaming the P/Invoke
            // declaration too.
            int output = isTLPMdriver
                ? PInvokeTLPM.setPowerAutoRange(_handle, Convert.ToUInt16(Power_Autorange_Mode))
                : PInvokePM100D.setPowerAutoRange(_handlePM100D, Convert.ToUInt16(Power_Autorange_Mode));
            TestForError(output);
            return output;
        }

        public int getPowerAutorange(out bool Power_Autorange_Mode)
        {
            ushort bool_out;
            // The flag is read into a ushort first, then converted with the nonzero-is-true rule.
            int output = isTLPMdriver
                ? PInvokeTLPM.getPowerAutorange(_handle, out bool_out)
                : PInvokePM100D.getPowerAutorange(_handlePM100D, out bool_out);
            Power_Autorange_Mode = Convert.ToBoolean(bool_out);
            TestForError(output);
            return output;
        }

        // ---- PowerRange ----

        public int setPowerRange(double Power_to_Measure)
        {
            // Power_to_Measure is forwarded without checks. Whether an explicit range and
            // autorange interact is decided natively, not here.
            int output = isTLPMdriver
                ? PInvokeTLPM.setPowerRange(_handle, Power_to_Measure)
                : PInvokePM100D.setPowerRange(_handlePM100D, Power_to_Measure);
            TestForError(output);
            return output;
        }

        public int getPowerRange(short Attribute, out double Power_Value)
        {
            // Attribute selects which power range value the driver returns into Power_Value.
            int output = isTLPMdriver
                ? PInvokeTLPM.getPowerRange(_handle, Attribute, out Power_Value)
                : PInvokePM100D.getPowerRange(_handlePM100D, Attribute, out Power_Value);
            TestForError(output);
            return output;
        }

        // ---- PowerRef ----

        public int setPowerRef(double Power_Reference_Value)
        {
            // Same pattern as the current and energy references: a value setter here, and a
            // separate state setter that turns it on or off.
            int output = isTLPMdriver
                ? PInvokeTLPM.setPowerRef(_handle, Power_Reference_Value)
                : PInvokePM100D.setPowerRef(_handlePM100D, Power_Reference_Value);
            TestForError(output);
            return output;
        }

        public int getPowerRef(short Attribute, out double Power_Reference_Value)
        {
            int output = isTLPMdriver
                ? PInvokeTLPM.getPowerRef(_handle, Attribute, out Power_Reference_Value)
                : PInvokePM100D.getPowerRef(_handlePM100D, Attribute, out Power_Reference_Value);
            TestForError(output);
            return output;
        }

        public int setPowerRefState(bool Power_Reference_State)
        {
            // A single bool becomes 1 or 0 before the call, so only two states can be expressed.
            int output = isTLPMdriver
                ? PInvokeTLPM.setPowerRefState(_handle, Convert.ToUInt16(Power_Reference_State))
                : PInvokePM100D.setPowerRefState(_handlePM100D, Convert.ToUInt16(Power_Reference_State));
            TestForError(output);
            return output;
        }

        public int getPowerRefState(out bool Power_Reference_State)
        {
            ushort bool_out;
            int output = isTLPMdriver
                ? PInvokeTLPM.getPowerRefState(_handle, out bool_out)
                : PInvokePM100D.getPowerRefState(_handlePM100D, out bool_out);
            // Converted before the status check, so the out value is assigned even if the call
            // failed.
            Power_Reference_State = Convert.ToBoolean(bool_out);
            TestForError(output);
            return output;
        }

        // ---- PowerUnit ----

        public int setPowerUnit(short Power_Unit)
        {
            // Power_Unit is a short code passed straight through. Its values are not mapped here,
            // and getPowerUnit returns whatever code the driver reports.
            int output = isTLPMdriver
                ? PInvokeTLPM.setPowerUnit(_handle, Power_Unit)
                : PInvokePM100D.setPowerUnit(_handlePM100D, Power_Unit);
            TestForError(output);
            return output;
        }

        public int getPowerUnit(out short Power_Unit)
        {
            int output = isTLPMdriver
                ? PInvokeTLPM.getPowerUnit(_handle, out Power_Unit)
                : PInvokePM100D.getPowerUnit(_handlePM100D, out Power_Unit);
            TestForError(output);
            return output;
        }

        // ---- PowerCalibrationPointsInformation ----

        public int getPowerCalibrationPointsInformation(ushort Index, StringBuilder Serialnumber, StringBuilder CalibrationDate, out ushort Calibration_Points_Count, StringBuilder Author, out ushort Sensor_Position)
        {
            // The three StringBuilder arguments are marshaled as writable character buffers that
            // the native call fills in place. The caller must create them with enough capacity
            // beforehand. The point count and sensor position come back as out values, and Index
            // selects which stored calibration set is read.
            if (!isTLPMdriver) throw new Exception("getPowerCalibrationPointsInformation is not supported by PM100D_64.dll");
            int output = PInvokeTLPM.getPowerCalibrationPointsInformation(_handle, Index, Serialnumber, CalibrationDate, out Calibration_Points_Count, Author, out Sensor_Position);
            TestForError(output);
            return output;
        }

        /// <summary>
        /// Index selects the calibration set whose enabled flag is read. The native ushort follows
        /// the nonzero-is-true rule.
        /// </summary>
        public int getPowerCalibrationPointsState(ushort Index, out bool State)
        {
            if (!isTLPMdriver) throw new Exception("getPowerCalibrationPointsState is not supported by PM100D_64.dll");
            ushort bool_out;
            int output = PInvokeTLPM.getPowerCalibrationPointsState(_handle, Index, out bool_out);
            State = Convert.ToBoolean(bool_out);
            TestForError(output);
            return output;
        }

        public int setPowerCalibrationPointsState(ushort Index, bool State)
        {
            if (!isTLPMdriver) throw new Exception("setPowerCalibrationPointsState is not supported by PM100D_64.dll");
            // The bool is sent as 1 or 0 for the calibration set chosen by Index. This is a
            // separate call from writing the points themselves.
            int output = PInvokeTLPM.setPowerCalibrationPointsState(_handle, Index, Convert.ToUInt16(State));
            TestForError(output);
            return output;
        }

        // ---- PowerCalibrationPoints ----

        public int getPowerCalibrationPoints(ushort Index, ushort Point_Counts, double[] Wavelengths, double[] Power_Correction_Factors)
        {
            // A plain double[] reaches native code without its length, so Point_Counts is the only
            // size the driver sees. Both arrays must be allocated by the caller with at least that
            // many elements, and the native call fills them in place. For example, Point_Counts 5
            // with two arrays of length 5 returns five wavelength and correction factor pairs.
            if (!isTLPMdriver) throw new Exception("getPowerCalibrationPoints is not supported by PM100D_64.dll");
            int output = PInvokeTLPM.getPowerCalibrationPoints(_handle, Index, Point_Counts, Wavelengths, Power_Correction_Factors);
            TestForError(output);
            return output;
        }

        public int setPowerCalibrationPoints(ushort Index, ushort Point_Counts, double[] Wavelengths, double[] Powers_Correction_Factors, string Author, ushort Sensor_Position)
        {
            if (!isTLPMdriver) throw new Exception("setPowerCalibrationPoints is not supported by PM100D_64.dll");
            // The write direction uses the same convention: Point_Counts travels next to the two
            // arrays, and their lengths are not compared with it here. Author is marshaled as a
            // string, and Sensor_Position is passed as the raw ushort.
            int output = PInvokeTLPM.setPowerCalibrationPoints(_handle, Index, Point_Counts, Wavelengths, Powers_Correction_Factors, Author, Sensor_Position);
            TestForError(output);
            return output;
        }

        public int reinitSensor()
        {
            // Takes only the handle. It is guarded like the other TLPM-only calls, so the PM100D
            // path throws before anything reaches a driver.
            if (!isTLPMdriver) throw new Exception("reinitSensor is not supported by PM100D_64.dll");
            int output = PInvokeTLPM.reinitSensor(_handle);
            TestForError(output);
            return output;
        }

        // ---- VoltageAutorange ----

        public int setVoltageAutoRange(bool Voltage_Autorange_Mode)
        {
            // Mirrors setPowerAutoRange for voltage, with the bool sent as 1 or 0 to whichever
            // library is active.
            int output = isTLPMdriver
                ? PInvokeTLPM.setVoltageAutoRange(_handle, Convert.ToUInt16(Voltage_Autorange_Mode))
                : PInvokePM100D.setVoltageAutoRange(_handlePM100D, Convert.ToUInt16(Voltage_Autorange_Mode));
            TestForError(output);
            return output;
        }

        public int getVoltageAutorange(out bool Voltage_Autorange_Mode)
        {
            ushort bool_out;
            int output = isTLPMdriver
                ? PInvokeTLPM.getVoltageAutorange(_handle, out bool_out)
                : PInvokePM100D.getVoltageAutorange(_handlePM100D, out bool_out);
            // Nonzero is true, and the value is assigned before the status check.
            Voltage_Autorange_Mode = Convert.ToBoolean(bool_out);
            TestForError(output);
            return output;
        }

        // ---- VoltageRange ----

        public int setVoltageRange(double Voltage_to_Measure)
        {
            // Voltage_to_Measure is forwarded unchanged, with the same dispatch as setPowerRange.
            int output = isTLPMdriver
                ? PInvokeTLPM.setVoltageRange(_handle, Voltage_to_Measure)
                : PInvokePM100D.setVoltageRange(_handlePM100D, Voltage_to_Measure);
            TestForError(output);
            return output;
        }

        public int getVoltageRange(short Attribute, out double Voltage_Value)
        {
            // Attribute selects which voltage range value is reported.
            int output = isTLPMdriver
                ? PInvokeTLPM.getVoltageRange(_handle, Attribute, out Voltage_Value)
                : PInvokePM100D.getVoltageRange(_handlePM100D, Attribute, out Voltage_Value);
            TestForError(output);
            return output;
        }

        /// <summary>
        /// Voltage_Values must be allocated by the caller, and the native call fills it.
        /// Range_Count comes back separately, and the array is neither resized nor trimmed here. A
        /// caller should read only the first Range_Count entries: with an array of 10 and
        /// Range_Count 3, entries 3 to 9 keep their previous contents.
        /// </summary>
        public int getVoltageRanges(double[] Voltage_Values, out ushort Range_Count)
        {
            if (!isTLPMdriver) throw new Exception("getVoltageRanges is not supported by PM100D_64.dll");
            int output = PInvokeTLPM.getVoltageRanges(_handle, Voltage_Values, out Range_Count);
            TestForError(output);
            return output;
        }

        // ---- VoltageRef ----

        public int setVoltageRef(double Voltage_Reference_Value)
        {
            // The voltage reference value and state follow the same separate-call pattern as the
            // power and energy references.
            int output = isTLPMdriver
                ? PInvokeTLPM.setVoltageRef(_handle, Voltage_Reference_Value)
                : PInvokePM100D.setVoltageRef(_handlePM100D, Voltage_Reference_Value);
            TestForError(output);
            return output;
        }

        public int getVoltageRef(short Attribute, out double Voltage_Reference_Value)
        {
            int output = isTLPMdriver
                ? PInvokeTLPM.getVoltageRef(_handle, Attribute, out Voltage_Reference_Value)
                : PInvokePM100D.getVoltageRef(_handlePM100D, Attribute, out Voltage_Reference_Value);
            TestForError(output);
            return output;
        }

        public int setVoltageRefState(bool Voltage_Reference_State)
        {
            // true is sent as 1 and false as 0.
            int output = isTLPMdriver
                ? PInvokeTLPM.setVoltageRefState(_handle, Convert.ToUInt16(Voltage_Reference_State))
                : PInvokePM100D.setVoltageRefState(_handlePM100D, Convert.ToUInt16(Voltage_Reference_State));
            TestForError(output);
            return output;
        }

        public int getVoltageRefState(out bool Voltage_Reference_State)
        {
            ushort bool_out;
            int output = isTLPMdriver
                ? PInvokeTLPM.getVoltageRefState(_handle, out bool_out)
                : PInvokePM100D.getVoltageRefState(_handlePM100D, out bool_out);
            // Any nonzero flag reads as true. It is converted before the status is checked.
            Voltage_Reference_State = Convert.ToBoolean(bool_out);
            TestForError(output);
            return output;
        }

        // ---- PeakDetector ----

        public int setPeakThreshold(double Peak_Detector_Threshold)
        {
            // The threshold setter and getter are available on both libraries, but starting the
            // detector and reading whether it runs are TLPM-only.
            int output = isTLPMdriver
                ? PInvokeTLPM.setPeakThreshold(_handle, Peak_Detector_Threshold)
                : PInvokePM100D.setPeakThreshold(_handlePM100D, Peak_Detector_Threshold);
            TestForError(output);
            return output;
        }

        public int getPeakThreshold(short Attribute, out double Peak_Detector_Threshold)
        {
            // Attribute selects which threshold value is returned.
            int output = isTLPMdriver
                ? PInvokeTLPM.getPeakThreshold(_handle, Attribute, out Peak_Detector_Threshold)
                : PInvokePM100D.getPeakThreshold(_handlePM100D, Attribute, out Peak_Detector_Threshold);
            TestForError(output);
            return output;
        }

        public int startPeakDetector()
        {
            // Returns as soon as the native call returns, with no waiting added here. Whether the
            // detector is still active is read by a separate call to isPeakDetectorRunning.
            if (!isTLPMdriver) throw new Exception("startPeakDetector is not supported by PM100D_64.dll");
            int output = PInvokeTLPM.startPeakDetector(_handle);
            TestForError(output);
            return output;
        }

        public int isPeakDetectorRunning(out bool Is_Running)
        {
            if (!isTLPMdriver) throw new Exception("isPeakDetectorRunning is not supported by PM100D_64.dll");
            // Is_Running is converted from the native flag, so any nonzero value reports the
            // detector as running.
            ushort bool_out;
            int output = PInvokeTLPM.isPeakDetectorRunning(_handle, out bool_out);
            Is_Running = Convert.ToBoolean(bool_out);
            TestForError(output);
            return output;
        }

        public int setPeakFilter(short Filter)
        {
            if (!isTLPMdriver) throw new Exception("setPeakFilter is not supported by PM100D_64.dll");
            int output = PInvokeTLPM.setPeakFilter(_handle, Filter);
            // This method checks the status with the static PInvokeTLPM.TestForError and _handle,
            // not the instance TestForError that most methods here use. It is TLPM-only, so
            // _handle is the handle in use on this path.
            PInvokeTLPM.TestForError(_handle, output);
            return output;
        }

        public int getPeakFilter(out short Filter)
        {
            if (!isTLPMdriver) throw new Exception("getPeakFilter is not supported by PM100D_64.dll");
            // The filter code comes back as the raw short. Like setPeakFilter, the status goes to
            // the static check with _handle.
            int output = PInvokeTLPM.getPeakFilter(_handle, out Filter);
            PInvokeTLPM.TestForError(_handle, output);
            return output;
        }

        // ---- ExtNtc ----

        public int setExtNtcParameter(double R0_Coefficient, double Beta_Coefficient)
        {
            // R0 and Beta go out together in one call, so from this side the pair is always
            // written as a unit. getExtNtcParameter reads both back in one call as well.
            int output = isTLPMdriver
                ? PInvokeTLPM.setExtNtcParameter(_handle, R0_Coefficient, Beta_Coefficient)
                : PInvokePM100D.setExtNtcParameter(_handlePM100D, R0_Coefficient, Beta_Coefficient);
            TestForError(output);
            return output;
        }

        public int getExtNtcParameter(short Attribute, out double R0_Coefficient, out double Beta_Coefficient)
        {
            // Attribute selects which stored pair of coefficients is reported into the two out
            // values.
            int output = isTLPMdriver
                ? PInvokeTLPM.getExtNtcParameter(_handle, Attribute, out R0_Coefficient, out Beta_Coefficient)
                : PInvokePM100D.getExtNtcParameter(_handlePM100D, Attribute, out R0_Coefficient, out Beta_Coefficient);
            TestForError(output);
            return output;
        }

        // ---- Filter ----

        public int setFilterPosition(bool Filter_Position)
        {
            if (!isTLPMdriver) throw new Exception("setFilterPosition is not supported by PM100D_64.dll");
            // A bool can express only two filter positions: true sends 1 and false sends 0.
            int output = PInvokeTLPM.setFilterPosition(_handle, Convert.ToUInt16(Filter_Position));
            TestForError(output);
            return output;
        }

        public int getFilterPosition(out bool Filter_Position)
        {
            if (!isTLPMdriver) throw new Exception("getFilterPosition is not supported by PM100D_64.dll");
            // The position is read as a ushort and turned into a bool. Any nonzero value maps to
            // true.
            ushort bool_out;
            int output = PInvokeTLPM.getFilterPosition(_handle, out bool_out);
            Filter_Position = Convert.ToBoolean(bool_out);
            TestForError(output);
            return output;
        }

        public int setFilterAutoMode(bool Filter_Auto_Position_Detection)
        {
            if (!isTLPMdriver) throw new Exception("setFilterAutoMode is not supported by PM100D_64.dll");
            // The auto detection mode is a separate on/off setting from the position itself.
            // Setting one here issues no call for the other.
            int output = PInvokeTLPM.setFilterAutoMode(_handle, Convert.ToUInt16(Filter_Auto_Position_Detection));
            TestForError(output);
            return output;
        }

        public int getFilterAutoMode(out bool Filter_Auto_Position_Detection)
        {
            if (!isTLPMdriver) throw new Exception("getFilterAutoMode is not supported by PM100D_64.dll");
            ushort bool_out;
            // Converted with the same nonzero-is-true rule as the other flags.
            int output = PInvokeTLPM.getFilterAutoMode(_handle, out bool_out);
            Filter_Auto_Position_Detection = Convert.ToBoolean(bool_out);
            TestForError(output);
            return output;
        }

        // ---- AnalogOutput ----

        public int getAnalogOutputSlopeRange(out double Min_Slope, out double Max_Slope)
        {
            // Both slope bounds arrive in one call. setAnalogOutputSlope does not compare its
            // argument against them, so any out-of-range slope is handled by the native side.
            if (!isTLPMdriver) throw new Exception("getAnalogOutputSlopeRange is not supported by PM100D_64.dll");
            int output = PInvokeTLPM.getAnalogOutputSlopeRange(_handle, out Min_Slope, out Max_Slope);
            TestForError(output);
            return output;
        }

        public int setAnalogOutputSlope(double Slope)
        {
            if (!isTLPMdriver) throw new Exception("setAnalogOutputSlope is not supported by PM100D_64.dll");
            // Slope is forwarded unchanged. Read the allowed range first with
            // getAnalogOutputSlopeRange if the value must stay inside it.
            int output = PInvokeTLPM.setAnalogOutputSlope(_handle, Slope);
            TestForError(output);
            return output;
        }

        public int getAnalogOutputSlope(short Attribute, out double Slope)
        {
            if (!isTLPMdriver) throw new Exception("getAnalogOutputSlope is not supported by PM100D_64.dll");
            // Attribute selects which slope value is reported.
            int output = PInvokeTLPM.getAnalogOutputSlope(_handle, Attribute, out Slope);
            TestForError(output);
            return output;
        }

        public int getAnalogOutputVoltageRange(out double Min_Voltage, out double Max_Voltage)
        {
            if (!isTLPMdriver) throw new Exception("getAnalogOutputVoltageRange is not supported by PM100D_64.dll");
            // Both voltage bounds are written by one native call.
            int output = PInvokeTLPM.getAnalogOutputVoltageRange(_handle, out Min_Voltage, out Max_Voltage);
            TestForError(output);
            return output;
        }

        public int getAnalogOutputVoltage(short Attribute, out double Voltage)
        {
            if (!isTLPMdriver) throw new Exception("getAnalogOutputVoltage is not supported by PM100D_64.dll");
            // Attribute selects which output voltage value is returned into Voltage.
            int output = PInvokeTLPM.getAnalogOutputVoltage(_handle, Attribute, out Voltage);
            TestForError(output);
            return output;
        }

        // ---- AnalogOutputHub ----

        public int getAnalogOutputHub(out double Voltage)
        {
            if (!isTLPMdriver) throw new Exception("getAnalogOutputHub is not supported by PM100D_64.dll");
            int output = PInvokeTLPM.getAnalogOutputHub(_handle, out Voltage);
            // Like the peak filter methods, the hub getter and setter check the status with the
            // static PInvokeTLPM.TestForError and _handle, not the instance method.
            PInvokeTLPM.TestForError(_handle, output);
            return output;
        }

        public int setAnalogOutputHub(double Voltage)
        {
            if (!isTLPMdriver) throw new Exception("setAnalogOutputHub is not supported by PM100D_64.dll");
            // Voltage is passed through unchanged. Any range limit is left to the driver and shows
            // only in the returned status.
            int output = PInvokeTLPM.setAnalogOutputHub(_handle, Voltage);
            PInvokeTLPM.TestForError(_handle, output);
            return output;
        }

        // ---- PositionAnalogOutput ----

        public int getPositionAnalogOutputSlopeRange(out double Min_Slope, out double Max_Slope)
        {
            if (!isTLPMdriver) throw new Exception("getPositionAnalogOutputSlopeRange is not supported by PM100D_64.dll");
            // Mirrors getAnalogOutputSlopeRange for the position output, with both bounds from one
            // call.
            int output = PInvokeTLPM.getPositionAnalogOutputSlopeRange(_handle, out Min_Slope, out Max_Slope);
            TestForError(output);
            return output;
        }

        public int setPositionAnalogOutputSlope(double Slope)
        {
            if (!isTLPMdriver) throw new Exception("setPositionAnalogOutputSlope is not supported by PM100D_64.dll");
            // Forwarded unchanged, with no comparison against the bounds read above.
            int output = PInvokeTLPM.setPositionAnalogOutputSlope(_handle, Slope);
            TestForError(output);
            return output;
        }

        public int getPositionAnalogOutputSlope(short Attribute, out double Slope)
        {
            if (!isTLPMdriver) throw new Exception("getPositionAnalogOutputSlope is not supported by PM100D_64.dll");
            // Attribute selects which position slope is returned.
            int output = PInvokeTLPM.getPositionAnalogOutputSlope(_handle, Attribute, out Slope);
            TestForError(output);
            return output;
        }

        public int getPositionAnalogOutputVoltageRange(out double Min_Voltage, out double Max_Voltage)
        {
            if (!isTLPMdriver) throw new Exception("getPositionAnalogOutputVoltageRange is not supported by PM100D_64.dll");
            // Min and max are filled by a single native call.
            int output = PInvokeTLPM.getPositionAnalogOutputVoltageRange(_handle, out Min_Voltage, out Max_Voltage);
            TestForError(output);
            return output;
        }

        public int getPositionAnalogOutputVoltage(short Attribute, out double VoltageX, out double VoltageY)
        {
            if (!isTLPMdriver) throw new Exception("getPositionAnalogOutputVoltage is not supported by PM100D_64.dll");
            // Unlike getAnalogOutputVoltage, this returns two values, X and Y, from one call for
            // the same Attribute.
            int output = PInvokeTLPM.getPositionAnalogOutputVoltage(_handle, Attribute, out VoltageX, out VoltageY);
            TestForError(output);
            return output;
        }

        // ---- MeasPinMode ----

        public int getMeasPinMode(out bool State)
        {
            if (!isTLPMdriver) throw new Exception("getMeasPinMode is not supported by PM100D_64.dll");
            ushort bool_out;
            // The pin mode is exposed only as a bool here, so the native ushort is reduced to
            // nonzero-is-true.
            int output = PInvokeTLPM.getMeasPinMode(_handle, out bool_out);
            State = Convert.ToBoolean(bool_out);
            TestForError(output);
            return output;
        }

        // ---- MeasPinLevel ----

        public int getMeasPinPowerLevel(out double Level)
        {
            if (!isTLPMdriver) throw new Exception("getMeasPinPowerLevel is not supported by PM100D_64.dll");
            // The power and energy pin levels are separate settings, each with its own getter and
            // setter, and nothing here converts between them.
            int output = PInvokeTLPM.getMeasPinPowerLevel(_handle, out Level);
            TestForError(output);
            return output;
        }

        public int setMeasPinPowerLevel(double Level)
        {
            if (!isTLPMdriver) throw new Exception("setMeasPinPowerLevel is not supported by PM100D_64.dll");
            // Level is forwarded without range checks.
            int output = PInvokeTLPM.setMeasPinPowerLevel(_handle, Level);
            TestForError(output);
            return output;
        }

        public int getMeasPinEnergyLevel(out double Level)
        {
            if (!isTLPMdriver) throw new Exception("getMeasPinEnergyLevel is not supported by PM100D_64.dll");
            // Reads the energy pin level, independent of the power level.
            int output = PInvokeTLPM.getMeasPinEnergyLevel(_handle, out Level);
            TestForError(output);
            return output;
        }

        public int setMeasPinEnergyLevel(double Level)
        {
            if (!isTLPMdriver) throw new Exception("setMeasPinEnergyLevel is not supported by PM100D_64.dll");
            // Same pass-through as setMeasPinPowerLevel, for the energy setting.
            int output = PInvokeTLPM.setMeasPinEnergyLevel(_handle, Level);
            TestForError(output);
            return output;
        }

        // ---- PulseWidth ----

        public int setNegativePulseWidth(double Pulse_Duration)
        {
            if (!isTLPMdriver) throw new Exception("setNegativePulseWidth is not supported by PM100D_64.dll");
            // The pulse width and duty cycle settings in this file are set-only. Each value goes
            // straight to the TLPM library with no conversion.
            int output = PInvokeTLPM.setNegativePulseWidth(_handle, Pulse_Duration);
            TestForError(output);
            return output;
        }

        public int setPositivePulseWidth(double Pulse_Duration)
        {
            if (!isTLPMdriver) throw new Exception("setPositivePulseWidth is not supported by PM100D_64.dll");
            // Takes the same kind of double as the negative variant and is guarded the same way.
            int output = PInvokeTLPM.setPositivePulseWidth(_handle, Pulse_Duration);
            TestForError(output);
            return output;
        }

        // ---- DutyCycle ----

        public int setNegativeDutyCycle(double Duty_Cycle)
        {
            if (!isTLPMdriver) throw new Exception("setNegativeDutyCycle is not supported by PM100D_64.dll");
            // Duty_Cycle goes through unchanged. Its units and range are left to the driver and
            // surface only through the status.
            int output = PInvokeTLPM.setNegativeDutyCycle(_handle, Duty_Cycle);
            TestForError(output);
            return output;
        }

        public int setPositiveDutyCycle(double Duty_Cycle)
        {
            if (!isTLPMdriver) throw new Exception("setPositiveDutyCycle is not supported by PM100D_64.dll");
            // Guarded and forwarded like setNegativeDutyCycle.
            int output = PInvokeTLPM.setPositiveDutyCycle(_handle, Duty_Cycle);
            TestForError(output);
            return output;
        }

        // ---- Measure ----

        public int measCurrent(out double Current)
        {
            // Each measurement is one native read that returns its value through the out
            // parameter. Nothing is cached or averaged here, so repeated calls always go through
            // the native library again.
            int output = isTLPMdriver
                ? PInvokeTLPM.measCurrent(_handle, out Current)
                : PInvokePM100D.measCurrent(_handlePM100D, out Current);
            TestForError(output);
            return output;
        }

        public int measVoltage(out double Voltage)
        {
            // Same dispatch as measCurrent. The library is chosen on every call, not once.
            int output = isTLPMdriver
                ? PInvokeTLPM.measVoltage(_handle, out Voltage)
                : PInvokePM100D.measVoltage(_handlePM100D, out Voltage);
            TestForError(output);
            return output;
        }

        public int measPower(out double Power)
        {
            // Power comes back from the active library in whatever unit the driver is set to, for
            // example through setPowerUnit. Nothing is converted here.
            int output = isTLPMdriver
                ? PInvokeTLPM.measPower(_handle, out Power)
                : PInvokePM100D.measPower(_handlePM100D, out Power);
            TestForError(output);
            return output;
        }

        public int measEnergy(out double Energy)
        {
            // Energy is read the same way, as a single native call per invocation.
            int output = isTLPMdriver
                ? PInvokeTLPM.measEnergy(_handle, out Energy)
                : PInvokePM100D.measEnergy(_handlePM100D, out Energy);
            TestForError(output);
            return output;
        }

        public int measPowerDens(out double Power_Density)
        {
            // The density reads are separate native functions, not derived here from measPower.
            int output = isTLPMdriver
                ? PInvokeTLPM.measPowerDens(_handle, out Power_Density)
                : PInvokePM100D.measPowerDens(_handlePM100D, out Power_Density);
            TestForError(output);
            return output;
        }

        public int measEnergyDens(out double Energy_Density)
        {
            // Likewise read directly rather than computed from measEnergy.
            int output = isTLPMdriver
                ? PInvokeTLPM.measEnergyDens(_handle, out Energy_Density)
                : PInvokePM100D.measEnergyDens(_handlePM100D, out Energy_Density);
            TestForError(output);
            return output;
        }

        public int measFreq(out double Frequency)
        {
            // Frequency is read through the same dual-library dispatch.
            int output = isTLPMdriver
                ? PInvokeTLPM.measFreq(_handle, out Frequency)
                : PInvokePM100D.measFreq(_handlePM100D, out Frequency);
            TestForError(output);
            return output;
        }

        public int measAuxAD0(out double Voltage)
        {
            // The two auxiliary inputs have separate entry points rather than an index argument.
            int output = isTLPMdriver
                ? PInvokeTLPM.measAuxAD0(_handle, out Voltage)
                : PInvokePM100D.measAuxAD0(_handlePM100D, out Voltage);
            TestForError(output);
            return output;
        }

        public int measAuxAD1(out double Voltage)
        {
            // Same as measAuxAD0, for the second input.
            int output = isTLPMdriver
                ? PInvokeTLPM.measAuxAD1(_handle, out Voltage)
                : PInvokePM100D.measAuxAD1(_handlePM100D, out Voltage);
            TestForError(output);
            return output;
        }

        public int measHeadTemperature(out double Temperature)
        {
            // Of the temperature reads in this file, only this one is TLPM-only. The environment
            // and external NTC reads work on both libraries.
            if (!isTLPMdriver) throw new Exception("measHeadTemperature is not supported by PM100D_64.dll");
            int output = PInvokeTLPM.measHeadTemperature(_handle, out Temperature);
            TestForError(output);
            return output;
        }

        public int measEmmHumidity(out double Humidity)
        {
            // Humidity is read on both libraries with the usual dispatch.
            int output = isTLPMdriver
                ? PInvokeTLPM.measEmmHumidity(_handle, out Humidity)
                : PInvokePM100D.measEmmHumidity(_handlePM100D, out Humidity);
            TestForError(output);
            return output;
        }

        public int measEmmTemperature(out double Temperature)
        {
            // Dispatches the same way as measEmmHumidity.
            int output = isTLPMdriver
                ? PInvokeTLPM.measEmmTemperature(_handle, out Temperature)
                : PInvokePM100D.measEmmTemperature(_handlePM100D, out Temperature);
            TestForError(output);
            return output;
        }

        public int measExtNtcTemperature(out double Temperature)
        {
            // The NTC temperature and resistance are separate calls, so they may come from
            // different moments.
            int output = isTLPMdriver
                ? PInvokeTLPM.measExtNtcTemperature(_handle, out Temperature)
                : PInvokePM100D.measExtNtcTemperature(_handlePM100D, out Temperature);
            TestForError(output);
            return output;
        }

        public int measExtNtcResistance(out double Resistance)
        {
            // Resistance comes from its own native function. It is not computed here from the
            // coefficients set with setExtNtcParameter.
            int output = isTLPMdriver
                ? PInvokeTLPM.measExtNtcResistance(_handle, out Resistance)
                : PInvokePM100D.measExtNtcResistance(_handlePM100D, out Resistance);
            TestForError(output);
            return output;
        }

        public int meas4QPositions(out double xPosition, out double yPosition)
        {
            if (!isTLPMdriver) throw new Exception("meas4QPositions is not supported by PM100D_64.dll");
            // x and y are written by one native call, so the two coordinates come from the same
            // read.
            int output = PInvokeTLPM.meas4QPositions(_handle, out xPosition, out yPosition);
            TestForError(output);
            return output;
        }

        public int meas4QVoltages(out double voltage1, out double voltage2, out double voltage3, out double voltage4)
        {
            if (!isTLPMdriver) throw new Exception("meas4QVoltages is not supported by PM100D_64.dll");
            // All four voltages come from a single call and are assigned in order to voltage1
            // through voltage4.
            int output = PInvokeTLPM.meas4QVoltages(_handle, out voltage1, out voltage2, out voltage3, out voltage4);
            TestForError(output);
            return output;
        }

        public int measNegPulseWidth(out double Negative_Pulse_Width)
        {
            if (!isTLPMdriver) throw new Exception("measNegPulseWidth is not supported by PM100D_64.dll");
            // TLPM-only like the pulse width setters. The width is returned as the raw double the
            // driver writes.
            int output = PInvokeTLPM.measNegPulseWidth(_handle, out Negative_Pulse_Width);
            TestForError(output);
            return output;
        }
    }
}
