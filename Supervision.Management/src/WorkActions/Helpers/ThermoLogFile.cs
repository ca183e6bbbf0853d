/*
 * Logs one run of a thermocycler, one log file per chip that sits on it. Start reads the chips and
 * the NCT data, then starts a long-running loop that writes each chip's header to a .tmp file.
 * About once a second the loop samples temperatures, pressure and PWM, and queues one CSV row per
 * chip to a separate writer task through a BlockingCollection. The step methods copy the current
 * sample index into each chip's step records. When the token is cancelled, the loop drains the
 * queue, replaces the #Later placeholder in each file with the step index table and moves the file
 * to its final name.
 */
using Castle.Core;
using CommonData;
using CommonData.Interfaces;
using CommonData.Managers.EnvironmentHelpers;
using CommonData.Managers.XMLParser;
using CommonException;
using DalFacade.Library.Interfaces;
using DalFacade.Library.Interfaces.SupervisionPoco;
using Robotic;
using Robotic.Pressure;
using Robotic.Thermocycler;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Supervision.Management.WorkActions.Helpers;

internal class ThermoLogFile : IThermoLogFile
{
    /// <summary>
    /// Placeholder line written into each header; when the file is closed it is replaced by the
    /// step index table from ChipThermoLogFile.ToString.
    /// </summary>
    private const string TAG_LATER = "#Later";

    private IDalSupervisionFacade _dalSupervisionFacade;
    private Robotic.Pressure.IPressure _pressure;
    /// <summary>
    /// _robotic supplies the thermocycler factory, and _globalInstrument supplies the amplification
    /// extra step and the heating plate event; both are IGlobalInstrument.
    /// </summary>
    private IGlobalInstrument _robotic;
    private CommonData.Interfaces.IMetaDataInstrument _metaDataInstrument;
    private IGlobalInstrument _globalInstrument;

    /// <summary>
    /// One entry per chip on the thermocycler, filled by InitializeData and read by the monitoring
    /// loop, the step methods and the file finishing code.
    /// </summary>
    private List<ChipThermoLogFile> _chips = new();
    private string _jobId;
    private long _nctId;
    DateTime? _loadingNCT;
    string _partitionProgram = string.Empty;
    private Step _amplificationExtraStep;
    string _releaseProgram = string.Empty;
    private IThermo _thermocycler;
    /// <summary>
    /// Hands rows from the sampling loop to the writer task: Item1 is the chip's file, Item2 the
    /// sample index, and Items 3 to 10 are formatted values in the parameter order of
    /// WriteLineCsvAsync.
    /// </summary>
    private BlockingCollection<(StreamWriter, string, string, string, string, string, string, string, string, string)> bc = new();
    private Task _taskWriteDataInFile;
    private Task _taskMonitoring;
    private CancellationTokenSource _cts;
    private CancellationToken _tokenStopTasks;

    /// <summary>
    /// Sample index in tenths of a second since monitoring began; the step methods copy it to mark
    /// step boundaries.
    /// </summary>
    uint Indice;

    /// <summary>
    /// Used only to pair the Create and Destroy trace lines of one instance.
    /// </summary>
    Guid _unicId;

    public ThermoLogFile(IGlobalInstrument globalInstrument, IDalSupervisionFacade dal, Robotic.Pressure.IPressure pressure, IGlobalInstrument robotic,
        IMetaDataInstrument metaDataInstrument)
    {
        _dalSupervisionFacade = dal;
        _pressure = pressure;
        _robotic = robotic;
        _metaDataInstrument = metaDataInstrument;
        _globalInstrument = globalInstrument;
        _unicId = Guid.NewGuid();

        Trace.TraceInformation($"{nameof(ThermoLogFile)} Create {_unicId}");
    }

    ~ThermoLogFile()
    {
        Trace.TraceInformation($"{nameof(ThermoLogFile)} Destroy {_unicId}");
    }

    /// <summary>
    /// Returns false when the thermocycler has no chips, when the waiting chips belong to more than
    /// one job, or when no chip is waiting. The NCT id is taken from the first chip, and Value
    /// throws if that chip has none.
    /// </summary>
    private bool InitializeData(CommonDataEnumTypes.ThermoID thermoId)
    {
        _thermocycler = _robotic.ThermoFactory.Thermo(thermoId);
        List<IChipDal> chips = _dalSupervisionFacade.GetChipsByThermocycler(thermoId);
        if (chips.Count == 0)
            return false;
        _nctId = chips.First().NctId.Value;
        var nct = _dalSupervisionFacade.GetNct(_nctId);
        // Only chips in the WaitForThermocycling state count, and Distinct turns several chips of
        // one job into a single id; the query runs again at Count and at FirstOrDefault.
        var jobIds =
            (from chip in chips
             where chip.State == CommonDataEnumTypes.ChipState.WaitForThermocycling
             select chip.JobId).Distinct();
        // Every chip gets an entry whatever its state, and _chips is filled before the job checks
        // below; the ChipThermoLogFile constructor throws for a location outside the six TC
        // positions.
        chips.ForEach(c => _chips.Add(new ChipThermoLogFile(c.BarCode, c.CurrentLocation.Value, c.AmplificationProgram)));

        // Example: waiting chips from jobs A and B give a count of 2 and a false return; with no
        // waiting chip, FirstOrDefault yields null and the next check returns false.
        if (jobIds.Count() > 1)
            return false;
        _jobId = jobIds.FirstOrDefault();
        if (_jobId == null)
            return false;

        _partitionProgram = nct.PartitionProgram;
        _releaseProgram = nct.ReleaseProgram;
        _amplificationExtraStep = _globalInstrument.AmplificationExtraStep;
        _loadingNCT = nct.DateTimeLoadIntoInstrument;
        return true;
    }

    public void Start(CommonDataEnumTypes.ThermoID thermoId)
    {
        Trace.TraceInformation($"{nameof(ThermoLogFile)}.{nameof(Start)}");

        // When initialization fails, no handler is subscribed and no monitoring starts.
        if (!InitializeData(thermoId)) return;

        _globalInstrument.NotifyStateHeatingPlateAmplification += EndAmplifyingStep;
        StartMonitoring();
    }

    public void StopAndSave()
    {
        Trace.TraceInformation($"{nameof(ThermoLogFile)}.{nameof(StopAndSave)}");

        // Unsubscribes, then only cancels the token; the files are finished later on the
        // monitoring thread, so this returns before they are renamed.
        _globalInstrument.NotifyStateHeatingPlateAmplification -= EndAmplifyingStep;

        StopMonitoring();
    }

    public void StopMonitoring()
    {
        _cts?.Cancel();
    }

    public void StartMonitoring()
    {
        // A fresh token source on each start, and Indice is reset so that indices count from this
        // start.
        _cts = new CancellationTokenSource();
        _tokenStopTasks = _cts.Token;

        Indice = 0;

        _taskMonitoring = new Task(MonitorThermoCycling, _tokenStopTasks, TaskCreationOptions.LongRunning);
        _taskMonitoring.Start();
    }

    private async void MonitorThermoCycling()
    {
        Trace.TraceInformation($"{nameof(ThermoLogFile)}.{nameof(MonitorThermoCycling)} - Start Monitoring for thermocycler {_thermocycler.ThermoID}");

        // The writer task must be running before rows are queued below.
        _taskWriteDataInFile = WriteDataInFilesAsync();
        // Environment.TickCount is in milliseconds; elapsed times are differences from this value.
        var start = Environment.TickCount;

        // These header writes are awaited chip by chip, so the loop below starts only once every
        // header is in its file; the CSV rows only go through the queue after that, so the writer
        // task never writes to a file at the same time as a header.
        foreach (var c in _chips)
        {
            c.File = CreateFile(c.BarCode);
            await WriteLineAsync(c.File, "Serial number:" + _metaDataInstrument.SerialNumber);
            await WriteLineAsync(c.File, "Software version:" + _metaDataInstrument.SoftwareVersion);
            await WriteLineAsync(c.File, "Job ID:" + _jobId);
            await WriteLineAsync(c.File, $"NCT ID:{_nctId}");
            await WriteLineAsync(c.File, $"Thermocycler:{_thermocycler.ThermoID}");
            await WriteLineAsync(c.File, $"Heating plate:{c.GetHeatingPlate()}");
            await WriteLineAsync(c.File, "Chip ID:" + c.BarCode);
            await WriteLineAsync(c.File, $"Loading date time:{_loadingNCT}");
            await WriteLineAsync(c.File, $"Start date time:{DateTime.Now}");
            await WriteLineAsync(c.File, "Partition:" + Environment.NewLine + _partitionProgram);
            await WriteLineAsync(c.File, "Amplification:" + Environment.NewLine + c.AmplificationProgram);
            await WriteLineAsync(c.File, $"Amplification extra step: Duration={_amplificationExtraStep.Duration} Temperature={_amplificationExtraStep.TempHP} Slope={_amplificationExtraStep.SlopeHP}{Environment.NewLine}");
            await WriteLineAsync(c.File, "Release:" + Environment.NewLine + _releaseProgram);
            await WriteLineAsync(c.File, TAG_LATER);
            await WriteHeaderCsv(c.File);
        }

        try
        {
            while (!_tokenStopTasks.IsCancellationRequested)
            {
                var nextTick = Environment.TickCount;

                var diff = TimeSpan.FromMilliseconds(nextTick - start);

                // Example: 2,350 ms after start, diff is 2.35 s, times 10 gives 23.5, and the
                // floor is 23. With the roughly one-second wait, indices rise by about 10 per row.
                Indice = (uint)Math.Floor(diff.TotalSeconds * 10);

                (float weakPurificationChip, float strongPurificationChip) otherTemperatures = new(-1, -1);
                // Thermocycler states and pressure board readings are fetched in parallel while
                // this thread reads the pressure set point; both fields start at -1 and are
                // overwritten by the background read.
                Task taskSetPoints = Task.Run(() =>
                {
                    _thermocycler.UpdateStates(false);
                    otherTemperatures = _thermocycler.GetOtherTemperatures();
                });
                
                Task taskReadPressure = Task.Run(() =>
                {
                    _pressure.GetRegulationThermocycler(_thermocycler.ThermoID);
                    _pressure.GetPressuresInformationFromBoard();
                });

                _pressure.GetLastPressureSetPointAndSlope(_thermocycler.ThermoID, out uint firstPressureSetPoint, out float _);
                // Rows are built only after both reads finish; a failure in either comes out as an
                // AggregateException, which ends the loop through the catch below.
                Task.WaitAll(taskSetPoints, taskReadPressure);               

                foreach (var chip in _chips)
                {
                    // One row per chip, read from the states just refreshed; the heatsink column
                    // receives the weakPurificationChip value, and the pressure reading is taken
                    // again for each chip.
                    bc.Add((chip.File,
                        Indice.ToString(),
                        _thermocycler.GetPIDSetPoints(chip.HPFirstPID).ToString("0.0"),
                        _thermocycler.ReadTempPID(chip.HPFirstPID).ToString("0.0"),
                        _thermocycler.ReadTempPID(chip.HPSecondPID).ToString("0.0"),
                        otherTemperatures.weakPurificationChip.ToString("0.0"),
                        firstPressureSetPoint.ToString("0.0"),
                        _pressure.ReadPressureThermocycler(_thermocycler.ThermoID).ToString("0.0"),
                        _thermocycler.ReadPwmPID(chip.HPFirstPID).ToString("0"),
                        _thermocycler.ReadPwmPID(chip.HPSecondPID).ToString("0")
                        ));
                }
                const int DELAY = 1000; // one second

                var lastTick = Environment.TickCount;
                diff = TimeSpan.FromMilliseconds(lastTick - nextTick);
                // Subtracts the time this iteration took so that rows stay about one second apart.
                // Example: sampling took 180 ms, so the delay is 820 ms; if it took 1,200 ms,
                // delta is -200 and is clamped to 0.
                int delta = (int)(DELAY - Math.Floor(diff.TotalMilliseconds));
                if (delta < 0) delta = 0;
                await Task.Delay(delta);
            }
        }
        catch (AggregateException ex)
        {
            Trace.TraceError("{0}", $"{nameof(ThermoLogFile)}.{nameof(MonitorThermoCycling)} AggregateException: {ex.Message} {ex.InnerException}", ex.StackTrace);
        }
        catch (Exception ex)
        {
            Trace.TraceError("{0}", $"{nameof(ThermoLogFile)}.{nameof(MonitorThermoCycling)} Exception: {ex.Message}", ex.StackTrace);
        }
        finally
        {
            // CompleteAdding lets the writer's consuming loop end once the queue is empty, and
            // Wait blocks until every queued row is written, so each file is complete before it is
            // closed and rewritten.
            bc.CompleteAdding();
            _taskWriteDataInFile.Wait();
            bc.Dispose();
            _chips.ForEach(async c => await CloseAddPendingDataAndRenameFileAsync(c.File, c.BarCode));
        }
        Trace.TraceInformation($"{nameof(ThermoLogFile)}.{nameof(MonitorThermoCycling)} - Stop Monitoring for thermocycler {_thermocycler.ThermoID}");
    }

    private string GetFileNameTmp(string filename)
    {
        // Rows and the header go to this .tmp file until monitoring ends.
        return EnvironmentManager.GetThermocyclingLogFileNameWithoutExtension(filename) + ".tmp";
    }
    private string GetFileNameTmp2(string filename)
    {
        // The .tmp2 name is used only to delete a leftover file in CreateFile.
        return EnvironmentManager.GetThermocyclingLogFileNameWithoutExtension(filename) + ".tmp2";
    }

    /// <summary>
    /// Deletes any leftover final, .tmp or .tmp2 file for the chip, then opens a new .tmp file for
    /// writing.
    /// </summary>
    private StreamWriter CreateFile(string chipId)
    {
        if (File.Exists(EnvironmentManager.GetThermocyclingLogFileName(chipId)))
            File.Delete(EnvironmentManager.GetThermocyclingLogFileName(chipId));
        string filenameTmp = GetFileNameTmp(chipId);
        if (File.Exists(filenameTmp))
            File.Delete(filenameTmp);
        string filenameTmp2 = GetFileNameTmp2(chipId);
        if (File.Exists(filenameTmp2))
            File.Delete(filenameTmp2);

        var file = new StreamWriter(filenameTmp, Encoding.UTF8, new FileStreamOptions
        {
            Access = FileAccess.Write,
            Mode = FileMode.Create,
        });

        return file;
    }

    private async Task WriteLineAsync(StreamWriter file, string line)
    {
        await file.WriteLineAsync(line);
        // Flushes after each line so that everything written so far is in the file even if the run
        // stops early.
        file.Flush();
    }

    /// <summary>
    /// The parameter order differs from the column order: fields are joined with ';' as time,
    /// pressure set point, pressure, temperature set point, the two plate temperatures, heatsink,
    /// then both PWMs.
    /// </summary>
    private async Task WriteLineCsvAsync(StreamWriter file, string timeElapsed, string temperatureSetpointHHP, string temperatureHPFirstPID, string temperatureHPSecondPID, string temperatureHeatsink, string pressureSetpoint, string pressure, string pwmHPFirstPID, string pwmHPSecondPID)
    {
        // if you change the csv order, the order of the headers must be changed accordingly.
        string csvLine = string.Join(';', timeElapsed, pressureSetpoint, pressure, temperatureSetpointHHP, temperatureHPFirstPID, temperatureHPSecondPID, temperatureHeatsink, pwmHPFirstPID, pwmHPSecondPID);
        await WriteLineAsync(file, csvLine);
    }

    private async Task WriteHeaderCsv(StreamWriter file)
    {
        // if you change the csv header, the order of the headers must be changed accordingly.
        await WriteLineCsvAsync(file, "Time Elapsed (1/10 sec)", "Temperature Setpoint (°C)", "Temperature HHP1 (°C)", "Temperature HHP2 (°C)", "Temperature heatsink (°C)", "Pressure setpoint (mbar)", "Pressure (mbar)", "PWM HHP1 (‰)", "PWM HHP2 (‰)");
    }

    private Task WriteDataInFilesAsync()
    {
        // GetConsumingEnumerable blocks while the queue is empty and ends after CompleteAdding
        // once the queue is drained; a row that fails to write is traced with its index, and the
        // loop goes on.
        return Task.Run(async () =>
        {
            foreach (var item in bc.GetConsumingEnumerable())
            {
                try
                {
                    await WriteLineCsvAsync(item.Item1, item.Item2, item.Item3, item.Item4, item.Item5, item.Item6, item.Item7, item.Item8, item.Item9, item.Item10);
                }
                catch (Exception ex)
                {
                    Trace.TraceError($"{nameof(WriteDataInFilesAsync)} - " + ex.Message, "Time elapsed: " + item.Item2);
                }
            }
        });
    }

    /// <summary>
    /// Closes the chip's writer, then copies .tmp into a .tmpbis file line by line, replacing the
    /// #Later line with the chip's step table. It then moves .tmpbis to the final log name and
    /// deletes .tmp.
    /// </summary>
    private async Task CloseAddPendingDataAndRenameFileAsync(StreamWriter file, string chipId)
    {
        file.Close();
        file.Dispose();

        var temporaryFile = GetFileNameTmp(chipId) + "bis";
        var sw = new StreamWriter(temporaryFile, Encoding.UTF8, new FileStreamOptions
        {
            Access = FileAccess.Write,
            Mode = FileMode.Create
        });
        var sr = new StreamReader(GetFileNameTmp(chipId), Encoding.UTF8, false, new FileStreamOptions
        {
            Access = FileAccess.Read,
            Mode = FileMode.Open
        });
        string? line;
        while ((line = await sr.ReadLineAsync()) != null)
        {
            if (line.Equals(TAG_LATER))
            {
                // chipId comes from an entry of _chips, so First finds that entry.
                await sw.WriteLineAsync(_chips.First(c => c.BarCode == chipId).ToString());
            }
            else
            {
                await sw.WriteLineAsync(line);
            }
        }

        sw.Close();
        sw.Dispose();

        sr.Close();
        sr.Dispose();

        // The two-argument File.Move throws if the destination exists; CreateFile deleted any
        // older final file when the run began.
        File.Move(temporaryFile, EnvironmentManager.GetThermocyclingLogFileName(chipId));
        File.Delete(GetFileNameTmp(chipId));
    }

    public void StartPartitionStep()
    {
        // Records the current index on every chip; a later call overwrites the earlier value.
        _chips.ForEach(c => c.PartitionStepInfo.indiceStart = Indice);
    }

    public void EndPartitionStep()
    {
        _chips.ForEach(c => c.PartitionStepInfo.indiceEnd = Indice);
    }

    /// <summary>
    /// Only chips on a plate whose flag is true get the start index, so the plates can start
    /// amplification at different times.
    /// </summary>
    public void StartAmplifyingStep(bool startHP1, bool startHP2, bool startHP3)
    {
        _chips.ForEach(c =>
        {
            if (startHP1 && c.GetHeatingPlate() == CommonDataEnumTypes.HeatingPlateID.HP1)
                c.AmplificationStepInfo.indiceStart = Indice;
            if (startHP2 && c.GetHeatingPlate() == CommonDataEnumTypes.HeatingPlateID.HP2)
                c.AmplificationStepInfo.indiceStart = Indice;
            if (startHP3 && c.GetHeatingPlate() == CommonDataEnumTypes.HeatingPlateID.HP3)
                c.AmplificationStepInfo.indiceStart = Indice;
        });
    }

    /// <summary>
    /// Handler for the heating plate event: it ignores other thermocyclers and events where no chip
    /// was amplifying, and it takes the first chip on the reported plate.
    /// </summary>
    public void EndAmplifyingStep((CommonDataEnumTypes.ThermoID thermoId, CommonDataEnumTypes.HeatingPlateID heatingPlateId, bool wasAmplifyingChip, bool wasTerminated) values)
    {
        if (values.thermoId != _thermocycler.ThermoID ||
            !values.wasAmplifyingChip)
            return;
        var chip = _chips.FirstOrDefault(c => c.GetHeatingPlate() == values.heatingPlateId);

        // Once a chip's amplification end is recorded, later events for that plate are ignored, so
        // the first terminated event fixes the end index.
        if (chip is null ||
            chip.AmplificationStepInfo.terminated)
            return;

        if (values.wasTerminated)
        {
            chip.AmplificationStepInfo.indiceEnd = Indice;
            chip.AmplificationStepInfo.terminated = true;
        }
    }
    public void StartReleaseStep()
    {
        _chips.ForEach(c => c.ReleaseStepInfo.indiceStart = Indice);
    }

    public void EndReleaseStep()
    {
        _chips.ForEach(c => c.ReleaseStepInfo.indiceEnd = Indice);
    }

    /// <summary>
    /// A null index means the step was never marked; it prints as an empty field in the step table.
    /// </summary>
    class StepInformation
    {
        public uint? indiceStart;
        public uint? indiceEnd;
        public bool terminated;
    }

    /// <summary>
    /// Per-chip state: its open .tmp writer, its step records, and the PID channel pair derived
    /// from its location.
    /// </summary>
    class ChipThermoLogFile
    {
        public StreamWriter File;

        public ChipThermoLogFile(string barCode, CommonDataEnumTypes.RoboticLocation currentLocation, string amplificationProgram)
        {
            BarCode = barCode;
            CurrentLocation = currentLocation;
            AmplificationProgram = amplificationProgram;
            // Position suffix 1, 2 or 3 selects the channel pair '1'/'2', '3'/'4' or '5'/'6', the
            // same on TC1 and TC2; any other location throws.
            switch (CurrentLocation)
            {
                case CommonDataEnumTypes.RoboticLocation.TC2_1:
                case CommonDataEnumTypes.RoboticLocation.TC1_1:
                    HPFirstPID = '1';
                    HPSecondPID = '2';
                    break;
                case CommonDataEnumTypes.RoboticLocation.TC1_2:
                case CommonDataEnumTypes.RoboticLocation.TC2_2:
                    HPFirstPID = '3';
                    HPSecondPID = '4';
                    break;
                case CommonDataEnumTypes.RoboticLocation.TC1_3:
                case CommonDataEnumTypes.RoboticLocation.TC2_3:
                    HPFirstPID = '5';
                    HPSecondPID = '6';
                    break;
                default:
                    Trace.TraceError("ChipThermoLogFile case Impossible", Environment.StackTrace);
                    throw new ManagedException($"{nameof(ChipThermoLogFile)} case Impossible");
            }
        }

        /// <summary>
        /// Builds the seven-line table that replaces #Later. Example: a partition marked at 12 and
        /// 950 with nothing else marked gives "12;Partition Start", "950;Partition End", then
        /// ";Amplification Start" and other lines with empty indices.
        /// </summary>
        public override string ToString()
        {
            return $"Time Elapsed (1/10 sec);Step{Environment.NewLine}" +
                $"{PartitionStepInfo?.indiceStart};Partition Start{Environment.NewLine}" +
                $"{PartitionStepInfo?.indiceEnd};Partition End{Environment.NewLine}" +
                $"{AmplificationStepInfo?.indiceStart};Amplification Start{Environment.NewLine}" +
                $"{AmplificationStepInfo?.indiceEnd};Amplification End{Environment.NewLine}" +
                $"{ReleaseStepInfo?.indiceStart};Release Start{Environment.NewLine}" +
                $"{ReleaseStepInfo?.indiceEnd};Release End{Environment.NewLine}";
        }

        /// <summary>
        /// Uses the same position grouping as the constructor: suffix 1 is HP1, 2 is HP2, 3 is HP3,
        /// and any other location throws ManagedException.
        /// </summary>
        public CommonDataEnumTypes.HeatingPlateID GetHeatingPlate()
        {
            if (CurrentLocation == CommonDataEnumTypes.RoboticLocation.TC2_1 || CurrentLocation == CommonDataEnumTypes.RoboticLocation.TC1_1)
                return CommonDataEnumTypes.HeatingPlateID.HP1;
            if (CurrentLocation == CommonDataEnumTypes.RoboticLocation.TC1_2 || CurrentLocation == CommonDataEnumTypes.RoboticLocation.TC2_2)
                return CommonDataEnumTypes.HeatingPlateID.HP2;
            if (CurrentLocation == CommonDataEnumTypes.RoboticLocation.TC1_3 || CurrentLocation == CommonDataEnumTypes.RoboticLocation.TC2_3)
                return CommonDataEnumTypes.HeatingPlateID.HP3;
            Trace.TraceError($"{nameof(GetHeatingPlate)} case Impossible", Environment.StackTrace);
            throw new ManagedException($"{nameof(GetHeatingPlate)} case Impossible");
        }

        public StepInformation PartitionStepInfo { get; } = new();
        public StepInformation AmplificationStepInfo { get; } = new();
        public StepInformation ReleaseStepInfo { get; } = new();

        public string BarCode { get; }
        public string AmplificationProgram { get; }
        public CommonDataEnumTypes.RoboticLocation CurrentLocation { get; }

        public char HPFirstPID { get; }
        public char HPSecondPID { get; }
    }
}
