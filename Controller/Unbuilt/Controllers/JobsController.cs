/*
 * Lets clients start, cancel and reprioritise a job identified by the route's job_id. Each action
 * logs a trace entry with the caller's User-Agent, wraps the id or priority for the business
 * services, and returns an empty 200 on success. A ManagedException carrying the one code checked
 * in every action becomes a not-found response, and other failures become the general error
 * response.
 */
namespace Controller.Controllers
{
    using CommonException;
    using Controller.Errors;
    using Controller.SharedObjects;
    using CommonDataEnumTypes;
    using CommunicationPocos;
    using Microsoft.AspNetCore.Mvc;
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Get the list of jobs and its status.
    /// </summary>
    [ApiController]
    [Route("jobs")]
    public class JobsController : Controller
    {
        /// <summary>
        /// Set one job as started. 
        /// </summary>        
        [Route("{job_id}")]
        [HttpPut]
        [Consumes("application/json")]
        [Produces("application/json")]
        public IActionResult StartJob(string job_id)
        {
            // The trace is written before the try, so it is logged even when the call later fails.
            Trace.TraceInformation("RestAPI - Start - StartJob",
                $"User-Agent:{this.HttpContext.Request.Headers["User-Agent"]}", "Job Id:  " + job_id);

            try
            {
                // Only JobID is set on the JobPoco; the business layer gets no other job data from
                // this request.
                MainServiceLibraries.BusinessServices.StartProcess(new JobPoco() { JobID = job_id });

                return Ok();
            }
            catch (ManagedException me)
            {
                // This is the only code treated as not found, and the same check is repeated in
                // StopJob and Priority.
                if (me.ErrorCode == 0xA0000803u)
                    return RestAPIManagedNotFoundException.Create(me);
                else
                    return RestAPIManagedException.Create(me);
            }
            catch (Exception ex)
            {
                // Any non-managed exception is reported through the general error response.
                return RestAPIManagedException.Create(ex);
            }
        }

        /// <summary>
        /// Set one job as cancelled. 
        /// </summary>        
        [Route("{job_id}")]
        [HttpDelete]
        [Consumes("application/json")]
        [Produces("application/json")]
        public IActionResult StopJob(string job_id)
        {
            Trace.TraceInformation("RestAPI - Start - StopJob",
                $"User-Agent:{this.HttpContext.Request.Headers["User-Agent"]}", "Job Id:  " + job_id);

            try
            {
                // Cancelling uses the same route as StartJob, with DELETE instead of PUT.
                MainServiceLibraries.BusinessServices.CancelJob(new JobPoco() { JobID = job_id });

                return Ok();
            }
            catch (ManagedException me)
            {
                if (me.ErrorCode == 0xA0000803u)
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
        /// Set the priority of a job.
        /// </summary>            
        [Route("{job_id}/priority")]
        [HttpPut]
        [Consumes("application/json")]
        [Produces("application/json")]
        public IActionResult Priority(string job_id, [FromBody] JobPriority priority)
        {
            Trace.TraceInformation("RestAPI - Set job's priority - Priority",
                $"User-Agent:{this.HttpContext.Request.Headers["User-Agent"]}", "Job Id:  " + job_id);

            try
            {
                // The priority is bound from the JSON body and handed on unchanged.
                MainServiceLibraries.BusinessServices.SetJobPriority(job_id, priority);

                return Ok();
            }
            catch (ManagedException me)
            {
                if (me.ErrorCode == 0xA0000803u)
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
