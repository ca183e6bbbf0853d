/*
 * Serializes DateTime as ISO 8601 text with milliseconds and a numeric offset, and reads it back
 * with DateTime.Parse.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Controller.Converters;

public class DateTimeIso8601Converter : JsonConverter<DateTime>
{
    public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        return DateTime.Parse(reader.GetString());
    }

    public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
    {
        // Reparsing the K-format text keeps Kind, so UTC values end as +00:00, while unspecified
        // ones take the local offset.
        var utcTime = DateTime.Parse(value.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffK"), null, System.Globalization.DateTimeStyles.RoundtripKind);
        var toWrite = utcTime.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz");
        writer.WriteStringValue(toWrite);
    }
}
