/*
 * Checks ParserXML on its three program kinds. Thermocycling loops are unrolled into a step list,
 * and pressure and scanning content is read into program objects. Values outside the given limits,
 * or malformed content, throw ManagedException with XMLFileContent_Invalid. Each range test parses
 * twice with one parser, first within limits and then with a narrower limit that refuses the same
 * content.
 */
using CommonData.Managers.XMLParser;
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using Xunit;

namespace Tests.CommonData;

public class ParserXMLTests
{
    /// <summary>
    /// Steps at 95, 60 and 72, with loop 1 running steps 2 to 3 twice.
    /// </summary>
    private const string Thermo =
        "<ThermoCycle><StepsList>" +
        "<Step Id=\"1\"><Duration>10</Duration><TempHP>95</TempHP><SlopeHP>2</SlopeHP></Step>" +
        "<Step Id=\"2\"><Duration>5</Duration><TempHP>60</TempHP><SlopeHP>2</SlopeHP></Step>" +
        "<Step Id=\"3\"><Duration>5</Duration><TempHP>72</TempHP><SlopeHP>2</SlopeHP></Step>" +
        "</StepsList><LoopsList>" +
        "<Loop Id=\"1\"><NbIter>2</NbIter><IdStartLoop>2</IdStartLoop><IdEndLoop>3</IdEndLoop></Loop>" +
        "</LoopsList></ThermoCycle>";

    /// <summary>
    /// Steps at pressures 1000 then 0, and a temperature value of 25.
    /// </summary>
    private const string Pressure =
        "<PressureCycle><StepsList>" +
        "<PStep Id=\"1\"><Duration>30</Duration><Pressure>1000</Pressure><Slope>50</Slope></PStep>" +
        "<PStep Id=\"2\"><Duration>30</Duration><Pressure>0</Pressure><Slope>50</Slope></PStep>" +
        "</StepsList><Temperature><Duration>60</Duration><Value>25</Value></Temperature></PressureCycle>";

    /// <summary>
    /// Illumination ids 1 and 5 at exposures 100 and 250.
    /// </summary>
    private const string Scanning =
        "<ScanningForm><Channels><Channel IlluminationID=\"1\" ExposureTime=\"100\" />" +
        "<Channel IlluminationID=\"5\" ExposureTime=\"250\" /></Channels></ScanningForm>";

    [Fact]
    public void Thermocycling_LoopIsUnrolled_AndTemperatureRangeIsChecked()
    {
        var parser = new ParserXML();
        parser.ParseXMLContentToThermocyclingProgram(Thermo, 4, 99);

        // NbIter counts every pass: step 1, then steps 2 to 3 twice, gives 1, 2, 3, 2, 3. A
        // maximum of 90 puts step 1's 95 out of range.
        Assert.Equal(new byte[] { 1, 2, 3, 2, 3 }, parser.ConvertThermocyclingProgramToListOfStep().Select(s => s.Id));
        AssertInvalid(() => parser.ParseXMLContentToThermocyclingProgram(Thermo, 4, 90));
    }

    [Fact]
    public void Thermocycling_LoopWithZeroIterations_KeepsTheStepsAfterIt()
    {
        var parser = new ParserXML();
        // With zero iterations the looped step 2 is dropped, and step 3 after it stays, giving 1,
        // 3.
        parser.ParseXMLContentToThermocyclingProgram(Thermo.Replace("<NbIter>2</NbIter><IdStartLoop>2</IdStartLoop><IdEndLoop>3</IdEndLoop>",
                                                                    "<NbIter>0</NbIter><IdStartLoop>2</IdStartLoop><IdEndLoop>2</IdEndLoop>"), 4, 99);

        Assert.Equal(new byte[] { 1, 3 }, parser.ConvertThermocyclingProgramToListOfStep().Select(s => s.Id));
    }

    [Fact]
    public void PressureCycle_IsRead_AndPressureRangeIsChecked()
    {
        var parser = new ParserXML();
        parser.ParseXMLContentToPressureProgram(Pressure, 4, 99, 1500);

        Assert.Equal(25, parser.PressureProgram.Temperature.Value);
        Assert.Equal(new ushort[] { 1000, 0 }, parser.PressureProgram.StepsList.Select(s => s.Pressure));
        // Lowering the last limit from 1500 to 500 puts step 1's 1000 out of range.
        AssertInvalid(() => parser.ParseXMLContentToPressureProgram(Pressure, 4, 99, 500));
    }

    [Fact]
    public void ScanningForm_MapsLedIds_AndExposureRangeIsChecked()
    {
        var parser = new ParserXML();
        parser.ParseXMLContentToScanningProgram(Scanning, 10, 300);

        Assert.Equal(new[] { FlashLedsID.Led1_Blue, FlashLedsID.Led5_Red }, parser.ScanningProgram.Channels.Select(c => c.IlluminationID));
        // A 200 limit refuses the second channel's exposure of 250.
        AssertInvalid(() => parser.ParseXMLContentToScanningProgram(Scanning, 10, 200));
    }

    /// <summary>
    /// The cases are: thermocycling XML cut off mid-step; a loop ending at step 2 when only step 1
    /// exists and has no SlopeHP; a pressure step with no Slope and no Temperature element; two
    /// channels sharing IlluminationID 2. The parse calls here pass no limits.
    /// </summary>
    [Theory]
    [InlineData("thermo", "<ThermoCycle><StepsList><Step Id=\"1\"><Duration>10</Duration>")]
    [InlineData("thermo", "<ThermoCycle><StepsList><Step Id=\"1\"><Duration>1</Duration><TempHP>9</TempHP></Step></StepsList>" +
                          "<LoopsList><Loop Id=\"1\"><NbIter>2</NbIter><IdStartLoop>1</IdStartLoop><IdEndLoop>2</IdEndLoop></Loop></LoopsList></ThermoCycle>")]
    [InlineData("pressure", "<PressureCycle><StepsList><PStep Id=\"1\"><Duration>3</Duration><Pressure>10</Pressure></PStep></StepsList></PressureCycle>")]
    [InlineData("scanning", "<ScanningForm><Channels><Channel IlluminationID=\"2\" ExposureTime=\"9\" />" +
                            "<Channel IlluminationID=\"2\" ExposureTime=\"8\" /></Channels></ScanningForm>")]
    public void BrokenContent_IsRefused(string kind, string xml)
    {
        var parser = new ParserXML();
        AssertInvalid(kind switch
        {
            "thermo" => () => parser.ParseXMLContentToThermocyclingProgram(xml),
            "pressure" => () => parser.ParseXMLContentToPressureProgram(xml),
            _ => () => parser.ParseXMLContentToScanningProgram(xml),
        });
    }

    /// <summary>
    /// Any other exception type or error code fails the test.
    /// </summary>
    private static void AssertInvalid(Action parse) =>
        Assert.Equal(ErrorCodes.XMLFileContent_Invalid, Assert.Throws<ManagedException>(parse).Code);
}
