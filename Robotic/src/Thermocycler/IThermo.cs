/*
 * Declares the contract for a thermocycler module. It covers setting temperature limits and
 * tolerances, programming per-plate cycle steps and loops, launching and stopping cycles, and
 * reading regulation, PID, fan, lid and extra temperature state. It also covers managing
 * per-channel temperature offsets in memory and in files. Implementers also satisfy IModuleBase
 * and INotifyPropertyChanged, so state changes can be observed by bound listeners.
 */
using CommonData;
using CommonDataEnumTypes;
using Robotic.BoardCommunication;
using Robotic.RoboticCommand;
using System.Collections.Generic;
using System.ComponentModel;

namespace Robotic.Thermocycler
{
    public interface IThermo : IModuleBase, INotifyPropertyChanged
    {
        /// <summary>
        /// The cycle definitions come from the XML parser types in CommonData and are settable, so
        /// callers can replace the whole list.
        /// </summary>
        List<CommonData.Managers.XMLParser.ThermoCycle> Thermocycles { get; set; }
        ThermoID ThermoID { get; set; }
        IBoardDriver ThermoBoardDriver { get; set; }
        void SetTemperatureParameters(float minTemp, float maxTemp, float regulationTolerance, uint stabilizationTime, uint maxTimeError);
        /// <summary>
        /// The parameter is nullable, so callers may pass null here, unlike
        /// SetTemperatureParameters where the limit is required.
        /// </summary>
        void ChangeThermoRegulationTimeout(uint? newMaxTimeError);
        void SetCycleStep(HeatingPlateID HP, byte cycleStep, ushort duration, float tempsol, float slopesol);
        void GetCycleStep(HeatingPlateID HP, byte cycleStep);
        void SetCycleLoop(HeatingPlateID HP, byte cycleLoop, byte niteration, byte idStartLoop, byte idEndLoop);
        void LaunchCycle(HeatingPlateID HP, byte NbLoops, byte idEndCycle, bool activation);
        void StopAllCycles();

        /// <summary>
        /// The force flag defaults to false when omitted.
        /// </summary>
        void UpdateStates(bool force = false);
        bool ReadRegulationStatePID(char pid);
        bool ReadRegulationStateHP(HeatingPlateID HP);
        bool ReadActivationPID(char pid);
        byte ReadErrorPID(char pid);
        float ReadTempPID(char pid);
        ushort ReadPwmPID(char pid);
        void SetActivationStates(bool sup, bool fan, bool pid1, bool pid2, bool pid3, bool pid4, bool pid5, bool pid6);
        int SendCycleSteps(HeatingPlateID HP);
        int SendCycleLoops(HeatingPlateID HP);
        void SendLaunchCycle(bool HP1State, bool HP2State, bool HP3State);
        (bool started, ushort numberLoops, bool complete, byte id) GetCycleStates(HeatingPlateID HP);

        void SetTemperature(char pid, float temperature);
        void SetPIDRegulation(char pid, bool activation);
        float GetPIDSetPoints(char pid);
        void SetHPRegulation(HeatingPlateID HP, bool activation);
        void ActivateFan(bool activate);
        FanStatus GetFanState();

        LidLockStatus GetLidLockState();
        LidUnlockStatus GetLidUnlockState();
        (float sup, float module) GetOtherTemperatures();
        bool ThermocyclerModule1_Simulation();
        bool ThermocyclerModule2_Simulation();


        /// <summary>
        /// Takes an explicit timeout and returns a command; throwException defaults to false when
        /// omitted.
        /// </summary>
        IRoboticCmd WaitEndCmd(IRoboticCmd cmd, int timeout, bool throwException = false);
        public void LoadParameters();
        (float min, float max) GetTemperatureRange();
        float[] GetOffsetsTemperature();
        void SaveOffsetsTemperature(float[] values);
        /// <summary>
        /// Import reads from a named file, while Export takes both the values and the target file
        /// name.
        /// </summary>
        void ImportOffsetsTemperature(string fullName);
        void ExportOffsetsTemperature(float[] values, string fullName);
        void ResetOffsetsTemperature();
    }
}
