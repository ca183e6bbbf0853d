/*
 * Exposes the loading module to remote clients: each call is forwarded to ILoading,
 * ILoadingPositions or IRoboticCmdManager, and the result is copied into a poco that can be sent
 * back. Status changes and barcode reads raised by the loading module are re-raised as
 * OnPropertyChanged and DetectedBarcodes; both handlers are attached in the constructor. Each
 * movement command returns a RoboticCmdPoco holding the command id, status and any error. A client
 * can later pass that poco to CheckLoadingCmdStatus to have the command looked up by id and its
 * status returned through WaitEndCmd. Position and sensor queries flatten their sources into one
 * list or one set of fields.
 */
using CommonDataEnumTypes;
using CommunicationInterfaces;
using CommunicationPocos;
using GalvoTro.Communication.Grpc.Server;
using Robotic.Communication;
using System;
using System.Collections.Generic;
using CommonException.Extensions;
using CommonData;
using Robotic.Loading;
using Robotic.RoboticCommand;

namespace Robotic.Communication
{
    /// <summary>
    /// Server side of ILoadingModuleCommunication; it holds no loading state of its own and reads
    /// everything from the injected module objects on each call.
    /// </summary>
    public class ServerLoading : ServerModuleBase, ILoadingModuleCommunication
    {
        #region Internal Members
        /// <summary>
        /// Registry used by CheckLoadingCmdStatus to turn a client-held command id back into the
        /// live command object.
        /// </summary>
        private readonly IRoboticCmdManager _cmdManager;
        /// <summary>
        /// Source of status, sensor, barcode and parameter operations, and of every movement
        /// command.
        /// </summary>
        private readonly ILoading _loadingModule;
        /// <summary>
        /// Holds the lift, basket and fork position tables read by GetLoadingPositions.
        /// </summary>
        private readonly ILoadingPositions _lodingPositions;
        #endregion Internal Members

        #region Events
        /// <summary>
        /// Raised with a fresh status snapshot each time the loading module reports a property
        /// change.
        /// </summary>
        public event Action<LoadingPoco> OnPropertyChanged;
        /// <summary>
        /// Raised when the loading module reports a barcode read on its own, carrying the cleaned
        /// barcode array.
        /// </summary>
        public event Action<LoadingBarcodesPoco> DetectedBarcodes;
        #endregion

        #region constructor.destructor
        /// <summary>
        /// The positions object is stored separately from the loading module, so the two must
        /// describe the same loader for GetLoadingPositions to match the module's moves.
        /// </summary>
        public ServerLoading( ILoading loadingModule, ILoadingPositions loadingPositions,
                              IRoboticCmdManager cmdManager, IServerProxy serverProxy)
              : base(serverProxy)
        {
            _cmdManager = cmdManager;
            _loadingModule = loadingModule;
            // The module's events are hooked here so notifications start as soon as the object
            // exists; the finalizer removes only the PropertyChanged handler.
            _loadingModule.PropertyChanged += LoadingModule_PropertyChanged;
            _loadingModule.ReadBarcodes += OnReadBarcodes;
            _lodingPositions = loadingPositions;

        }
        #endregion Constructor/Destructor

        #region Server barcode reading communication
        /// <summary>
        /// Replaces each null barcode with an empty string and keeps order and count, so clients
        /// get one entry per read position. For example, {"A", null, "B"} becomes {"A", "", "B"},
        /// and an empty list gives an empty array.
        /// </summary>
        private void OnReadBarcodes(List<string> obj)
        {
            List<string> returnList = new List<string>();
            foreach (var barcode in obj)
            {
                if (barcode != null)
                    returnList.Add(barcode);
                else
                    returnList.Add("");
            }
            DetectedBarcodes?.Invoke(new LoadingBarcodesPoco()
            {
                Barcodes = returnList.ToArray()
            });
        }
        #endregion
        #region module status management
        /// <summary>
        /// Detaches the status handler from the loading module when this object is finalized.
        /// </summary>
        ~ServerLoading()
        {
            _loadingModule.PropertyChanged -= LoadingModule_PropertyChanged;
        }

        /// <summary>
        /// Builds the snapshot from the module's current Status and ignores the property name in
        /// the event args, so any property change is sent as a full status.
        /// </summary>
        private void LoadingModule_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            //transmit this in the client communication object
            var returnStruct = new LoadingPoco()
            {
                Status = _loadingModule.Status
            };
            PropertyChanged(returnStruct);
        }

        /// <summary>
        /// Lets a client poll the same status snapshot that OnPropertyChanged pushes.
        /// </summary>
        public LoadingPoco GetProperties()
        {
            return new LoadingPoco()
            {
                Status = _loadingModule.Status
            };
        }

        /// <summary>
        /// Public, so callers can also push a status to subscribers directly; it does nothing if no
        /// one has subscribed.
        /// </summary>
        public void PropertyChanged(LoadingPoco loadingPoco)
        {
            OnPropertyChanged?.Invoke(loadingPoco);
        }

        #endregion
        #region methods 
        public void LoadingModuleInitialize()
        {
            _loadingModule.Initialize();
        }
        /// <summary>
        /// ErrorMessage is null when the command carries no exception. GetManagedExceptionErrorCode
        /// is an extension method, so it is still called when Exception is null and receives that
        /// null as its argument.
        /// </summary>
        public RoboticCmdPoco MoveNctFromLoaderToOutside(LoaderLocation slot, CallingMode mode, bool throwException)
        {
            var action = _loadingModule.MoveNctFromLoaderToOutside(slot, mode, throwException);
            return new RoboticCmdPoco()
            {
                IdCmd = action.Id,
                StatusCmd = action.StatusCmd,
                ErrorMessage = action.Exception?.Message,
                ErrorCode = action.Exception.GetManagedExceptionErrorCode()
            };
        }
        /// <summary>
        /// Same command-to-poco mapping as the other moves, for the slot to WA transfer.
        /// </summary>
        public RoboticCmdPoco MoveNctFromSlotToWa(LoaderLocation slot, CallingMode mode, bool throwException)
        {
            var action = _loadingModule.MoveNctFromSlotToWa(slot, mode, throwException);
            return new RoboticCmdPoco()
            {
                IdCmd = action.Id,
                StatusCmd = action.StatusCmd,
                ErrorMessage = action.Exception?.Message,
                ErrorCode = action.Exception.GetManagedExceptionErrorCode()
            };
        }
        /// <summary>
        /// Reverse of MoveNctFromSlotToWa, with the same result mapping.
        /// </summary>
        public RoboticCmdPoco MoveNctFromWaToSlot(LoaderLocation slot, CallingMode mode, bool throwException)
        {
            var action = _loadingModule.MoveNctFromWaToSlot(slot, mode, throwException);
            return new RoboticCmdPoco()
            {
                IdCmd = action.Id,
                StatusCmd = action.StatusCmd,
                ErrorMessage = action.Exception?.Message,
                ErrorCode = action.Exception.GetManagedExceptionErrorCode()
            };
        }
        /// <summary>
        /// checkNctInserted is passed through unchanged; only the loading module decides what it
        /// checks.
        /// </summary>
        public RoboticCmdPoco MoveNctFromInsertToLoader(LoaderLocation slot, CallingMode mode, bool checkNctInserted, bool throwException)
        {
            var action = _loadingModule.MoveNctFromInsertToLoader(slot, mode, checkNctInserted, throwException);
            return new RoboticCmdPoco()
            {
                IdCmd = action.Id,
                StatusCmd = action.StatusCmd,
                ErrorMessage = action.Exception?.Message,
                ErrorCode = action.Exception.GetManagedExceptionErrorCode()
            };
        }
        /// <summary>
        /// Same result mapping as the other movement commands.
        /// </summary>
        public RoboticCmdPoco MoveNctFromInsertToOutside(LoaderLocation slot, CallingMode mode, bool throwException)
        {
            var action = _loadingModule.MoveNctFromInsertToOutside(slot, mode, throwException);
            return new RoboticCmdPoco()
            {
                IdCmd = action.Id,
                StatusCmd = action.StatusCmd,
                ErrorMessage = action.Exception?.Message,
                ErrorCode = action.Exception.GetManagedExceptionErrorCode()
            };
        }
        /// <summary>
        /// Flattens the three per-axis tables into one list in the order lift, basket, fork, and
        /// tags each entry with its axis. The location enum key is sent as an int, so the client
        /// must pair it with the matching axis enum. For example, a lift entry with key 2 gives
        /// axis LoadingAxisLift and EnumLocation 2.
        /// </summary>
        public LoadingPositionsPoco GetLoadingPositions()
        {
            var returnList = new LoadingPositionsPoco();
            returnList.positions = new List<LoadingPositionPoco>();
            foreach (var item in _lodingPositions.Lift)
            {
                returnList.positions.Add(new LoadingPositionPoco()
                {
                    axis = RoboticAxisID.LoadingAxisLift, 
                    EnumLocation = (int)item.Key,
                    PositionMm = item.Value.Value,
                    Adjustable = item.Value.Adjustable
                });
            }
            foreach (var item in _lodingPositions.Basket)
            {
                returnList.positions.Add(new LoadingPositionPoco()
                {
                    axis = RoboticAxisID.LoadingAxisBasket,
                    EnumLocation = (int)item.Key,
                    PositionMm = item.Value.Value,
                    Adjustable = item.Value.Adjustable
                });
            }
            foreach (var item in _lodingPositions.Fork)
            {
                returnList.positions.Add(new LoadingPositionPoco()
                {
                    axis = RoboticAxisID.LoadingAxisFork,
                    EnumLocation = (int)item.Key,
                    PositionMm = item.Value.Value,
                    Adjustable = item.Value.Adjustable
                });
            }
            // This distance is read from the lift table only and sent once, not per position.
            returnList.DistanceLiftForkUpDown = _lodingPositions.Lift.DistanceLiftForkUpDown;
            return returnList;
        }
        /// <summary>
        /// Copies the six home and presence sensor flags by name from the module's tuple into the
        /// poco.
        /// </summary>
        public LoadingSensorStatesPoco GetLoadingSensors()
        {
            (bool liftHomeSensor, bool basketHomeSensor, bool forkHomeSensor, bool internalSensor, bool flapSensor, bool externalSensor) sensors = _loadingModule.GetSensorStates();
            return new LoadingSensorStatesPoco() { 
                LiftHomeSensor = sensors.liftHomeSensor,
                BasketHomeSensor = sensors.basketHomeSensor,
                ForkHomeSensor = sensors.forkHomeSensor,
                InternalSensor = sensors.internalSensor,
                FlapSensor = sensors.flapSensor,
                ExternalSensor = sensors.externalSensor
            };
        }
        public LoadingBarcodesPoco ReadBarcodes()
        {
            var tmpbarcodes = _loadingModule.BarcodeReader.ReadBarcodes();
            // The result always has three entries. A null read becomes an empty string, and any
            // entry past the number returned by the reader stays null.
            string[] barcodes = new string[3];
            for (byte i = 0; i < tmpbarcodes.Count; i++)
            {
                barcodes[i] = tmpbarcodes[i] == null ? "" : tmpbarcodes[i];
            }
            return new LoadingBarcodesPoco()
            {
                Barcodes = barcodes
            };
        }
        /// <summary>
        /// Forwards reader setup to the loading module's barcode reader.
        /// </summary>
        public void SetupBCReaders()
        {
            _loadingModule.BarcodeReader.SetupBCReaders();
        }
        /// <summary>
        /// Stores the current lift location as a parameter; the fork and basket versions below do
        /// the same for their axes.
        /// </summary>
        public void LoadingSaveLiftLocationInParameters(LiftLocation location) 
        {
            _loadingModule.SaveLiftLocationInParameters(location);
        }
        public void LoadingSaveForkLocationInParameters(ForkLocation location)
        {
            _loadingModule.SaveForkLocationInParameters(location);
        }
        public void LoadingSaveBasketLocationInParameters(BasketLocation location)
        {
            _loadingModule.SaveBasketLocationInParameters(location);
        }

        /// <summary>
        /// An id that the command manager no longer knows is reported as TaskCanceled with the
        /// caller's id, and WaitEndCmd is not called.
        /// </summary>
        public RoboticCmdPoco CheckLoadingCmdStatus(RoboticCmdPoco cmdPoco)
        {
            var action = _cmdManager.GetCmdById(cmdPoco.IdCmd);
            if (action == null)
                return new RoboticCmdPoco() { IdCmd = cmdPoco.IdCmd, StatusCmd = CommonDataEnumTypes.RoboticStatusCmd.TaskCanceled };
            // WaitEndCmd is given -1 as its second argument, and the command it returns is what
            // gets reported.
            action = _loadingModule.WaitEndCmd(action, -1);
            return new RoboticCmdPoco() 
            {
                IdCmd = action.Id, 
                StatusCmd = action.StatusCmd,
                ErrorMessage = action.Exception?.Message,
                ErrorCode = action.Exception.GetManagedExceptionErrorCode()
            };
        }

        /// <summary>
        /// Unwraps the string from the poco; the loading module decides how it is used for the
        /// export.
        /// </summary>
        public void ExportLoadingParameters(StringPoco stringPoco)
        {
            _loadingModule.ExportLoadingParameters(stringPoco.myString);
        }

        /// <summary>
        /// Counterpart of ExportLoadingParameters; the string is passed to the import unchanged.
        /// </summary>
        public void ImportLoadingParameters(StringPoco stringPoco)
        {
            _loadingModule.ImportLoadingParameters(stringPoco.myString);
        }
        #endregion
    }
}
