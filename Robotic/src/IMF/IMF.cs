/*
 * Drives the instrument's front-panel light areas over a board driver, turning instrument events
 * into per-area colour or blink commands. An event is looked up in `_imfEventTable` to find the
 * areas it lights. For each area, colours come from a licence panel object when one is set and has
 * a property for that (event, area) pair; otherwise they come from the `IMFPanel.{area}.{event}`
 * parameter. `SetColor` and `SetBlink` send the board commands and pass any `IManagedException` on
 * through `NotifyFeaturesInFault`. `IMFBoardDriver` must be assigned before any method that talks
 * to the board is called.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using CommonData.Data;
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using CommunicationPocos;
using ExtensionMethods;
using Parameters.Interface;
using Robotic.BoardCommunication;
using Robotic.BoardCommunication.Data;

namespace Robotic.IMF
{
    public class IMF : IIMF
    {
        /// <summary>
        /// Colours decoded from a licence-panel string by `ParseXmlToColors`; each colour array
        /// holds red, green and blue, in that order.
        /// </summary>
        public class Colors
        {
            public byte[] Color1 { get; set; }
            public byte[] Color2 { get; set; }
            public ushort Delay1 { get; set; }
            public ushort Delay2 { get; set; }
            public bool Blink { get; set; }
        }

        private IBoardDriver _imfBoardDriver;
        private readonly IParametersManager _parametersManager;
        /// <summary>
        /// Maps each supported event to the areas it lights; `SetAreasStates` and `LoadParameters`
        /// both walk this table.
        /// </summary>
        private readonly Dictionary<ImfEvent, List<ImfArea>> _imfEventTable;
        /// <summary>
        /// Last event whose areas were all processed, so a repeated call with the same event sends
        /// nothing.
        /// </summary>
        private ImfEvent _lastEventSend;

        /// <summary>
        /// Optional licence data; when its `ImfPanel` is null, every area falls back to the
        /// parameter manager.
        /// </summary>
        private LicenseInfo _licenseInfos;


        public IBoardDriver IMFBoardDriver
        {
            get => _imfBoardDriver;
            set => _imfBoardDriver = value;
        }


        /// <summary>
        /// Raised by `SetColor` and `SetBlink` when the board driver throws an `IManagedException`;
        /// other exception types are swallowed without notice.
        /// </summary>
        public event Action<IManagedException> NotifyFeaturesInFault;
 

        public LicenseInfo LicenseInfos 
        {
            get => _licenseInfos;
            set => _licenseInfos = value;
        }

        /// <summary>
        /// Runs the external `MCP2200_IMF_Config.exe AutoConfig` tool with board communication
        /// stopped. It then waits for the COM port to vanish and come back, and only traces the
        /// outcome. It does not restart communication itself. Any exception, including a null
        /// driver, is traced and swallowed.
        /// </summary>
        private void SetUpUsbMCP2200()
        {
            try
            {
                // Stop communication in order to be able to configure MCP2200
                _imfBoardDriver.StopCom();

                ProcessStartInfo start = new("MCP2200_IMF_Config.exe")
                {
                    Arguments = "AutoConfig"
                };
                Process proc = new();
                start.UseShellExecute = false;
                start.RedirectStandardOutput = true;
                start.RedirectStandardError = true;
                proc.StartInfo = start;
                proc.Start();
                // Waits at most 5000 ms; the reads below still run whether or not the tool has
                // exited.
                proc.WaitForExit(5000);

                string output = proc.StandardOutput.ReadToEnd();
                output += proc.StandardError.ReadToEnd();
                Console.WriteLine(output);
                // Drops one trailing CRLF so the traced text does not end with an empty line;
                // output of two characters or fewer is left as is.
                if (output.Length > 2 && output[^2] == '\r' && output[^1] == '\n')
                {
                    output = output[..^2];
                }

                Stopwatch chrono = new();
                // Check the removal of COM port for a maximum of 500 ms
                chrono.Start();
                // Polls every 20 ms until the port disappears or 500 ms pass; a timeout is only
                // traced, not treated as an error.
                while (IMFBoardDriver.IsPortComAvailable() && chrono.ElapsedMilliseconds < 500)
                {
                    Task.Delay(20).Wait();
                }

                chrono.Stop();
                if (chrono.ElapsedMilliseconds < 500)
                {
                    Trace.TraceInformation($"IMF port COM unavailable {chrono.ElapsedMilliseconds} ms after MCP2200 setup");
                }
                else
                {
                    Trace.TraceInformation($"IMF port COM not seen unavailable after MCP2200 setup!");
                }

                // Wait for COM port re-enability for a maximum of 1s
                chrono.Reset();
                chrono.Start();
                // Second phase: polls every 20 ms for up to 1 s until the port is listed again.
                while (!IMFBoardDriver.IsPortComAvailable() && chrono.ElapsedMilliseconds < 1000)
                {
                    Task.Delay(20).Wait();
                }

                chrono.Stop();
                if (chrono.ElapsedMilliseconds < 1000)
                {
                    Trace.TraceInformation($"IMF port COM available {chrono.ElapsedMilliseconds} ms after having been unavailable");
                }
                else
                {
                    Trace.TraceInformation($"IMF port COM not seen available after MCP2200 setup!");
                }

                Trace.TraceInformation("IMF - SetUpUsbMCP2200", output);
            }
            catch (Exception exc)
            {
                Trace.TraceError("IMF - SetUpUsbMCP2200 Exception!", exc.Message);
            }
        }

        /// <summary>
        /// Names the `ImfPanel` property read for an (event, area) pair; pairs missing here, such
        /// as any Loading or PowerButton area, always use the parameter manager even when a licence
        /// panel is present.
        /// </summary>
        private Dictionary<(ImfEvent, ImfArea),string> _imfEventToImfPanelPropertyMap = new Dictionary<(ImfEvent, ImfArea),string>()
        {
            { (ImfEvent.FeatureInFault,ImfArea.Droplets),"FeatureInFault"},
            { (ImfEvent.FeatureInFault,ImfArea.Status),"Status_FeatureInFault"},
            { (ImfEvent.FeatureInWarning,ImfArea.Status),"Status_FeatureInWarning"},
            { (ImfEvent.InstrumentInitializing,ImfArea.Droplets),"InstrumentInitializing"},
            { (ImfEvent.InstrumentInitializing,ImfArea.Status),"Status_InstrumentInitializing"},
            { (ImfEvent.InstrumentPowerOn,ImfArea.Droplets),"InstrumentPowerOn"},
            { (ImfEvent.InstrumentPowerOn,ImfArea.Status),"Status_InstrumentPowerOn"},
            { (ImfEvent.InstrumentReady,ImfArea.Droplets),"InstrumentReady"},
            { (ImfEvent.InstrumentReady,ImfArea.Status),"Status_InstrumentReady"},
            { (ImfEvent.InstrumentStopped,ImfArea.Droplets),"InstrumentStopped"},
            { (ImfEvent.InstrumentStopped,ImfArea.Status),"Status_InstrumentStopped"},
            { (ImfEvent.InstrumentStopping,ImfArea.Droplets),"InstrumentStopping"},
            { (ImfEvent.InstrumentStopping,ImfArea.Status),"Status_InstrumentStopping"},
            { (ImfEvent.InstrumentPowerOn,ImfArea.Logo),"Logo_InstrumentPowerOn"},
        };

        public IMF(IParametersManager parametersManager)
        {
            _parametersManager = parametersManager;
            _imfEventTable = new Dictionary<ImfEvent, List<ImfArea>>();
            _imfEventTable.Add(ImfEvent.InstrumentPowerOn,
                new List<ImfArea> { ImfArea.Logo, ImfArea.Status, ImfArea.Loading, ImfArea.PowerButton, ImfArea.Droplets });
            _imfEventTable.Add(ImfEvent.WaitNctInsertion, new List<ImfArea> { ImfArea.Loading });
            _imfEventTable.Add(ImfEvent.NctFullyInserted, new List<ImfArea> { ImfArea.Loading });
            _imfEventTable.Add(ImfEvent.NctLoading, new List<ImfArea> { ImfArea.Loading });
            _imfEventTable.Add(ImfEvent.NctUnloading, new List<ImfArea> { ImfArea.Loading });
            _imfEventTable.Add(ImfEvent.NctRetrieving, new List<ImfArea> { ImfArea.Loading });
            _imfEventTable.Add(ImfEvent.InsertAreaEmpty, new List<ImfArea> { ImfArea.Loading });
            _imfEventTable.Add(ImfEvent.InstrumentStopped, new List<ImfArea> { ImfArea.Status, ImfArea.Loading, ImfArea.Droplets });

            _imfEventTable.Add(ImfEvent.InstrumentReady, new List<ImfArea> { ImfArea.Status, ImfArea.PowerButton, ImfArea.Droplets });
            _imfEventTable.Add(ImfEvent.FeatureInWarning, new List<ImfArea> { ImfArea.Status });
            _imfEventTable.Add(ImfEvent.FeatureInFault, new List<ImfArea> { ImfArea.Status, ImfArea.Droplets });
            _imfEventTable.Add(ImfEvent.InstrumentInitializing, new List<ImfArea> { ImfArea.Status, ImfArea.Loading, ImfArea.PowerButton, ImfArea.Droplets });
            _imfEventTable.Add(ImfEvent.InstrumentStopping, new List<ImfArea> { ImfArea.Status, ImfArea.Droplets });
            // A cast of -1 so that the first `SetAreasStates` call, for any event whose value is
            // not -1, is not skipped as a repeat.
            _lastEventSend = (ImfEvent)(-1);
        }

        public void SetFeaturesInFault(IManagedException reason)
        {
            NotifyFeaturesInFault?.Invoke(reason);
        }

        /// <summary>
        /// Sends one steady RGB colour to an area; (0,0,0) switches it off. Board failures are
        /// caught here, so callers never see them.
        /// </summary>
        public void SetColor(ImfArea areaID, byte red, byte green, byte blue)
        {
            try
            {
                BData_A_WriteSetColor receivedData = new BData_A_WriteSetColor
                {
                    sArea = areaID,
                    sRed = red,
                    sGreen = green,
                    sBlue = blue
                };

                _imfBoardDriver.ExecuteBoardCommand(receivedData);
            }
            catch (Exception e)
            {
                if (e is IManagedException exception)
                {
                    SetFeaturesInFault(exception);
                }
            }
        }

        /// <summary>
        /// Sends a two-colour blink: the area shows colour 1 for `delay1`, then colour 2 for
        /// `delay2`. Errors are handled as in `SetColor`.
        /// </summary>
        public void SetBlink(ImfArea areaID, byte red1, byte green1, byte blue1, byte red2, byte green2, byte blue2, ushort delay1, ushort delay2)
        {
            try
            {
                BData_B_WriteSetBlink receivedData = new BData_B_WriteSetBlink
                {
                    sArea = areaID,
                    sRed1 = red1,
                    sGreen1 = green1,
                    sBlue1 = blue1,
                    sRed2 = red2,
                    sGreen2 = green2,
                    sBlue2 = blue2,
                    sDelay1 = delay1,
                    sDelay2 = delay2
                };

                _imfBoardDriver.ExecuteBoardCommand(receivedData);
            }
            catch (Exception e)
            {
                if (e is IManagedException exception)
                {
                    SetFeaturesInFault(exception);
                }
            }
        }



        /// <summary>
        /// Lights every area listed for the event, then records the event. An event missing from
        /// `_imfEventTable` throws `KeyNotFoundException`. A parse or parameter error also escapes,
        /// leaving `_lastEventSend` unchanged so the same event can be retried.
        /// </summary>
        public void SetAreasStates(ImfEvent imfEvent)
        {
            if (imfEvent == _lastEventSend)
            {
                return;
            }
            Trace.TraceInformation("IMF - SetAreasStates", imfEvent);
            // Example: `InstrumentReady` lights Status, PowerButton and Droplets. With a licence
            // panel, Status and Droplets read the `Status_InstrumentReady` and `InstrumentReady`
            // properties. PowerButton reads the `IMFPanel.PowerButton.InstrumentReady` parameter.
            foreach (ImfArea area in _imfEventTable[imfEvent])
            {
                if(_licenseInfos?.ImfPanel is not null
                    && _imfEventToImfPanelPropertyMap.TryGetValue((imfEvent,area), out string? propName))
                {
                    // If the property is absent or not a string, nothing is sent for this area and
                    // there is no fallback to parameters.
                    if (_licenseInfos.ImfPanel.GetType().GetProperty(propName)?.GetValue(_licenseInfos.ImfPanel) is string value)
                    {
                        var c = ParseXmlToColors(value);
                        if (c.Blink)
                        {
                            SetBlink(area, c.Color1[0], c.Color1[1], c.Color1[2], c.Color2[0], c.Color2[1], c.Color2[2], c.Delay1, c.Delay2);
                        }
                        else
                        {
                            SetColor(area, c.Color1[0], c.Color1[1], c.Color1[2]);
                        }
                    }
                }
                else
                {
                    (byte[] color1, byte[] color2, ushort blinkDelay1, ushort blinkDelay2, bool blink) = _parametersManager.GetParameter($"IMFPanel.{area}.{imfEvent}").GetValue()!.GetColors();

                    if (blink)
                    {
                        SetBlink(area, color1[0], color1[1], color1[2], color2[0], color2[1], color2[2], blinkDelay1, blinkDelay2);
                    }
                    else
                    {
                        SetColor(area, color1[0], color1[1], color1[2]);
                    }
                }
            }

            // Set even when board commands failed, because `SetColor` and `SetBlink` catch those
            // failures.
            _lastEventSend = imfEvent;
        }

        /// <summary>
        /// Expects nine ';'-separated fields: r1;g1;b1;r2;g2;b2;delay1;delay2;blink. Example:
        /// "255;0;0;0;0;255;500;500;true" gives red then blue, 500 each, blinking. Fewer fields
        /// throw `IndexOutOfRangeException`; a value such as 256 for a colour throws
        /// `OverflowException`.
        /// </summary>
        private Colors ParseXmlToColors(string xmlValue)
        {
            var chunks = xmlValue.Split(';');
            var result = new Colors();
            result.Color1 = new[] { byte.Parse(chunks[0]), byte.Parse(chunks[1]), byte.Parse(chunks[2]) };
            result.Color2 = new[] { byte.Parse(chunks[3]), byte.Parse(chunks[4]), byte.Parse(chunks[5]) };
            result.Delay1 = ushort.Parse(chunks[6]);
            result.Delay2 = ushort.Parse(chunks[7]);
            result.Blink = bool.Parse(chunks[8]);
            return result;
        }

        public void TurnOffArea(ImfArea areaID)
        {
            SetColor(areaID, 0, 0, 0);
        }

        /// <summary>
        /// Switches off every value defined in `ImfArea`, one board command each, not only the
        /// areas used in `_imfEventTable`.
        /// </summary>
        public void TurnOffIMF()
        {
            foreach (ImfArea area in typeof(ImfArea).GetEnumValues())
            {
                TurnOffArea(area);
            }
        }

        /// <summary>
        /// Optionally reconfigures the USB bridge, then reads and decodes the colour parameter of
        /// every (area, event) pair in `_imfEventTable`. The decoded values are discarded; this
        /// only proves they all load.
        /// </summary>
        public void LoadParameters(bool setUpMcp2200 = true)
        {
            if (setUpMcp2200)
            {
                SetUpUsbMCP2200();
            }

            // Flattens the table, e.g. `InstrumentStopped` adds (Status, InstrumentStopped),
            // (Loading, InstrumentStopped) and (Droplets, InstrumentStopped).
            List<(ImfArea, ImfEvent)> imfAreaIdEventIdList = new List<(ImfArea, ImfEvent)>();
            foreach (KeyValuePair<ImfEvent, List<ImfArea>> eventIdAreaList in _imfEventTable)
            {
                foreach (ImfArea areaId in eventIdAreaList.Value)
                {
                    imfAreaIdEventIdList.Add((areaId, eventIdAreaList.Key));
                }
            }

            try
            {
                foreach ((ImfArea areaId, ImfEvent eventId) in imfAreaIdEventIdList)
                {
                    _parametersManager.GetParameter($"IMFPanel.{areaId}.{eventId}").GetValue()!.GetColors();
                }
            }
            catch (Exception e)
            {
                Trace.TraceError("Impossible to read IMF parameter : " + e.Message);
                // The first unreadable parameter stops the check; the cause is only traced, and
                // callers get a single `ErrorLoadingParameter` error.
                throw new ManagedException(ErrorCodes.ErrorLoadingParameter, "Impossible to load a parameter");
            }
        }

        public bool IMFModule_Simulation()
        {
            throw new NotImplementedException("IMFModule_Simulation : function should only be used for simulation setting");
        }
    }
}
