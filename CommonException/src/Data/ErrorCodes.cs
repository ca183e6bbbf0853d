namespace CommonException.Data
{
    /// <summary>
    ///     The error code or error number
    /// </summary>
    public enum ErrorCodes : uint
    {
        ///<summary>
        ///     No error (a feature that is available reports it)
        ///</summary>
        NoError = 0,

        ///<summary>
        ///     Mask keeping the error family (a board or axis base) and dropping the low byte index
        ///</summary>
        MaskClass = 0xFFFFFF00,

        ///<summary>
        ///     Mask keeping the kind byte of a hardware code (0x0A00 axis, 0x0B00 board)
        ///</summary>
        MaskDevicesLoadingHardwareMove = 0x0000FF00,

        ///<summary>
        ///     Kind byte of an axis (actuator movement) fault, as in the BaseErrorAxis* codes
        ///</summary>
        RoboticHwExceptionLoadingMoveActuatorFault = 0x00000A00,

        #region Xms Flow error codes
        #region BasicException

        ///<summary>
        ///     Pressure initialization failure due to a timeout
        ///</summary>
        PressureInitTimeOut = 0xA0000201,

        ///<summary>
        ///     The minimum operating pressure is not reached
        ///</summary>
        PressureThresholdReached = 0xA0000202,

        ///<summary>
        ///     The thermocycler was blocked during heating for 10min without increasing the temperature of the block (below 1°C)
        ///     and not reaching the target temperature value
        ///</summary>
        PumpOperationTimeout = 0xA0000203,

        ///<summary>
        ///     A pressure test value is out of range
        ///</summary>
        HardwarePressureTestValueOutOfRange = 0xA0000204,

        ///<summary>
        ///     The internal pressure test is outside the open cover limits
        ///</summary>
        OutsideOpenCoverLimitsInInternalPressureTest = 0xA0000205,

        ///<summary>
        ///     Pressure calibration failure
        ///</summary>
        Pressure_CALIBRATION = 0xA0000206,

        ///<summary>
        ///     Pressure calibration correction out of range
        ///</summary>
        Pressure_CALIBRATION_CORRECTION_OUT_OF_RANGE = 0xA0000207,
        #endregion

        #region Instrument errors

        ///<summary>
        ///     Error in the MoveChip command
        ///     Can not save the return location in the shared memory
        ///</summary>
        MoveChipCanNotSaveReturnLocation = 0xA0000301,

        ///<summary>
        ///     Error in the MoveChipToScan command
        ///     Can not save the return location in the shared memory
        ///</summary>
        MoveChipToScanCanNotSaveReturnLocation = 0xA0000302,
        #endregion

        #region Optics errors

        ///<summary>
        ///     Communication error with power meter
        ///</summary>
        PowerMeterError = 0xA0000401,

        ///<summary>
        ///     The last captured image does not arrive in the time indicated
        ///</summary>
        TimeOutFlashTermination = 0xA0000402,

        ///<summary>
        ///     The image is null or the corrupted CRC or image received size at zero
        ///</summary>
        NoImageReceived = 0xA0000403,

        ///<summary>
        ///     The optical module could not initialize after a hardware error
        ///</summary>
        OpticalModuleCouldntInitializeAfterHardwareError = 0xA0000404,

        ///<summary>
        ///     Optical module fan failure
        ///</summary>
        OpticalModuleFanError = 0xA0000405,
        #endregion

        #region Loader errors

        ///<summary>
        ///     Software issue on lift
        ///</summary>
        SoftwareErrorLoader = 0xA0000501,

        ///<summary>
        ///     Lift can't initialize. Please remove all the NCT and restart the initialization
        ///</summary>
        LoadingInitializationPrerequisitesNotMet = 0xA0000502,

        ///<summary>
        ///     A bad chip insertion
        ///</summary>
        BadNctInsertion = 0xA0000503,

        ///<summary>
        ///     2 chips are inserted at same time
        ///</summary>
        TwoNctInsertedAtSameTime = 0xA0000504,

        ///<summary>
        ///     Qr code reading error
        ///</summary>
        NotValidBarcodeRead = 0xA0000505,

        ///<summary>
        ///     Chip plate insertion error : chip has been removed just before the user has requested the loading.
        ///</summary>
        NctRemovedAfterLoadingRequest = 0xA0000506,

        ///<summary>
        ///     Chip plate insertion error : chip has been removed then, another still inserted after the user has requested the loading.
        ///</summary>
        NctInsertedAndReplaced = 0xA0000507,

        ///<summary>
        ///     Actuator failure of the loading module
        ///</summary>
        Loading_ACTUATORS_ERROR = 0xA0000508,
        #endregion

        #region Instrument specific error codes

        ///<summary>
        ///     Unknown error
        ///</summary>
        UnknownErrorGlobalInstrument = 0xA0000601,

        ///<summary>
        ///     NCT is defined, syntax used on the NCT in accordance with the current operational state of the
        ///     equipment but not expected since the operation is not permitted
        ///</summary>
        ForbiddenStatus = 0xA0000602,

        ///<summary>
        ///     NCT is defined, syntax used on the NCT in agreement with the current state of operation of the equipment and
        ///     suitable to carry out the corresponding operation but one of the arguments of the method
        ///     is incorrect or not allowed by the module itself
        ///</summary>
        MissingRequiredStatus = 0xA0000603,

        ///<summary>
        ///     User is not granted to perform task
        ///</summary>
        NotAuthorizedStatus = 0xA0000604,

        ///<summary>
        ///     The Instrument is not in ready to use
        ///</summary>
        Instrument_NotReady = 0xA0000605,

        ///<summary>
        ///     If all AGV defined in an XML file do not have at least one path which is named
        ///</summary>
        XMLFileContent_Invalid = 0xA0000606,

        ///<summary>
        ///     TCx lid is detected not closed
        ///</summary>
        Lid_is_not_closed = 0xA0000607,

        ///<summary>
        ///     The initialization has been stopped because the prerequisites are not met
        ///</summary>
        PrerequisitesAtTheEndOfInitialization = 0xA0000608,

        ///<summary>
        ///     Parameters not correct with the instrument
        ///</summary>
        Serial_Number_Invalid = 0xA0000609,

        ///<summary>
        ///     Excessive internal temperature
        ///</summary>
        InternalTemperatureExcessive = 0xA000060A,

        ///<summary>
        ///     Thermocycler temperature check system (ICTM) detected an internal temperature warning
        ///</summary>
        InternalTemperatureWarning = 0xA000060B,

        ///<summary>
        ///    No XML program defined for the chip
        /// </summary>
        NoXmlProgramDefined = 0xA000060C,

        /// <summary>
        /// Instrument detected that not all the chips of the Chip plate have the same xml partition program defined
        /// </summary>
        XmlPartitionProgramDiffersOnNct = 0xA000060D,

        /// <summary>
        /// Instrument detected that not all the chips of the Chip plate have the same xml release program defined
        /// </summary>
        XmlReleaseProgramDiffersOnNct = 0xA000060E,

        ///<summary>
        ///     Instrument adjustment incomplete
        ///</summary>
        Parameters_not_adjusted = 0xA000060F,

        ///<summary>
        ///     Calibration files are missing
        ///</summary>
        Calibration_files_missing = 0xA0000610,

        ///<summary>
        ///     Door opened
        ///</summary>
        Door_opened = 0xA0000611,

        ///<summary>
        ///     A not completely excluded chip was in pinch at the time of the initialization
        ///</summary>
        ChipInPinchDuringSettings = 0xA0000612,

        ///<summary>
        ///     Impossible to load parameter
        ///</summary>
        ErrorLoadingParameter = 0xA0000613,

        ///<summary>
        ///     Instrument parameters are corrupted
        ///</summary>
        LoadedCorruptedParameters = 0xA0000614,

        ///<summary>
        ///     Parameters are outdated, please ask for a camera calibration
        ///</summary>
        LoadedOutdatedParameters = 0xA0000615,

        ///<summary>
        ///     License file is missing or corrupted
        ///</summary>
        LicenseMissingOrCorrupted = 0xA0000616,

        ///<summary>
        ///     There's a mismatch regarding the serial number of the instrument
        ///</summary>
        LicenseSerialNumber = 0xA0000617,

        ///<summary>
        ///     License has expired
        ///</summary>
        LicenseExpiration = 0xA0000618,

        ///<summary>
        ///     Internal application error (the licence file could not be read or checked)
        ///</summary>
        InternalApllicationError = 0xA0000619,

        ///<summary>
        ///     Door hardware error while opening the door
        ///</summary>
        HardwareDoorErrorWhileOpeningDoor = 0xA000061A,

        ///<summary>
        ///     Door hardware error while closing the door
        ///</summary>
        HardwareDoorErrorWhileClosingDoor = 0xA000061B,

        ///<summary>
        ///     A device is not available for the shutdown
        ///</summary>
        DeviceNotAvailableForShutDown = 0xA000061C,

        ///<summary>
        ///     A firmware device does not respond
        ///</summary>
        FwDeviceNotResponding = 0xA000061D,
        #endregion

        #region XMS Software error code

        ///<summary>
        ///     Stop All impossible to perform
        ///</summary>
        StopAllRequestedByUser = 0xA0000701,
        #endregion
        #endregion

        #region DBException - Database error codes
        ///<summary>
        ///     A SQL Ddatabase exception occurred
        ///</summary>
        SoftwareDALError = 0xA0000801,

        ///<summary>
        ///     Chip not found in the database
        ///</summary>
        ChipNotFound = 0xA0000802,

        ///<summary>
        ///     Job not found in the database
        ///</summary>
        JobNotFound = 0xA0000803,

        /// <summary>
        ///     Nct not found in the database
        /// </summary>
        NctNotFound = 0xA0000804,

        /// <summary>
        ///     Manufacturing order not found in the database
        /// </summary>
        ManufacturingOrderNotFound = 0xA0000805,

        /// <summary>
        ///     Job association is only allowed for NoJobDefined, Completed, or Failed chip status
        /// </summary>
        ForbiddenChipStatusForAssociation = 0xA0000806,

        /// <summary>
        ///     Attempt to associate a job to a chip, but the chip has already been associated on another job
        ///     Happens in case of race condition between several UI and job controller sum api
        /// </summary>
        NCTAlreadyPresentInUserArea = 0xA0000901,

        /// <summary>
        ///     Job ID empty
        /// </summary>
        NullJobID = 0xA0000902,

        /// <summary>
        ///     Tile image file not found
        /// </summary>
        TileImageFileNotFound = 0x0A000903,

        /// <summary>
        ///     Channel ID not correct or not found
        /// </summary>
        ChannelIDErroneous = 0xA0000904,

        /// <summary>
        ///     Association forbidden due to job not in pending state
        /// </summary>
        JobAssociationNotAllowedBadJobState = 0xA0000905,

        /// <summary>
        ///     The Chip plate has no barcodes
        /// </summary>
        EmptyBarcodesOnNCT = 0xA0000906,

        /// <summary>
        ///     One of the chips already exists
        /// </summary>
        BarcodeAlreadyPresent = 0xA0000907,
        
        /// <summary>
        ///     Association forbidden due to Chip plate location not in the lift
        /// </summary>
        JobAssociationNotAllowedNctWaitingEjection = 0xA0000908,

        /// <summary>
        ///     Association forbidden due to Chip plate location not in the lift
        /// </summary>
        JobAssociationNotAllowedNctNotInLift = 0xA0000909,

        /// <summary>
        ///     Ejection not allowed on a NCT not in lift location
        /// </summary>
        EjectNctOutsideLift = 0xA000090A,

        /// <summary>
        ///     Ejection not allowed on a NCT in process
        /// </summary>
        EjectNctInNotAllowedRequestStatus = 0xA000090B,

        /// <summary>
        /// Allocation not allowed on a job in process completed or failed
        /// </summary>
        JobAlreadyInProcessCompletedOrFail= 0xA000090C,

        /// <summary>
        /// Job association is not allow since one ore more chips still has a live status
        /// </summary>
        AssocationForbiddenNctStillInProgress = 0xA000090D,

        /// <summary>
        /// Job association is not allowed when relative NCT is still not in the lift status
        /// </summary>
        AssociationForbiddenChipNotInTheLift = 0xA000090E,

        ///<summary>
        ///     Error trying to insert a Chip plate while it was being ejected
        ///</summary>
        InsertionRequestWhileWaitingForUnloading = 0xA000090F,

        ///<summary>
        ///     Error trying to eject a Chip plate while the test is insertion is ongoing
        ///</summary>
        UnloadingRequestWhileWaitingForInsertion = 0xA0000910,

        ///<summary>
        ///     Error trying to insert a Chip plate while the loader is full
        ///</summary>
        InsertionRequestWhenLoaderFull = 0xA0000911,

        ///<summary>
        ///     Error trying to insert a Chip plate while the insert area is not empty
        ///</summary>
        InsertionRequestWhenInsertAreaNotEmpty = 0xA0000912,

        ///<summary>
        ///     Error barcode not readed
        ///</summary>
        ChipBarcodeNotReadDuringUnloading = 0xA0000913,

        ///<summary>
        ///     Error, barcode is not equal to the one of the previous chip
        ///</summary>
        ChipBarcodeMismatch = 0xA0000914,

        ///<summary>
        ///     Error, trying to remove the Chip plate before the user has requested the loading
        ///</summary>
        NctRemovedBeforeLoadingRequest = 0xA0000915,

        ///<summary>
        ///     Error, trying to insert a Chip plate while the loading feature is in fault
        ///</summary>
        InsertionRequestWhenLoadingFeatureInFault = 0xA0000916,

        ///<summary>
        ///    Trying to change the priority of a job which is in an harmful state
        ///</summary>
        JobPriorityChangeImpossible = 0xA0000917,

        /// <summary>
        /// Log file used for the thermocycling data not found
        /// </summary>
        ThermoLogFileNotFound = 0xA0000918,
        #endregion

        #region DevelopmentException - Image processing error codes

        /// <summary>
        ///     Flat field has abnormals maximum and/or minimum values
        /// </summary>
        AbnormalValuesFlatFieldCalculation = 0xA0000C01,

        /// <summary>
        ///     Region of interest defined with wrong dimensions or incompatible with the image size
        /// </summary>
        IncorrectRegionOfInterest = 0xA0000C02,
        #endregion

        #region TransportSystemException - Loader / Robot handling errors
        #region Robot

        ///<summary>
        ///     Method MoveToRobotSafePosition failed because pinch is not opened
        ///</summary>
        PinchNotOpened = 0xA0010301,

        ///<summary>
        ///     Method releaseChip failed because pinch is not closed
        ///</summary>
        PinchNotClosed = 0xA0010302,

        ///<summary>
        ///     The basket loading module is not at destacking position
        ///</summary>
        InitRobotWithChipInPinchWANotReady = 0xA0010303,

        ///<summary>
        ///     Floating tip failure: sample liquid level negative control lost
        ///</summary>
        Robotic_SAMPLE_LIQUID_LEVEL_NEGATIVE_CONTROL_LOST = 0xA0010304,
        #endregion

        #region Base Hardware errors
        #region Axis errors
        ///<summary>
        ///     X Axis Base Errors
        ///</summary>
        BaseErrorAxisX = 0xA0020A00,
        ///<summary>
        ///     Y Axis Base Errors
        ///</summary>
        BaseErrorAxisY = 0xA0030A00,
        ///<summary>
        ///     Z Axis Base Errors
        ///</summary>
        BaseErrorAxisZ = 0xA0040A00,
        ///<summary>
        ///     Cassette Axis Base Errors
        ///</summary>
        BaseErrorAxisLift = 0xA0050A00,
        ///<summary>
        ///     Basket Axis Base Errors
        ///</summary>
        BaseErrorAxisBasket = 0xA0060A00,
        ///<summary>
        ///     Fork Axis Base Errors
        ///</summary>
        BaseErrorAxisFork = 0xA0070A00,
        ///<summary>
        ///     LEDs Axis Base Errors
        ///</summary>
        BaseErrorAxisLeds = 0xA0080A00,
        #endregion Axis errors
        #endregion Transport system conrol errors
        #endregion Loader / Robot handling errors

        #region Lift, Holder, Fork managers rror codes

        /// <summary>
        /// Software or external non managed error in the lift loader manager.
        /// </summary>
        SoftwareErrorLiftLoader = 0xA0050501,

        /// <summary>
        /// Software or external non managed error in the basket loader manager.
        /// </summary>
        SoftwareErrorBasketLoader = 0xA0060501,

        /// <summary>
        /// Software or external non managed error in the fork loader manager.
        /// </summary>
        SoftwareErrorForkLoader = 0xA0070501,
        #endregion

        #region Camera Driver
        ///<summary>
        ///     Failed to get or receive image
        ///</summary>
        CameraCommunicationError = 0xA0090401,

        ///<summary>
        ///     Camera returns an error
        ///</summary>
        CameraFailure = 0xA0090402,
        ///<summary>
        ///     Camera is not connected
        ///</summary>
        CameraNotConnected = 0xA0090403,
        ///<summary>
        ///     Incorrect camera register value read
        ///</summary>
        CameraIncorrectRegisterValue = 0xA0090404,

        ///<summary>
        ///     Camera command warnings: sensor temperature, illumination environment, capture duration
        ///</summary>
        TempWarning = 0xA0090405,
        IllumEnvWarning = 0xA0090406,
        CaptureWarning = 0xA0090407,
        #endregion Camera Driver

        #region Thermoycler driver
        #region TC1
        #region TC1 Hardware failure

        ///<summary>
        ///     Heating plate error during partition
        ///</summary>
        TC1HeatingPlateErrorDuringPartition = 0xA00A0101,

        ///<summary>
        ///     Heating plate error during amplification
        ///</summary>
        TC1HeatingPlateErrorDuringAmplification = 0xA00A0102,

        ///<summary>
        ///     Heating plate error during release
        ///</summary>
        TC1HeatingPlateErrorDuringRelease = 0xA00A0103,

        ///<summary>
        ///     Thermo fuse control
        ///</summary>
        TC1ThermalFuse = 0xA00A0104,

        ///<summary>
        ///     Thermoregulation (TCU) power supply control
        ///</summary>
        TC1ThermoPowerSupply = 0xA00A0105,

        ///<summary>
        ///     TC1 over-temperature detected by the instrument temperature control
        ///</summary>
        InstrumentCtrlTempThermo1Overtemperature = 0xA00A0106,

        ///<summary>
        ///     TC1 protocol id failure
        ///</summary>
        Thermo1_PROTOCOL_ID = 0xA00A0107,

        ///<summary>
        ///     Pressure error during partition
        ///</summary>
        TC1PressureErrorDuringPartition = 0xA00A0201,

        ///<summary>
        ///     Pressure error during amplification
        ///</summary>
        TC1PressureErrorDuringAmplification = 0xA00A0202,

        ///<summary>
        ///     Pressure error during release
        ///</summary>
        TC1PressureErrorDuringRelease = 0xA00A0203,

        ///<summary>
        ///     Lid lock control
        ///</summary>
        TC1LidLockError = 0xA00A0204,

        ///<summary>
        ///     Lid unlock control
        ///</summary>
        TC1LidUnlockError = 0xA00A0205,

        ///<summary>
        ///     Pressure valves not calibrated enough
        /// </summary>
        TC1PressureValvesNotCalibrated = 0xA00A0206,

        ///<summary>
        ///     Lid opening with unknown lid state
        ///</summary>
        TC1OpeningWithUnknownLidState = 0xA00A0301,

        ///<summary>
        ///     Lid closing with unknown lid state
        ///</summary>
        TC1ClosingWithUnknownLidState = 0xA00A0302,
        #endregion
        #endregion TC1

        #region TC2
        #region TC2 Hardware failure

        ///<summary>
        ///     Heating plate error during partition
        ///</summary>
        TC2HeatingPlateErrorDuringPartition = 0xA00B0101,

        ///<summary>
        ///     Heating plate error during amplification
        ///</summary>
        TC2HeatingPlateErrorDuringAmplification = 0xA00B0102,

        ///<summary>
        ///     Heating plate error during release
        ///</summary>
        TC2HeatingPlateErrorDuringRelease = 0xA00B0103,

        ///<summary>
        ///     Thermo fuse control
        ///</summary>
        TC2ThermalFuse = 0xA00B0104,

        ///<summary>
        ///     Thermoregulation (TCU) power supply control
        ///</summary>
        TC2ThermoPowerSupply = 0xA00B0105,

        ///<summary>
        ///     TC2 over-temperature detected by the instrument temperature control
        ///</summary>
        InstrumentCtrlTempThermo2Overtemperature = 0xA00B0106,

        ///<summary>
        ///     TC2 protocol id failure
        ///</summary>
        Thermo2_PROTOCOL_ID = 0xA00B0107,

        ///<summary>
        ///     Pressure error during partition
        ///</summary>
        TC2PressureErrorDuringPartition = 0xA00B0201,

        ///<summary>
        ///     Pressure error during amplification
        ///</summary>
        TC2PressureErrorDuringAmplification = 0xA00B0202,

        ///<summary>
        ///     Pressure error during release
        ///</summary>
        TC2PressureErrorDuringRelease = 0xA00B0203,

        ///<summary>
        ///     Lid lock control
        ///</summary>
        TC2LidLockError = 0xA00B0204,

        ///<summary>
        ///     Lid unlock control
        ///</summary>
        TC2LidUnlockError = 0xA00B0205,

        ///<summary>
        ///     Pressure valves not calibrated enough
        /// </summary>
        TC2PressureValvesNotCalibrated = 0xA00B0206,

        ///<summary>
        ///     Lid opening with unknown lid state
        ///</summary>
        TC2OpeningWithUnknownLidState = 0xA00B0301,

        ///<summary>
        ///     Lid closing with unknown lid state
        ///</summary>
        TC2ClosingWithUnknownLidState = 0xA00B0302,
        #endregion TC2 Hardware failure
        #endregion TC2
        #endregion Themocycler driver

        #region General board error codes


        #region Board errors
        /// <summary>
        ///     TCU board errors
        /// </summary>
        BaseErrorBoardTC1 = 0xA00C0B00,
        /// <summary>
        ///     ACU board errors
        /// </summary>
        BaseErrorBoardTC2 = 0xA00D0B00,
        /// <summary>
        ///    Manipulation board errors
        /// </summary>
        BaseErrorBoardRobot = 0xA00E0B00,
        /// <summary>
        ///     IMF board errors
        /// </summary>
        BaseErrorBoardLoadingPressure = 0xA00F0B00,
        /// <summary>
        ///     Lift board errors
        /// </summary>
        BaseErrorBoardIMF = 0xA0100B00,
        #endregion
        #region Led driver errors
        /// <summary>
        ///     Led current driver error
        /// </summary>
        AbnormalCurrentLed = 0xA0110401,
        /// <summary>
        ///     Led temperature driver error
        /// </summary>
        AbnormalLedTemperature = 0xA0110402,

        ///<summary>
        ///     A led does not work (optical module failure)
        ///</summary>
        ErrorLedNotWork = 0xA0110403,

        #endregion Led driver errors

        #region Error manager strategy families
        // FIN: Instrument errors handled by the error manager strategies
        ///<summary>
        ///     Loading module air pressure is KO
        ///</summary>
        FIN_LOADING_AIR_PRESSURE_KO = 0xA0200101,
        ///<summary>
        ///     Loading module output door is open
        ///</summary>
        FIN_LOADING_MODULE_OUT_DR_OPEN = 0xA0200102,
        ///<summary>
        ///     Loading module de-assembling interlock is active
        ///</summary>
        FIN_LOADING_DEASSEMBLING_INTERLOCK = 0xA0200103,
        ///<summary>
        ///     Loading module output is KO
        ///</summary>
        FIN_LOADING_MODULE_OUTPUT_KO = 0xA0200104,
        // FLD: Lid open detection
        ///<summary>
        ///     Lid 1 open detected
        ///</summary>
        FLD_LID_01_OPEN_DETECTED = 0xA0200201,
        ///<summary>
        ///     Lid 2 open detected
        ///</summary>
        FLD_LID_02_OPEN_DETECTED = 0xA0200202,
        ///<summary>
        ///     Lid 1 open detected while closing
        ///</summary>
        FLD_LID_01_OPEN_DETECTED_WHEN_CLOSING = 0xA0200203,
        ///<summary>
        ///     Lid 2 open detected while closing
        ///</summary>
        FLD_LID_02_OPEN_DETECTED_WHEN_CLOSING = 0xA0200204,
        // FLM: Loading module gripper
        ///<summary>
        ///     Gripper alarm raised by the home switch
        ///</summary>
        FLM_GRIPPER_ALARM_FROM_HOME_SWITCH = 0xA0200301,
        ///<summary>
        ///     Gripper collision alarm
        ///</summary>
        FLM_GRIPPER_ALARM_COLLISION = 0xA0200302,
        // FOP: Pre-loading suction, leak test and cylinders
        ///<summary>
        ///     Suction is not OK
        ///</summary>
        FOP_SUCTION_NOK = 0xA0200401,
        ///<summary>
        ///     Leak test failed
        ///</summary>
        FOP_LEAK_TEST_FAILED = 0xA0200402,
        ///<summary>
        ///     Solenoid valve is KO
        ///</summary>
        FOP_SOLENOID_VALVE_KO = 0xA0200403,
        ///<summary>
        ///     Suction not detected on output
        ///</summary>
        FOP_SUCTION_NOT_DETECTED_OUT = 0xA0200404,
        ///<summary>
        ///     Suction not OK on output
        ///</summary>
        FOP_SUCTION_NOK_OUT = 0xA0200405,
        ///<summary>
        ///     Input cylinder KO on first check
        ///</summary>
        FOP_INPUT_CYLINDER_KO_ON_FIRST_CHECK = 0xA0200406,
        ///<summary>
        ///     Output cylinder KO on first check
        ///</summary>
        FOP_OUTPUT_CYLINDER_KO_ON_FIRST_CHECK = 0xA0200407,
        // FPR: Pressure during category selection
        ///<summary>
        ///     PHM pressure is KO
        ///</summary>
        FPR_P_PHMXXX_P_KO = 0xA0200501,
        ///<summary>
        ///     PKG pressure is KO
        ///</summary>
        FPR_PKG_P_KO = 0xA0200502,
        ///<summary>
        ///     PHM pressure target not reached
        ///</summary>
        FPR_P_PHMXXX_P_TARGET_NOT_REACHED = 0xA0200503,
        ///<summary>
        ///     PKG pressure target not reached
        ///</summary>
        FPR_PKG_P_TARGET_NOT_REACHED = 0xA0200504,
        ///<summary>
        ///     PHM pressure KO after the algorithm
        ///</summary>
        FPR_P_PHMXXX_P_KO_AFTER_ALGO = 0xA0200505,
        ///<summary>
        ///     PKG pressure KO after the algorithm
        ///</summary>
        FPR_PKG_P_KO_AFTER_ALGO = 0xA0200506,
        // FRO: Thermocycling regulation
        ///<summary>
        ///     Thermocycling plate temperature overflow
        ///</summary>
        FRO_OVERFLOW_THERMOCYCLING_P = 0xA0200601,
        ///<summary>
        ///     Thermocycling hot lid temperature overflow
        ///</summary>
        FRO_OVERFLOW_THERMOCYCLING_HOTLID = 0xA0200602,
        ///<summary>
        ///     Thermocycling Z overflow
        ///</summary>
        FRO_OVERFLOW_THERMOCYCLING_Z = 0xA0200603,
        ///<summary>
        ///     Thermocycling plate temperature underflow
        ///</summary>
        FRO_UNDERFLOW_THERMOCYCLING_P = 0xA0200604,
        ///<summary>
        ///     Thermocycling hot lid temperature underflow
        ///</summary>
        FRO_UNDERFLOW_THERMOCYCLING_HOTLID = 0xA0200605,
        ///<summary>
        ///     Thermocycling Z underflow
        ///</summary>
        FRO_UNDERFLOW_THERMOCYCLING_Z = 0xA0200606,
        ///<summary>
        ///     Thermocycler did not acknowledge
        ///</summary>
        FRO_NO_ACK_THERMOCYCLER = 0xA0200607,
        ///<summary>
        ///     Thermocycler acknowledged KO
        ///</summary>
        FRO_KO_ACK_THERMOCYCLER = 0xA0200608,
        // FSU: Supervision
        ///<summary>
        ///     Supervised operation timed out
        ///</summary>
        FSU_KO_TIMEOUT = 0xA0200701,
        #endregion Error manager strategy families
        #endregion General error codes
    }

    #region Error codes in axis state machine

    /// <summary>
    ///     Indexes of error codes raised in axis state machine
    /// </summary>
    public enum ErrorCodesAxisIndex : uint
    {
        /// <summary>
        ///     Home search indicator
        /// </summary>
        HomeSearch = 1,

        /// <summary>
        /// Static positioning indicator
        /// </summary>
        StaticPositioning = 2,

        /// <summary>
        /// Unknown position indicator
        /// </summary>
        UnknownPosition = 3,

        /// <summary>
        /// Robot driver error indicator, ot to be confused with serial board driver error indicator.
        /// </summary>
        RobotDriverError = 4
    }
    #endregion

    #region Error board driver codes
    /// <summary>
    ///     Serial board driver error codes
    /// </summary>
    public enum ErrorCodesBoardDriverIndex : uint
    {
        /// <summary>
        ///     No error
        /// </summary>
        NoError = 0,

        /// <summary>
        ///     Opening serial port failure
        /// </summary>
        OpenFail = 1,

        /// <summary>
        ///     Closing serial port failure
        /// </summary>
        CloseFail = 2,

        /// <summary>
        ///     Board report a command error
        /// </summary>
        FirmwareBoardReportsErrorCommand = 3,

        /// <summary>
        ///     Reception of a wrong answer
        /// </summary>
        WrongFirstAnswerByte = 4,

        /// <summary>
        ///     Board report wrong Function Code
        /// </summary>
        FirmwareBoardReportsWrongFunctionCode = 5,

        /// <summary>
        ///     Reception of a function code which is different from the one of the command
        /// </summary>
        WrongFunctionCodeAnswer = 6,

        /// <summary>
        ///     Error in received answer CRC
        /// </summary>
        WrongCrcAnswer = 7,

        /// <summary>
        ///     Timeout waiting end of answer
        /// </summary>
        TimeoutWaitAnswerEnd = 8,

        /// <summary>
        ///     Timeout waiting answer
        /// </summary>
        TimeoutWaitAnswer = 9,

        /// <summary>
        ///     Serial port is closed
        /// </summary>
        PortClosed = 10,

        /// <summary>
        ///     No enough data length in answer
        /// </summary>
        AnswerInsufficientDataLength = 11,

        /// <summary>
        ///     Firmware downloading failed
        /// </summary>
        FirmwareDownloadingError = 12,

        /// <summary>
        ///     Board was reset
        /// </summary>
        BoardReset = 13,

        /// <summary>
        ///     Software failure in serial board driver
        /// </summary>
        SoftwareError = 128
    }

    #endregion
}
