/*
 * Exposes the two thermocyclers, TC1 and TC2, through the IThermoCommunication server interface.
 * The constructor gets both units from the factory once and keeps them for state refresh and
 * command waits. It also subscribes to their property changes, so status updates reach
 * OnPropertyChanged as ThermoPoco objects. Most request methods instead look the unit up by ID
 * through the factory on every call and pass their arguments straight through. GetPIDStatus is
 * where raw controller readings are reduced to one Peltier status.
 */
using CommonDataEnumTypes;
using CommonException.Extensions;
using CommunicationInterfaces;
using CommunicationPocos;
using GalvoTro.Communication.Grpc.Server;
using GalvoTro.Communication.Grpc.Shared;
using Robotic.RoboticCommand;
using Robotic.Thermocycler;
using System;
using System.Diagnostics;

namespace Robotic.Communication
{
    public class ServerThermo : ServerModuleBase, IThermoCommunication
    {
        private readonly IThermoFactory _thermoFactory;
        private readonly IThermo _thermocycler1;
        private readonly IThermo _thermocycler2;
        /// <summary>
        /// Used only to find a command by id in CheckThermoCmdStatus.
        /// </summary>
        private readonly IRoboticCmdManager _cmdManager;

        public ServerThermo(IThermoFactory thermoFactory, IRoboticCmdManager cmdManager, IServerProxy serverProxy) : base(serverProxy)
        {
            _cmdManager = cmdManager;
            _thermoFactory = thermoFactory;
            _thermocycler1 = _thermoFactory.Thermo(ThermoID.TC1);
            _thermocycler1.PropertyChanged += Thermocycler_PropertyChanged;
            _thermocycler2 = _thermoFactory.Thermo(ThermoID.TC2);
            // Both units share one handler, and the sender tells them apart.
            _thermocycler2.PropertyChanged += Thermocycler_PropertyChanged;
        }

        ~ServerThermo()
        {
            _thermocycler1.PropertyChanged -= Thermocycler_PropertyChanged;
            _thermocycler2.PropertyChanged -= Thermocycler_PropertyChanged;
        }

        private void Thermocycler_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The concrete Thermo type supplies ThermoID and Status; a sender of any other type is
            // ignored and no event is raised.
            var thermo = sender as Thermo;
            if (ReferenceEquals(thermo, null))
            {
                return;
            }

            var poco = new ThermoPoco()
            {
                Id = thermo.ThermoID,
                Status = thermo.Status
            };
            PropertyChanged(poco);

        }

        public ThermoPoco GetProperties(ThermoID thermo)
        {
            var tc = _thermoFactory.Thermo(thermo);

            var poco = new ThermoPoco()
            {
                Id = thermo,
                Version = tc.ThermoBoardDriver.GetFirmwareVersion(),
                Status = tc.Status
            };

            // Reads the firmware version from the board on every call, together with the current
            // status.
            Trace.TraceInformation($"Thermocycler{thermo}.{nameof(this.GetProperties)}", $"Id={poco.Id}", "Version=" + poco.Version, $"Status={poco.Status}");
            return poco;
        }

        public void Initialize(ThermoID thermo)
        {
            var tc = _thermoFactory.Thermo(thermo);
            tc.Initialize();
        }

        public string GetVersion(ThermoID thermo)
        {
            var mc = _thermoFactory.Thermo(thermo);
            // Same firmware query as GetProperties, without the status.
            return mc.ThermoBoardDriver.GetFirmwareVersion();
        }

        public void PropertyChanged(ThermoPoco thermoPoco)
        {
            this.OnPropertyChanged?.Invoke(thermoPoco);
        }

        public void UpdateStatesThermo()
        {
            Exception ex2 = null;
            Exception ex1 = null;

            try
            {
                // Each unit is refreshed in its own try block, so a failure on TC1 does not stop
                // TC2 from updating.
                _thermocycler1.UpdateStates();
            }
            catch (Exception ex)
            {
                ex1 = ex;

            }

            try
            {
                _thermocycler2.UpdateStates();
            }
            catch (Exception ex)
            {
                ex2 = ex;
            }

            // When both fail, the two exceptions are thrown together with TC1's first; when only
            // one fails, only that exception is thrown.
            if ((ex1 != null) && (ex2 != null))
            {
                var aggregateException = new AggregateException(ex1, ex2);
                throw aggregateException;
            }

            if (ex1 != null)
            {
                throw ex1;
            }

            if (ex2 != null)
            {
                throw ex2;
            }

        }

        public PIDPoco GetPIDStatus(ThermoID thermo, char pid)
        {
            var thermoObject = _thermoFactory.Thermo(thermo);

            // Six separate reads for the given PID channel; the error byte and the activation and
            // regulation flags decide the status below.
            float temperaturePID = thermoObject.ReadTempPID(pid);
            float temperaturSetPointPID = thermoObject.GetPIDSetPoints(pid);
            ushort pWM = thermoObject.ReadPwmPID(pid);

            byte error = thermoObject.ReadErrorPID(pid);
            bool regulationState = thermoObject.ReadRegulationStatePID(pid);
            bool activation = thermoObject.ReadActivationPID(pid);

            PeltierStatus peltierStatus = PeltierStatus.NotActivated;

            // Bits are checked from 0x01 upward and each match overwrites the last, so the highest
            // of these five bits wins: error 0x0A (0x02 and 0x08) gives Error0x08. A nonzero error
            // with none of these bits set, such as 0x20, leaves NotActivated.
            if (error != 0)
            {
                if ((error & 0x01) != 0)
                {
                    peltierStatus = PeltierStatus.Error0x01;
                }
                if ((error & 0x02) != 0)
                {
                    peltierStatus = PeltierStatus.Error0x02;
                }
                if ((error & 0x04) != 0)
                {
                    peltierStatus = PeltierStatus.Error0x04;
                }
                if ((error & 0x08) != 0)
                {
                    peltierStatus = PeltierStatus.Error0x08;
                }
                if ((error & 0x10) != 0)
                {
                    peltierStatus = PeltierStatus.Error0x10;
                }
            }
            else if (activation == false)
            {
                peltierStatus = PeltierStatus.NotActivated;
            }
            else
            {
                // Reached only with no error and activation on, so regulationState alone chooses
                // between Regulated and NotRegulated.
                if (activation && regulationState)
                {
                    peltierStatus = PeltierStatus.Regulated;
                }
                if (activation && (regulationState == false))
                {
                    peltierStatus = PeltierStatus.NotRegulated;
                }
            }

            // ThermalFuseInFault tests bit 0x08 by itself, so for error 0x18 it is true while
            // PeltierStatus shows Error0x10.
            return new PIDPoco()
            {
                PeltierStatus = peltierStatus,
                TemperaturePID = temperaturePID,
                TemperaturSetPointPID = temperaturSetPointPID,
                ThermalFuseInFault = ((error & 0x08) != 0),
                PWM = pWM
            };
        }

        public void SetTemperature(ThermoID thermo, char pid, float temperature)
        {
            _thermoFactory.Thermo(thermo).SetTemperature(pid, temperature);

        }

        public void SetPIDRegulation(ThermoID thermo, char pid, bool activation)
        {
            _thermoFactory.Thermo(thermo).SetPIDRegulation(pid, activation);

        }

        public void ActivateFan(ThermoID thermo, bool activate)
        {
            _thermoFactory.Thermo(thermo).ActivateFan(activate);
        }

        public FanStatus GetFanStatus(ThermoID thermo)
        {
            return _thermoFactory.Thermo(thermo).GetFanState();
        }

        public float GetHeatsinkTemperature(ThermoID thermo)

        {
            var temperatureHeatsink = _thermoFactory.Thermo(thermo).GetOtherTemperatures();
            // Only the sup member of the readings is returned.
            return temperatureHeatsink.sup;
        }

        public LidLockUnlockPoco GetLidLockStatuses(ThermoID thermo)
        {
            var thermoObject = _thermoFactory.Thermo(thermo);

            // Lock and unlock states are read separately and both returned.
            var poco = new LidLockUnlockPoco
            {
                LockStatus = thermoObject.GetLidLockState(),
                UnlockStatus = thermoObject.GetLidUnlockState()
            };
            return poco;
        }

        /// <summary>
        /// Raised by PropertyChanged with the poco it receives, and nothing happens without
        /// subscribers.
        /// </summary>
        public event Action<ThermoPoco> OnPropertyChanged;

        public RoboticCmdPoco CheckThermoCmdStatus(RoboticCmdPoco cmdPoco, ThermoID thermo)
        {
            // Ids are looked up in the shared manager whichever unit is named; an unknown id gets
            // NoStatus with the caller's id sent back.
            var ICmd = _cmdManager.GetCmdById(cmdPoco.IdCmd);
            if (ReferenceEquals(ICmd, null))
            {
                return new RoboticCmdPoco()
                {
                    IdCmd = cmdPoco.IdCmd,
                    StatusCmd = RoboticStatusCmd.NoStatus
                };

            }
            // Any ID other than TC1 waits on the second unit; the wait passes -1 as the second
            // argument, and the reply is built from the command WaitEndCmd returns.
            if (thermo == ThermoID.TC1)
            {
                var cmd = _thermocycler1.WaitEndCmd(ICmd, -1);
                return new RoboticCmdPoco()
                {
                    IdCmd = cmd.Id,
                    StatusCmd = cmd.StatusCmd,
                    ErrorMessage = cmd.Exception?.Message,
                    ErrorCode = cmd.Exception.GetManagedExceptionErrorCode()
                };

            }

            else
            {
                var cmd = _thermocycler2.WaitEndCmd(ICmd, -1);
                return new RoboticCmdPoco()
                {
                    IdCmd = cmd.Id,
                    StatusCmd = cmd.StatusCmd,
                    ErrorMessage = cmd.Exception?.Message,
                    ErrorCode = cmd.Exception.GetManagedExceptionErrorCode()
                };
            }
        }

        public OffsetTCPoco GetOffsetsTemperature(ThermoID thermo)
        {
            var offsets = _thermoFactory.Thermo(thermo).GetOffsetsTemperature();
            // The offset values are wrapped unchanged, and SaveOffsetsTemperature takes the same
            // Values field back.
            return new OffsetTCPoco { Values = offsets };
        }

        public void ResetOffsetsTemperature(ThermoID thermo)
        {
            _thermoFactory.Thermo(thermo).ResetOffsetsTemperature();
        }

        public void SaveOffsetsTemperature(ThermoID thermo, OffsetTCPoco offsets)
        {
            _thermoFactory.Thermo(thermo).SaveOffsetsTemperature(offsets.Values);
        }

        public void ImportOffsetsTemperature(ThermoID thermoID, StringPoco filename)
        {
            // The file name is carried in the poco's myString field.
            _thermoFactory.Thermo(thermoID).ImportOffsetsTemperature(filename.myString);
        }

        public void ExportOffsetsTemperature(ThermoID thermoID, OffsetTCPoco offsets, StringPoco filename)
        {
            // The offsets to export come from the caller's poco and are not read from the unit
            // here.
            _thermoFactory.Thermo(thermoID).ExportOffsetsTemperature(offsets.Values, filename.myString);
        }
    }
}
