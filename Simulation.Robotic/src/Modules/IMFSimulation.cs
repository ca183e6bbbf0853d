/*
 * Decorates an IIMF so that, in simulation, area colour, blink, state and turn-off commands are
 * written to the trace log instead of being sent to the wrapped module. Each command checks
 * IsModuleInSimulationMode on every call, so the mode is re-evaluated per command rather than
 * cached. LoadParameters still reaches the wrapped module, only with its setup flag switched off
 * in simulation. Board driver, licence info and fault notifications pass straight through.
 */
using System.Diagnostics;
using CommonDataEnumTypes;
using Robotic.BoardCommunication;
using Robotic.IMF;
using Simulation.Base;
using Simulation.Base.Interfaces;

namespace Simulation.Robotic.Modules
{
    public class IMFSimulation : SimulationDecoratorBase, IIMF
    {
        private readonly IIMF _imf;

        public IMFSimulation(IIMF imf, ISimulationInvoker invoker) : base(invoker)
        {
            _imf = imf;
        }

        #region IIMF Members
        public IBoardDriver IMFBoardDriver
        {
            get { return _imf.IMFBoardDriver; }
            set { _imf.IMFBoardDriver = value; }
        }

        public CommonData.Data.LicenseInfo LicenseInfos
        {
            get { return _imf.LicenseInfos; }
            set { _imf.LicenseInfos = value; }
        }

        public event System.Action<CommonException.IManagedException> NotifyFeaturesInFault
        {
            add
            {
                _imf.NotifyFeaturesInFault += value;
            }
            remove
            {
                _imf.NotifyFeaturesInFault -= value;
            }
        }

        public void SetColor(ImfArea areaID, byte red, byte green, byte blue)
        {
            // In simulation the values are only traced and nothing reaches the wrapped module.
            if (IsModuleInSimulationMode())
            {
                Trace.TraceInformation("IMFSimulation - SetColor", areaID, $"red: {red}", $"green: {green}", $"blue: {blue}");
            }
            else
            {
                _imf.SetColor(areaID, red, green, blue);
            }
            
        }

        public void SetBlink(ImfArea areaID, byte red1, byte green1, byte blue1, byte red2, byte green2, byte blue2, ushort delay1, ushort delay2)
        {
            if (IsModuleInSimulationMode())
            {
                Trace.TraceInformation("IMFSimulation - SetBlink", areaID, $"red1: {red1}", $"green1: {green1}", $"blue1: {blue1}", $"red2: {red2}", $"green2: {green2}", $"blue2: {blue2}", $"delay1: {delay1}", $"delay2: {delay2}");
            }
            else
            {
                _imf.SetBlink(areaID, red1, green1, blue1, red2, green2, blue2, delay1, delay2);
            }
        }

        public void SetAreasStates(ImfEvent imfEvent)
        {
            if (IsModuleInSimulationMode())
            {
                Trace.TraceInformation("IMFSimulation - SetAreasStates", imfEvent);
            }
            else
            {
                _imf.SetAreasStates(imfEvent);
            }
        }

        public void TurnOffArea(ImfArea areaID)
        {
            if (IsModuleInSimulationMode())
            {
                Trace.TraceInformation("IMFSimulation - TurnOffArea", areaID);
            }
            else
            {
                _imf.TurnOffArea(areaID);
            }
        }

        public void TurnOffIMF()
        {
            if (IsModuleInSimulationMode())
            {
                Trace.TraceInformation("IMFSimulation - TurnOffIMF");
            }
            else
            {
                _imf.TurnOffIMF();
            }
        }

        public void LoadParameters(bool setUpMcp2200 = true)
        {
            var setUp = setUpMcp2200;
            // Parameters are still loaded in simulation; only setUpMcp2200 is forced to false, so
            // a call with true becomes LoadParameters(false) on the wrapped module.
            if (IsModuleInSimulationMode()) setUp = false;
            _imf.LoadParameters(setUp);
        }
        #endregion

        private bool IsModuleInSimulationMode()
        {
            // A null wrapped module short-circuits to false without calling SimulateMethod.
            return _imf != null && IMFModule_Simulation();
        }


        public bool IMFModule_Simulation()
        {
            // The real-mode branch has nothing to query and simply reports false, while
            // SimulationON reports true, so the result tells which branch SimulateMethod ran.
            System.Func<bool> actualMethod = () => false;
            
            return SimulateMethod
                (
                actualMethod,
                (SimulationReference.SimulationON, () => true)
                );
        }
    }
}
