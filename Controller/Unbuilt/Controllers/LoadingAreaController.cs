/*
 * Drives the instrument's loading area over REST: reading what is inserted, confirming a load or
 * eject of the inserted NCT, and raising or cancelling a request for NCT insertion. Reading goes
 * through the injected IPollingLoadingArea, while the write actions call the business services.
 * LoadOrEjectNct checks again on its own that an NCT is at the loading location, so it does not
 * depend on an earlier GET. All failures, including validation errors thrown here, go through
 * RestAPIManagedException with no not-found mapping.
 */
namespace Controller.Controllers
{
    using CommonException;
    using Controller.Common;
    using Controller.Errors;
    using Controller.SharedObjects;
    using CommunicationRestApi;    
    using Microsoft.AspNetCore.Mvc;    
    using System;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Get the Loading Area contents and its status.
    /// </summary>
    [ApiController]
    [Route("loading_area")]
    public class LoadingAreaController : Controller
    {
        private readonly IPollingLoadingArea _poolingLoadingArea;


        /// <summary>
        /// Default constructor.
        /// </summary>    
        public LoadingAreaController(IPollingLoadingArea poolingLoadingArea)
        {
            _poolingLoadingArea = poolingLoadingArea;
        }

        /// <summary>
        /// Retrieves the identifier and status of the NCT, eventually inserted in the instrument's loading area
        /// </summary>        
        [HttpGet]
        [Consumes("application/json")]
        [Produces("application/json")]
        [ProducesResponseType(200, Type = typeof(LoadingArea))]
        public IActionResult GetNctOnLoadingArea()
        {
            try
            {
                // The poller's value is returned as is; no NCT presence check is made here.
                return new OkObjectResult(_poolingLoadingArea.GetNctValue());
            }
            catch (Exception ex)
            {                
                return RestAPIManagedException.Create(ex);
            }
        }

        /// <summary>
        /// Perform the loading or unloading of an NCT, as confirmation of the last action of GetNctOnLoadingArea.
        /// </summary>        
        [HttpPut]                
        [Consumes("application/json")]
        [Produces("application/json")]        
        public IActionResult LoadOrEjectNct([FromBody] NctOnLoadingArea nctInput)
        {
            // Null-conditional access keeps this trace from throwing when chips is missing,
            // because validation happens only inside the try.
            Trace.TraceInformation("RestAPI - Start LoadOrEjectNct",
                $"User-Agent:{this.HttpContext.Request.Headers["User-Agent"]}", $"Status={nctInput.status}",
                nctInput.chips?.ElementAtOrDefault(0), nctInput.chips?.ElementAtOrDefault(1), nctInput.chips?.ElementAtOrDefault(2));

            try
            {
                // Exactly three chip ids are required for both load and unload, even though only
                // loading uses them.
                if (nctInput.chips == null || (nctInput.chips.Count() != 3))
                {
                    throw new Exception("Chips id invalid");
                }

                var nct = MainServiceLibraries.BusinessServices.GetNctOnLoadingLocation();
                // A null or empty NCT_ID means nothing is at the loading location, so neither load
                // nor unload is attempted.
                if (string.IsNullOrEmpty(nct.NCT_ID))
                {
                    throw new Exception("NCT not on loading area.");
                }

                switch (nctInput.status)
                {
                    // The three ids go to the business layer in the order received, first to
                    // third.
                    case SetLoadingAreaStatus.LoadNct:
                        // Load the chips of the NCT inserted                        
                        MainServiceLibraries.BusinessServices.LoadNCTOnBoard(nctInput.chips[0], nctInput.chips[1], nctInput.chips[2]);                        
                        break;
                    case SetLoadingAreaStatus.UnloadNct:
                        // Unloading uses no chip ids and acts on whichever NCT the business layer
                        // holds as inserted.
                        MainServiceLibraries.BusinessServices.ReturnInsertedNCT();
                        break;
                    // Any other status value does nothing, and the request still returns 200.
                    default:
                        break;                    
                }

                return Ok();
            }
            catch (Exception ex)
            {
                return RestAPIManagedException.Create(ex);
            }
        }

        [Route("NCT_loading_requested")]
        [HttpPut]
        [Consumes("application/json")]
        [Produces("application/json")]
        public IActionResult RequestNctInsertion()
        {
            Trace.TraceInformation("RestAPI - Start RequestNctInsertion",
                $"User-Agent:{this.HttpContext.Request.Headers["User-Agent"]}");
            try
            {
                // PUT and DELETE on the same NCT_loading_requested route raise and cancel the
                // insertion request.
                MainServiceLibraries.BusinessServices.RequestNctInsertion();
                return Ok();
            }
            catch (Exception ex)
            {
                return RestAPIManagedException.Create(ex);
            }
        }

        [Route("NCT_loading_requested")]
        [HttpDelete]
        [Consumes("application/json")]
        [Produces("application/json")]
        public IActionResult CancelRequestNctInsertion()
        {
            Trace.TraceInformation("RestAPI - Start CancelRequestNctInsertion",
                $"User-Agent:{this.HttpContext.Request.Headers["User-Agent"]}");
            try
            {
                MainServiceLibraries.BusinessServices.CancelRequestNctInsertion();
                return Ok();
            }
            catch (Exception ex)
            {
                return RestAPIManagedException.Create(ex);
            }
        }
    }
}
