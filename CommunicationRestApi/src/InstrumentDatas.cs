/*
 * Groups instrument version, serial number and REST-shaped license details in one payload.
 */
using System.Text.Json.Serialization;

namespace CommunicationRestApi
{
    public class InstrumentDatas
    {
        public string version { get; set; }
        public string serialNumber { get; set; }
        public LicenseInfoRestApi licenseInfo { get; set; }
    }
}
