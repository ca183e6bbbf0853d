/*
 * Copies the fields of a LicenseInfo into a REST-facing object whose JSON property order is fixed
 * by JsonPropertyOrder. The licensed channels are kept as enum values and exposed only as plain
 * integers.
 */
using CommonData.Data;
using CommonDataEnumTypes;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CommunicationRestApi;

public class LicenseInfoRestApi
{
    private List<FlashLedsID> _channels;

    public LicenseInfoRestApi(LicenseInfo license)
    {
        // A null license leaves every property at its default, and channels_index then returns
        // null.
        if (license == null) return;
        copyright = license.Copyright;
        instrument_type = license.InstrumentType;
        serial_number = license.SerialNumber;
        expiration_date = license.ExpirationDateString;
        thermocyclers = license.Thermocyclers;
        levels_in_lift_count = license.LevelsInLiftCount;
        // Kept private as enum values; only the integer form below reaches the output.
        _channels = license.Channels;
        imfPanel = license.ImfPanel;
    }

    [JsonPropertyOrder(0)]
    public string copyright { get; set; }

    [JsonPropertyOrder(1)]
    public string instrument_type { get; set; }

    [JsonPropertyOrder(2)]
    public string serial_number { get; set; }

    [JsonPropertyOrder(3)]
    public string expiration_date { get; set; }

    [JsonPropertyOrder(4)]
    public LicenseInfo.ThermocyclersAccessRight thermocyclers { get; set; }

    [JsonPropertyOrder(5)]
    public int levels_in_lift_count { get; set; }

    [JsonPropertyOrder(6)]
    public List<int> channels_index
    {
        get
        {
            // Rebuilt on every read: each FlashLedsID is cast to its underlying integer, so a
            // channel whose enum value is 2 appears as 2.
            if (_channels == null)
                return null;
            List<int> lISInts = new List<int>();
            foreach (FlashLedsID channel in _channels)
            {
                lISInts.Add((int)channel);
            }
            return lISInts;
        }
    }

    [JsonPropertyOrder(6)]
    public LicenseInfo.IMFPanel imfPanel { get; set; }
}
