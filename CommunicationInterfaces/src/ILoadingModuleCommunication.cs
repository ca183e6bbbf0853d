namespace CommunicationInterfaces
{
    using CommunicationPocos;
    using CommonDataEnumTypes;
    using GalvoTro.Communication.Grpc.Shared;
    using System;

    /// <summary>
    /// Contract for the chip loader. Each move names a LoaderLocation slot and returns a
    /// RoboticCmdPoco. The throwException flag controls whether a failure is thrown or only
    /// reported in the returned status.
    /// </summary>
    public interface ILoadingModuleCommunication : ICommunicationModule
    {
        #region Commands

        /// <summary>
        /// Returns a snapshot of the loader; later changes arrive through OnPropertyChanged.
        /// </summary>
        public LoadingPoco GetProperties();

        /// <summary>
        /// Reset the internal error of the loader's board
        /// </summary>
        public void LoadingModuleInitialize();
        /// <summary>
        /// move the Nct to the outside via the loader
        /// </summary>
        public RoboticCmdPoco  MoveNctFromLoaderToOutside(LoaderLocation slot, CallingMode mode, Boolean throwException);

        /// <summary>
        /// Insert a chip in the loader
        /// command name InsertNctToLoader
        /// </summary>
        /// <param name="slot">slot were the chip will be inserted</param>
        public RoboticCmdPoco MoveNctFromSlotToWa(LoaderLocation slot, CallingMode mode, Boolean throwException);

        /// <summary>
        /// Insert a chip in the loader
        /// command name InsertNctToLift
        /// </summary>
        public RoboticCmdPoco MoveNctFromWaToSlot(LoaderLocation slot, CallingMode mode, Boolean throwException);

        /// <summary>
        /// push back a chip to the loader after a retrieve
        /// and retrieve if insert Is Primary
        /// </summary>
        public RoboticCmdPoco MoveNctFromInsertToLoader(LoaderLocation slot, CallingMode mode, Boolean checkNctInserted, Boolean throwException);

        /// <summary>
        /// Retrieve a chip from the instrument and bring it to
        /// the user ( to the entry slot if available else to
        /// the requested slot )
        /// </summary>
        public RoboticCmdPoco MoveNctFromInsertToOutside(LoaderLocation slot, CallingMode mode, Boolean throwException);

        /// <summary>
        /// Get the loading positions in mm
        /// </summary>
        public LoadingPositionsPoco GetLoadingPositions();

        /// <summary>
        /// Get the loading sensors states
        /// </summary>
        public LoadingSensorStatesPoco GetLoadingSensors();

        /// <summary>
        /// read Barcode
        /// </summary>
        public LoadingBarcodesPoco ReadBarcodes();

        /// <summary>
        /// Configures the barcode readers; this is expected to happen before ReadBarcodes.
        /// </summary>
        public void SetupBCReaders();

        /// <summary>
        /// Saves the current lift location into the loader parameters.
        /// </summary>
        public void LoadingSaveLiftLocationInParameters(LiftLocation location);

        /// <summary>
        /// Saves the current fork location into the loader parameters.
        /// </summary>
        public void LoadingSaveForkLocationInParameters(ForkLocation location);
        /// <summary>
        /// Saves the current basket location into the loader parameters.
        /// </summary>
        public void LoadingSaveBasketLocationInParameters(BasketLocation location);

        /// <summary>
        /// Returns the updated status of a loader command that was started earlier.
        /// </summary>
        public RoboticCmdPoco CheckLoadingCmdStatus(RoboticCmdPoco roboticCmd);

        /// <summary>
        /// Exports the loader parameters to the file named by the StringPoco.
        /// </summary>
        public void ExportLoadingParameters(StringPoco stringPoco);
        /// <summary>
        /// Imports the loader parameters from the file named by the StringPoco.
        /// </summary>
        public void ImportLoadingParameters(StringPoco stringPoco);

        #endregion

        #region Events
        /// <summary>
        /// Event used to notify a property change
        /// </summary>
        public event Action<LoadingPoco> OnPropertyChanged;

        /// <summary>
        /// Event used to notify that a barcode was read
        /// </summary>
        public event Action<LoadingBarcodesPoco> DetectedBarcodes;
        #endregion

    }
}
