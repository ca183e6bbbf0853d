/*
 * Builds the XMP metadata text stored with a captured image. The constructor creates one section
 * object per kind of data plus the fixed packet header and footer, then copies instrument identity
 * in if a source was given. The public setters pack their arguments into an object array that
 * SetMetadata unpacks by position into the matching section. ToString joins header, sections and
 * footer into one string. Subclasses add their own section, override one of the virtual setters
 * that throw NotSupportedException here, and override ToString to place that section.
 */
using System;
using CommonData.Interfaces;

namespace CommonData.Data
{
    public class GenericMetadata:IMetadataInfo
    {
        /// <summary>
        /// Opening and closing text of the XMP packet; CreateHeaderAndBottomXMPMetadata fills both
        /// during construction, and they wrap every ToString result.
        /// </summary>
        private string _headerMetadata;
        private string _bottomMetadata;
        /// <summary>
        /// Source of instrument and camera identity. It may be null, which skips only the
        /// instrument copy in the constructor; SetMetadataCameraInfo still reads from it.
        /// </summary>
        private readonly IMetaDataInstrument _metaDataInstrument;
        public string HeaderMetadata
        {
            get => _headerMetadata;
            set => _headerMetadata = value;
        }

        public string BottomMetadata
        {
            get => _bottomMetadata;
            set => _bottomMetadata = value;
        }

        /// <summary>
        /// Each section is created in the constructor; if a caller sets one to null, the matching
        /// setter returns without doing anything.
        /// </summary>
        public MetadataCameraInfo MetadataCameraInfo { get; set; }
        public MetadataLedInfo MetadataLedInfo { get; set; }
        public MetadataRoboticPositionInfo MetadataRoboticPosition { get; set; }
        public MetadataInstrumentInfo MetadataInstrument { get; set; }

        public GenericMetadata(IMetaDataInstrument metaDataInstrument)
        {
            _metaDataInstrument = metaDataInstrument;
            MetadataCameraInfo = new MetadataCameraInfo();
            MetadataLedInfo = new MetadataLedInfo();
            MetadataRoboticPosition= new MetadataRoboticPositionInfo();
            MetadataInstrument = new MetadataInstrumentInfo();
            CreateHeaderAndBottomXMPMetadata();

            // Instrument serial number and software version are copied once here, so later changes
            // to the source show up only if SetMetadataInstrument is called again.
            if (_metaDataInstrument != null)
            {
                SetMetadataInstrument();
            }
        }

        /// <summary>
        /// Output order is header, instrument, camera, LED, footer; this base version does not
        /// write MetadataRoboticPosition even when it is set.
        /// </summary>
        public override string ToString()
        {
            return $"{_headerMetadata}{MetadataInstrument}{MetadataCameraInfo}{MetadataLedInfo}{BottomMetadata}";
        }

        public void SetMetadataInstrument()
        {
            // The instrument branch of SetMetadata reads nothing from the values array, so null is
            // passed.
            SetMetadata(TypeMetadata.INSTRUMENT_INFO, null);
        }

        public void SetMetadataCameraInfo(int exposure, int gain, DateTime timeCreationImage, int captureDuration)
        {
            // Array order must match the indexes SetMetadata reads: exposure 0, gain 1, time 2,
            // duration 3; each entry is unboxed with a cast to its exact type.
            SetMetadata(TypeMetadata.CAMERA_INFO, new object[4] { exposure, gain, timeCreationImage, captureDuration });
        }

        public void SetMetadataLedInfo(CommonDataEnumTypes.FlashLedsID ledId, int currentInLed, int voltageInLed, float ledAxisPosition)
        {
            SetMetadata(TypeMetadata.LED_INFO, new object[4] { ledId, currentInLed, voltageInLed, ledAxisPosition });
        }


        public void SetMetadataRoboticInfo(float positionX, float positionY, float positionZ)
        {
            SetMetadata(TypeMetadata.ROBOTIC_INFO, new object[3] { positionX, positionY, positionZ });
        }

        /// <summary>
        /// Base behaviour for sections this class lacks; only subclasses that hold the matching
        /// section override it.
        /// </summary>
        public virtual void SetMetadataChipInfo(string chipId, string chamberId, string tileId, string jobId)
        {
            throw new System.NotSupportedException();
        }

        public virtual void SetMetadataFlatFieldParams(int numberimages, int radiusFilter, string fluofoil,
            float saturatedPixelsMinMax, float cvHomogeneity)
        {
            throw new System.NotSupportedException();
        }

        public virtual void SetMetadataFocusParams(float ZFocus, int xROI, int yROI, int widthROI, int heightROI, int radiusFilter,
            float ZRange, int numberImages)
        {
            throw new System.NotSupportedException();
        }


        /// <summary>
        /// Dispatches on type. It checks that the array holds enough entries and that the target
        /// section is not null, returning early otherwise, then copies values by index. A type with
        /// no case leaves everything unchanged.
        /// </summary>
        private void SetMetadata(TypeMetadata type, object[] values)
        {
            switch (type)
            {
                case TypeMetadata.CAMERA_INFO:
                    if (values.Length < 4)
                    {
                        return;
                    }
                    if (MetadataCameraInfo == null)
                    {
                        return;
                    }
                    MetadataCameraInfo.CameraExposureTime = (int)values[0];
                    MetadataCameraInfo.CameraGain = (int)values[1];
                    MetadataCameraInfo.ImageTakenTime = (DateTime)values[2];
                    // The camera identity text comes from the instrument source on each camera
                    // update, not from the method arguments.
                    MetadataCameraInfo.CameraInformations = $"SN: {_metaDataInstrument.CameraSerialNumber}, Driver: {_metaDataInstrument.CameraDriver}, " + 
                        $"Firmware: {_metaDataInstrument.CameraFirmware}, API1: {_metaDataInstrument.CameraAPI_UsbCam}, API2: {_metaDataInstrument.CameraAPI_UsbDisplay}, " + 
                        $"FPGA: " + _metaDataInstrument.CameraFPGA;
                    MetadataCameraInfo.CaptureDuration = (int)values[3];
                    MetadataCameraInfo.PixelRatio = _metaDataInstrument.PixelRatio;
                    break;
                case TypeMetadata.LED_INFO:
                    if (values.Length < 4)
                    {
                        return;
                    }
                    if (MetadataLedInfo == null)
                    {
                        return;
                    }
                    MetadataLedInfo.Channel = (CommonDataEnumTypes.FlashLedsID)values[0];
                    MetadataLedInfo.ChannelCurrent = (int)values[1];
                    MetadataLedInfo.ChannelVoltage = (int)values[2];
                    MetadataLedInfo.LedAxisPosition = (float)values[3];
                    break;
                case TypeMetadata.ROBOTIC_INFO:
                    if (values.Length < 3)
                    {
                        return;
                    }
                    if (MetadataRoboticPosition == null)
                    {
                        return;
                    }
                    MetadataRoboticPosition.RoboticPositionX = (float)values[0];
                    MetadataRoboticPosition.RoboticPositionY = (float)values[1];
                    MetadataRoboticPosition.RoboticPositionZ = (float)values[2];
                    break;
                case TypeMetadata.INSTRUMENT_INFO:
                    if (MetadataInstrument == null)
                    {
                        return;
                    }
                    MetadataInstrument.InstrumentSerialNumber = _metaDataInstrument.SerialNumber;
                    MetadataInstrument.SoftwareVersion = _metaDataInstrument.SoftwareVersion;
                    break;
            }
        }

        /// <summary>
        /// The header opens the xpacket, xmpmeta, RDF and rdf:Description elements and declares the
        /// namespace prefix that section elements use; the Description start tag is closed so those
        /// elements land inside it. The footer closes the same elements in reverse order.
        /// </summary>
        private void CreateHeaderAndBottomXMPMetadata()
        {
            _headerMetadata = "\r\n<?xpacket begin='' id=''?>\r\n" +
                            "<x:xmpmeta xmlns:x='adobe:ns:meta/'>\r\n\t" +
                            "<rdf:RDF xmlns:rdf='http://www.w3.org/1999/02/22-rdf-syntax-ns#'>\r\n\t\t" +
                            "<rdf:Description rdf:about=''\r\n\t\t\t" +
                            "xmlns:QX700='http://ns.myname.com/qx700/1.0/'>\r\n";

            _bottomMetadata = "\t\t</rdf:Description>\r\n\t" +
                            "</rdf:RDF>\r\n" +
                            "</x:xmpmeta>\r\n<?xpacket end='r'?>\r\n\r\n";
        }
    }
}
