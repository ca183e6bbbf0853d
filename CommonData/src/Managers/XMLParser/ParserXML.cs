/*
 * Turns XML text into a thermocycling, pressure or scanning program and validates it. Each parse
 * method deserializes with a serializer built once in the constructor and wraps any failure in a
 * ManagedException. It then checks the raw text for required elements, then checks the resulting
 * object, and each overload adds range checks after those. The public properties hold the latest
 * result, which ConvertThermocyclingProgramToListOfStep later expands into a flat step sequence.
 */
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace CommonData.Managers.XMLParser
{
    /// <summary>
    /// Parses the content of a XML file into a ThermoCycle, a PressureCycle or a ScanningForm.
    /// </summary>
    public class ParserXML
    {
        /// <summary>
        /// Created once in the constructor and reused by every parse call of the matching kind.
        /// </summary>
        private XmlSerializer _thermocyclingProgram;
        private XmlSerializer _pressureProgram;
        private XmlSerializer _scanningProgram;

        /// <summary>
        /// Set as soon as deserialization succeeds, before validation. A failed check therefore
        /// still leaves the new object here, while a deserialization error keeps the previous one.
        /// </summary>
        public ThermoCycle ThermocyclingProgram { get; set; }

        public PressureCycle PressureProgram { get; set; }

        public ScanningForm ScanningProgram { get; set; }

        /// <summary>
        /// Starts with empty programs so the properties are non-null before any parse.
        /// </summary>
        public ParserXML()
        {
            ThermocyclingProgram = new ThermoCycle();
            PressureProgram = new PressureCycle();
            ScanningProgram = new ScanningForm();

            _thermocyclingProgram = new XmlSerializer(typeof(ThermoCycle));
            _pressureProgram = new XmlSerializer(typeof(PressureCycle));
            _scanningProgram = new XmlSerializer(typeof(ScanningForm));
        }

        /// <summary>
        /// Parses the file content into a ThermocyclingProgram object.
        /// </summary>
        /// <param name="content"></param>
        /// <exception cref="ManagedException"></exception>
        public void ParseXMLContentToThermocyclingProgram(string content)
        {
            // For malformed XML, XmlSerializer throws InvalidOperationException with the detail in
            // InnerException, so that inner message is appended. For a null content,
            // StringReader's ArgumentNullException is wrapped the same way.
            try
            {
                using (StringReader reader = new(content))
                {
                    ThermocyclingProgram = _thermocyclingProgram.Deserialize(reader) as ThermoCycle;
                }
            }
            catch (Exception ex)
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, $"Invalid XML file content.\n{ex.InnerException?.Message}");
            }

            // The raw-text check comes first because XmlSerializer leaves absent elements at their
            // default values. An object alone cannot tell a missing temperature from a zero.
            CheckThermocyclingProgramContent(content);
            CheckThermocyclingProgram();
        }

        /// <summary>
        /// Parses the file content into a ThermocyclingProgram object, and checks that the temperatures are inside the limits.
        /// </summary>
        /// <param name="content"></param>
        /// <param name="tempMin"></param>
        /// <param name="tempMax"></param>
        /// <exception cref="ManagedException"></exception>
        public void ParseXMLContentToThermocyclingProgram(string content, float tempMin, float tempMax)
        {
            // Range checks run only after the structural checks in the single-argument overload
            // have passed.
            ParseXMLContentToThermocyclingProgram(content);
            CheckTemperaturesConsistency(tempMin, tempMax);
        }

        /// <summary>
        /// Parses the file content into a PressureProgram object.
        /// </summary>
        /// <param name="content"></param>
        /// <exception cref="ManagedException"></exception>
        public void ParseXMLContentToPressureProgram(string content)
        {
            try
            {
                using (StringReader reader = new(content))
                {
                    PressureProgram = _pressureProgram.Deserialize(reader) as PressureCycle;
                }
            }
            catch (Exception ex)
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, $"Invalid XML file content.\n{ex.InnerException?.Message}");
            }

            CheckPressureProgramContent(content);
            CheckPressureProgram();
        }

        /// <summary>
        /// Parses the file content into a PressureProgram object, and checks that the temperatures and the pressures are inside the limits.
        /// </summary>
        /// <param name="content"></param>
        /// <param name="tempMin"></param>
        /// <param name="tempMax"></param>
        /// <param name="pressureMax"></param>
        /// <exception cref="ManagedException"></exception>
        public void ParseXMLContentToPressureProgram(string content, float tempMin, float tempMax, float pressureMax)
        {
            ParseXMLContentToPressureProgram(content);
            CheckTemperaturesAndPressureConsistency(tempMin, tempMax, pressureMax);
        }

        /// <summary>
        /// Parses the file content into a ScanningProgram object.
        /// </summary>
        /// <param name="content"></param>
        /// <exception cref="ManagedException"></exception>
        public void ParseXMLContentToScanningProgram(string content)
        {
            try
            {
                using (StringReader reader = new(content))
                {
                    ScanningProgram = _scanningProgram.Deserialize(reader) as ScanningForm;
                }
            }
            catch (Exception ex)
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, $"Invalid XML file content.\n{ex.InnerException?.Message}");
            }

            CheckScanningProgramContent(content);
            CheckScanningProgram();
        }

        /// <summary>
        /// Parses the file content into a ScanningProgram object and checks that the illuminations are inside the limits.
        /// </summary>
        /// <param name="content"></param>
        /// <param name="exposureMin"></param>
        /// <param name="exposureMax"></param>
        /// <exception cref="ManagedException"></exception>
        public void ParseXMLContentToScanningProgram(string content, double exposureMin, double exposureMax)
        {
            ParseXMLContentToScanningProgram(content);
            CheckIlluminationConsistency(exposureMin, exposureMax);
        }

        /// <summary>
        /// Checks that the content of the file containing the thermocycling program has all the mandatory elements.
        /// </summary>
        /// <param name="content"></param>
        /// <exception cref="ManagedException"></exception>
        private static void CheckThermocyclingProgramContent(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return;
            }

            // These are plain substring searches on the whole text. One occurrence anywhere is
            // enough, including inside a comment.
            if (!content.Contains("<Duration>"))
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, "Invalid XML file content.\nDuration is missing");
            }

            if (!content.Contains("<TempHP>"))
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, "Invalid XML file content.\nTemperature is missing");
            }

            // Splitting on '<' gives each closing tag its own fragment. For example,
            // "<Step><TempHP>20</TempHP></Step>" yields "/TempHP>" once and "/Step>" once, so the
            // counts match. A step without its own TempHP makes the counts differ.
            string[] contentSplit = content.Split('<');
            int stepCount = contentSplit.Count(s => s.Contains("/Step>"));
            int tempCount = contentSplit.Count(s => s.Contains("/TempHP>"));
            if (tempCount != stepCount)
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, "Invalid XML file content.\nA step temperature is missing");
            }
        }

        /// <summary>
        /// Checks that the data of the thermocycling program makes sense.
        /// </summary>
        /// <exception cref="ManagedException"></exception>
        private void CheckThermocyclingProgram()
        {
            // A null result from the "as" cast or from deserialization is reported as invalid
            // content.
            if (ThermocyclingProgram == null)
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, "Invalid XML file content.");
            }

            // When both lists are null, the program is accepted with no further checks.
            if (ThermocyclingProgram.StepsList == null && ThermocyclingProgram.LoopsList == null)
            {
                return;
            }

            if (ThermocyclingProgram.StepsList == null)
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, "Invalid XML file content.\nSteps list is missing");
            }
            // Empty lists are rejected, so a program that reaches the checks below has at least
            // one step and one loop.
            if (ThermocyclingProgram.StepsList.Count == 0)
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, "Invalid XML file content.\nSteps list is empty");
            }
            if (ThermocyclingProgram.LoopsList == null)
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, "Invalid XML file content.\nLoops list is missing");
            }
            if (ThermocyclingProgram.LoopsList.Count == 0)
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, "Invalid XML file content.\nLoops list is empty");
            }



            // Duplicate ids shrink the distinct count. For example, ids 1, 2, 2 give 2 distinct
            // against a count of 3.
            if (ThermocyclingProgram.StepsList.Select(s => s.Id).Distinct().Count() != ThermocyclingProgram.StepsList.Count)
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, "Invalid XML file content.\nA step Id is inconsistent");
            }
            if (ThermocyclingProgram.LoopsList.Select(l => l.Id).Distinct().Count() != ThermocyclingProgram.LoopsList.Count)
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, "Invalid XML file content.\nA loop Id is inconsistent");
            }

            if (ThermocyclingProgram.StepsList.Any(s => s.SlopeHP < 0))
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, "Invalid XML file content.\nA slope is negative");
            }

            if (ThermocyclingProgram.LoopsList.Any(l => l.NbIter < 0))
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, "Invalid XML file content.\nA loop iteration is negative");
            }

            // A loop must not end before it starts. Equal start and end ids give a one-step loop.
            if (ThermocyclingProgram.LoopsList.Any(l => l.IdEndLoop < l.IdStartLoop))
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, "Invalid XML file content.\nA loop order is inconsistent");
            }
            // Only the start and end ids must name existing steps. Ids between them may be absent,
            // and the conversion below skips them.
            if (ThermocyclingProgram.LoopsList.Any(l => !ThermocyclingProgram.StepsList.Any(s => s.Id == l.IdStartLoop)))
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, "Invalid XML file content.\nA loop start is inconsistent");
            }
            if (ThermocyclingProgram.LoopsList.Any(l => !ThermocyclingProgram.StepsList.Any(s => s.Id == l.IdEndLoop)))
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, "Invalid XML file content.\nA loop end is inconsistent");
            }
        }

        /// <summary>
        /// Checks that the content of the file containing the pressure program has all the mandatory elements.
        /// </summary>
        /// <param name="content"></param>
        /// <exception cref="ManagedException"></exception>
        private static void CheckPressureProgramContent(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return;
            }

            if (!content.Contains("<Duration>"))
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, "Invalid XML file content.\nDuration is missing");
            }

            if (!content.Contains("<Pressure>"))
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, "Invalid XML file content.\nPressure is missing");
            }

            string[] contentSplit = content.Split('<');
            int stepCount = contentSplit.Count(s => s.Contains("/PStep>"));
            int pressureCount = contentSplit.Count(s => s.Contains("/Pressure>"));
            if (pressureCount != stepCount)
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, "Invalid XML file content.\nA pressure is missing");
            }
        }

        /// <summary>
        /// Checks that the data of the pressure program makes sense.
        /// </summary>
        /// <exception cref="ManagedException"></exception>
        private void CheckPressureProgram()
        {
            if (PressureProgram == null)
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, "Invalid XML file content.");
            }

            // A zero temperature counts as missing, since deserialization leaves an absent Value
            // at 0.
            if (PressureProgram.Temperature == null || PressureProgram.Temperature.Value == 0)
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, "Invalid XML file content.\nTemperature is missing");
            }
            if (PressureProgram.StepsList.Count == 0)
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, "Invalid XML file content.\nSteps list is empty");
            }

            if (PressureProgram.StepsList.Select(s => s.Id).Distinct().Count() != PressureProgram.StepsList.Count)
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, "Invalid XML file content.\nA step Id is inconsistent");
            }

            // Slopes must be zero or positive. Ids were already checked for duplicates the same
            // way as for thermocycling steps.
            if (PressureProgram.StepsList.Any(s => s.Slope < 0))
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, "Invalid XML file content.\nA slope is negative");
            }
        }

        /// <summary>
        /// Checks that the content of the file containing the scanning program has all the mandatory elements.
        /// </summary>
        /// <param name="content"></param>
        /// <exception cref="ManagedException"></exception>
        private static void CheckScanningProgramContent(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return;
            }

            // Channel maps these names to XML attributes, so the search finds the attribute names
            // anywhere in the text.
            if (!content.Contains("IlluminationID"))
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, "Invalid XML file content.\nIllumination Id is missing");
            }

            if (!content.Contains("ExposureTime"))
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, "Invalid XML file content.\nExposure time is missing");
            }
        }

        /// <summary>
        /// Checks that the data of the scanning program makes sense.
        /// </summary>
        /// <exception cref="ManagedException"></exception>
        private void CheckScanningProgram()
        {
            if (ScanningProgram == null)
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, "Invalid XML file content.");
            }

            if (ScanningProgram.Channels.Count == 0)
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, "Invalid XML file content.\nChannels list is empty");
            }

            // Each channel must name a real LED other than NA. The next check also forbids two
            // channels from using the same LED.
            if (ScanningProgram.Channels.Any(c => c.IlluminationID == CommonDataEnumTypes.FlashLedsID.NA))
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, "Invalid XML file content.\nA illumination Id is inconsistent");
            }
            if (ScanningProgram.Channels.Select(c => c.IlluminationID).Distinct().Count() != ScanningProgram.Channels.Count)
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, "Invalid XML file content.\nA illumination Id is inconsistent");
            }

            // The negative and zero cases carry separate messages, so together they require every
            // exposure time to be at least 1.
            if (ScanningProgram.Channels.Any(c => c.ExposureTime < 0))
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, "Invalid XML file content.\nAn exposure time is negative");
            }
            if (ScanningProgram.Channels.Any(c => c.ExposureTime == 0))
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, "Invalid XML file content.\nAn exposure time is inconsistent");
            }
        }

        /// <summary>
        /// Checks that each illumination time in the ScanningProgram respects the range.
        /// </summary>
        /// <param name="exposureMin"></param>
        /// <param name="exposureMax"></param>
        /// <exception cref="ManagedException"></exception>
        private void CheckIlluminationConsistency(double exposureMin, double exposureMax)
        {
            // Both bounds are inclusive. For example, with the range 10 to 500, the values 10 and
            // 500 pass and 501 fails.
            if (ScanningProgram.Channels.Any(c => c.ExposureTime < exposureMin || c.ExposureTime > exposureMax))
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, $"Invalid XML file content.\nAn exposure time is out of range [{exposureMin} - {exposureMax}]");
            }
        }

        /// <summary>
        /// Checks that the steps of the PressureProgram respect the temperature and the pressure ranges.
        /// </summary>
        /// <param name="tempMin"></param>
        /// <param name="tempMax"></param>
        /// <param name="pressureMax"></param>
        /// <exception cref="ManagedException"></exception>
        private void CheckTemperaturesAndPressureConsistency(float tempMin, float tempMax, float pressureMax)
        {
            // The temperature bounds are inclusive. Pressure needs only an upper bound because
            // PStep.Pressure is an unsigned value and cannot be below 0.
            if (PressureProgram.Temperature.Value < tempMin || PressureProgram.Temperature.Value > tempMax)
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, $"Invalid XML file content.\nTemperature is out of range [{tempMin} - {tempMax}]");
            }

            if (PressureProgram.StepsList.Any(s => s.Pressure > pressureMax))
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, $"Invalid XML file content.\nPressure is out of range [0 - {pressureMax}]");
            }
        }

        /// <summary>
        /// Checks that the steps of the ThermocyclingProgram respect the temperature range.
        /// </summary>
        /// <param name="tempMin"></param>
        /// <param name="tempMax"></param>
        /// <exception cref="ManagedException"></exception>
        private void CheckTemperaturesConsistency(float tempMin, float tempMax)
        {
            // Inclusive bounds are applied to the high-plate temperature of every step.
            if (ThermocyclingProgram.StepsList.Any(s => s.TempHP < tempMin || s.TempHP > tempMax))
            {
                throw new ManagedException(ErrorCodes.XMLFileContent_Invalid, $"Invalid XML file content.\nTemperature is out of range [{tempMin} - {tempMax}]");
            }
        }

        /// <summary>
        /// Converts the ThermocyclingProgram in a list of Steps, taking into account the Loops objects.
        /// </summary>
        /// <returns></returns>
        public List<Step> ConvertThermocyclingProgramToListOfStep()
        {
            // Walks StepsList in list order. A step outside every loop is added once. A step
            // inside a loop adds the loop's whole id range NbIter times, then skips past the last
            // step it added. Example: ids 1, 2, 3, 4 with a loop over 2 to 3 and NbIter 2 give 1,
            // 2, 3, 2, 3, 4. The same Step instances are added again, not copies.
            List<Step> ret = new();

            if (ThermocyclingProgram != null)
            {
                if (ThermocyclingProgram.StepsList == null)
                {
                    return ret;
                }

                // i is a position in StepsList, not a step id.
                int i = 0;
                while (i < ThermocyclingProgram.StepsList.Count)
                {
                    Step step = ThermocyclingProgram.StepsList[i];
                    // When loop ranges overlap, the first matching loop in LoopsList is used.
                    Loop loop = GetLoopByStepId(step.Id);

                    // If step not in loop.
                    if (loop == null)
                    {
                        ret.Add(step);
                        i++;
                        continue;
                    }

                    // If step in loop.
                    int? stepIndex = null;
                    // With NbIter 0, nothing is added and stepIndex stays null, which triggers the
                    // fallback below.
                    for (int indexIter = 0; indexIter < loop.NbIter; indexIter++)
                    {
                        // Ids run from start to end but stop at the id of the last step in the
                        // list, not at the largest id. Ids with no step are skipped.
                        for (int stepLoopId = loop.IdStartLoop; stepLoopId <= loop.IdEndLoop && stepLoopId <= ThermocyclingProgram.StepsList.Last().Id; stepLoopId++)
                        {
                            int? stepLoopIndex = GetIndStepByStepId((byte)stepLoopId);
                            if (stepLoopIndex != null)
                            {
                                ret.Add(ThermocyclingProgram.StepsList[stepLoopIndex.Value]);
                                // Ids rise in this loop, so stepIndex ends as the position of the
                                // highest existing id in the range.
                                stepIndex = stepLoopIndex;
                            }
                        }
                    }
                    if (stepIndex == null)
                    {
                        // Nothing was added, so the walk skips to the loop's end step. If that
                        // step cannot be found, it stays at i.
                        stepIndex = GetIndStepByStepId(loop.IdEndLoop) ?? i;
                    }
                    // Math.Max makes i advance by at least one, even when the loop's last step
                    // sits earlier in the list than the current position.
                    i = Math.Max(i + 1, stepIndex.Value + 1);

                    // --> Local Methods <--
                    int? GetIndStepByStepId(byte stepId)
                    {
                        if (ThermocyclingProgram.StepsList == null)
                        {
                            return null;
                        }
                        for (int j = 0; j < ThermocyclingProgram.StepsList.Count; j++)
                        {
                            if (ThermocyclingProgram.StepsList[j].Id == stepId)
                            {
                                return j;
                            }
                        }
                        return null;
                    }
                }
                // --> Local Methods <--
                Loop GetLoopByStepId(byte stepId)
                {
                    if (ThermocyclingProgram.LoopsList == null)
                    {
                        return null;
                    }
                    foreach (Loop loop in ThermocyclingProgram.LoopsList)
                    {
                        if ((stepId >= loop.IdStartLoop) && (stepId <= loop.IdEndLoop))
                        {
                            return loop;
                        }
                    }
                    return null;
                }
            }

            return ret;
        }
    }
}
