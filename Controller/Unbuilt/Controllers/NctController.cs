/*
 * Exposes REST actions for NCTs already on board: retrieving one by numeric id and listing the
 * NCTs waiting to be ejected. UnLoadNCT maps one ManagedException code to not found and every
 * other failure to the general error response. The ejection list is returned exactly as the
 * business services produce it.
 */
namespace Controller.Controllers
{
    using CommonException;
    using Controller.Errors;
    using Controller.SharedObjects;
    using Microsoft.AspNetCore.Mvc;
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Get the NCT on board.
    /// </summary>
    [ApiController]
    [Route("NCT")]
    public class NctController : ControllerBase
    {
        [Route("{nct_id}")]
        [HttpDelete]
        [Consumes("application/json")]
        [Produces("application/json")]
        public IActionResult UnLoadNCT(long nct_id)
        {
            Trace.TraceInformation("RestAPI - Start UnLoadNCT",
                $"User-Agent:{HttpContext.Request.Headers["User-Agent"]}", $"Nct Id: {nct_id}");

            try
            {
                // The id is bound from the route as a long, so only numeric ids reach the business
                // layer.
                MainServiceLibraries.BusinessServices.RetrieveNCT(nct_id);

                return Ok();
            }
            catch (ManagedException me)
            {
                if (me.ErrorCode == 0xA0000804u)
                    return RestAPIManagedNotFoundException.Create(me);
                else
                    return RestAPIManagedException.Create(me);
            }
            catch (Exception ex)
            {
                return RestAPIManagedException.Create(ex);
            }
        }

        /// <summary>
        /// Waiting NCTs to eject
        /// </summary>        
        [Route("ejections")]
        [HttpGet]
        [Consumes("application/json")]
        [Produces("application/json")]
        public IActionResult EjectionsInProgress()
        {
            try
            {
                // PollingChips reads this same list to mark chips as unload requested.
                return new OkObjectResult(MainServiceLibraries.BusinessServices.GetNctsToEject());                
            }
            catch (Exception ex)
            {
                return RestAPIManagedException.Create(ex);
            }
        }
    }
}
