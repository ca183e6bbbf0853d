using System.Diagnostics;
using CommonData.Machine;
using Controller.Common;
using Controller.Errors;
using Controller.SharedObjects;
using Microsoft.AspNetCore.Mvc;
using CommunicationRestApi;


namespace Business.Controllers
{
    [ApiController]
    [Route("instrument")]
    public class InstrumentController : ControllerBase
    {
        private readonly IPollingFeatures _pollingFeatures;

        /// <summary>
        /// Create new InstrumentController instance
        /// </summary>
        /// <param name="pollingFeatures">Polling of the features</param>
        public InstrumentController(IPollingFeatures pollingFeatures)
        {
            _pollingFeatures = pollingFeatures;
        }

        /// <summary>
        /// GetData --> Retrieve data from Instrument
        /// </summary>
        /// <returns>Instrument data</returns>
        [HttpGet]
        [Route("data")]
        [Consumes("application/json")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(InstrumentDatas), 200)]
        public IActionResult InstrumentGetData()
        {
            try
            {
                var instrument = new InstrumentDatas();
                instrument.serialNumber = MainServiceLibraries.MetaDataInstrument.SerialNumber;
                instrument.version = MainServiceLibraries.MetaDataInstrument.SoftwareVersion;
                instrument.licenseInfo = new LicenseInfoRestApi(MainServiceLibraries.GlobalInstrument?.License);
                return new OkObjectResult(instrument);
            }
            catch (Exception e)
            {
                return RestAPIManagedException.Create(e);
            }
        }


        /// <summary>
        /// Stop all instrument jobs
        /// </summary>
        /// <returns></returns>
        [Route("stop_all_jobs")]
        [HttpPost]
        [Consumes("application/json")]
        [Produces("application/json")]
        public IActionResult StopAll()
        {
            Trace.TraceInformation($"RestAPI - Start - {nameof(StopAll)}", $"User-Agent:{HttpContext.Request.Headers["User-Agent"]}");
            try
            {
                MainServiceLibraries.BusinessServices.StopAll();
                return Ok();
            }
            catch (Exception e)
            {
                return RestAPIManagedException.Create(e);
            }
        }

        /// <summary>
        /// Get instrument status.
        /// Instrument status can be INITIALIZING, RUNNING or STOPPING based on instrument state.
        /// </summary>
        /// <returns> Status response.</returns>
        [Route("server_status")]
        [HttpGet]
        [Consumes("application/json")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(InstrumentStatus), 200)]
        public IActionResult ServerStatus()
        {
            try
            {
                var instrumentStatus = new InstrumentStatus();
                instrumentStatus.status = MainServiceLibraries.BusinessServices.GetInstrumentState();
                instrumentStatus.shutdown_status = MainServiceLibraries.BusinessServices.GetShutdownState();
                return new OkObjectResult(instrumentStatus);
            }
            catch (Exception e)
            {
                return RestAPIManagedException.Create(e);
            }
        }

        /// <summary>
        /// Check if the instrument leds are warm
        /// </summary>
        /// <returns> Status response.</returns>
        [Route("optical_warmup")]
        [HttpGet]
        [Consumes("application/json")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(LedsWarmup), 200)]
        public IActionResult WarmupTime()
        {
            try
            {
                var ledsWarmup = new LedsWarmup();
                ledsWarmup.warmup_status = MainServiceLibraries.BusinessServices.GetWarmupState() ? WarmupStatus.Done : WarmupStatus.InProgress;
                return new OkObjectResult(ledsWarmup);
            }
            catch (Exception e)
            {
                return RestAPIManagedException.Create(e);
            }
        }

        /// <summary>
        /// General global temperature information
        /// </summary>
        /// <returns> Status response.</returns>
        [Route("internal_temperature")]
        [HttpGet]
        [Consumes("application/json")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(InternalTemperature), 200)]
        public IActionResult InternalTemperature()
        {
            try
            {
                var temperature = new InternalTemperature();
                temperature.internal_temperature = MainServiceLibraries.BusinessServices.GetInternalTemperature();
                return new OkObjectResult(temperature);
            }
            catch (Exception e)
            {
                return RestAPIManagedException.Create(e);
            }
        }

        /// <summary>
        /// Initialize instrument hardware
        /// </summary>
        /// <returns> Status response.</returns>
        [Route("initialize")]
        [HttpPost]
        [Consumes("application/json")]
        [Produces("application/json")]
        public IActionResult InitializeInstrument()
        {
            Trace.TraceInformation($"RestAPI - Start - {nameof(InitializeInstrument)}", $"User-Agent:{HttpContext.Request.Headers["User-Agent"]}");
            try
            {
                MainServiceLibraries.BusinessServices.StartAll();
                return Ok();
            }
            catch (Exception e)
            {
                return RestAPIManagedException.Create(e);
            }
        }

        /// <summary>
        /// Prepare the instrument for shutdown
        /// This API triggers the shutdown process, it doesn't shutdown the controller and workstation.
        /// Shutdown process includes:
        /// (0) Checks if the instrument is busy with performing tests
        /// (1) Stops cassette loading/unloading
        /// (2) Ejects cassette tray
        /// (3) Opens the instrument door
        /// (4) Sets the light source temperature control to low power mode and keep it on so the light sources will cool down after a short delay
        /// (5) Powers off the instrument
        /// </summary>
        /// <returns> Answer of the success of the operation.</returns>
        [Route("shutdown")]
        [HttpPost]
        [Consumes("application/json")]
        [Produces("application/json")]
        public IActionResult ShutdownInstrument(bool opendoor)
        {
            Trace.TraceInformation($"RestAPI - Start - {nameof(ShutdownInstrument)}", $"User-Agent:{HttpContext.Request.Headers["User-Agent"]}", $"Open door: {opendoor}");
            try
            {
                MainServiceLibraries.BusinessServices.PrepareForShutdown(opendoor);
                return Ok();
            }
            catch (Exception e)
            {
                return RestAPIManagedException.Create(e);
            }
        }

        /// <summary>
        /// Return features list
        /// </summary>
        /// <returns> List of features.</returns>
        [Route("features")]
        [HttpGet]
        [Consumes("application/json")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(List<FeatureInformation>), 200)]
        public IActionResult GetFeatureslist()
        {
            try
            {
                var featureInformation = _pollingFeatures.GetFeatures();
                return new OkObjectResult(featureInformation);
            }
            catch (Exception e)
            {
                return RestAPIManagedException.Create(e);
            }
        }

        /// <summary>
        /// Acknowledge feature
        /// </summary>
        /// <returns> Status response.</returns>
        [Route("features")]
        [HttpDelete]
        [Consumes("application/json")]
        [Produces("application/json")]
        public IActionResult AcknowledgeFeature(CommonDataEnumTypes.Features feature)
        {
            Trace.TraceInformation($"RestAPI - Start - {nameof(AcknowledgeFeature)} {feature}", $"User-Agent:{HttpContext.Request.Headers["User-Agent"]}", $"Feature: {feature}");
            try
            {
                _pollingFeatures.AcknowledgeFeature(feature);
                return Ok();
            }
            catch (Exception e)
            {
                return RestAPIManagedException.Create(e);
            }
        }

    }
}
