/*
 * Contract for the loading module, which moves NCTs between the insert area, loader slots and
 * other positions through a board driver and axis drivers. Each move method returns an IRoboticCmd
 * that callers can pass to WaitEndCmd with a timeout. The CallingMode and throwException arguments
 * are chosen per call. Insertion state is read from CurrentInsertAreaStatus and from sensor flags,
 * and changes are reported through the events declared here.
 */
using CommonData.EnumTypes;
using CommonException;
using CommonData.Data;
using CommunicationPocos;
using DalFacade;
using Utility;
using Robotic.BoardCommunication;
using Robotic.RoboticCommand;
using System.ComponentModel;

namespace Robotic.Loading
{
    public interface ILoading : IModuleBase,INotifyPropertyChanged
    {
        IBoardDriver LoadingBoardDriver { get; set; }
        IInsertionArea InsertionArea { get; set; }
        IBarcodeReader BarcodeReader { get; set; }
        LoadingAxisDrivers AxisDrivers { get; }
        bool IsBoardConnected { get; set; }
        /// <summary>
        /// A delegate rather than a value, so the instrument mode is read each time it is invoked,
        /// not fixed when it is assigned.
        /// </summary>
        Func<CommonDataEnumTypes.InstrumentMode> InstrumentMode { get; set; }
        /// <summary>
        /// Read-only on the interface, so changes go through methods such as
        /// ChangeInsertAreaStatusSafety.
        /// </summary>
        InsertAreaCase CurrentInsertAreaStatus { get; }
        event Action<CommonException.IManagedException> ManagedExceptionOccured;
        event Action<List<string>> NCTInserted;
        event Action<CommonDataEnumTypes.LoaderLocation> NctLoadedInTheLift;
        event Action InsertAreaEmptyOfNct;
        event Action NCTRetrievedByUser;
        event Action NctPushBackInLoadingArea;
        event Action NctToRetrieveByUser;
        event Action<bool> NctBadInsertion;
        event Action<List<string>> ReadBarcodes;

        bool NctInsertionAvailable { get; set; }

        void SaveLiftLocationInParameters(CommonDataEnumTypes.LiftLocation location);
        void SaveForkLocationInParameters(CommonDataEnumTypes.ForkLocation location);
        void SaveBasketLocationInParameters(CommonDataEnumTypes.BasketLocation location);

        IRoboticCmd MoveNctFromSlotToWa(CommonDataEnumTypes.LoaderLocation slot, CommonDataEnumTypes.CallingMode mode, bool throwException);
        IRoboticCmd MoveNctFromWaToSlot(CommonDataEnumTypes.LoaderLocation slot, CommonDataEnumTypes.CallingMode mode, bool throwException);

        /// <summary>
        /// The optional callback receives a list of strings, the same shape as the NCTInserted and
        /// ReadBarcodes events. It defaults to null, so callers may omit it.
        /// </summary>
        IRoboticCmd MoveNctFromInsertToLoader(CommonDataEnumTypes.LoaderLocation slot, CommonDataEnumTypes.CallingMode mode, bool checkNctInserted, bool throwException, Action<List<string>>? supervisionBarcodesCheck = null);
        IRoboticCmd MoveNctFromLoaderToOutside(CommonDataEnumTypes.LoaderLocation slot, CommonDataEnumTypes.CallingMode mode, bool throwException, Action<List<string>>? supervisionDbUpdate = null);
        /// <summary>
        /// Unlike the loader-to-outside move, its optional callback takes no arguments.
        /// </summary>
        IRoboticCmd MoveNctFromInsertToOutside(CommonDataEnumTypes.LoaderLocation slot, CommonDataEnumTypes.CallingMode mode, bool throwException, Action? supervisionDbUpdate = null);

        IRoboticCmd MoveNCTFromLoaderToEjectNctBehind(CommonDataEnumTypes.CallingMode mode, bool throwException);

        IRoboticCmd UnclampNctAndMoveForkBack(CommonDataEnumTypes.CallingMode mode,CommonDataEnumTypes.LoaderLocation slot, bool throwException);

        IRoboticCmd MoveNctClampedFromInsertToLoader(CommonDataEnumTypes.LoaderLocation slot, CommonDataEnumTypes.CallingMode mode, bool throwException);


        /// <summary>
        /// Takes no arguments and returns bool, so it matches the Func&lt;bool&gt; hook that IRobot
        /// exposes as LoadingModuleIsBasketAtWorkingAreaPosition.
        /// </summary>
        bool IsBasketAtWorkingAreaPosition();

        (bool NctInserted, bool BasketInFrontOfSlot1, bool BasketInFrontOfSlot2, bool BasketInFrontOfSlot3,
            bool BasketInLoadingPosition, bool BasketInOpticalMeasurementPosition) GetSensorStates();
        bool LoadingModule_Simulation();
        /// <summary>
        /// Takes a command returned by one of the move methods and a timeout; throwException
        /// defaults to false.
        /// </summary>
        IRoboticCmd WaitEndCmd(IRoboticCmd cmd,int timeout, bool throwException=false);
        void StopMonitoring();
        void StartMonitoring();
        void CleanupCurrentInsertAreaStatus();
        /// <summary>
        /// Takes the expected old case along with the new one and returns a bool that callers can
        /// test.
        /// </summary>
        bool ChangeInsertAreaStatusSafety(InsertAreaCase oldValue,InsertAreaCase newValue);
        InsertAreaCase GetCaseDependingOfSensorsStatus();

        void InsertedNctRemoved();

        void LoadParameters();
        void ExportLoadingParameters(string filename);
        void ImportLoadingParameters(string filename);

    }
}
