/*
 * Loads and validates the instrument license. ReadLicenseFile returns the license XML, either read
 * as plain text or recovered by decrypting the file block by block with an embedded RSA public key
 * in the nested Uncyphered class. DeserializeLicenseFile turns that text into a LicenseInfo with
 * XmlSerializer and then calls CheckDataIntegrity, which rejects missing or out-of-range values
 * and computes the expiration date. Every failure along this path surfaces as a ManagedException
 * with the same missing-or-corrupted message, with details only in the trace log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Crypto.Parameters;
using CommonException.Data;
using CommonException;

namespace CommonData.Data
{
    /// <summary>
    /// Fields left null or zero by a missing element are caught by CheckDataIntegrity, not by the
    /// serializer.
    /// </summary>
    [XmlRoot("privinor", IsNullable = false)]
    public class LicenseInfo
    {
        /// <summary>
        /// check if the configuration contains only one thermocycler activated
        /// </summary>
        public bool isOnlyOneThermocycler => !Thermocyclers.thermocycler_1 && Thermocyclers.thermocycler_2 ||
                                                                           Thermocyclers.thermocycler_1 && !Thermocyclers.thermocycler_2;

        [XmlElement("copyright", IsNullable = true)]
        public string Copyright;

        [XmlElement("instrument_type", IsNullable = true)]
        public string InstrumentType;


        [XmlElement("serial_number", IsNullable = true)]
        public string SerialNumber;


        [XmlElement("expiration_date", IsNullable = true)]
        public string ExpirationDateString;
        /// <summary>
        /// Stays at the default DateTime until CheckDataIntegrity parses ExpirationDateString, so
        /// ExpirationDate is only meaningful after that call.
        /// </summary>
        private DateTime _licensedExpiration;

        [XmlElement("thermocyclers", IsNullable = true)]
        public ThermocyclersAccessRight Thermocyclers;

        /// <summary>
        /// Both flags are serialized as child elements named like the properties; a missing flag
        /// reads as false.
        /// </summary>
        public class ThermocyclersAccessRight
        {
            [XmlElement(IsNullable = false)]
            public bool thermocycler_1 { get; set; }

            [XmlElement(IsNullable = false)]
            public bool thermocycler_2 { get; set; }
        }

        /// <summary>
        /// interface to get computed expiration date
        /// </summary>
        public DateTime ExpirationDate => _licensedExpiration;

        /// <summary>
        /// CheckDataIntegrity does not examine this, so it may remain null after loading.
        /// </summary>
        [XmlElement("imfpanel", IsNullable = true)]
        public IMFPanel ImfPanel { get; set; }

        /// <summary>
        /// imf Panel solution
        /// </summary>
        public class IMFPanel
        {
            /// <summary>
            /// Each property maps to the dotted element name in its attribute and holds that
            /// element's text; none of them is required.
            /// </summary>
            [XmlElement("imfpanel.droplets.featureinfault")]
            public string FeatureInFault { get; set; }

            [XmlElement("imfpanel.droplets.instrumentinitializing")]
            public string InstrumentInitializing { get; set; }

            [XmlElement("imfpanel.droplets.instrumentpoweron")]
            public string InstrumentPowerOn { get; set; }

            [XmlElement("imfpanel.droplets.instrumentready")]
            public string InstrumentReady { get; set; }

            [XmlElement("imfpanel.droplets.instrumentstopped")]
            public string InstrumentStopped { get; set; }

            [XmlElement("imfpanel.droplets.instrumentstopping")]
            public string InstrumentStopping { get; set; }

            [XmlElement("imfpanel.loading.insertareaempty")]
            public string Loading_InsertAreaEmpty { get; set; }

            [XmlElement("imfpanel.loading.instrumentinitializing")]
            public string Loading_InstrumentInitializing { get; set; }

            [XmlElement("imfpanel.loading.instrumentpowerOn")]
            public string Loading_InstrumentPowerOn { get; set; }

            [XmlElement("imfpanel.loading.instrumentstopped")]
            public string Loading_InstrumentStopped { get; set; }

            [XmlElement("imfpanel.loading.nctfullyinserted")]
            public string Loading_NctFullyInserted { get; set; }

            [XmlElement("imfpanel.loading.nctloading")]
            public string Loading_NctLoading { get; set; }

            [XmlElement("imfpanel.loading.nctretrieving")]
            public string Loading_NctRetrieving { get; set; }

            [XmlElement("imfpanel.loading.nctunloading")]
            public string Loading_NctUnloading { get; set; }

            [XmlElement("imfpanel.loading.waitnctinsertion")]
            public string Loading_WaitNctInsertion { get; set; }

            [XmlElement("imfpanel.logo.instrumentpoweron")]
            public string Logo_InstrumentPowerOn { get; set; }

            [XmlElement("imfpanel.powerbutton.instrumentinitializing")]
            public string PowerButton_InstrumentInitializing { get; set; }

            [XmlElement("imfpanel.powerbutton.instrumentpoweron")]
            public string PowerButton_InstrumentPowerOn { get; set; }

            [XmlElement("imfpanel.powerbutton.instrumentready")]
            public string PowerButton_InstrumentReady { get; set; }

            [XmlElement("imfpanel.status.featureinfault")]
            public string Status_FeatureInFault { get; set; }

            [XmlElement("imfpanel.status.featureinwarning")]
            public string Status_FeatureInWarning { get; set; }

            [XmlElement("imfpanel.status.instrumentinitializing")]
            public string Status_InstrumentInitializing { get; set; }

            [XmlElement("imfpanel.status.instrumentpoweron")]
            public string Status_InstrumentPowerOn { get; set; }

            [XmlElement("imfpanel.status.instrumentready")]
            public string Status_InstrumentReady { get; set; }

            [XmlElement("imfpanel.status.instrumentstopped")]
            public string Status_InstrumentStopped { get; set; }

            [XmlElement("imfpanel.status.instrumentstopping")]
            public string Status_InstrumentStopping { get; set; }
        }

        /// <summary>
        /// An absent element leaves this at 0, which fails the 1 to 8 range check.
        /// </summary>
        [XmlElement("levels_in_lift_count", IsNullable = false)]
        public int LevelsInLiftCount;

        /// <summary>
        /// Read from a channels_index element holding one channel element per LED id; the list must
        /// be present and non-empty.
        /// </summary>
        [XmlArray("channels_index", IsNullable = false)]
        [XmlArrayItem("channel", IsNullable = false)]
        public List<CommonDataEnumTypes.FlashLedsID> Channels;

        /// <summary>
        /// Validates in order: the channel list, the four required strings, the expiration date
        /// format, the thermocycler pair and the lift level count. Each failure logs a trace error
        /// and throws, and the outer catch turns any exception from the try into a ManagedException
        /// after resetting fields.
        /// </summary>
        public void CheckDataIntegrity()
        {
            // Throws only when the string is null; an empty string passes.
            void checkStringIsNotNull(string field)
            {
                if (field == null)
                {
                    Trace.TraceError("Error in license: no " + field);
                    throw new Exception();
                }
            }

            try
            {
                if (Channels == null)
                {
                    Trace.TraceError("Error in license: channels_index empty");
                    throw new Exception();
                }
                if (Channels.Count() == 0)
                {
                    Trace.TraceError("Error in license: channels_index not enough value");
                    throw new Exception();
                }
                checkStringIsNotNull(Copyright);
                checkStringIsNotNull(InstrumentType);
                checkStringIsNotNull(SerialNumber);
                checkStringIsNotNull(ExpirationDateString);
                try
                {
                    // Uses the exact format with invariant culture, so a value with a time part or
                    // other separators fails and is reported along with the text that was read.
                    _licensedExpiration = DateTime.ParseExact(ExpirationDateString, "yyyy-MM-dd",
                        CultureInfo.InvariantCulture);
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Error in license: expiration date conversion in format yyyy-MM-dd, read \""
                        + ExpirationDateString + "\": " + ex.Message);
                    throw new Exception();
                }
                // The outer test skips the case where both are true; inside it, the exclusive-or
                // property accepts one true and one false. So true-true, true-false and false-true
                // pass, and only false-false is rejected.
                if (!Thermocyclers.thermocycler_1 || !Thermocyclers.thermocycler_2)
                {
                    if (!isOnlyOneThermocycler)
                    {
                        Trace.TraceError("Error in license: thermocycler configuration has only to be true-true, true-false or false-true");
                        throw new Exception();
                    }
                }
                if (LevelsInLiftCount < 1 || LevelsInLiftCount > 8)
                {
                    Trace.TraceError(
                        $"Error in license: LevelsInLiftCount value={LevelsInLiftCount} not between 1..8");
                    throw new Exception();
                }
            }
            catch
            {
                // Leaves the object in a fallback state (no channels, a fixed expiration date and
                // one lift level) before raising the license error.
                Channels = new List<CommonDataEnumTypes.FlashLedsID>();
                _licensedExpiration = DateTime.ParseExact("2020-01-01", "yyyy-MM-dd",
                    CultureInfo.InvariantCulture);
                LevelsInLiftCount = 1;
                throw new ManagedException(
                    ErrorCodes.InternalApllicationError,
                    "License file is missing or corrupted"
                );
            }
        }

        /// <summary>
        /// Recovers license text from a file encrypted as fixed-size RSA blocks; all of its members
        /// are static.
        /// </summary>
        private class Uncyphered
        {
            /// <summary>
            /// Block length in bytes; the file is cut into slices of this size and each slice is
            /// decrypted on its own.
            /// </summary>
            private const int buffer_size = 256;

            /// <summary>
            /// PEM text parsed on each DecryptWithPublicKey call; it must read as RSA public key
            /// parameters.
            /// </summary>
            private const string public_key = "-----BEGIN PUBLIC KEY-----" +
                    "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAt9AT+rJwAEAaEAEVx/4" +
                    "32ltviAiNddzO2qiXmfVsacN9JfpOsyM9Q4+3l0/xbNdAJOon42Lq7us45CApeT/" +
                    "H0MzQAFUFyBqIEhopnfVaOOfeFN7dixSpk9Oc6Dz10OTdINkQfs2z4EuL5xzjSm" +
                    "1RpMZo9jwj0t0QI9LUrM6oYFQKWoq4xM8CycfmTW3Nw+U/8OFhzzaDM42q8Jiahz" +
                    "BFRqR/I4Hw/tGGeNWkXi4qC7cYUXpMLE0EYx6PITEygVf12xSaTM0d5vVIyA6LG2" +
                    "mumqbYioCeUcAR6jjn/NhTtXmNhhTmhucrR1EC/AtD5AgTrZMCMo8pyK2eIDyTBs" +
                    "9pvQIDAQAB" +
                    "-----END PUBLIC KEY-----";
            /// <summary>
            /// Runs the raw RSA engine in decrypt mode with the public key over one block and
            /// decodes the result as UTF-8. Any failure is written to the console and yields null.
            /// </summary>
            private static string DecryptWithPublicKey(byte[] encryptedText, string publicKey)
            {
                try
                {
                    var byteText = encryptedText;
                    var key = (RsaKeyParameters)new PemReader(new StringReader(publicKey)).ReadObject();
                    var engine = new RsaEngine();

                    // Decrypt the message using the public key
                    engine.Init(false, key);
                    var clearText = engine.ProcessBlock(byteText, 0, byteText.Length);

                    return Encoding.UTF8.GetString(clearText);
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Exception: " + e.Message);
                    return null;
                }
            }

            /// <summary>
            /// Keeps line feed, form feed, letters and every character from space up to code 255;
            /// it drops other control characters and non-letter characters above 255 from the
            /// decrypted text.
            /// </summary>
            private static bool keepChar(char c)
            {
                return c == '\n' || c == '\f' ||
                    (char.GetUnicodeCategory(c) == System.Globalization.UnicodeCategory.UppercaseLetter
                         || char.GetUnicodeCategory(c) == System.Globalization.UnicodeCategory.LowercaseLetter
                         || c == '-' || c == '+' || c == '=' || c == '/' || c == ':' || c == '<' || c == '>' || c == ',' || c == '.' || c == ' '
                         || (c >= ' ' && c <= 255)
                         );
            }

            /// <summary>
            /// Copies the given block of the file into the 256-byte buffer, decrypts it and filters
            /// it through keepChar. A negative block number or one above the block count returns an
            /// empty string.
            /// </summary>
            private static string DecryptWithBouncyBlock(byte[] encryptedText, int block)
            {
                byte[] buffer = new byte[buffer_size];
                int LastBlock = encryptedText.Length / buffer.Length;
                int LastBlockSize = encryptedText.Length % buffer.Length;
                // Example: a 512-byte file gives LastBlock 2, LastBlockSize 0 and BlockCount 2, so
                // blocks 0 and 1 each copy a full 256 bytes.
                int BlockCount = LastBlock + (LastBlockSize == 0 ? 0 : 1);
                if (block < 0 || block > BlockCount) return "";
                int copySize = (block > LastBlock ? LastBlockSize : buffer.Length);
                Array.Copy(encryptedText, block * buffer_size, buffer, 0, copySize);
                var str = DecryptWithPublicKey(buffer, public_key).ToList();
                str.RemoveAll(c => !keepChar(c));
                return string.Join("", str);
            }

            /// <summary>
            /// Reads the whole file, decrypts each block in order and joins the filtered texts; an
            /// empty result becomes null so ReadLicenseFile can report it.
            /// </summary>
            public static string DecryptWithBouncy(string licenseFile)
            {
                var encryptedText = File.ReadAllBytes(licenseFile);
                // Ceiling of file length over block size; for a 512-byte file this is 2.
                int blockCount = (int)Math.Ceiling(encryptedText.Length / (float)buffer_size);
                StringBuilder str = new StringBuilder();
                for (int block = 0; block < blockCount; block++)
                {
                    str.Append(DecryptWithBouncyBlock(encryptedText, block));
                }
                return str.Length > 0 ? str.ToString() : null;
            }
        }
        /// <summary>
        /// Returns license XML text from the path. A missing file throws the license error, a plain
        /// file is returned as read, and an encrypted one is decrypted. A null decryption result or
        /// any exception during decryption is logged and rethrown as the same license error.
        /// </summary>
        public static string ReadLicenseFile(string licenseFile, bool isCryptedFile)
        {
            if (!File.Exists(licenseFile))
            {
                throw new ManagedException(
                    ErrorCodes.InternalApllicationError,
                    "License file is missing or corrupted"
                );

            }
            if (!isCryptedFile)
            {
                return File.ReadAllText(licenseFile);
            }
            try
            {
                var result = Uncyphered.DecryptWithBouncy(licenseFile);
                if (result != null)
                {
                    return result;
                }
                throw new Exception("License file error: Uncrypted content impossible");
            }
            catch (Exception e)
            {
                Trace.TraceError("License file error: Uncrypted error : "+e.Message);
                throw new ManagedException(
                    ErrorCodes.InternalApllicationError,
                    "License file is missing or corrupted"
                );
            }
        }

        /// <summary>
        /// Deserializes the XML text and validates it; malformed XML is logged and rethrown as the
        /// license error, and validation failures come from CheckDataIntegrity.
        /// </summary>
        public static LicenseInfo DeserializeLicenseFile(string licenseFileContentXML)
        {
            XmlSerializer mySerializer = new XmlSerializer(typeof(LicenseInfo));
            LicenseInfo myObject = null;
            try
            {
                using (StringReader xmlLoader = new StringReader(licenseFileContentXML))
                    myObject = mySerializer.Deserialize(xmlLoader) as LicenseInfo;
            }
            catch(Exception e)
            {
                Trace.TraceError("License file error: "+e.Message);
                throw new ManagedException(
                    ErrorCodes.InternalApllicationError,
                    "License file is missing or corrupted"
                );
            }
            // Validation is skipped when the serializer returns no LicenseInfo, in which case null
            // is returned.
            myObject?.CheckDataIntegrity();
            return myObject;
        }


    }
}
