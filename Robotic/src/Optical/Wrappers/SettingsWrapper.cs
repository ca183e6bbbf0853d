/*
 * Reads and writes camera exposure, gain and raw sensor registers through the board driver, tagged
 * with this class's name. Exposure is scaled by 1000 in both directions: the caller's unit is a
 * thousandth of the native value. Each register access first writes 0x0134 to address 0xFFFE to
 * select the sensor bank, inside the same driver action as the access itself.
 */
using System;
using System.Diagnostics;

namespace Robotic.Optical.Wrappers
{
    internal class SettingsWrapper : ISettingsWrapper
    {
        private readonly ICameraBoardDriver _cameraBoard;

        public SettingsWrapper(ICameraBoardDriver cameraBoard)
        {
            _cameraBoard = cameraBoard;
        }

        private bool ExecuteCameraAction(Func<bool> cameraAction)
        {
            return _cameraBoard.ExecuteBoardCommand_Camera(nameof(SettingsWrapper), cameraAction);
        }

        public bool SetExpoTime(double val)
        {
            // Example: SetExpoTime(20) sends 0.02 to the native call.
            return ExecuteCameraAction(() => CynoveAPI.CYNOVE_SetExpoTriggered(val / 1000.0));
        }

        public bool GetExpoTime(ref double val)
        {
            Trace.TraceInformation("SettingsWrapper - CynoveAPI: CYNOVE_GetExpoTriggered");
            double valueInSeconds = 0;
            bool result = ExecuteCameraAction(() => CynoveAPI.CYNOVE_GetExpoTriggered(ref valueInSeconds));
            // The value is scaled even when the call fails; for example, a native 0.02 comes back
            // as 20, and an untouched 0 stays 0.
            val = valueInSeconds * 1000.0;

            return result;
        }

        public bool SetGain(int val)
        {
            return ExecuteCameraAction(() => CynoveAPI.CYNOVE_SetGeneralGain(val));
        }

        public bool GetGain(ref int nGeneralGain)
        {
            int gain = 0;
            Trace.TraceInformation("SettingsWrapper - CynoveAPI: CYNOVE_GetGeneralGain");
            bool result = ExecuteCameraAction(() => CynoveAPI.CYNOVE_GetGeneralGain(ref gain));
            nGeneralGain = gain;
            return result;
        }

        public bool SetRegister(UInt16 address, UInt16 value)
        {
            // Bank selection and the write share one action, so they go to the board as a single
            // command; if selection fails, the write is skipped and false is returned.
            return ExecuteCameraAction(() =>
            {
                if (!CynoveAPI.CYNOVE_SetRegister(0xFFFE, 0x0134)) // Writing 0x0134 on the 0xFFFE register = selecting the sensor register address bank
                {
                    Trace.TraceWarning("SettingsWrapper - SetRegister - Error on select sensor access");
                    return false;
                }

                return CynoveAPI.CYNOVE_SetRegister(address, value);
            });
        }

        public bool IsRegisterOk(UInt16 address, UInt16 expectedValue)
        {
            return ExecuteCameraAction(() =>
            {
                UInt16 val = 0;
                if (!CynoveAPI.CYNOVE_SetRegister(0xFFFE, 0x0134))
                {
                    Trace.TraceWarning("SettingsWrapper - IsRegisterOk - Error on select sensor access");
                    return false;
                }

                // The read's return value is not checked, so the result depends only on the
                // comparison against val, which starts at 0.
                CynoveAPI.CYNOVE_GetRegister(address, ref val);
                if (val != expectedValue)
                {
                    Trace.TraceWarning($"{nameof(SettingsWrapper)} - {nameof(IsRegisterOk)} - Incorrect value for register {address}", $"Read value: {val}, Expected value: {expectedValue}");
                    return false;
                }

                return true;
            });
        }
    }
}
