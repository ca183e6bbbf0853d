/*
 * Exposes the on-board chips over REST: listing them, associating a chip with a job and its
 * processing steps, cancelling a chip's job, and downloading its thermal-cycling CSV or a tile
 * image. Listing goes through the injected IPollingChips, while the other actions call the
 * business services directly. Each action catches exceptions and turns them into error responses
 * through RestAPIManagedException. The ManagedException codes listed in an action are answered
 * through RestAPIManagedNotFoundException instead.
 */
namespace Controller.Controllers
{
    using CommonException;
    using CommunicationRestApi;
    using Controller.Common;
    using Controller.Errors;
    using Controller.SharedObjects;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Diagnostics;

    /// <summary>
    /// Get the chips on board.
    /// </summary>
    [ApiController]
    [Route("chips")]
    public class ChipsController : ControllerBase
    {
        /// <summary>
        /// Source of the list returned by GetChipsOnBoard; its own refresh policy decides how
        /// current that list is.
        /// </summary>
        private readonly IPollingChips _pollingChips;

        /// <summary>
        /// Default constructor.
        /// </summary>    
        public ChipsController(IPollingChips pollingChips)
        {
            _pollingChips = pollingChips;
        }

        /// <summary>
        /// Retrieve the State of all the chips on board (list, position, progression, error...) and the available actions.
        /// </summary>        
        [HttpGet]
        [Consumes("application/json")]
        [Produces("application/json")]
        [ProducesResponseType(200, Type = typeof(List<Chip>))]
        public IActionResult GetChipsOnBoard()
        {            
            try
            {
                // The list comes from the poller's cache, so it can be the same instance handed to
                // earlier requests.
                List<Chip> chipsList = _pollingChips.GetChipsList();
                return new OkObjectResult(chipsList);                
            }
            catch (Exception ex)
            {
                // Any exception, including one raised while the poller rebuilds its list, becomes
                // the general error response.
                return RestAPIManagedException.Create(ex);
            }
        }

        /// <summary>
        /// Set a chip on NCT.
        /// </summary>
        [HttpPut]
        [Route("{chip_id}/program")]
        [Consumes("application/json")]
        [Produces("application/json")]
        public IActionResult AssociateChipAndJob(string chip_id, AssociateChipData data)
        {
            Trace.TraceInformation("RestAPI - Start - AssociateChipAndJob",
                $"User-Agent:{HttpContext.Request.Headers["User-Agent"]}", "Chip Id: " + chip_id + " - Job Id: " + data.Job_id);

            try
            {
                // Bit mask of requested chambers; it stays 0 when no chamber list is sent.
                var chambers = 0;
                if (data.programs.chambers != null)
                    foreach (var chamber in data.programs.chambers)
                    {
                        // This Enum.TryParse overload is case-sensitive and also accepts numeric
                        // text, so an unknown name aborts the whole request with a generic error
                        // before anything is associated.
                        if (!Enum.TryParse(chamber, out CommonDataEnumTypes.RubyChamber rubyChamber))
                        {
                            throw new Exception("Chamber " + chamber + " unknown for Ruby chip");
                        }
                        // Each chamber sets the bit at its enum value: chambers with values 0 and
                        // 2 give 1 | 4 = 5, and repeating a chamber leaves the mask unchanged.
                        chambers |= (1 << (int)rubyChamber);
                    }

                MainServiceLibraries.BusinessServices.AssociateChipAndProcessings(chip_id, data.Job_id, data.programs.partition,
                    data.programs.amplification, data.programs.release, data.programs.scan, chambers);

                return Ok();
            }
            catch (ManagedException me)
            {
                // Only this error code is reported as not found; every other ManagedException goes
                // through the general error response.
                if (me.ErrorCode == 0xA0000802u)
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
        /// Cancel a job for the chip
        /// </summary>
        [HttpDelete]
        [Route("{chip_id}/job")]
        [Consumes("application/json")]
        [Produces("application/json")]
        public IActionResult CancelJob(string chip_id)
        {
            Trace.TraceInformation("RestAPI - Start - CancelJob",
                $"User-Agent:{HttpContext.Request.Headers["User-Agent"]}", "Chip Id: " + chip_id);

            try
            {
                // The business layer identifies the chip only by its barcode, taken from the
                // route.
                MainServiceLibraries.BusinessServices.CancelChip(new CommunicationPocos.ChipOnBoardPoco() { Barcode = chip_id });

                return Ok();
            }
            catch (ManagedException me)
            {
                if (me.ErrorCode == 0xA0000802u)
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
        /// Get thermal cycling log file of the reagents of the chip.
        /// </summary>        
        [HttpGet]
        [Route("{chip_id}/thermocycling")]
        [Consumes("application/json")]
        [Produces("text/csv", "application/json")]
        [ProducesResponseType(typeof(System.IO.File), 200)]
        public IActionResult GetThermocyclingData(string chip_id)
        {
            try
            {
                var fileData = MainServiceLibraries.BusinessServices.GetThermocyclingLogFile(chip_id);

                // The data from the business layer is returned as the response body with a CSV
                // content type.
                return File(fileData, "text/csv");
            }
            catch (ManagedException me)
            {
                if (me.ErrorCode == 0xA0000802u)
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
        /// Get tiff file
        /// </summary>        
        [HttpGet]
        [Route("{chip_id}/chamber_data/{chamber_id}/tiles")]
        [Consumes("application/json")]
        [Produces("image/tiff", "application/json")]
        [ProducesResponseType(typeof(System.IO.File), 200)]
        public IActionResult GetTileFiles(string chip_id, string chamber_id,
            [Required] Int32 tile_id,
            [Required] Int32 channel_id)
        {
            try
            {
                // The channel is passed as text while the tile stays an integer; both are bound
                // from the query string and marked required.
                var fileData = MainServiceLibraries.BusinessServices.GetTileImage(chip_id, channel_id.ToString(), chamber_id, tile_id);

                return File(fileData, "image/tiff");
            }
            catch (ManagedException me)
            {

                // Three error codes map to not found here, more than in the other actions of this
                // controller.
                if ((me.ErrorCode == 0xA0000802u) ||
                     (me.ErrorCode == 0xA0000904u) ||
                     (me.ErrorCode == 0x0A000903u)
                    )
                    return RestAPIManagedNotFoundException.Create(me);
                else
                    return RestAPIManagedException.Create(me);
            }
            catch (Exception ex)
            {
                return RestAPIManagedException.Create(ex);
            }
        }
    }
}
