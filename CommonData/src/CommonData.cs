using CommonData.EnumTypes;
using System;
using System.Reflection;
using CommonData.Data;
using CommonDataEnumTypes;
using CommonData.Interfaces;
using System.Collections.Generic;

namespace CommonData
{
    public static class Constants
    {
        /// <summary>
        /// These are folder and file names rather than paths, to be combined into paths elsewhere.
        /// </summary>
        public const string PARAMETERS = "Parameters";
        public const string SIMULATION = "Simulation";
        public const string FIRMWARE = "Firmware";
        public const string DATA_SERVICE_SOFTWARE = "ServiceSoftware";
        public const string DATA_LOG_EXPLORER = "LogExplorer";
        public const string DAT = "Dat";
        public const string XML = "XML";
        public const string LOGS = "logs";
        public const string DEBUG = "Debug";
        public const string SWAGGER = "Swagger";
        public const string CURVES = "Curves";
        public const string SUPERVISION = "Supervision";
        public const string ROBOTIC = "Robotic";
        public const string SETUP = "Setup";
        /// <summary>
        /// SOFTWARE is in upper case, unlike the other folder names.
        /// </summary>
        public const string SOFTWARE = "SOFTWARE";
        public const string QX700_CONTROLLER = "QX700InstrumentController";
        public const string QX700_ANALYSIS_PREMIUM = "QX700AnalysisPremium";
        public const string QX700_SYSTEM_CONTROL_PREMIUM = "QX700SystemControlPremium";
        public const string QX700_SYSTEM_CONTROL_SERVER_PREMIUM = "QX700SystemControlServerPremium";
        /// <summary>
        /// The three controller names differ only in separators, so pick the one that matches the
        /// context (file, process or registry entry).
        /// </summary>
        public const string QX700_CONTROLLER_NAME = "QX700_InstrumentController";
        public const string QX700_CONTROLLER_REGISTRY = "QX700 Instrument Controller";
        public const string QX700_SYSTEM_CONTROL_SERVER = "QX700SystemControlServer";
        public const string QX700_SYSTEM_CONTROL = "QX700SystemControl";
        /// <summary>
        /// The folder constant and the name constant currently hold the same text but are separate,
        /// so one can change without the other.
        /// </summary>
        public const string PRIVINOR_FOLDER = "PriviNor";
        public const string PRIVINOR = "PriviNor";

        /// <summary>
        /// Root name
        /// </summary>
        public const string ROOT_NAME = "Dev";

        /// <summary>
        /// Default port for iscore cmd communication
        /// </summary>
        public const int DEFAULT_COMMUNICATION_PORT = 30052;

        /// <summary>
        /// Default port for iscore broadcast communication
        /// </summary>
        public const int DEFAULT_BROADCAST_PORT = 30053;

        /// <summary>
        /// Default port for iscore grpc communication
        /// </summary>
        public const int DEFAULT_COMMUNICATION_PORT_BASIC_GRPC = 30051;

        /// <summary>
        /// Default heatingPlateNumber per thermocycler
        /// </summary>
        public const int HP_NUMBERS_PER_THERMOCYCLER = 3;

        /// <summary>
        /// Default pidNumber per thermocycler
        /// </summary>
        public const int PID_NUMBERS_PER_THERMOCYCLER = 6;

        /// <summary>
        /// These names build the image folder tree. The sub-folder constants match
        /// ImageCapturedType members, except Ratio, which has no folder constant, and
        /// DARKENED_IMAGES, whose text is spelled differently from the enum's Darkned.
        /// </summary>
        public const string PROJECT_FOLDER = "QX700";

        public const string IMAGES = "Images";

        public const string SCAN_IMAGES = "Scan";

        public const string FOCUS_IMAGES = "Focus";

        public const string FLATFIELD_IMAGES = "FlatField";

        public const string STANDARD_IMAGES = "Standard";

        public const string DARKENED_IMAGES = "Darkened";

        public const string THERMOCYCLING_LOGS = "ThermocyclingLogs";

        public const string LICENSE_FOLDER = "License";

        public const string LICENSE_FILE = "License.qx700";

        /// <summary>
        /// This namespace URI identifies the image metadata written with the NodeNameMetadata keys.
        /// Changing it makes existing files' metadata unreadable under the new key.
        /// </summary>
        public const string METADATA_NAMESPACE = "http://ns.myname.com/qx700/1.0/";
        /// <summary>
        /// Adjustment is a folder name, used like the other name constants above.
        /// </summary>
        public const string ADJUSTMENT = "Adjustment";

        /// <summary>
        /// Maximum acceleration for robot axis 
        /// </summary>
        public const ushort MAX_ACC_ROBOT_REGISTER_VALUE = 4094;

        /// <summary>
        /// Maximum deceleration for robot axis 
        /// </summary>
        public const ushort MAX_DEC_ROBOT_REGISTER_VALUE = 4095;

        /// <summary>
        /// Maximum maximumSpeed for robot axis 
        /// </summary>
        public const ushort MAX_MAXSPEED_ROBOT_REGISTER_VALUE = 1023;

        /// <summary>
        /// Reset acceleration for robot axis 
        /// </summary>
        public const ushort RESET_ACC_ROBOT_REGISTER_VALUE = 138;

        /// <summary>
        /// Reset deceleration for robot axis 
        /// </summary>
        public const ushort RESET_DEC_ROBOT_REGISTER_VALUE = 138;

        /// <summary>
        /// Reset maximumSpeed for robot axis 
        /// </summary>
        public const ushort RESET_MAXSPEED_ROBOT_REGISTER_VALUE = 65;

        /// <summary>
        /// Folder containing all failed images
        /// </summary>
        public const string FAILED_IMAGES = "Failed";

        /// <summary>
        ///  Number of barcode reader for the QX700 (1: Chip Plate barcode reader 2: cartridge barcode reader 3: working area barcode reader)
        /// </summary>
        public const int NB_CHIP_BAR_CODE_READER = 3;

        /// <summary>
        /// width of the image (pixels)
        /// </summary>
        public const int WIDTH_IMAGE_CAMERA = 1200;

        /// <summary>
        /// height of the image (pixels)
        /// </summary>
        public const int HEIGHT_IMAGE_CAMERA = 1920;

        /// <summary>
        /// Size of the header when Tiff In Tiff
        /// </summary>
        public const int HEADER_TIFF_SIZE = 15634;

        /// <summary>
        /// Maximum slot of the loader
        /// </summary>
        public const LoaderLocation LOADER_LOCATION_SLOT_MAX = LoaderLocation.Slot8;

        /// <summary>
        /// Maximum slot of the lift
        /// </summary>
        public const LiftLocation LIFT_LOCATION_SLOT_MAX = LiftLocation.Slot8; 

        /// <summary>
        /// Maximum temperature slope in °C / sec
        /// We limit the maximum temperature slope for platee heaters to 3 °C / sec
        /// Represent 0.15°C for regulation loop in a 50 ms task
        /// </summary>
        public const float MAX_HW_TEMPERATURE_SLOPE = 3;
    }
}

namespace CommonData.Data
{
    public enum TypeMetadata
    {
        /// <summary>
        /// CAMERA_INFO is 0 and the rest follow in order up to INSTRUMENT_INFO at 3.
        /// </summary>
        CAMERA_INFO = 0,
        LED_INFO,
        ROBOTIC_INFO,
        INSTRUMENT_INFO
    }

    /// <summary>
    /// Interface represent the raw image
    /// </summary>
    public interface IRawImage
    {
        /// <summary>
        /// Exposure, Gain, Current and Voltage are plain integers with no unit fixed here.
        /// </summary>
        int Exposure { get; set; }
        int Gain { get; set; }
        FlashLedsID LedID { get; set; }
        int Current { get; set; }
        int Voltage { get; set; }

        /// <summary>
        /// These two methods read values back out of stored metadata, rather than from the
        /// properties above.
        /// </summary>
        string GetMetadataInstrumentSerialNumber();
        string GetMetadataChannel();
    }

    /// <summary>
    /// These are the XML node names for image metadata under METADATA_NAMESPACE. Renaming one stops
    /// older images from being read by that key.
    /// </summary>
    public static class NodeNameMetadata
    {
        public const string CHANNEL_ID = "ChannelID";
        public const string CHANNEL_VOLTAGE = "ChannelVoltage";
        public const string CHANNEL_CURRENT = "ChannelCurrent";
        public const string LEDAXIS_POSITION = "LedAxisPosition";
        public const string ROBOT_POSITION = "RoboticPosition";
        public const string SOFTWARE_VERSION = "SoftwareVersion";
        public const string INSTRUMENT_SERIALNUMBER = "InstrumentSerialNumber";
        public const string CAMERA_INFOS = "CameraInformation";
        /// <summary>
        /// The key for the illumination value is the text "ExposureTime", so the constant name and
        /// the stored key differ.
        /// </summary>
        public const string ILLUMINATION = "ExposureTime";
        public const string GAIN = "Gain";
        public const string DATETIME_IMAGE = "Timestamp";
        public const string PIXELRATIO = "PixelRatio";
        public const string CAPTURE_DURATION = "CaptureDuration";
        public const string JOB_ID = "JobID";
        public const string CHIP_ID = "ChipID";
        public const string CHAMBER_ID = "ChamberID";
        public const string TILE_ID = "TileID";
        public const string FLATFIELD_IMAGES = "FlatFieldNumberImages";
        public const string RADIUSFILTER = "RadiusGaussianFilter";
        public const string FLUOFOIL = "FluoFoil";
        public const string SATURATEDPIXELSRATIO = "SaturatedPixelRatio";
        public const string CVHOMOGENEITY = "CVHomogeneity";
        /// <summary>
        /// The stored key contains a hyphen, which is allowed in an XML element name as long as it
        /// is not the first character.
        /// </summary>
        public const string FOCUS = "Z-Focus";
        public const string IMAGECAPTURENUMBER = "ImageCaptureNumber";
        public const string ROI = "ROI";
        public const string ZRANGE = "ZRange";
    }

}

namespace CommonData.EnumTypes
{
    /// <summary>
    /// Enumeration of the camera infos
    /// </summary>
    public enum CameraInfosID
    {
        /// <summary>
        /// Driver is 0 and the rest follow in declaration order.
        /// </summary>
        Driver = 0,
        Firmware,
        FPGA,
        USBCam,
        USBDisplay
    };

    /// <summary>
    /// Type of an image captured 
    /// </summary>
    public enum ImageCapturedType
    {
        /// <summary>
        /// Darkned image 
        /// </summary>
        Darkned,

        /// <summary>
        /// Standard image
        /// </summary>
        Standard,

        /// <summary>
        /// Failed image
        /// </summary>
        Failed,

        /// <summary>
        /// Focus image
        /// </summary>
        Focus,

        /// <summary>
        /// Flatfield image
        /// </summary>
        FlatField,

        /// <summary>
        /// Scan image
        /// </summary>
        Scan,

        /// <summary>
        /// Ratio image
        /// </summary>
        Ratio
    }

    /// <summary>
    /// The order of members does not follow the case numbers, so the implicit values (0 to 17) are
    /// not the case numbers. For example, case4_NctInserted is 4 only by coincidence of position,
    /// and Case9_BadNctInserted is 15.
    /// </summary>
    public enum InsertAreaCase
    {
        /// <summary>
        /// Case 5: The insert area is empty with the flap insert area closed
        /// </summary>
        case5_InsertionAreaEmpty,

        /// <summary>
        /// Case 5P: The insert area is empty with the flap insert area opened
        /// </summary>
        case5P_InsertionAreaEmpty,

        /// <summary>
        /// Case 5B: Ejection
        /// </summary>
        case5B_Ejection,

        /// <summary>
        /// Case 5C: Wait for fork back
        /// </summary>
        case5C_WaitForkBack,

        /// <summary>
        /// Case 4: NCT has been inserted and loader is ready to move
        /// </summary>
        case4_NctInserted,

        /// <summary>
        /// Case 4B: NCT has been inserted and loading in lift is in progress
        /// </summary>
        case4B_LoadingInLiftInProgress,

        /// <summary>
        /// Case 4C: NCT has been inserted and loaded in the lift
        /// </summary>
        case4C_NctLoadedInTheLift,

        /// <summary>
        /// Case 4E: NCT has been inserted and retrieve action with flap insert area in progress
        /// </summary>
        case4E_ReturnToRetrieveWithFlapInsideInProgress,

        /// <summary>
        /// Case 4F: NCT has been inserted and waiting for fork back
        /// </summary>
        Case4F_WaitForkBack,

        /// <summary>
        /// Case 4G: NCT has been removed from insert area
        /// </summary>
        Case4G_NctRemoved,

        /// <summary>
        /// Case 2: There is a valid barcode and the NCT is still in the retrieve position but flap is open (fork has released the flap)
        /// </summary>
        Case2_NctInRetrievePositionWithFlapInside,

        /// <summary>
        /// Case 2B: NCT in the clamp, flap open but movement are not finished
        /// </summary>
        Case2B_NctInRetrievePositionWithFlapInside,

        /// <summary>
        /// Case 8: NCT in the clamp and flap open
        /// </summary>
        Case8_NctInRetrievePositionWithFlapOutside,

        /// <summary>
        /// Case 8B: NCT in the clamp and flap open but movement are not finished
        /// </summary>
        Case8B_NctInRetrievePositionWithFlapOutside,

        /// <summary>
        /// Case 6: NCT in the clamp and flap in the insertion area
        /// </summary>
        Case6_NctInInsertionAreaWithFlapOutside,

        /// <summary>
        /// Case 9: Bad NCT inserted
        /// </summary>
        Case9_BadNctInserted,

        /// <summary>
        /// Case 10: Two NCT inserted
        /// </summary>
        Case10_TwoNctInserted,

        /// <summary>
        /// Unknow case
        /// </summary>
        Unknow
    }

    public enum LoadingTwoNctInsertProcessSteps
    {
        /// <summary>
        /// noProblem is 0, so the default value means no two-NCT problem.
        /// </summary>
        noProblem,
        WaitAcknowledgement,
        NctComeBackToLift
    }

    /// <summary>
    /// Enumeration of the possible status of the insertion of the NCT
    /// </summary>
    public enum NctInsertionStatus
    {
        /// <summary>
        /// Nothing has been insert and all sensors are at false
        /// </summary>
        Undefined,

        /// <summary>
        /// Valid Barcode found
        /// </summary>
        NewNCT,

        /// <summary>
        /// Missing barcode
        /// </summary>
        NoBarcode,

        /// <summary>
        /// Loader is full
        /// </summary>
        LoaderFull,

        /// <summary>
        /// Previous barcode found ==> NCT has been re-inserted
        /// </summary>
        NCT_re_inserted,
        /// <summary>
        /// insertion during initialization
        /// </summary>
        Initialization,
        /// <summary>
        /// User insert a new NCT before fork take previous NCT and reset NCT ID
        /// </summary>
        DoubleInsert,
        /// <summary>
        /// The insertion module host (IMF) was killed: the loading area is reported emptied
        /// </summary>
        ImfKilled,
    }

    /// <summary>
    /// Enum for all units
    /// </summary>
    public enum Unit
    {
        /// <summary>
        /// none unit
        /// </summary>
        None,

        /// <summary>
        /// unit of temperature
        /// </summary>
        Temperature,

        /// <summary>
        /// unit of time
        /// </summary>
        Time,

        /// <summary>
        /// unit of length
        /// </summary>
        Length,

        /// <summary>
        /// unit of velocity
        /// </summary>
        Velocity,

        /// <summary>
        /// unit of acceleration
        /// </summary>
        Acceleration,

        /// <summary>
        /// unit of angular acceleration
        /// </summary>
        AngularAcceleration,

        /// <summary>
        /// unit of angular velocity
        /// </summary>
        AngularVelocity,

        /// <summary>
        /// unit of flow rate
        /// </summary>
        FlowRate,

        /// <summary>
        /// unit of flow rate acceleration
        /// </summary>
        FlowRateAcceleration,

        /// <summary>
        /// unit of angle
        /// </summary>
        Angle,

        /// <summary>
        /// Unit of volume
        /// </summary>
        Volume,

        /// <summary>
        /// Unit of current
        /// </summary>
        Current,

        /// <summary>
        /// encoder step unit
        /// </summary>
        EncoderStep,

        /// <summary>
        /// encoder step per second unit
        /// </summary>
        EncoderStepVelocity,

        /// <summary>
        /// encoder step per second² unit
        /// </summary>
        EncoderStepAcceleration,

        /// <summary>
        /// slope rate unit
        /// </summary>
        SlopeRate,

        /// <summary>
        /// Millibar unit
        /// </summary>
        Millibar,

        /// <summary>
        /// Position unit
        /// </summary>
        Position,

        /// <summary>
        /// Step unit
        /// </summary>
        MicroStep,
        /// <summary>
        /// Position unit in Microstep
        /// </summary>
        PositionMicroStep,

        /// <summary>
        /// bool unit
        /// </summary>
        Bool,

        /// <summary>
        /// voltage unit
        /// </summary>
        Voltage,

        /// <summary>
        /// wavelength unit
        /// </summary>
        Nanometer,

        /// <summary>
        /// Milliwatt Unit
        /// </summary>
        MilliWatt,

        /// <summary>
        /// Color for monitoring task
        /// </summary>
        Color
    }

}

namespace CommonData.Interfaces
{
    /// <summary>
    /// Interface of MetaData Instrument
    /// </summary>
    public interface IMetaDataInstrument
    {
        /// <summary>
        /// Serial number of instrument
        /// </summary>
        string SerialNumber { get; set; }

        /// <summary>
        /// Software version
        /// </summary>
        string SoftwareVersion { get; }

        /// <summary>
        /// Board firmware version
        /// </summary>
        string[] BoardFirmwareVersion { get; set; }

        /// <summary>
        /// Camera Firmware
        /// </summary>
        string CameraFirmware { get; set; }

        /// <summary>
        /// FPGA Camera Firmware
        /// </summary>
        string CameraFPGA { get; set; }

        /// <summary>
        /// Camera API USB CAM
        /// </summary>
        string CameraAPI_UsbCam { get; set; }

        /// <summary>
        /// Camera API USB Display
        /// </summary>
        string CameraAPI_UsbDisplay { get; set; }

        /// <summary>
        /// Camera driver
        /// </summary>
        string CameraDriver { get; set; }

        /// <summary>
        /// Camera serial number
        /// </summary>
        string CameraSerialNumber { get; set; }

        /// <summary>
        /// Pixel ratio um/pixel
        /// </summary>
        float PixelRatio { get; set; }
    }

    /// <summary>
    /// Interface of MetadataInfo
    /// </summary>
    public interface IMetadataInfo
    {
        /// <summary>
        /// Set infos of instrument in metadata
        /// </summary>
        void SetMetadataInstrument();

        /// <summary>
        /// Set camera infos in metadata
        /// </summary>
        /// <param name="exposure"></param>
        /// <param name="gain"></param>
        /// <param name="timeCreationImage"></param>
        /// <param name="captureDuration"></param>
        void SetMetadataCameraInfo(int exposure, int gain, DateTime timeCreationImage, int captureDuration);

        /// <summary>
        /// Set led infos in metadata
        /// </summary>
        /// <param name="ledId"></param>
        /// <param name="currentInLed"></param>
        /// <param name="voltageInLed"></param>
        /// <param name="ledAxisPosition"></param>
        void SetMetadataLedInfo(FlashLedsID ledId, int currentInLed, int voltageInLed, float ledAxisPosition);

        /// <summary>
        /// Set robotic infos in metadata
        /// </summary>
        /// <param name="positionX"></param>
        /// <param name="positionY"></param>
        /// <param name="positionZ"></param>
        void SetMetadataRoboticInfo(float positionX, float positionY, float positionZ);

        /// <summary>
        /// Set chip infos in metadata
        /// </summary>
        /// <param name="chipId"></param>
        /// <param name="chamberId"></param>
        /// <param name="tileId"></param>
        /// <param name="jobId"></param>
        void SetMetadataChipInfo(string chipId, string chamberId, string tileId, string jobId);

        /// <summary>
        /// Set flatfield infos on metadata
        /// </summary>
        /// <param name="numberimages"></param>
        /// <param name="radiusFilter"></param>
        /// <param name="fluofoil"></param>
        /// <param name="saturatedPixelsMinMax"></param>
        /// <param name="cvHomogeneity"></param>
        void SetMetadataFlatFieldParams(int numberimages, int radiusFilter, string fluofoil, float saturatedPixelsMinMax, float cvHomogeneity);

        /// <summary>
        /// Set focus infos on metadata
        /// </summary>
        /// <param name="ZFocus"></param>
        /// <param name="xROI"></param>
        /// <param name="yROI"></param>
        /// <param name="widthROI"></param>
        /// <param name="heightROI"></param>
        /// <param name="radiusFilter"></param>
        /// <param name="ZRange"></param>
        /// <param name="numberImages"></param>
        void SetMetadataFocusParams(float ZFocus, int xROI, int yROI, int widthROI, int heightROI, int radiusFilter, float ZRange, int numberImages);
    }

    /// <summary>
    /// Interface of Nomenclature
    /// </summary>
    public interface INomenclature
    {
        /// <summary>
        /// Nomenclature Id
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Nomenclature Code for Dev log
        /// </summary>
        string Code { get; }

        /// <summary>
        /// Request action for ManufacturingOrder
        /// </summary>
        RequestActionName RequestActionName { get; }

        /// <summary>
        /// Work action for ManufacturingOrder
        /// </summary>
        WorkActionName WorkActionName { get; }

        /// <summary>
        /// Step in the workflow
        /// </summary>
        int Step { get; }

        /// <summary>
        /// Priority : from 0 (not used) to 0xFFFF)
        /// </summary>
        int Priority { get; }

        /// <summary>
        /// List of RoboticModuleName booking
        /// </summary>
        List<IRoboticModuleNameBooking> RoboticModuleNameBookings { get; }

        /// <summary>
        /// List of features needed
        /// </summary>
        List<Features> FeaturesNeeded { get; }

        /// <summary>
        /// parent link of the nomenclature
        /// </summary>
        INomenclature Parent { get; }

        /// <summary>
        /// children link of the nomenclature
        /// </summary>
        List<INomenclature> Children { get; }
    }

    /// <summary>
    /// Interface of IOrderData
    /// </summary>
    public interface IOrderData
    {
        /// <summary>
        /// Data name
        /// </summary>
        OrderDataName Name { get; set; }

        /// <summary>
        /// Data value
        /// </summary>
        string Value { get; set; }
    }

    /// <summary>
    /// Interface of IRequestAction
    /// </summary>
    public interface IRequestAction
    {
        /// <summary>
        /// Get Request action name
        /// </summary>
        RequestActionName Name { get; }
    }

    /// <summary>
    /// Interface of RoboticModuleNameBooking
    /// </summary>
    public interface IRoboticModuleNameBooking
    {
        /// <summary>
        /// RoboticModuleName
        /// </summary>
        RoboticModuleName RoboticModuleName { get; }

        /// <summary>
        /// Inheritance from the parent to the child in ManufacturingOrder
        /// </summary>
        bool Inheritance { get; }
    }

    /// <summary>
    /// Interface of WorkingRequest
    /// </summary>
    public interface IWorkingRequest
    {
        /// <summary>
        /// Posted Date
        /// </summary>
        DateTime PostedDate { get; }

        /// <summary>
        /// Treated Date
        /// </summary>
        DateTime TreatedDate { get; }
  
        /// <summary>
        /// Manufacturing order
        /// </summary>
        IManufacturingOrder ManufacturingOrder { get; }

        /// <summary>
        /// Request action name
        /// </summary>
        RequestActionName RequestActionName { get; } 

        /// <summary>
        /// list of order data
        /// </summary>
        List<IOrderData> WorkingRequestDatas { get; }
    }

    /// <summary>
    /// Interface of the work action
    /// </summary>
    public interface IWorkAction
    {
        /// <summary>
        /// Execute ManufacturingOrder
        /// </summary>
        ManufacturingOrderEndingState ExecuteManufacturingOrder(IManufacturingOrder manufacturingOrder);

        /// <summary>
        /// End Execute ManufacturingOrder
        /// </summary>
        void EndExecuteManufacturingOrder(IManufacturingOrder manufacturingOrder);

        /// <summary>
        /// Check prerequisite for ExecuteManufacturingOrder
        /// </summary>
        /// <param name="manufacturing"></param>
        /// <returns></returns>
        bool Prerequisite(IManufacturingOrder manufacturing);

        /// <summary>
        /// Work action name
        /// </summary>
        WorkActionName Name { get; }

        /// <summary>
        /// Waiting duration if an action need to wait some time
        /// </summary>
        int WaitingDuration { get; set; }
    }

    /// <summary>
    /// Interface off ManufacturingOrder
    /// </summary>
    public interface IManufacturingOrder
    {
        /// <summary>
        /// Manufacturing Id
        /// </summary>
        long Id { get; set; }

        /// <summary>
        /// Nomenclature
        /// </summary>
        INomenclature Nomenclature { get; }

        /// <summary>
        /// The status of the manufacturing order
        /// </summary>
        ManufacturingOrderStatus Status { get; set; }

        /// <summary>
        /// Creation date
        /// </summary>
        DateTime CreationDate { get; }

        /// <summary>
        /// Start date
        /// </summary>
        DateTime? StartDate { get; set; }

        /// <summary>
        /// End date
        /// </summary>
        DateTime? EndDate { get; set; }

        /// <summary>
        /// Step
        /// </summary>
        int Step { get; }

        /// <summary>
        /// Priority in manufacturing orders list
        /// </summary>
        int Priority { get; }

        /// <summary>
        /// Reschedule a failed manufacturing order
        /// </summary>
        void Reschedule();

        /// <summary>
        /// List of manufacturing order data
        /// </summary>
        List<IOrderData> ManufacturingOrderDatas { get; }

        /// <summary>
        /// List of RoboticModuleName booking
        /// </summary>
        List<IRoboticModuleNameBooking> RoboticModuleNameBookings { get; }

        /// <summary>
        /// List of features needed
        /// </summary>
        List<Features> FeaturesNeeded { get; }

        /// <summary>
        /// parent link of the ManufacturingOrder
        /// </summary>
        IManufacturingOrder Parent { get; set; }

        /// <summary>
        /// children link of the ManufacturingOrder
        /// </summary>
        List<IManufacturingOrder> Children { get; }
    }
}

namespace CommonDataEnumTypes
{
    /// <summary>
    /// Enumeration of adjustable location used in robotic
    /// </summary>
    public enum AdjustableRoboticLocation
    {
        /// <summary>
        /// These values mirror RoboticLocation one for one, so an adjustable location can be cast
        /// to a RoboticLocation and back. Only a subset of the robot locations is listed here.
        /// </summary>
        TC1_1 = 0,
        TC1_2 = 1,
        TC1_3 = 2,
        TC2_1 = 3,
        TC2_2 = 4,
        TC2_3 = 5,
        WorkingTray_1 = 6,
        WorkingTray_2 = 7,
        WorkingTray_3 = 8,
        RubyTile_A1_1 = 9,
        /// <summary>
        /// The lid positions keep the numbers 57 to 60 that they have in RoboticLocation rather
        /// than following on from 9. Changing them would break the numeric match with
        /// RoboticLocation.
        /// </summary>
        TC1_LidClosed = 57,
        TC2_LidClosed = 58,
        TC1_LidOpen = 59,
        TC2_LidOpen = 60,

        /// <summary>
        /// These members are declared after the lid positions, but their explicit values (10, 13,
        /// 55) slot in between 9 and 57. Every value here matches the member of the same name in
        /// RoboticLocation, so a cast between the two enums maps the location by number.
        /// </summary>
        RubyTile_A1_2 = 10,
        RubyTile_A2_2 = 13,
        RubyTile_H2_2 = 55,
        /// <summary>
        /// With RubyTile_A1_1, the XY references of the Ruby tile grid (robot XY settings).
        /// </summary>
        RubyTile_A2_1 = 12,
        RubyTile_H1_1 = 51,
  
    }

    public enum BasketLocation
    {
        /// <summary>
        /// Z0 and Z1 in the names match the values 0 and 1.
        /// </summary>
        Z0_WorkingArea = 0,
        Z1_WaitingPosition = 1
    }

    /// <summary>
    /// Yes flag of a board answer byte (write frames send 1 for true).
    /// </summary>
    public enum BoardDataRet : byte
    {
        YES = 1
    }

    public enum BookingMode
    {
        ByItSelf = 0,
        ByParent = 1
    }

    public enum CallingMode
    {
        Blocking = 0,
        Nonblocking = 1
    }

    public enum ChipFlags
    {
        NotDone,
        OK,
        KO
    }

    public enum ChipState
    {
        /// <summary>
        /// The order roughly follows the chip's lifecycle, from no job through thermocycling and
        /// scanning to Completed, with Failed last.
        /// </summary>
        NoJobDefined,
        NotStarted,
        WaitForThermocycling,
        Partitioning,
        Amplifying,
        Releasing,
        Thermocycled,
        WaitForScanning,
        Scanning,
        Completed,
        Failed,
        Ejected,
    }

    public enum ChipType
    {
        Ruby,
        S4NiO
    }

    public enum DoorStatus
    {
        Locked = 0,
        Unlocked
    }

    /// <summary>
    /// Enumeration of the motherboard
    /// </summary>
    public enum ElectronicBoardID
    {
        /// <summary>
        /// Board for robot (y-axis acquisition)
        /// </summary>
        RobotBoard,

        /// <summary>
        /// Board pressure (axis loading + pressure sensor) + y-axis acquisition
        /// </summary>
        LoadingPressureBoard,

        /// <summary>
        /// Board for Thermocycler 1 + all optics (x-axis + LED + CCD) + y-axis acquisition
        /// </summary>
        Thermocycler1Board,

        /// <summary>
        /// Board for Thermocycler 2
        /// </summary>
        Thermocycler2Board,
        /// <summary>
        /// IMFBoard follows Thermocycler2Board with the next implicit value, 4.
        /// </summary>
        IMFBoard
    }

    public enum FanStatus
    {
        /// <summary>
        /// Off state
        /// </summary>
        Off,

        /// <summary>
        /// On state
        /// </summary>
        On
    }

    public enum FeatureLevel
    {
        /// <summary>
        /// Fault starts at 1 and Warning is 2, so a default (0) value is neither level.
        /// </summary>
        Fault = 1,
        Warning
    }

    /// <summary>
    /// Enumeration of the status of the instrument features
    /// </summary>
    public enum FeatureStatus
    {
        /// <summary>
        /// Features are available
        /// </summary>
        Available = 0,

        /// <summary>
        /// Features are not available
        /// </summary>
        InFault
    }

    /// <summary>
    /// Enumeration for all features
    /// </summary>
    public enum Features
    {   
        /// <summary>
        /// There are no explicit values, so the members are numbered 0 to 26 in declaration order.
        /// Inserting a member shifts every later value.
        /// </summary>
        Pressure,
        Robot,
        Loading,
        WorkingArea,
        Thermo1,
        Thermo2,
        Optical,
        HeatingPlatesTC1,
        HeatingPlatesTC2,
        ThermalFuseTC1,
        ThermalFuseTC2,
        PressureTC1,
        PressureTC2,
        LidTC1,
        LidTC2,
        LidLockTC1,
        LidLockTC2,
        ThermoPowerSupplyTC1,
        ThermoPowerSupplyTC2,
        LoadingModuleInput,
        LoadingModuleOutput,
        LoadingTwoChipPlatesInserted,
        LoadingChipPlateRemoved,
        InternalTemperatureWarning,
        InternalTemperatureExcessive,
        Instrument,
        IMF
    }

    /// <summary>
    /// Enumeration of the Leds position in the Led disk
    /// </summary>
    public enum FlashLedsID
    {
        /// <summary>
        /// No consistent illumination id (the value an unset id takes)
        /// </summary>
        NA = 0,

        /// <summary>
        /// For blue
        /// </summary>
        [System.Xml.Serialization.XmlEnum("1")]
        Led1_Blue = 1,

        /// <summary>
        /// For teal
        /// </summary>
        [System.Xml.Serialization.XmlEnum("2")]
        Led2_Teal,

        /// <summary>
        /// For green
        /// </summary>
        [System.Xml.Serialization.XmlEnum("3")]
        Led3_Green,

        /// <summary>
        /// For yellow
        /// </summary>
        [System.Xml.Serialization.XmlEnum("4")]
        Led4_Yellow,

        /// <summary>
        /// For red
        /// </summary>
        [System.Xml.Serialization.XmlEnum("5")]
        Led5_Red,

        /// <summary>
        /// For deep-red
        /// </summary>
        [System.Xml.Serialization.XmlEnum("6")]
        Led6_DeepRed,

        /// <summary>
        /// For purple
        /// </summary>
        [System.Xml.Serialization.XmlEnum("7")]
        Led7_Purple,
    };

    /// <summary>
    /// Enum for location fork
    /// </summary>
    public enum ForkLocation
    {
        Y0_Home = 0,
        /// <summary>
        /// Y2_Preset and Y2_GrabNctInsideInsertArea share the Y2 label, and Y11 follows Y8. The
        /// numeric value is a sequential index and does not equal the Y number, for example
        /// Y7_BarCodePosition is 8.
        /// </summary>
        Y1_BeforeGrabNctInsideInsertArea = 1,
        Y2_Preset = 2,
        Y2_GrabNctInsideInsertArea = 3,
        Y3_PullNctFromInsertAreaToLift = 4,
        Y4_GrabNctInsideLift = 5,
        Y5_PullNctToBasket = 6,
        Y6_UnloadClampedNctToLift = 7,
        Y7_BarCodePosition = 8,
        Y8_RetreiveNctPosition = 9,
        Y11_EjectSecondNCT = 10
    }

    /// <summary>
    /// Enumeration of the heating plates
    /// </summary>
    public enum HeatingPlateID
    {
        /// <summary>
        /// These values are zero-based, so they can index per-plate arrays of size
        /// HP_NUMBERS_PER_THERMOCYCLER (3).
        /// </summary>
        HP1 = 0,
        HP2 = 1,
        HP3 = 2
    }

    /// <summary>
    /// Enumeration of the IMF area
    /// </summary>
    public enum ImfArea
    {
        /// <summary>
        /// The values are explicit, from 0 to 4.
        /// </summary>
        Logo = 0,
        Status = 1,
        Loading = 2,
        PowerButton = 3,
        Droplets = 4
    }

    /// <summary>
    /// Enumeration of the IMF event
    /// </summary>
    public enum ImfEvent
    {
        /// <summary>
        /// The values are explicit, from 0 to 12, so new events should take a new number rather
        /// than an existing one.
        /// </summary>
        InstrumentPowerOn = 0,
        WaitNctInsertion = 1,
        NctFullyInserted = 2,
        NctLoading = 3,
        NctUnloading = 4,
        NctRetrieving = 5,
        InsertAreaEmpty = 6,
        InstrumentStopped = 7,
        InstrumentReady = 8,
        FeatureInFault = 9,
        FeatureInWarning = 10,
        InstrumentInitializing = 11,
        InstrumentStopping = 12,
    }

    /// <summary>
    /// Enumeration of action in QX700 progress
    /// </summary>
    public enum InProcessNctRequestAction
    {
        /// <summary>
        /// No specific process in the QX700
        /// </summary>
        NoProcess = 0,
        /// <summary>
        /// NCT is shuting from Loader to Working Tray
        /// </summary>
        PrepareLoadThermo = 1,
        /// <summary>
        /// Thermocycling is running
        /// </summary>
        Thermocycling = 2,
        /// <summary>
        /// NCT is shuting from Chipplate to Working Area
        /// </summary>
        UnloadThermo = 3,
        /// <summary>
        /// Scan of chip slide is running
        /// </summary>
        Scan = 4
    }

    /// <summary>
    /// Different mode of the instrument
    /// </summary>
    public enum InstrumentMode
    {
        /// <summary>
        /// Mode unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Mode User
        /// </summary>
        User,

        /// <summary>
        /// Mode Service
        /// </summary>
        Service
    }

    /// <summary>
    /// Instrument state
    /// </summary>
    public enum InstrumentState
    {
        /// <summary>
        /// NotStarted is 0, so it is the default state.
        /// </summary>
        NotStarted = 0,
        Stopping,
        Stopped,
        Initializing,
        Ready,
    }

    /// <summary>
    /// Enumeration of the instrument type
    /// </summary>
    public enum InstrumentType
    {
        /// <summary>
        /// The numbers in the trailing comments are the implicit values 0 to 4.
        /// </summary>
        Unknown = 0,    // 0: Unknown instrument
        Mock_Up,        // 1: Mockup instrument
        Proto_Beta0,    // 2: First prototype with Beta0 hardware (diode teal not present and heating bloc with 3 plates)
        Proto_Beta1Plus,// 3: Second prototype with Beta1 hardware
        PreSeries,       // 4: PreSeries
        ExAnalyzer       // 5: instrument the LED board frames (O, l, o) are laid out for
    }

    /// <summary>
    /// Enumeration of the Job priority
    /// </summary>
    public enum JobPriority
    {
        /// <summary>
        /// Normal priority
        /// </summary>
        Normal,

        /// <summary>
        /// High priority
        /// </summary>
        High
    }

    /// <summary>
    /// Enumeration of the job steps
    /// </summary>
    [Flags]
    public enum JobStep
    {
        /// <summary>
        /// No step (empty step string)
        /// </summary>
        NotDefined = 0,

        /// <summary>
        /// Partition
        /// </summary>
        Partition = 1,

        /// <summary>
        /// Amplification
        /// </summary>
        Amplification = 2,

        /// <summary>
        /// Release
        /// </summary>
        Release = 4,

        /// <summary>
        /// Scan
        /// </summary>
        Scan = 8,

        /// <summary>
        /// Save of the result file
        /// </summary>
        SaveResultFile = 16
    }

    /// <summary>
    /// Enumeration of modules
    /// </summary>
    public enum LibraryName
    {
        /// <summary>
        /// The first module is numbered 1, so 0 is not a valid library name.
        /// </summary>
        Logger = 1,
        Parameters,
        DalFacade,
        ErrorManager,
        Communication,
        Business,
        Robotic,
        Supervision,
        Simulation,
        Feature
    }
    
    /// <summary>
    /// Enumeration of the possible status of the locker of thelid
    /// </summary>
    public enum LidLockStatus
    {
        /// <summary>
        /// Lock position not reached
        /// </summary>
        NotLocked = 0,

        /// <summary>
        /// Lock position reached
        /// </summary>
        Locked
    }

    /// <summary>
    /// Enumeration of the request for the lid
    /// </summary>
    public enum LidRequest
    {
        /// <summary>
        /// To open the lid
        /// </summary>
        Open = 0,

        /// <summary>
        /// To close the lid
        /// </summary>
       Close = 1
    }

    /// <summary>
    /// Enumeration of the possible status of the lid
    /// </summary>
    public enum LidStatus
    {
        NotClosed = 0,
        Closed
    }

    /// <summary>
    /// Enumeration of the possible status of the unlocker of thelid
    /// </summary>
    public enum LidUnlockStatus
    {
        /// <summary>
        /// Lock position not reached
        /// </summary>
        NotUnlocked = 0,

        /// <summary>
        /// Lock position reached
        /// </summary>
        Unlocked
    }

    /// <summary>
    /// Lift slots are zero-based (Slot1 = 0 up to Slot8 = 7), while LoaderLocation slots are
    /// one-based. So the same physical slot number differs by 1 between the two enums, for example
    /// Slot3 is 2 here and 3 in LoaderLocation.
    /// </summary>
    public enum LiftLocation
    {
        /// <summary>
        /// Slot 1
        /// </summary>
        Slot1 = 0,

        /// <summary>
        /// Slot 2
        /// </summary>
        Slot2 = 1,

        /// <summary>
        /// Slot 3
        /// </summary>
        Slot3 = 2,

        /// <summary>
        /// Slot 4
        /// </summary>
        Slot4 = 3,

        /// <summary>
        /// Slot 5
        /// </summary>
        Slot5 = 4,

        /// <summary>
        /// Slot 6
        /// </summary>
        Slot6 = 5,

        /// <summary>
        /// Slot 7
        /// </summary>
        Slot7 = 6,

        /// <summary>
        /// Slot 8
        /// </summary>
        Slot8 = 7
}

    public enum LoaderLocation
    {
        /// <summary>
        /// Apart from OutOfTheMachine (-1), WorkingArea (0), InsertPosition (100) and
        /// ReturnToUserPosition (101), the values equal the slot number, so Slot1 is 1 and Slot8 is
        /// 8. The special positions sit outside 1 to 8, which lets a check against 1 to
        /// LOADER_LOCATION_SLOT_MAX pick out a slot.
        /// </summary>
        OutOfTheMachine = -1,

        WorkingArea = 0,

        Slot1 = 1,

        Slot2,

        Slot3,

        Slot4,

        Slot5,

        Slot6,

        Slot7,

        Slot8,

        InsertPosition = 100,

        ReturnToUserPosition = 101
}

    /// <summary>
    /// Enumaration of all possible state of a ManufacturingOrder at the end of ExecuteManufacturingOrder
    /// </summary>
    public enum ManufacturingOrderEndingState
    {
        /// <summary>
        /// Success is 0, so the default value of this enum reads as success.
        /// </summary>
        Success = 0,
        Failed,
        Error
    }

    public enum ManufacturingOrderStatus
    {
        /// <summary>
        /// CREATED is 0, so a new or default order starts in CREATED.
        /// </summary>
        CREATED = 0,
        IN_PROGRESS,
        WAIT_CHILD,
        DONE,
        FAILED
    }

    /// <summary>
    /// Operational status of Module (robotic axis)
    /// </summary>
    public enum ModuleStatus
    {
        Unknown = 0,
        Not_Present,
        Not_Initialized,
        Initialized,
        InFault,
        /// <summary>
        /// Idle and able to take a command: set by ModuleBase when no other status is active.
        /// </summary>
        READY,
        /// <summary>
        /// An axis of the module went free-wheel without an encoder: its position must be searched again.
        /// </summary>
        UnknownPosition
    }

    public enum MovementSet
    {
        /// <summary>
        /// These values are explicit, so the numbers stay fixed if members are reordered.
        /// </summary>
        NoChip = 0,
        NonPartitionedChip = 1,
        PartitionedChip = 2,
        ScanChip = 3,
        LidMovement = 4,
        InitMovement = 5,
        WithNct = 6,
        WithoutNct = 7,
        /// <summary>
        /// Loading axes: low acceleration and deceleration, for the delicate NCT landings.
        /// </summary>
        Fork_LowAccDec = 8,
        /// <summary>
        /// Loading axes: fast moves, so an NCT carried by the fork does not fall.
        /// </summary>
        Fork_190_190 = 9,
        /// <summary>
        /// LED wheel moves.
        /// </summary>
        Slow = 10
    }

    /// <summary>
    /// Enumeration of the led position in hardware like led 1 in position 1 on the led axis
    /// </summary>
    public enum OpticalLedsHwIndexPositions
    {
        HwLedUnknown = 0,
        /// <summary>
        /// The hardware index starts at 1, with 0 reserved for unknown, matching the one-based
        /// FlashLedsID values.
        /// </summary>
        HwLed1 = 1,
        HwLed2,
        HwLed3,
        HwLed4,
        HwLed5,
        HwLed6,
        HwLed7
    };

    /// <summary>
    /// Enumaration of all possible order data name
    /// </summary>
    public enum OrderDataName
    {
        /// <summary>
        /// Name not specified
        /// </summary>
        NotSpecified = 0,

        /// <summary>
        /// JobId
        /// </summary>
        JobId,

        /// <summary>
        /// Job priority
        /// </summary>
        JobPriority,

        /// <summary>
        /// NCT Id
        /// </summary>
        NctId,

        /// <summary>
        /// Chip barcode that can have value different of the NCT Id
        /// </summary>
        ChipBarCode,

        /// <summary>
        /// Business feature PrepareThermocycler, LoadChip,...
        /// </summary>
        BusinessFeature,

        /// <summary>
        /// Working tray Id
        /// </summary>
        WorkingTrayId,

        /// <summary>
        /// Thermocycler Id
        /// </summary>
        ThermocyclerId,

        /// <summary>
        /// Force trash on (when scan an NCT already scanned) or off (when failed> 2 scans for instance)
        /// </summary>
        ForceTrash,

        /// <summary>
        /// Robot name (not used)
        /// </summary>
        RobotName,

        /// <summary>
        /// To force the experiment to be defected
        /// </summary>
        ToBeDefected,

        /// <summary>
        /// Profile step
        /// </summary>
        Step
    }

    /// <summary>
    /// Enumeration of the PIDError (generic) 
    /// PID : Plate Heater
    /// HS : Heat Sink
    /// IC : IsColling
    /// </summary>
    public enum PIDError
    {
        /// <summary>
        /// These are single bits, so several PID errors can be OR-combined into one mask, for
        /// example ThermalFuse | PowerSupply = 0x18. The enum has no [Flags] attribute, so ToString
        /// on a combined value shows the number rather than the names.
        /// </summary>
        EEPROMRead = 0x00000001,
        /// <summary>
        /// EEPROMWrite is bit 1.
        /// </summary>
        EEPROMWrite = 0x00000002,
        /// <summary>
        /// Stability is bit 2.
        /// </summary>
        Stability = 0x00000004,
        /// <summary>
        /// ThermalFuse is bit 3.
        /// </summary>
        ThermalFuse = 0x00000008,
        /// <summary>
        /// PowerSupply is bit 4.
        /// </summary>
        PowerSupply = 0x00000010
    };

    /// <summary>
    /// Enumeration of the Peltier peltierStatus 
    /// </summary>
    public enum PeltierStatus
    {
        NotActivated,
        Regulated,
        NotRegulated,
        /// <summary>
        /// These statuses name the single PIDError bits 0x01 to 0x10 in order. Each one covers only
        /// one error, so a mask with several bits set has no matching member.
        /// </summary>
        Error0x01,
        Error0x02,
        Error0x04,
        Error0x08,
        Error0x10
    }

    /// <summary>
    /// Enumeration of the requests type for the retractable pinch
    /// </summary>
    public enum PinchRequest
    {
        Open = 0,
        Close = 1
    }

    /// <summary>
    /// Enumeration of the possible status of the retractable pinch
    /// </summary>
    public enum PinchStatus
    {
        NotOpen = 0,
        Open
    }

    /// <summary>
    /// Enumaration of all request action name
    /// </summary>
    public enum RequestActionName
    {
        None = 0,
        /// <summary>
        /// StartLoadNctToLift is 1 and StartProcessJob is 2.
        /// </summary>
        StartLoadNctToLift,         // Load new NCT in lift
        StartProcessJob,            // Process PCR + Scan
        /// <summary>
        /// Value 3 is skipped on purpose: StartPrepareThermocycler is set to 4, so every member
        /// after it is one higher than its position would suggest. Stored or transmitted numbers
        /// depend on these values.
        /// </summary>
        StartPrepareThermocycler = 4, // Prepare the Thermocycler
        StartLoadChipToThermocycler,// Load the chip to the prepared thermocycler
        StartThermocycling,         // Start the thermocycling
        StartUnloadThermocycler,    // Unload the chipplate to the working area and clean the thermocycler
        StartUnloadChip,            // Unload the chipplate to the working area
        StartCloseThermocycler,     // Close the Thermocycler
        StartScanChip,              // Scan the chipplate
        StartMoveNctFromLoaderToWT, // Move NCT from lift to Working Tray
        StartMoveNctFromWTToLoader, // Move NCT from Working tray to lift
        StartEjectNCT,              // Eject NCT from Working Area
        StartSetInstrumentReady,    // Set instrument in Ready mode
        StartEjectNctBehind,        // Eject NCT from Lift to Basket
        StartLoadNctClampedToLift,  // Load NCT Clamped into the lift
        StartUnclampNct,            // Unclamp NCT outside the iSCORE instrument with lift
        StartUnclampAndEjectNct     // Unclamp and move NCT into the working area 
    }

    /// <summary>
    /// Enumeration of the robot status when an powerControl on axis is stopped due to an error
    /// Warning: Don't use for diagnostic, please use method getAxisStatus
    /// to retreive status for a robotic axis
    /// </summary>
    public enum RobotStatus
    {
        /// <summary>
        /// This status is not meant for diagnostics; use getAxisStatus to retrieve an axis state.
        /// </summary>
        In_Movement = 0,        // Robot is in movement (work + free_wheel)
        Free_Wheel = 1          // Robot arm is in free_wheel due to an issue
    };

    /// <summary>
    /// Enumeration of the firmware reference for the axis of the robot
    /// </summary>
    public enum RoboticAxisFirmRef
    {
        // Transfert Robot Axis
        FirmRefAxisX = 0,       // Axis X of the Robot Transfer 
        /// <summary>
        /// FirmRefAxisX, Y, Z and O take the values 0 to 3, and the loader members below reuse 0 to
        /// 2. So FirmRefAxisBasket equals FirmRefAxisX, FirmRefAxisLift equals FirmRefAxisY, and
        /// FirmRefAxisFork equals FirmRefAxisZ. A switch cannot hold case labels for both members
        /// of such a pair, and converting 0 to a string gives the first name declared.
        /// </summary>
        FirmRefAxisY = 1,       // Axis Y of the Robot Transfer  
        FirmRefAxisZ = 2,       // Axis Z of the Robot Transfer  
        FirmRefAxisO = 3,       // Axis O of the Robot Transfer  
        
        // Loader API
        FirmRefAxisBasket = 0,  // Axis Basket of the Loader
        /// <summary>
        /// This is the same numeric value as FirmRefAxisY. The firmware reference only means
        /// something together with the board it is sent to, because it is an index local to that
        /// board.
        /// </summary>
        FirmRefAxisLift = 1,    // Axis lift of the Loader
        FirmRefAxisFork = 2     // Axis Fork of the Loader
    };

    /// <summary>
    /// Enumeration of the number of axis of the robot
    /// </summary>
    public enum RoboticAxisID
    {
        RobotAxisX = 0,
        RobotAxisY,
        RobotAxisZ,
        OpticalAxisLeds,
        LoadingAxisLift,
        LoadingAxisBasket,
        LoadingAxisFork
    }

    public enum RoboticLocation
    {
        /// <summary>
        /// Negative values are used for locations that are not numbered sites, namely approaches,
        /// NCT positions, the loader and outside the machine. The values from 0 to 60 are shared
        /// with AdjustableRoboticLocation and must stay equal to it.
        /// </summary>
        TC2_LidOpenApproach = -113,
        TC1_LidOpenApproach = -112,
        TC2_LidClosedApproach = -111,
        TC1_LidClosedApproach = -110,
        /// <summary>
        /// The NCT positions count downward, from -101 to -103, so NCT_n equals -100 - n.
        /// </summary>
        NCT_1 = -101,
        NCT_2 = -102,
        NCT_3 = -103,
        Loader = -2,
        OutOfTheMachine = -1,
        TC1_1 = 0,
        TC1_2 = 1,
        TC1_3 = 2,
        TC2_1 = 3,
        TC2_2 = 4,
        TC2_3 = 5,
        WorkingTray_1 = 6,
        WorkingTray_2 = 7,
        WorkingTray_3 = 8,
        /// <summary>
        /// The Ruby tile positions run on from 9 in groups of three per chamber: the value is 9 + 3
        /// × chamber + (image index). For example, chamber B2 (RubyChamber value 3) with image i2
        /// (value 1) gives 9 + 9 + 1 = 19, which is RubyTile_B2_2. RubyChamber and RubyTileImage
        /// rely on this arithmetic, so do not insert members here.
        /// </summary>
        RubyTile_A1_1 = 9,
        RubyTile_A1_2 = 10,
        RubyTile_A1_3 = 11,
        RubyTile_A2_1 = 12,
        RubyTile_A2_2 = 13,
        RubyTile_A2_3 = 14,
        RubyTile_B1_1 = 15,
        RubyTile_B1_2 = 16,
        RubyTile_B1_3 = 17,
        RubyTile_B2_1 = 18,
        RubyTile_B2_2 = 19,
        RubyTile_B2_3 = 20,
        RubyTile_C1_1 = 21,
        RubyTile_C1_2 = 22,
        RubyTile_C1_3 = 23,
        RubyTile_C2_1 = 24,
        RubyTile_C2_2 = 25,
        RubyTile_C2_3 = 26,
        RubyTile_D1_1 = 27,
        RubyTile_D1_2 = 28,
        RubyTile_D1_3 = 29,
        RubyTile_D2_1 = 30,
        RubyTile_D2_2 = 31,
        RubyTile_D2_3 = 32,
        RubyTile_E1_1 = 33,
        RubyTile_E1_2 = 34,
        RubyTile_E1_3 = 35,
        RubyTile_E2_1 = 36,
        RubyTile_E2_2 = 37,
        RubyTile_E2_3 = 38,
        RubyTile_F1_1 = 39,
        RubyTile_F1_2 = 40,
        RubyTile_F1_3 = 41,
        RubyTile_F2_1 = 42,
        RubyTile_F2_2 = 43,
        RubyTile_F2_3 = 44,
        RubyTile_G1_1 = 45,
        RubyTile_G1_2 = 46,
        RubyTile_G1_3 = 47,
        RubyTile_G2_1 = 48,
        RubyTile_G2_2 = 49,
        RubyTile_G2_3 = 50,
        RubyTile_H1_1 = 51,
        RubyTile_H1_2 = 52,
        RubyTile_H1_3 = 53,
        RubyTile_H2_1 = 54,
        RubyTile_H2_2 = 55,
        RubyTile_H2_3 = 56,
        /// <summary>
        /// The lid positions follow right after the last tile value, 56, which is RubyTile_H2_3.
        /// Adding tiles would collide with these values.
        /// </summary>
        TC1_LidClosed = 57,
        TC2_LidClosed = 58,
        TC1_LidOpen = 59,
        TC2_LidOpen = 60
    }

    /// <summary>
    /// Enumeration of modules in Robotics
    /// </summary>
    public enum RoboticModuleName
    {
        /// <summary>
        /// OutOfTheMachine is 0, so a default module value means outside the machine.
        /// </summary>
        OutOfTheMachine,
        WorkingTray,
        TransferRobot,
        Thermocycler1,
        Thermocycler2,
        Optical,
        Pressure,
        Loading
    }

    /// <summary>
    /// Enumaration of  the 4 states of an commad TermActionExec
    /// </summary>
    public enum RoboticStatusCmd
    {
        /// <summary>
        /// TaskCanceled is -1, outside the 0 to 3 range of the command progress states.
        /// </summary>
        NoStatus = 0,
        CmdInProgress = 1,
        CmdTerminatedSuccesfully = 2,
        CmdTerminatedWithError = 3,
        TaskCanceled = -1
    }

    public enum RubyChamber
    {
        /// <summary>
        /// The order A1, A2, B1 … H2 (0 to 15) feeds the tile arithmetic in RoboticLocation.
        /// Reordering these members moves the tile mapping.
        /// </summary>
        A1 = 0,
        A2,
        B1,
        B2,
        C1,
        C2,
        D1,
        D2,
        E1,
        E2,
        F1,
        F2,
        G1,
        G2,
        H1,
        H2
    }

    public enum RubyTileImage
    {
        /// <summary>
        /// The images are zero-based and there are three per Ruby chamber, which matches the step
        /// of 3 between chambers in RoboticLocation.
        /// </summary>
        i1 = 0,
        i2,
        i3
    }

    public enum S4NiOChamber
    {
        /// <summary>
        /// The S4NiO chambers run from 0 to 7 (A to H). They have no matching RoboticLocation
        /// members here.
        /// </summary>
        A = 0,
        B,
        C,
        D,
        E,
        F,
        G,
        H
    }

    public enum S4NiOTileImage
    {
        /// <summary>
        /// S4NiO tiles have seven images, i1 to i7, with values 0 to 6.
        /// </summary>
        i1 = 0,
        i2,
        i3,
        i4,
        i5,
        i6,
        i7
    }

    /// <summary>
    /// Enumaration of an instrument's shutdown state
    /// </summary>
    public enum ShutdownState
    {
        /// <summary>
        /// Unknown state for no shutdown as reset by the client
        /// </summary>
         Unknown = 0,

        /// <summary>
        /// Shutdown Authorized
        /// </summary>
         Authorized,

        /// <summary>
        /// Shutdown Not Authorized
        /// </summary>
         NotAuthorized
     };

    /// <summary>
    /// Enumeration of the thermocylers
    /// </summary>
    public enum ThermoID
    {
        /// <summary>
        /// These values are zero-based, so TC1 is 0 and TC2 is 1, while the features and robot
        /// locations spell out "TC1" and "TC2" by name.
        /// </summary>
        TC1 = 0,
        TC2
    }

    /// <summary>
    /// Enumeration of the possible status of the thermocycling
    /// </summary>
    public enum ThermocyclingStatus
    {
        Stopped = 0,
        Partitioning,
        Thermocycling,
        Releasing,
        Open,
        Close
    }

    /// <summary>
    /// Enumeration of the tile X,Y (for 4 pattern) duaring scan
    /// </summary>
    public enum Tile_XYPosition
    {
        /// <summary>
        /// These values interleave X and Y per pattern, so X of pattern n is 2(n-1) and Y is
        /// 2(n-1)+1, for example Y2 = 3.
        /// </summary>
        X1 = 0,
        Y1,
        X2,
        Y2,
        X3,
        Y3
    }

    /// <summary>
    /// Enumaration of all work action name
    /// </summary>
    public enum WorkActionName
    {
        /// <summary>
        /// The numbers in the trailing comments are the implicit values. Inserting a member
        /// anywhere shifts all values after it.
        /// </summary>
        None = 0,                               // 0: None

        MoveNCTFromInsertToLoader,              // 1: Move new NCT into the Lift
        MoveNCTFromLoaderOrInsertToOutside,     // 2: Remove nct from insert area or loader
        MoveNCTFromLoaderToWT,                  // 3: Move NCT from lift to Working Tray
        MoveNCTFromWTToLoader,                  // 4: Move NCT from Working tray to lift
        ProcessJob,                             // 5: Process PCR + Scan jobs

        BeginPrepareThermocycler,               // 6: Begin the preparation of the thermocycling
        PrepareThermocycler,                    // 7: Prepare the thermocycler
        PreparePartition,                       // 8: Prepare the chip for partitioning
        EndPrepareThermocycler,                 // 9: End the preparation of the thermocycler
        LoadChipToThermocycler,                 // 10: Load the chip + open + close the thermocycler
        CloseAndLockThermocycler,               // 11: Close and lock the thermocycler
        RunThermocyclingProgram,                // 12: Start the thermocycling SW
        UnlockAndOpenThermocycler,              // 13: Unlock and open the thermocycler
        BeginUnloadThermocycler,                // 14: Begin the unloading of the thermocycler
        UnloadChipsToWorkingArea,               // 15: Unload the chips to the working area and clean the thermocycler
        UnloadChipToWorkingArea,                // 16: Unload the chip to the working area
        ScanChip,                               // 17: Scan the chipplate
        OpenThermocyclerAction,                 // 18: Open Thermocycler SW
        CloseThermocyclerAction,                // 19: Close and lock Thermocycler SW
        EndThermocycling,                       // 20: End the thermocycling
        SetInstrumentReady,                     // 21: set Instrument in READY state
        MoveNCTFromLiftToEjectNctBehind,        // 22: move NCT from lift to eject behind instrument

        // iSCOREHost&Cmd
        MoveNCTClampedFromInsertToLift,         // 23: Move NCT clamped into insert area to lift.(TRANSPORT WITHOUT BARCODE)
        UnclampNCTToMoveForkBackHome,           // 24: Unclamp NCT from fork and move nct into lift, then go back Home
        UnclampAndEjectNCT                      // 25: Unclamp and Eject NCT out of the machine
    }
}
