namespace CommonException.Data
{
    /// <summary>
    /// Collection of some error messages used in laboratory instruments
    /// </summary>
    public static class ErrorMessages
    {
#region Xms Flow error messages

#region BasicException

#region Instrument errors

        /// <summary>
        /// Chip plate unload impossible
        /// </summary>
        public const string MOVE_CHIP_CAN_NOT_SAVE_RETURN_LOCATION = "Error in move chip command. Can not save the working area return location";

        /// <summary>
        /// Eject Chip plate impossible
        /// </summary>
        public const string MOVE_CHIP_TO_SCAN_CAN_NOT_SAVE_RETURN_LOCATION = "Error in move chip to scan command. Can not save the working area return location";


#endregion

#region Robot

        /// <summary>
        /// Method MoveToRobotSafePosition failed because pinch is not opened
        /// </summary>
        public const string PINCH_NOT_OPENED = "Opening pinch error";

        /// <summary>
        /// Method releaseChip failed because pinch is not closed
        /// </summary>
        public const string PINCH_NOT_CLOSED = "Closing pinch error";

#endregion

#region XmsSoftware errors

        /// <summary>
        /// Invalid status after sending ICommand
        /// </summary>
        public const string FORBIDDEN_STATUS = "Forbidden status";

        /// <summary>
        /// Missing parameters
        /// </summary>
        public const string MISSING_REQUIRED_STATUS = "Missing required status";

        /// <summary>
        /// Not authorized user
        /// </summary>
        public const string NOT_AUTHORIZED_STATUS = "Not authorized status";

#endregion

#region Pressure Error Codes

        /// <summary>
        /// Failed to initialize the instrument pressure
        /// </summary>
        public const string PRESSURE_INIT_TIMEOUT = "Pressure initialization. The minimum operating pressure is not reached";

#endregion

#region Base Hardware errors

        /// <summary>
        /// HomeSearch errors from board
        /// </summary>
        public const string HOME_POSITION = "Error occured when searching for home position";

        /// <summary>
        /// StaticPositioning errors from board
        /// </summary>
        public const string STATIC_ERROR = "Static error detected";

        /// <summary>
        /// UnknownPosition error from board
        /// </summary>
        public const string UNKNOWN_AXIS_POSITION = "Unknown axis current position";

#endregion

#region Stop All errors
        /// <summary>
        /// Stop All is requested by user
        /// </summary>
        public const string STOP_ALL_REQUESTED = "The Stop All is requested";
#endregion

#region Robot errors for init

        ///<summary>
        /// Init failed due to a chip in pinch
        ///</summary>
        public const string INIT_ROBOT_WITH_CHIP_IN_PINCH_WA_NOT_READY = "Error init robot module when a chip is in pinch.The basket loading module is not at working area position";

#endregion

#region Loader errors

        /// <summary>
        /// Lift loader API issue
        /// </summary>
        public const string SOFTERROR_LIFTLOADER = "Impossible to move lift on specific location";

        /// <summary>
        /// Impossible to unload the lift because NCT is already inside
        /// </summary>
        public const string NCT_ALREADY_PRESENT = "Chip plate unload impossible";

#endregion

#region XMS Software error codes

        /// <summary>
        /// Unknown error
        /// </summary>
        public const string UNKNOWN_ERROR = "Unknown error";

        /// <summary>
        /// Job ID empty
        /// </summary>
        public const string NULL_JOBID = "Job ID is null";
#endregion

#endregion

#region OperationException

        /// <summary>
        /// Minimal pressure in the tanks is not reached
        /// </summary>
        public const string PRESSURE_THRESHOLD_REACHED = "Pressure level too low in the tank";

        /// <summary>
        /// Timeout reached while controlling a pump
        /// </summary>
        public const string PUMP_OPERATION_TIMEOUT = "Pump operation time too long";

#endregion

#region DBException
        /// <summary>
        /// The Instrument is not enabled
        /// </summary>
        public const string INSTRUMENT_NOT_READY = "The instrument is not in ready to use";

        /// <summary>
        /// The intialization has been stopped because the prerequisites are not met.
        /// </summary>
        public const string LOADING_INITIALIZATION_PREREQUISITES_NOT_MET = "Loading module initialization impossible";

        /// <summary>
        /// Chip not found in the database
        /// </summary>
        public const string CHIP_NOT_FOUND = "Chip {0} not found in the database";
        /// <summary>
        /// Chip status for association is neither NoJobDefined, Completed, nor Failed
        /// </summary>
        public const string FORBIDDEN_CHIP_STATUS_FOR_ASSOCIAITON = "Job association is only allowed for NoJobDefined, Completed, or Failed chip status";
        /// <summary>
        /// Job started, completed, or failed
        /// </summary>
        public const string JOB_ASSOCIATION_NOT_ALLOWED_BAD_JOB_STATE = "Chip association is not allowed on a job already started completed or failed";

        /// <summary>
        /// Not allowed to Associate a chip which is not in the lift loader
        /// </summary>
        public const string JOB_ASSOCIATION_NOT_ALLOWED_NCT_NOT_IN_LIFT = "Chip association is not allowed while Chip plate is not inside the lift";
        /// <summary>
        /// NCT Still in progress
        /// </summary>
        public const string JOB_ASSOCIATION_NOT_ALLOWED_NCT_STILL_IN_PROGRESS = "Chip association is not allowed while Chip plate still in progress: {0}";

        /// <summary>
        /// Not allowed to Associate a chip which is still waiting to be ejected
        /// </summary>
        public const string ASSOCIATION_FORBIDDEN_CHIP_NOT_IN_THE_LIFT = "Chip association is not allowed while chip is not in the lift";

        /// <summary>
        /// Not allowed to eject a chip outside of the lift
        /// </summary>
        public const string EJECT_NCT_OUTSIDE_LIFT = "Forbidden to request eject Chip plate outside the lift";
        /// <summary>
        /// Not allowed to eject a chip in progress
        /// </summary>
        public const string EJECT_NCT_NOT_ALLOWED_REQUEST_STATUS = "Forbidden to eject Chip plate in process";
#endregion

#region Serial Driver

        /// <summary> Error opening serial port </summary>
        public const string SERIAL_BOARD_OPEN_FAIL = "Error opening serial port";

        /// <summary> Error closing serial port </summary>
        public const string SERIAL_BOARD_CLOSE_FAIL = "Error closing serial port";

        /// <summary> Software has sent a command to the board and has received as answer an error code</summary>
        public const string SERIAL_BOARD_FIRMWARE_REPORTS_ERROR_COMMAND = "The board signals an error in the message received";

        /// <summary> The answer received does not match the specification </summary>
        public const string SERIAL_BOARD_WRONG_FIRST_ANSWER_BYTE = "The answer message do not begin with character #";

        /// <summary> Firmware has sent an error message with status 3</summary>
        public const string SERIAL_BOARD_FIRMWARE_REPORT_WRONG_FUNCTION_CODE = "The board reports that the function code is unmanaged";

        /// <summary> wrong function code in answer </summary>
        public const string SERIAL_BOARD_WRONG_FUNCTION_CODE_ANSWER = "The function code received is not the expected one";

        /// <summary> wrong CRC in answer </summary>
        public const string SERIAL_BOARD_WRONG_CRC_ANSWER = "Wrong CRC";

        /// <summary> No end character in answer </summary>
        public const string SERIAL_BOARD_TIMEOUT_WAIT_ANSWER_END = "Time out waiting the end of answer. Message is incomplete";

        /// <summary> Timeout after sending command to board </summary>
        public const string SERIAL_BOARD_TIMEOUT_WAIT_ANSWER = "Time out. No answer";

        /// <summary> Closed serial port </summary>
        public const string SERIAL_BOARD_PORT_CLOSED = "Serial port closed";

        /// <summary> insufficient data length in answer </summary>
        public const string SERIAL_BOARD_ANSWER_INSUFFICIENT_DATA_LENGTH = "Insufficient data length in answer";

        /// <summary> Software Error in Serial driver </summary>
        public const string SERIAL_BOARD_SOFTWARE_ERROR = "Software error";

        /// <summary> Board was reset</summary>
        public const string SERIAL_BOARD_RESET = "Board was reset";

#endregion

        /// <summary>
        /// Ckip barcode empty
        /// </summary>
        public const string NO_BARCODES_ON_NCT = "Chip plate load impossible: no barcodes are present";

        /// <summary>
        /// Barcode already exists
        /// </summary>
        public const string ONE_CHIP_ALREADY_PRESENT = "The barcode {0} is already in the instrument or on the same Chip plate";

        /// <summary>
        /// Several barcodes already exists
        /// </summary>
        public const string MULTIPLE_CHIP_ALREADY_PRESENT = "The barcodes {0}are already in the instrument or on the same Chip plate";

        /// <summary>
        /// The chip inserted only differs from last inserted chip
        /// </summary>
        public const string BAD_NCT_INSERTED =  "Bad Chip plate inserted";

        /// <summary>
        /// Not allowed to Associate a chip which is still waiting to be ejected
        /// </summary>
        public const string JOB_ASSOCIATION_NOT_ALLOWED_NCT_WAITING_EJECTION = "Chip association is not allowed on a Chip plate waiting to be ejected";

        /// <summary>
        /// Lid is not closed 
        /// </summary>
        public const string THERMOCYCLER_LID_IS_DETECTED_NOT_CLOSED =   "The thermocycler {0} lid is detected not closed";

        /// <summary>
        /// Prerequisite problem
        /// </summary>
        public const string PREREQUISTES_AT_THE_END_OF_INITIALIZATION = "Prerequisites at the end of initialization are not met - {0}";

        /// <summary>
        /// Lid lock control failed
        /// </summary>
        public const string LID_LOCK_FAILURE = "Failure of the lid lock control";

        /// <summary>
        /// Lid unlock control failed
        /// </summary>
        public const string LID_UNLOCK_FAILURE = "Failure of the lid unlock control";

        /// <summary>
        /// Impossible flat field calculation due to abnormalsvalues
        /// </summary>
        public const string ABNORMALSVALUES_FLATFIELD = "Min and max values found during the flatfield generation are abnormal";

        /// <summary>
        /// Error while trying to create thumbnail
        /// </summary>
        public const string INCORRECT_ROI = "The ROI and the image are not compatible";

        /// <summary>
        /// 2 Chip plates inserted at same time in XMS100 only
        /// </summary>
        public const string TWO_NCT_INSERTED_AT_SAME_TIME = "2 Chip plates inserted at the same time";

        /// <summary>
        ///  Parameters not correct with the instrument
        /// </summary>
        public const string SERIAL_NUMBER_INCORRECT = "Parameters do not match the Instrument";

        /// <summary>
        ///   Instrument serial number is null
        /// </summary>
        public const string SERIAL_NUMBER_INVALID = "Invalid Instrument Serial Number";

        /// <summary>
        /// Valves were not calibrated during XmsInit process
        /// </summary>
        public const string PRESSURE_CALIBRATION_MISMATCH = "Pressure valves not calibrated";

        /// <summary>
        /// Communication error with Power Meter
        /// </summary>
        public const string POWER_METER_ERROR = "Power Meter error: {0}";

        /// <summary>
        /// TimeOut Flash Termination
        /// </summary>
        public const string TIMEOUT_FLASH_TERMINATION = "TimeOut Flash Termination";

        /// <summary>
        /// Camera door seems to be open
        /// </summary>
        public const string DOOR_OPENED = "Door opened";

        /// <summary>
        /// Calibration files are missing
        /// </summary>
        public const string CALIBRATION_FILES_MISSING = "Calibration files missing";
        /// <summary>
        /// A not completely excluded chip was in pinch at the time of the initialization
        /// </summary>
        public const string CHIP_IN_PINCH_IN_SETTINGS = "A chip is in pinch.Please release it before launching the sequence";

        /// <summary>
        /// Image not received in the time out indicated
        /// </summary>
        public const string NO_IMAGE_RECEIVED = "Image capture impossible";

        /// <summary>
        /// Camera sent back an error
        /// </summary>
        public const string CAPTURE_FAILURE = "Camera failure";

        /// <summary>
        /// Internal temperature risny of alteration
        /// </summary>
        public const string INTERNAL_TEMPERATURE_WARNING = "Internal temperature warning";

        /// <summary>
        /// Internal temperature to high
        /// </summary>
        public const string INTERNAL_TEMPERATURE_EXCESSIVE = "Excessive internal temperature";

        /// <summary>
        /// Current or temperature of one LED was out of range
        /// </summary>
        public const string ABNORMAL_CURRENT_LED = "Illumination failure";

        /// <summary>
        /// No XML program defined for one of the chips inserted
        /// </summary>
        public const string NO_XML_PROGRAM_DEFINED = "No XML program defined for the chip";

        /// <summary>
        /// Not all the chips of the Chip plate have the same xml partition program defined
        /// </summary>
        public const string XML_PARTITION_PROGRAM_DIFFERS_ON_NCT = "XML partition program is not the same on all the chips on Chip plate: {0}";

        /// <summary>
        /// Not all the chips of the Chip plate have the same xml release program defined
        /// </summary>
        public const string XML_RELEASE_PROGRAM_DIFFERS_ON_NCT = "XML release program is not the same on all the chips on Chip plate: {0}";

        /// <summary>
        ///    Not allowed to Associate a job in progress or completed
        /// </summary>
        public const string JOB_ALREADY_IN_PROCESS_COMPLETED_FAIL = "Forbidden to start a job already in process completed or failed";

        /// <summary>
        ///     One of the inserted chips
        /// </summary>
        public const string CAMERA_COM_ERROR = "Communication error with camera";

        /// <summary>
        ///     Error trying to insert a Chip plate while it was being ejected
        /// </summary>
        public const string NCT_INSERTION_REQUEST_DURING_UNLOADING = "Impossible to request a Chip plate insertion when a Chip plate is being unloaded";

        /// <summary>
        ///     Error trying to eject a Chip plate while the test is insertion is ongoing
        /// </summary>
        public const string NCT_UNLOADING_REQUEST_DURING_INSERTION_REQUEST = "Impossible to request a Chip plate unloading when a Chip plate insertion is being requested";
        
        /// <summary>
        ///     Error trying to insert a Chip plate while the loader is full
        /// </summary>
        public const string NCT_INSERTION_REQUEST_WHEN_LOADER_FULL = "Impossible to request a Chip plate insertion when the loader is full";

        /// <summary>
        ///     Error trying to insert a Chip plate while the insert area is not empty
        /// </summary>
        public const string NCT_INSERTION_REQUEST_WHEN_INSERT_AREA_NOT_EMPTY = "Impossible to request a Chip plate insertion when the insert area is not empty";

        /// <summary>
        ///     Error trying to insert a Chip plate while the loading feature is in fault
        /// </summary>
        public const string NCT_INSERTION_REQUEST_WHEN_LOADING_FEATURE_IN_FAULT = "Impossible to request a Chip plate insertion without acknowledging the {0} feature";
        /// <summary>
        ///     An LED is too hot
        /// </summary>
        public const string ABNORMAL_LED_TEMPERATURE =  "Optical module failure";

        /// <summary>
        /// Impossible to load a certain parameter
        /// </summary>
        public const string PARAMETERS_NOTADJUSTED = "Instrument adjustment incomplete";

        /// <summary>
        /// Impossible to load a certain parameter
        /// </summary>
        public const string ERROR_LOADING_PARAMETER = "Impossible to load a parameter";

        /// <summary>
        /// Parameters were corrupted
        /// </summary>
        public const string CORRUPTED_PARAMETERS = "Instrument parameters are corrupted";

        /// <summary>
        /// Communication failed
        /// </summary>
        public const string CAMERA_NOT_CONNECTED = "Camera not connected";

        /// <summary>
        /// Read barcode is  different from the last chip
        /// </summary>
        public const string CHIP_BARCODE_MISMATCH = "Software failure, invalidate all the results of the current unloaded chip and all the chips inside the instrument";

        /// <summary>
        /// NCT was removed during loading request
        /// </summary>
        public const string NCT_REMOVED_DURING_LOADING_REQUEST = "Chip plate removed before loading";

        /// <summary>
        /// Power failure detected
        /// </summary>
        public const string THERMOCYCLER_POWER_FAILURE = "Power failure on thermocycler {0}";

        /// <summary>
        /// NCT was replaced during loading request
        /// </summary>
        public const string NCT_REPLACED_DURING_LOADING =  "Chip plate replaced before loading";

        /// <summary>
        /// Job not found in the database
        /// </summary>
        public const string JOB_NOT_FOUND = "Job {0} not found in the database";

        /// <summary>
        /// Nct not found in the database
        /// </summary>
        public const string NCT_NOT_FOUND = "Chip plate {0} not found in the database";

        /// <summary>
        /// Tile Image File not found
        /// </summary>
        public const string TILE_IMAGE_NOT_FOUND = "Tile Image File {0} not found";

        /// <summary>
        /// Channel ID not correct or not found
        /// </summary>
        public const string WRONG_CHANNEL_ID = "Channel {0} not correct or not found";

        /// <summary>
        /// When trying to change a job's priority, if the job is already in progress or no longer pending
        /// </summary>
        public const string CANNOT_CHANGE_JOB_PRIORITY = "The priority of the job {0} cannot be changed because it is already in progress and no longer pending";

        /// <summary>
        /// Log file used for the thermocycling data not found
        /// </summary>
        public const string THERMO_LOG_FILE_NOT_FOUND = "Thermocycling log file {0} not found";

        /// <summary>
        /// Low level failure of the loader update the status of all chips until we have a way to detect which chip
        /// has been correctly loaded
        /// </summary>
        public const string LOADING_FAILURE = "Failure of the Loading module, REMOVE MANUALLY the chips in the thermocyclers";

        /// <summary>
        /// Impossible to load a certain parameter
        /// </summary>
        public const string OUTDATED_PARAMETERS = "Parameters are outdated";

        /// <summary>
        /// Camera parameters are out of range
        /// </summary>
        public const string CAMERA_PARAMETERS_OUTOFRANGE = "{0} is out of range [{1} - {2}].";

        /// <summary>
        /// Impossible to apply gain or illumination settings
        /// </summary>
        public const string CAMERA_INTERNAL_SETTINGS_FAILURE = "Camera internal settings failure";

        /// <summary>
        /// License file is missing or corrupted
        /// </summary>
        public const string LICENSE_MISSING_OR_CORRUPTED = "License file is missing or corrupted";

        /// <summary>
        /// There's a mismatch regarding the serial number of the instrument
        /// </summary>
        public const string LICENSE_SERIAL_NUMBER = "There's a mismatch regarding the serial number of the instrument";

        /// <summary>
        /// License has expired
        /// </summary>
        public const string LICENSE_EXPIRATION = "License has expired";
        #endregion Xms Flow error messages
    }
}
