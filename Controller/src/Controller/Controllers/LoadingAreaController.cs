/*
 * REST endpoints under "loading_area". GET returns the snapshot from IPollingLoadingArea. PUT
 * either loads the NCT on the loading location onto the board with its three chip ids, or returns
 * it to the user. Two further endpoints request an NCT insertion or cancel that request. Each one
 * calls the business services directly, and every exception goes through
 * RestAPIManagedException.Create with no not-found mapping.
 */
using CommonData;
using CommunicationRestApi;

using Controller.Common;
using Controller.Errors;
using Controller.SharedObjects;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using System;
using System.Diagnostics;
using System.Linq;

namespace Controller.Controllers
{
    [ApiController]
    [Route("loading_area")]
    public class LoadingAreaController : Microsoft.AspNetCore.Mvc.Controller
    {
        private readonly IPollingLoadingArea _poolingLoadingArea;

        public LoadingAreaController(IPollingLoadingArea poolingLoadingArea)
        {
            _poolingLoadingArea = poolingLoadingArea;
        }

        /// <summary>
        /// Loading area status API
        /// </summary>
        /// <response code="400">Bad requests</response>
        /// <response code="500">Server error</response>
        /// <response code="503">Device not ready</response>
        /// <response code="504">Device timeout</response>
        [HttpGet]
        [Consumes("application/json")]
        [Produces("application/json")]
        [ProducesResponseType(200, Type = typeof(LoadingArea))]
        public IActionResult GetNctOnLoadingArea()
        {
            try
            {
                // The value may be the Unknown sentinel while the insert area is in an ambiguous
                // case.
                LoadingArea nct = _poolingLoadingArea.GetNctValue();

                return new OkObjectResult(nct);
            }
            catch (Exception e)
            {
                return RestAPIManagedException.Create(e);
            }
        }

        /// <summary>
        /// NCT unload and load API
        /// </summary>
        /// <response code="400">Bad requests</response>
        /// <response code="404">Not found</response>
        /// <response code="500">Server error</response>
        /// <response code="503">Device not ready</response>
        /// <response code="504">Device timeout</response>
        [HttpPut]
        [Consumes("application/json")]
        [Produces("application/json")]
        public IActionResult LoadOrEjectNct([FromBody] NctOnLoadingArea nctInput)
        {
            // The first three chip ids are logged through null-conditional access and
            // ElementAtOrDefault, so a short or missing list still logs before it is rejected.
            Trace.TraceInformation("RestAPI - Start LoadOrEjectNct", new string[] { $"User-Agent:{HttpContext.Request.Headers["User-Agent"]}",
                    $"Status={nctInput.status}", nctInput.chips?.ElementAtOrDefault(0), nctInput.chips?.ElementAtOrDefault(1), nctInput.chips?.ElementAtOrDefault(2)});

            try
            {
                // Exactly three chip ids are required, one per position; a list of two or four is
                // rejected before the services are called.
                if (nctInput.chips == null || nctInput.chips.Count() != 3)
                {
                    throw new Exception("Chips id invalid");
                }

                // This checks the live loading location, not the cached snapshot, so a stale GET
                // result does not allow a load.
                var nct = MainServiceLibraries.BusinessServices.GetNctOnLoadingLocation();

                if (String.IsNullOrEmpty(nct.NCT_ID))
                {
                    throw new Exception("NCT not on loading area.");
                }

                // Only Empty and NctEjected cause an action; any other status falls through and
                // still returns Ok.
                switch (nctInput.status)
                {
                    case SetLoadingAreaStatus.Empty:
                        {
                            // Empty asks for the NCT to be taken on board with the three chip ids
                            // in positions 0 to 2.
                            MainServiceLibraries.BusinessServices.LoadNCTOnBoard(nctInput.chips[0], nctInput.chips[1], nctInput.chips[2]);
                            break;
                        }

                    case SetLoadingAreaStatus.NctEjected:
                        {
                            // NctEjected hands the inserted NCT back; the chip ids are validated
                            // but not used here.
                            MainServiceLibraries.BusinessServices.ReturnInsertedNCT();
                            break;
                        }
                }

                return Ok();
            }
            catch (Exception e)
            {
                return RestAPIManagedException.Create(e);
            }
        }

        /// <summary>
        /// NCT insertion message API
        /// </summary>
        /// <response code="400">Bad requests</response>
        /// <response code="404">Not found</response>
        /// <response code="500">Server error</response>
        /// <response code="503">Device not ready</response>
        /// <response code="504">Device timeout</response>
        [Route("NCT_loading_requested")]
        [HttpPut]
        [Consumes("application/json")]
        [Produces("application/json")]
        public IActionResult RequestNctInsertion()
        {
            Trace.TraceInformation("RestAPI - Start RequestNctInsertion", new string[] { $"User-Agent:{HttpContext.Request.Headers["User-Agent"]}" });

            try
            {
                // Returns an empty Ok once the request is passed on; there is no body.
                MainServiceLibraries.BusinessServices.RequestNctInsertion();
                return Ok();
            }
            catch (Exception e)
            {
                return RestAPIManagedException.Create(e);
            }
        }

        /// <summary>
        /// NCT insertion message cancellation API
        /// </summary>
        /// <response code="400">Bad requests</response>
        /// <response code="404">Not found</response>
        /// <response code="500">Server error</response>
        /// <response code="503">Device not ready</response>
        /// <response code="504">Device timeout</response>
        [Route("NCT_loading_requested")]
        [HttpDelete]
        [Consumes("application/json")]
        [Produces("application/json")]
        public IActionResult CancelRequestNctInsertion()
        {
            Trace.TraceInformation("RestAPI - Start CancelRequestNctInsertion", new string[] { $"User-Agent:{HttpContext.Request.Headers["User-Agent"]}" });

            try
            {
                // Same route as the request but with DELETE; it withdraws the insertion request.
                MainServiceLibraries.BusinessServices.CancelRequestNctInsertion();
                return Ok();
            }
            catch (Exception e)
            {
                return RestAPIManagedException.Create(e);
            }
        }
    }
}
