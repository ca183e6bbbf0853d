/*
 * REST endpoints under "jobs" that start a job, cancel it through DELETE, and set its priority.
 * Each one traces the caller's User-Agent and the job id, then makes a single business-service
 * call with the id from the route. A ManagedException with the job-not-found code becomes a
 * not-found result, and every other exception goes through RestAPIManagedException.Create.
 */
using CommonData;
using CommonException;
using CommunicationRestApi;
using CommunicationPocos;
using CommonDataEnumTypes;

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
    [Route("jobs")]
    public class JobsController : Microsoft.AspNetCore.Mvc.Controller
    {
        [Route("{job_id}")]
        [HttpPut]
        [Consumes("application/json")]
        [Produces("application/json")]
        public IActionResult StartJob(string job_id)
        {
            Trace.TraceInformation("RestAPI - Start - StartJob", new string[] { $"User-Agent:{HttpContext.Request.Headers["User-Agent"]}",
                 "Job Id:  " + job_id});

            try
            {
                // The job is identified only by the id from the route; no request body is read.
                MainServiceLibraries.BusinessServices.StartProcess(new JobPoco { JobID = job_id });

                return Ok();
            }
            catch (ManagedException e)
            {
                // Only eJobNotFound maps to not found; other managed errors use the general
                // result.
                if (e.ErrorCode == (uint)ControllerError.eJobNotFound)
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

        [Route("{job_id}")]
        [HttpDelete]
        [Consumes("application/json")]
        [Produces("application/json")]
        public IActionResult StopJob(string job_id)
        {
            Trace.TraceInformation("RestAPI - Start - StopJob", new string[] { $"User-Agent:{HttpContext.Request.Headers["User-Agent"]}",
                "Job Id:  " + job_id});
            try
            {
                // DELETE on a job cancels it through CancelJob; the result is an empty Ok on
                // success.
                MainServiceLibraries.BusinessServices.CancelJob(new JobPoco { JobID = job_id });

                return Ok();
            }
            catch (ManagedException e)
            {
                if (e.ErrorCode == (uint)ControllerError.eJobNotFound)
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

        [Route("{job_id}/priority")]
        [HttpPut]
        [Consumes("application/json")]
        [Produces("application/json")]
        public IActionResult Priority(string job_id, [FromBody] JobPriority priority)
        {
            Trace.TraceInformation("RestAPI - Set job's priority - Priority", new string[] { $"User-Agent:{HttpContext.Request.Headers["User-Agent"]}",
                    "Job Id:  " + job_id});
            try
            {
                // The priority is bound from the JSON body and passed on as received.
                MainServiceLibraries.BusinessServices.SetJobPriority(job_id, priority);
                return Ok();
            }
            catch (ManagedException e)
            {
                if (e.ErrorCode == (uint)ControllerError.eJobNotFound)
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
