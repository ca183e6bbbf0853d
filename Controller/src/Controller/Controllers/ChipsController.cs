/*
 * REST endpoints under "chips". They return the chips list from the IPollingChips cache, associate
 * a chip with a job and its processing steps, cancel a chip, and download the thermocycling CSV or
 * a TIFF tile image. Each endpoint forwards to the business services. A ManagedException whose
 * code means "not found" becomes a not-found result, and any other exception goes through
 * RestAPIManagedException.Create. The write endpoints trace the caller's User-Agent and ids before
 * doing any work.
 */
using CommonData;
using CommonException;
using CommunicationRestApi;
using CommonDataEnumTypes;

using Controller.Common;
using Controller.Errors;
using Controller.SharedObjects;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.IO;

namespace Controller.Controllers
{
    [ApiController]
    [Route("chips")]
    public class ChipsController : ControllerBase
    {
        /// <summary>
        /// Injected polling cache; with PollingChips, this endpoint may return a list up to 100 ms
        /// old.
        /// </summary>
        private readonly IPollingChips _pollingChips;

        public ChipsController(IPollingChips pollingChips)
        {
            _pollingChips = pollingChips;
        }

        /// <summary>
        /// Chips on board readout API
        /// </summary>
        /// <response code="400">Bad requests</response>
        /// <response code="500">Server error</response>
        /// <response code="503">Device not ready</response>
        /// <response code="504">Device timeout</response>
        [HttpGet]
        [Consumes("application/json")]
        [Produces("application/json")]
        [ProducesResponseType(200, Type = typeof(List<Chip>))]
        public IActionResult GetChipsOnBoard()
        {
            try
            {
                // No not-found mapping here: any failure, including a failed refresh, goes through
                // the generic exception result.
                var chipList = _pollingChips.GetChipsList();

                return new OkObjectResult(chipList);
            }
            catch (Exception e)
            {
                return RestAPIManagedException.Create(e);
            }
        }

        /// <summary>
        /// Associate a chip to patient data
        /// </summary>
        /// <param name="chip_id">Chip serial number</param>
        /// <param name="data">Associate chip data</param>
        /// <response code="400">Bad requests</response>
        /// <response code="404">Not found</response>
        /// <response code="500">Server error</response>
        /// <response code="503">Device not ready</response>
        /// <response code="504">Device timeout</response>

        [HttpPut]
        [Route("{chip_id}/program")]
        [Consumes("application/json")]
        [Produces("application/json")]
        public IActionResult AssociateChipAndJob(string chip_id, AssociateChipData data)
        {
            Trace.TraceInformation("RestAPI - Start - AssociateChipAndJob", new string[] { $"User-Agent:{HttpContext.Request.Headers["User-Agent"]}",
                "Chip Id: " + chip_id + " - Job Id: " + data.Job_id});
  

            try
            {
                // Bitmask of chambers in which each one sets the bit at its RubyChamber value. For
                // example, values 0 and 2 give 1 | 4 = 5. A null or empty list gives 0, and a
                // repeated chamber sets the same bit again.
                int chamberIds = 0;

                if (data.programs.chambers != null)
                    foreach (string chamber in data.programs.chambers)
                    {
                        // The name must parse as a RubyChamber; one unknown name aborts the whole
                        // request through the generic exception result, before anything is
                        // associated.
                        if (!Enum.TryParse(chamber, out RubyChamber chamberID))
                        {
                            throw new Exception("Chamber " + chamber + " unknown for Ruby chip");
                        }

                        chamberIds |= 1 << (int)chamberID;
                    }

                // The chamber mask travels with the job id and the partition, amplification,
                // release and scan settings in a single call.
                MainServiceLibraries.BusinessServices.AssociateChipAndProcessings(chip_id, data.Job_id, data.programs.partition,
                    data.programs.amplification, data.programs.release, data.programs.scan, chamberIds);

                return Ok();
            }
            catch (ManagedException e)
            {
                // Only the chip-not-found code becomes a not-found result; other managed errors
                // keep their own mapping.
                if (e.ErrorCode == (uint)ControllerError.eChipNotFound)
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
        /// Cancel all jobs on a chip
        /// </summary>
        /// <param name="chip_id">Chip serial number</param>
        /// <response code="400">Bad requests</response>
        /// <response code="404">Not found</response>
        /// <response code="500">Server error</response>
        /// <response code="503">Device not ready</response>
        /// <response code="504">Device timeout</response>
        [HttpDelete]
        [Route("{chip_id}/job")]
        [Consumes("application/json")]
        [Produces("application/json")]
        public IActionResult CancelJob(string chip_id)
        {
            Trace.TraceInformation("RestAPI - Start - CancelJob", new string[] { $"User-Agent:{HttpContext.Request.Headers["User-Agent"]}",
                "Chip Id: " + chip_id});

            try
            {
                // Only the barcode is filled in; the chip is identified by the route's chip_id.
                MainServiceLibraries.BusinessServices.CancelChip(new CommunicationPocos.ChipOnBoardPoco { Barcode = chip_id });
                return Ok();
            }
            catch (ManagedException e)
            {
                if (e.ErrorCode == (uint)ControllerError.eChipNotFound)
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
        /// Thermocycling data retrieval API
        /// </summary>
        /// <param name="chip_id">Chip serial number</param>
        /// <response code="400">Bad requests</response>
        /// <response code="404">Not found</response>
        /// <response code="500">Server error</response>
        /// <response code="503">Device not ready</response>
        /// <response code="504">Device timeout</response>
        [HttpGet]
        [Route("{chip_id}/thermocycling")]
        [Consumes("application/json")]
        [Produces("text/csv", "application/json")]
        [ProducesResponseType(typeof(File), 200)]
        public IActionResult GetThermocyclingData(string chip_id)
        {
            try
            {
                // The buffer is sent back as a file with the text/csv content type.
                var buffer = MainServiceLibraries.BusinessServices.GetThermocyclingLogFile(chip_id);

                return File(buffer, "text/csv");
            }
            catch (ManagedException e)
            {
                if (e.ErrorCode == (uint)ControllerError.eChipNotFound)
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
        /// Tiff image data retrieval API
        /// </summary>
        /// <param name="chip_id">Chip serial number</param>
        /// <param name="chamber_id">Chip chamber id</param>
        /// <param name="tile_id">Tile Index</param>
        /// <param name="channel_id">Channel Id</param>
        /// <response code="400">Bad requests</response>
        /// <response code="404">Not found</response>
        /// <response code="500">Server error</response>
        /// <response code="503">Device not ready</response>
        /// <response code="504">Device timeout</response>
        [HttpGet]
        [Route("{chip_id}/chamber_data/{chamber_id}/tiles")]
        [Consumes("application/json")]
        [Produces("image/tiff", "application/json")]
        [ProducesResponseType(typeof(File), 200)]
        public IActionResult GetTileFiles(string chip_id, string chamber_id, [Required] int tile_id, [Required] int channel_id)
        {
            try
            {
                // The argument order differs from the route: chip, then channel as a string, then
                // chamber, then tile.
                var images = MainServiceLibraries.BusinessServices.GetTileImage(chip_id, channel_id.ToString(), chamber_id, tile_id);

                return File(images, "image/tiff");
            }
            catch (ManagedException e)
            {
                // Three codes count as not found here: an unknown chip, a missing image and a
                // missing tile.
                if (e.ErrorCode == (uint)ControllerError.eChipNotFound ||
                    e.ErrorCode == (uint)ControllerError.eChipImageNotFound ||
                    e.ErrorCode == (uint)ControllerError.eChipImageTileNotFound)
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
    }
}
