/*
 * REST endpoints under "NCT". DELETE asks the business services to retrieve an NCT by its numeric
 * id, and a ManagedException with the NCT-not-found code becomes a not-found result. GET on
 * "ejections" returns the ids of the NCTs currently being ejected, the same list PollingChips uses
 * to mark chips as ejecting.
 */
using CommonData;
using CommonException;
using CommunicationRestApi;

using Controller.Common;
using Controller.Errors;
using Controller.SharedObjects;

using GalvoTro.Communication.Grpc.Shared;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using System;
using System.Diagnostics;

namespace Controller.Controllers
{
    [ApiController]
    [Route("NCT")]
    public class NctController : ControllerBase
    {

        /// <summary>
        /// Unload NCT API
        /// </summary>
        /// <param name="nct_id">NCT id</param>
        /// <response code="400">Bad requests</response>
        /// <response code="404">Not found</response>
        /// <response code="500">Server error</response>
        /// <response code="503">Device not ready</response>
        /// <response code="504">Device timeout</response>
        [Route("{nct_id}")]
        [HttpDelete]
        [Consumes("application/json")]
        [Produces("application/json")]
        public IActionResult UnLoadNCT(Int64 nct_id)
        {
            // The route value is bound to Int64, so an id that is not numeric is rejected by model
            // binding before this method runs.
            Trace.TraceInformation("RestAPI - Start UnLoadNCT", new string[] { $"User-Agent:{HttpContext.Request.Headers["User-Agent"]}",
                $"Nct Id: {nct_id}" });

            try
            {
                // Retrieval is requested by id; success returns an empty Ok.
                MainServiceLibraries.BusinessServices.RetrieveNCT(nct_id);
                return Ok();
            }
            catch (ManagedException e)
            {
                // Only eNCTNotFound becomes not found; any other managed error uses the general
                // result.
                if (e.ErrorCode == (uint)ControllerError.eNCTNotFound)
                {
                    return RestAPIManagedNotFoundException.Create(e);
                }

                return RestAPIManagedException.Create(e);
            }
            catch (Exception e)
            {
                return RestAPIManagedException.Create(e);
            }
        }


        /// <summary>
        /// Ejections in progress retrieve API
        /// </summary>
        /// <response code="400">Bad requests</response>
        /// <response code="404">Not found</response>
        /// <response code="500">Server error</response>
        /// <response code="503">Device not ready</response>
        /// <response code="504">Device timeout</response>
        [Route("ejections")]
        [HttpGet]
        [Consumes("application/json")]
        [Produces("application/json")]
        public IActionResult EjectionsInProgress()
        {
            try
            {
                // The eject list is returned as received, with no caching or filtering.
                var nctIds = MainServiceLibraries.BusinessServices.GetNctsToEject();

                return new OkObjectResult(nctIds);
            }
            catch (Exception e)
            {
                return RestAPIManagedException.Create(e);
            }
        }
    }
}
