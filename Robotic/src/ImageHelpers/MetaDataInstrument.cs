/*
 * Holds version and identity data for the instrument and its camera. The constructor fills the
 * software version from the assembly file version and the serial number through RegistryManager
 * from the local-machine hive. Callers set the other properties, and ToString joins them into
 * multi-line text. Two test assemblies are granted access to internal members.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using CommonData.Interfaces;
using CommonData.Managers.EnvironmentHelpers;
using Microsoft.Win32;

[assembly: InternalsVisibleTo("UnitTest_Robotic")]
[assembly: InternalsVisibleTo("Test")]

namespace Robotic.ImageHelpers
{
    public class MetaDataInstrument:IMetaDataInstrument
    {
        public string SerialNumber { get; set; }
        public string SoftwareVersion
        {
            get;
            // With a private setter only the constructor can set this, so it stays null when the
            // version attribute is missing.
            private set;            
        }
        /// <summary>
        /// ToString writes each entry on its own line; a null array gives one empty line.
        /// </summary>
        public string[] BoardFirmwareVersion { get; set; }
        public string CameraFirmware { get; set; }
        public string CameraFPGA { get; set; }
        public string CameraAPI_UsbCam { get; set; }
        public string CameraAPI_UsbDisplay { get; set; }
        public string CameraDriver { get; set; }
        public string CameraSerialNumber { get; set; }
        /// <summary>
        /// This value is left out of the ToString text.
        /// </summary>
        public float PixelRatio { get; set; }
        public MetaDataInstrument()
        {
            // If the assembly or its file version cannot be read, the constructor returns early
            // and the serial number is not read either.
            if (Assembly.GetAssembly(typeof(MetaDataInstrument)) is not {} assemblyInformation) return;
            if (Attribute.GetCustomAttribute(assemblyInformation,typeof(AssemblyFileVersionAttribute)) is not AssemblyFileVersionAttribute assemblyVersionAttribute) return;
            SoftwareVersion = assemblyVersionAttribute.Version;
            
            // get the serialnumber from the registry
            // The serial number stays null when the registry key is missing.
            SerialNumber = RegistryManager.GetValue(RegistryHive.LocalMachine, "SerialNumber", "SOFTWARE", "PriviNor", "QX700 Instrument Controller");
        }


        public override string ToString()
        {
            // Lines are separated with "\n" rather than Environment.NewLine, and a null property
            // prints as nothing after its label.
            return $"Instrument serial number: {SerialNumber}\n" +
                   $"Software version: {SoftwareVersion}\n" +
                   $"{String.Join("\n",BoardFirmwareVersion ?? Array.Empty<string>())}\n" +
                   $"Camera FPGA: {CameraFPGA}\n" +
                   $"Camera firmware: {CameraFirmware}\n" +
                   $"Camera API USB_Cam: {CameraAPI_UsbCam}\n" +
                   $"Camera API USB_Display: {CameraAPI_UsbDisplay}\n" +
                   $"Camera Driver: {CameraDriver}\n" +
                   $"Camera serial number: {CameraSerialNumber}";
        }
    }
}
