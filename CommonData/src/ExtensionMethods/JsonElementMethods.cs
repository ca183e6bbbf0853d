/*
 * Parses semicolon-separated text held in a JSON element into fixed-size tuples: three floats,
 * three integers, or a colour record of nine fields. The position readers try up to three
 * spellings of the text, in order: as given, with dots turned into commas, then with commas turned
 * into dots. They return the first attempt whose three parts all parse under the invariant
 * culture, and the last attempt is returned even when it also fails. Each private parser reads
 * fixed indexes, so text with fewer parts than it expects throws IndexOutOfRangeException.
 */
using System.Globalization;
using System.Text.Json;

namespace ExtensionMethods
{
    public static class JsonElementMethods
    {
        public static (float pos, float pos2, float pos3) GetPositions(this JsonElement jsonElement)
        {
            // For a JSON string, ToString gives the string value itself; for other kinds it gives
            // the raw JSON text.
            string strJsonElement = jsonElement.ToString();

            (float pos, float pos2, float pos3) result = TryParse(strJsonElement.Split(';'), out bool isOk);
            if (isOk)
            {
                return result;
            }

            result = TryParse(strJsonElement.Replace('.', ',').Split(';'), out isOk);
            if (isOk)
            {
                return result;
            }

            // Example: "1,5;2;3" fails both earlier attempts and becomes "1.5;2;3", which gives
            // (1.5, 2, 3). Any part that still fails comes back as 0.
            result = TryParse(strJsonElement.Replace(',', '.').Split(';'), out isOk);
            return result;
        }

        private static (float pos, float pos2, float pos3) TryParse(string[] split, out bool ok)
        {
            // The non-short-circuit & runs every TryParse, so all three out values are assigned,
            // and ok is true only when all three succeed.
            ok = float.TryParse(split[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float posX) &
                         float.TryParse(split[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float posY) &
                         float.TryParse(split[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float posZ);
            return (posX, posY, posZ);
        }

        public static (int pos, int pos2, int pos3) GetPositionsMicroStep(this JsonElement jsonElement)
        {
            string strJsonElement = jsonElement.ToString();

            (int pos, int pos2, int pos3) result = TryParseInt(strJsonElement.Split(';'), out bool isOk);
            if (isOk)
            {
                return result;
            }

            result = TryParseInt(strJsonElement.Replace('.', ',').Split(';'), out isOk);
            if (isOk)
            {
                return result;
            }

            result = TryParseInt(strJsonElement.Replace(',', '.').Split(';'), out isOk);
            return result;
        }

        private static (int pos, int pos2, int pos3) TryParseInt(string[] split, out bool ok)
        {
            // NumberStyles.Float lets "12.0" or "1e3" parse as 12 and 1000. "12.5" fails because
            // an int cannot hold the fraction.
            ok = int.TryParse(split[0], NumberStyles.Float, CultureInfo.InvariantCulture, out int posX) &
                 int.TryParse(split[1], NumberStyles.Float, CultureInfo.InvariantCulture, out int posY) &
                 int.TryParse(split[2], NumberStyles.Float, CultureInfo.InvariantCulture, out int posZ);
            return (posX, posY, posZ);
        }

        public static (byte[] color, byte[] colorMinus, ushort exposureTime, ushort delayAfter, bool preset) GetColors(this JsonElement jsonElement)
        {
            // The success flag is discarded, so any field that fails to parse comes back as 0 or
            // false.
            return TryParseColor(jsonElement.ToString().Split(';'), out bool _);
        }

        private static (byte[] color, byte[] colorMinus, ushort exposureTime, ushort delayAfter, bool preset) TryParseColor(string[] split, out bool ok)
        {
            ok = byte.TryParse(split[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out byte red) &
                 byte.TryParse(split[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out byte green) &
                 byte.TryParse(split[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out byte blue) &
                 byte.TryParse(split[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out byte redMinus) &
                 byte.TryParse(split[4], NumberStyles.Integer, CultureInfo.InvariantCulture, out byte greenMinus) &
                 byte.TryParse(split[5], NumberStyles.Integer, CultureInfo.InvariantCulture, out byte blueMinus) &
                 ushort.TryParse(split[6], NumberStyles.Integer, CultureInfo.InvariantCulture, out ushort exposureTime) &
                 ushort.TryParse(split[7], NumberStyles.Integer, CultureInfo.InvariantCulture, out ushort delayAfter) &
                 bool.TryParse(split[8], out bool preset);

            var color = new[] { red, green, blue };
            var colorMinus = new[] { redMinus, greenMinus, blueMinus };
            return (color, colorMinus, exposureTime, delayAfter, preset);
        }
    }
}
