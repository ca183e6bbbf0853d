/*
 * Host is an xUnit class fixture, built once and shared by all tests here. It seeds the
 * supervision database through the DAL, starts the Controller executable beside the test assembly,
 * and waits until the loading area is served. Tests call REST through the fixture's HttpClient
 * with Get, Send and Error, all of which send a JSON body. Dispose signals the process to stop,
 * then marks the seeded chips failed and moves their plate out of the machine, leaving the rows in
 * the database.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using CommonData.Managers.EnvironmentHelpers;
using CommonDataEnumTypes;
using DalFacade.Library;
using DalFacade.Library.Interfaces;
using DalFacade.Library.Interfaces.SupervisionPoco;
using GalvoTro.Injection.Containers.Implementation;
using ILibraries.Parameters;
using Xunit;

namespace Tests.Controller;

/// <summary>
/// The built controller started as a user starts it: shipped simulation.json in the program data,
/// REST on a free loopback port, gRPC on localhost:30052, no licence. A plate whose chip has a job
/// is put in the lift of the supervision database first, so there is a job to start.
/// </summary>
public sealed class ControllerHostTests(ControllerHostTests.Host host) : IClassFixture<ControllerHostTests.Host>
{
    // A plain program whose temperatures fit the unloaded thermocycler range [0 - 0].
    private const string Thermo = "<ThermoCycle><StepsList><Step Id=\\\"1\\\"><Duration>10</Duration><TempHP>0</TempHP></Step></StepsList>" +
        "<LoopsList><Loop Id=\\\"1\\\"><NbIter>1</NbIter><IdStartLoop>1</IdStartLoop><IdEndLoop>1</IdEndLoop></Loop></LoopsList></ThermoCycle>";

    [Fact]
    public async Task ServesTheInstrumentWithoutLicence()
    {
        // The seeded chip is found by its unique barcode anywhere in a chip's JSON text. Deleting
        // the IMF feature still answers OK.
        var licence = (await Get("instrument/data")).GetProperty("licenseInfo");
        Assert.Equal(JsonValueKind.Null, licence.GetProperty("serial_number").ValueKind);
        Assert.Equal(JsonValueKind.Null, licence.GetProperty("expiration_date").ValueKind);
        Assert.Equal("Stopped", (await Get("instrument/server_status")).GetProperty("status").GetString());
        Assert.Contains((await Get("instrument/features")).EnumerateArray(), f => f.GetProperty("feature").GetString() == "IMF");
        Assert.Equal(HttpStatusCode.OK, (await Send(HttpMethod.Delete, "instrument/features?feature=IMF")).Status);
        Assert.Contains((await Get("chips")).EnumerateArray(), c => c.ToString().Contains(host.Chip));
        Assert.Equal("Empty", (await Get("loading_area")).GetProperty("status").GetString());
        Assert.Empty((await Get("NCT/ejections")).EnumerateArray());
    }

    [Fact]
    public async Task RefusesWhatNeedsAStartedInstrument()
    {
        // Thermo's quotes are already escaped, so it sits in the JSON string as it is; partition,
        // release and scan are empty and no chamber is given.
        var program = $"{{\"Job_id\":\"J\",\"programs\":{{\"partition\":\"\",\"amplification\":\"{Thermo}\",\"release\":\"\",\"scan\":\"\",\"chambers\":[]}}}}";
        // An unknown chip answers 404 with its code in errorCode. Starting the seeded job and
        // initializing both answer 400 with a message.
        Assert.Equal((HttpStatusCode.NotFound, "0xA0000802"), await Error(HttpMethod.Put, "chips/NO_CHIP/program", program, "errorCode"));
        Assert.Equal((HttpStatusCode.BadRequest, "The instrument is not in ready to use"), await Error(HttpMethod.Put, $"jobs/{host.Job}"));
        Assert.Equal((HttpStatusCode.BadRequest, "License file is missing or corrupted"), await Error(HttpMethod.Post, "instrument/initialize"));
        // The loader capacity comes from the licence: without one the insertion request fails.
        Assert.Equal(HttpStatusCode.BadRequest, (await Send(HttpMethod.Put, "loading_area/NCT_loading_requested")).Status);
        // Stopping all jobs answers OK even though nothing was started.
        Assert.Equal(HttpStatusCode.OK, (await Send(HttpMethod.Post, "instrument/stop_all_jobs")).Status);
    }

    [Fact]
    public async Task AssociatesAChipWithOnlySomeProgramsAndListsIt()
    {
        // The other chips of the seeded plate join the plate's job; stages not requested are left
        // out, or sent empty.
        foreach (var (chip, others) in new[] { (host.Chip2, ""), (host.Chip3, ",\"partition\":\"\",\"release\":\"\",\"scan\":\"\"") })
        {
            // Chip2 sends only amplification, and Chip3 adds the other stages as empty strings.
            // Both must be accepted with an empty body and then listed under the plate's job.
            var program = $"{{\"Job_id\":\"{host.Job}\",\"programs\":{{\"amplification\":\"{Thermo}\"{others}}}}}";
            Assert.Equal((HttpStatusCode.OK, ""), await Send(HttpMethod.Put, $"chips/{chip}/program", program));
            await Task.Delay(200); // the chip list is cached for 100 ms
            Assert.Contains((await Get("chips")).EnumerateArray(), c => c.GetProperty("id").GetString() == chip && c.GetProperty("job_id").GetString() == host.Job);
        }
    }

    private async Task<JsonElement> Get(string path)
    {
        // Fails the test on any status but 200, then returns the parsed root.
        var (status, body) = await Send(HttpMethod.Get, path);
        Assert.Equal(HttpStatusCode.OK, status);
        return JsonDocument.Parse(body).RootElement;
    }

    /// <summary>
    /// Pairs the status with one string field of the error body, message by default.
    /// </summary>
    private async Task<(HttpStatusCode, string?)> Error(HttpMethod method, string path, string json = "{}", string field = "message")
    {
        var (status, body) = await Send(method, path, json);
        return (status, JsonDocument.Parse(body).RootElement.GetProperty(field).GetString());
    }

    private async Task<(HttpStatusCode Status, string Body)> Send(HttpMethod method, string path, string json = "{}")
    {
        // Every request carries a JSON body, {} by default, including GET and DELETE. Relative
        // paths resolve against the fixture's base address.
        var answer = await host.Http.SendAsync(new HttpRequestMessage(method, path) { Content = new StringContent(json, Encoding.UTF8, "application/json") });
        return (answer.StatusCode, await answer.Content.ReadAsStringAsync());
    }

    public sealed class Host : IDisposable
    {
        /// <summary>
        /// Eight hex characters of a new GUID make the barcodes unique for each run in the
        /// persistent program-data database. The job and sibling barcodes derive from it.
        /// </summary>
        public readonly string Chip = "CTL" + Guid.NewGuid().ToString("N")[..8];
        public string Chip2 => Chip + "B";
        public string Chip3 => Chip + "C";
        public string Job => Chip + "_JOB";
        public readonly HttpClient Http = new();
        private readonly InjectionContainer _container = new();
        private readonly long _nct;
        private readonly Process _process;

        public Host()
        {
            // An existing simulation.json is kept; only a missing one is copied from the source
            // tree.
            var simulation = Path.Combine(EnvironmentManager.QX700InstrumentControllerSimulationFolderCreateIfNotExist().FullName, "simulation.json");
            if (!File.Exists(simulation)) File.Copy(ShippedSimulationFile(), simulation);

            // The DAL is disposed when the using block ends, before the controller starts. All
            // three chips are created without a job. Then Chip alone is associated with the job as
            // NotStarted, and the plate goes to Slot1 with its chips at Loader.
            new DalSupervisionBoot().Register(_container);
            _container.Resolve<IDalSupervisionLoader>().Load(new DatabaseParameter(EnvironmentManager.QX700InstrumentControllerSupervisionFolderCreateIfNotExist()));
            using (var dal = _container.Resolve<IDalSupervisionFacade>())
            {
                var nct = dal.CreateNct(new() { Chip, Chip2, Chip3 });
                _nct = nct.Id;
                dal.CreateChipDal(NewChip(Chip, ChipState.NoJobDefined, null));
                dal.CreateChipDal(NewChip(Chip2, ChipState.NoJobDefined, null));
                dal.CreateChipDal(NewChip(Chip3, ChipState.NoJobDefined, null));
                dal.AssociateChipJobNct(NewChip(Chip, ChipState.NotStarted, Job), new JobDal(Job), nct);
                dal.UpdateMoveNct(_nct, LoaderLocation.Slot1, new() { (Chip, RoboticLocation.Loader), (Chip2, RoboticLocation.Loader), (Chip3, RoboticLocation.Loader) });
            }

            // The free port becomes the base address and, through the
            // Kestrel__Endpoints__Http__Url configuration variable, the controller's HTTP
            // endpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Http.BaseAddress = new Uri($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/");
            listener.Stop();
            // Output is redirected and read asynchronously so the child never blocks on a full
            // pipe.
            var start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "Controller")) { RedirectStandardOutput = true, WorkingDirectory = AppContext.BaseDirectory };
            start.Environment["Kestrel__Endpoints__Http__Url"] = Http.BaseAddress.ToString();
            _process = Process.Start(start)!;
            _process.BeginOutputReadLine();

            // REST answers before the libraries are up; the loading area is served once they are.
            var deadline = DateTime.UtcNow.AddSeconds(60);
            while (!Ready() && DateTime.UtcNow < deadline) Thread.Sleep(250);
        }

        /// <summary>
        /// A Ruby chip row on the seeded plate, in the loader at NCT_1, with all three flags
        /// NotDone; only a chip with a job gets "A".
        /// </summary>
        private ChipDal NewChip(string chip, ChipState state, string? job) => new(chip, null, ChipType.Ruby, _nct, job == null ? null : "A", job, null, null, state,
            RoboticLocation.Loader, RoboticLocation.NCT_1, null, null, null, ChipFlags.NotDone, ChipFlags.NotDone, ChipFlags.NotDone, null, false);

        private bool Ready()
        {
            // GetStringAsync throws on a refused connection or error status, and .Result wraps
            // that in an AggregateException, which counts as not ready.
            try { return Http.GetStringAsync("loading_area").Result.Contains("status"); }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// CallerFilePath fills in this source file's path at compile time. Two folders up from
        /// tests/Controller is the root holding Simulation.Library.
        /// </summary>
        private static string ShippedSimulationFile([CallerFilePath] string path = "") =>
            Path.Combine(Path.GetDirectoryName(path)!, "..", "..", "Simulation.Library", "simulation.json");

        /// <summary>
        /// Imported from libc, so stopping the process this way works only on Unix-like systems.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        private static extern int kill(int pid, int signal);

        public void Dispose()
        {
            // SIGTERM, as a service stop: the host disposes the libraries and frees its ports.
            kill(_process.Id, 15);
            // After 30 seconds without exit, the process is killed with its whole tree.
            if (!_process.WaitForExit(30000)) _process.Kill(true);
            using var dal = _container.Resolve<IDalSupervisionFacade>();
            // Rows are kept: chips are marked Failed, and the plate and chips are moved out of the
            // machine before the loader is disposed.
            foreach (var chip in new[] { Chip, Chip2, Chip3 }) dal.UpdateChipStatus(chip, ChipState.Failed, true);
            dal.UpdateMoveNct(_nct, LoaderLocation.OutOfTheMachine, new() { (Chip, RoboticLocation.OutOfTheMachine), (Chip2, RoboticLocation.OutOfTheMachine), (Chip3, RoboticLocation.OutOfTheMachine) });
            _container.Resolve<IDalSupervisionLoader>().Dispose();
        }
    }
}
