/*
 * Exposes pre-population jobs over HTTP: list them, fetch one by id, fetch an XML summary guarded
 * by a last-updated check, create, update, delete one and delete all. Every action builds a fresh
 * PpJobXMLDataSource through IPrePopJobDataSource and makes one call on it, so the controller
 * keeps no state between requests. Failures are handled in two ways. A PrepopJobExceptionBase
 * becomes a 400 carrying its own message. Any other exception is written to Program.EventLogger
 * and becomes a 400 with the fixed code ERROR_UNKNOWN_EXCEPTION. The summary action alone builds
 * its HttpResponseMessage by hand, so it can answer 304 and send the XML as plain string content.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.Http;
using LMServerService.Models;
using LMServerService.Routing;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using LMServerService.PrepopJobConfig;

namespace LMServerService.Controllers.V1
{
    /// <summary>
    /// All routes below are relative to this version-1 prefix. GET and DELETE share the empty route
    /// and the {jobId} route and are told apart by verb. POST on the empty route creates a job, and
    /// POST on {jobId} updates one.
    /// </summary>
    [ApiVersion1RoutePrefixAttribute("pplmsjob")]
    public class PrePopJobsController : ApiController
    {
        /// <summary>
        /// Get pre population job list
        /// </summary>
        /// <returns></returns>
        [Route("", Name = "GetPrePopListRoute")]
        [HttpGet]
        public IHttpActionResult GetPrePopulationJobs()
        {
            try
            {
                IPrePopJobDataSource DataSourceObj = new PpJobXMLDataSource();
                List<PrePopulationJob> ls =  DataSourceObj.GetPrePopJobs();
                return Ok(ls);
            }
            catch (PrepopJobExceptionBase ex)
            {
                // Domain exceptions carry a message meant for the client, so it is returned as is
                // and nothing is logged.
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                string ExceptionMessage = String.Format("[PrePopJobs-Controller] Exception occured while getting Pre-Popuation list.Please check the below error for details.\nSystem Error:\n{0}", ex.Message);
                // Only the unexpected case is logged: the system message goes to the event log
                // while the client sees just the fixed code.
                Program.EventLogger.WriteToLog(ExceptionMessage, EventLogEntryType.Error, EventLoggerLib.CategoryType.PrePopJob_Controller, EventLoggerLib.EventIdType.Error_General);
                return BadRequest("ERROR_UNKNOWN_EXCEPTION");
            }
        }
        /// <summary>
        /// Get pre-pop job details for the given job id
        /// </summary>
        /// <returns></returns>
        [Route("{jobId}", Name = "GetPrePopJobDetailsRoute")]
        [HttpGet]
        public IHttpActionResult GetPrePopulationJobDetails(string jobId)
        {
            // A blank or whitespace-only id, for example "  ", is rejected with
            // ERROR_NULL_ARGUMENT_JOBID before the data source is touched.
            if (string.IsNullOrWhiteSpace(jobId.ToString()))
            {
                return BadRequest("ERROR_NULL_ARGUMENT_JOBID");
            }
            // This placeholder is replaced by the data-source result on success, and both catch
            // paths return early, so the placeholder itself is never sent.
            PrePopulationJob prePopJob = new PrePopulationJob();
            try
            {
                IPrePopJobDataSource DataSourceObj = new PpJobXMLDataSource();
                prePopJob = DataSourceObj.GetPrePopJobDetails(jobId);
            }
            catch (PrepopJobExceptionBase ex)
            {
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                string ExceptionMessage = String.Format("[PrePopJobs-Controller] Exception occured while getting Pre-Popuation details.Please check the below error for details.\nSystem Error:\n{0}", ex.Message);
                Program.EventLogger.WriteToLog(ExceptionMessage, EventLogEntryType.Error, EventLoggerLib.CategoryType.PrePopJob_Controller, EventLoggerLib.EventIdType.Error_General);
                return BadRequest("ERROR_UNKNOWN_EXCEPTION");
            }
            return Ok(prePopJob);
        }
        /// <summary>
        /// Get pre-pop job details either as [last_updated:None-Modified] or PrePop-Jobs list as XML string
        /// </summary>
        /// <returns></returns>
        [Route("summary", Name = "GetPrePopJobSummary")]
        public HttpResponseMessage GetPrePopJobSummary([FromUri]string lastupdated = null)
        {
            string prePopJobXml;
            try
            {
                // With no verb attribute, Web API takes GET from the method name's prefix. An
                // explicitly empty lastupdated skips the check and always yields the full XML. A
                // missing query value arrives as null and goes through GetJobModifiedStatus
                // instead. Because that method turns every failure into false, a failing check
                // answers 304 rather than an error.
                if (lastupdated == string.Empty || GetJobModifiedStatus(lastupdated))
                {
                    IPrePopJobDataSource DataSourceObj = new PpJobXMLDataSource();
                    prePopJobXml = DataSourceObj.GetPrePopJobAsString();
                }
                else
                {
                    // A 304 with no body tells the caller its copy is still current.
                    return new HttpResponseMessage
                    {
                        StatusCode = HttpStatusCode.NotModified,
                        Content = null
                    };
                }
            }
            catch (PrepopJobExceptionBase ex)
            {
                // Errors use the same codes as the other actions, but as plain text content
                // because this action returns HttpResponseMessage directly.
                return new HttpResponseMessage
                {
                    StatusCode = HttpStatusCode.BadRequest,
                    Content = new StringContent(ex.Message)
                };
            }
            catch (Exception ex)
            {
                String exceptionMessage = String.Format("[PrePopulationJob-Controller] Exception occured while getting pre-population job summary.Please check the below error for details.\nSystem Error:\n{0}", ex.Message);
                Program.EventLogger.WriteToLog(exceptionMessage, EventLogEntryType.Error, EventLoggerLib.CategoryType.PrePopJob_Controller, EventLoggerLib.EventIdType.Error_General);
                return new HttpResponseMessage
                {
                    StatusCode = HttpStatusCode.BadRequest,
                    Content = new StringContent("ERROR_UNKNOWN_EXCEPTION")
                };
            }
            // The XML goes out as StringContent, so it is sent as text unchanged rather than
            // passed through the JSON or XML formatters.
            return new HttpResponseMessage
            {
                StatusCode = HttpStatusCode.OK,
                Content = new StringContent(prePopJobXml)
            };
        }

        /// <summary>
        /// Delete All pre population jobs
        /// </summary>
        /// <returns></returns>
        [Route("", Name = "DeleteAllPrePopJobsRoute")]
        [HttpDelete]
        public IHttpActionResult DeleteAllPrePopJobs()
        {
            try
            {
                IPrePopJobDataSource DataSourceObj = new PpJobXMLDataSource();
                DataSourceObj.DeleteAllPrePopJobs();                
            }
            catch (PrepopJobExceptionBase ex)
            {
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                String exceptionMessage = String.Format("[PrePopJob-Controller] Exception occured when deleting all Pre-Population Jobs.\n\nError Description\n{0}", ex.Message);
                // The delete and write actions log under CategoryType.Regular with
                // EventIdType.Error_CheckIn, whereas the read actions use the PrePopJob_Controller
                // category with Error_General.
                Program.EventLogger.WriteToLog(exceptionMessage, EventLogEntryType.Error, EventLoggerLib.CategoryType.Regular, EventLoggerLib.EventIdType.Error_CheckIn);
                return BadRequest("ERROR_UNKNOWN_EXCEPTION");
            }
            return Ok();
        }
        /// <summary>
        /// Delete a pre-population job for the given jobId
        /// </summary>
        /// <returns></returns>
        [Route("{jobId}", Name = "DeletePrePopJobRoute")]
        [HttpDelete]
        public IHttpActionResult DeletePrePopJob(string jobId)
        {
            try
            {
                IPrePopJobDataSource DataSourceObj = new PpJobXMLDataSource();
                // jobId is handed over as given; unlike the GET by id, there is no blank check
                // here.
                DataSourceObj.DeletePrePopJobDetails(jobId);
            }
            catch (PrepopJobExceptionBase ex)
            {
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                String exceptionMessage = String.Format("[PrePopJob-Controller] Exception occured when deleting Pre-Population Job.\n\nError Description\n{0}", ex.Message);
                Program.EventLogger.WriteToLog(exceptionMessage, EventLogEntryType.Error, EventLoggerLib.CategoryType.Regular, EventLoggerLib.EventIdType.Error_CheckIn);
                return BadRequest("ERROR_UNKNOWN_EXCEPTION");
            }
            return Ok();
        }

        /// <summary>
        /// Creates a single pre-population job for the given job parameters
        /// </summary>
        /// <param name="jobParams"></param>
        /// <returns></returns>
        [Route("", Name = "CreatePrePopJobRoute")]
        [HttpPost]
        public IHttpActionResult CreatePrePopulationJob([FromBody] PrePopulationJob JobParams)
        {
            // JobParams is null when the request has no body or the body could not be bound to
            // PrePopulationJob.
            if (JobParams == null)
            {
                // The code for this case is ERROR_NULL_ARGUMENT_PRE_POP_JOB, while the update
                // action answers the same case with ERROR_NULL_ARGUMENT_PREPOPJOB.
                return BadRequest("ERROR_NULL_ARGUMENT_PRE_POP_JOB");
            }

            try
            {
                IPrePopJobDataSource DataSourceObj = new PpJobXMLDataSource();
                DataSourceObj.CreatePrePopJob(JobParams);
            }
            catch (PrepopJobExceptionBase ex)
            {
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                string ExceptionMessage = String.Format("[PrePopJob-Controller] Exception occured when creating/updating Pre-population Job .\n\nError Description\n{0}", ex.Message);
                Program.EventLogger.WriteToLog(ExceptionMessage, EventLogEntryType.Error, EventLoggerLib.CategoryType.Regular, EventLoggerLib.EventIdType.Error_CheckIn);
                return BadRequest("ERROR_UNKNOWN_EXCEPTION");
            }
            return Ok();
        }

        /// <summary>
        /// Udpate pre population job details for the given job id and job parameters
        /// </summary>
        /// <param name="jobId"></param>
        /// <param name="jobParams"></param>
        /// <returns></returns>
        [Route("{jobId}", Name = "UpdatePrePopulationJobRoute")]
        [HttpPost]
        public IHttpActionResult UpdatePrePopulationJob(string jobId, [FromBody] PrePopulationJob JobParams)
        {
            if (JobParams == null)
            {
                return BadRequest("ERROR_NULL_ARGUMENT_PREPOPJOB");
            }
            try
            {
                IPrePopJobDataSource DataSourceObj = new PpJobXMLDataSource();
                // The route id and the body go to the data source side by side; this action does
                // not compare jobId with anything inside JobParams.
                DataSourceObj.UpdatePrePopJob(jobId, JobParams);
            }
            catch (PrepopJobExceptionBase ex)
            {
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                string ExceptionMessage = String.Format("[PrePopulationJob-Controller] Exception occured when updating pre-population job .\n\nError Description\n{0}", ex.Message);
                Program.EventLogger.WriteToLog(ExceptionMessage, EventLogEntryType.Error, EventLoggerLib.CategoryType.Regular, EventLoggerLib.EventIdType.Error_CheckIn);
                return BadRequest("ERROR_UNKNOWN_EXCEPTION");
            }
            return Ok();
        }

        /// <summary>
        /// Get yes\No flag for the given last job modified time.
        /// </summary>
        /// <param name="lastupdated"></param>
        /// <returns></returns>
        public bool GetJobModifiedStatus(string lastupdated)
        {
            // Starts false, so any path that does not reach the data-source answer reports that no
            // update is needed.
            bool NeedUpdate = false;
            try
            {
                IPrePopJobDataSource DataSourceObj = new PpJobXMLDataSource();
                NeedUpdate = DataSourceObj.GetJobModifiedStatus(lastupdated);                
            }
            catch (PrepopJobExceptionBase)
            {
                // Domain errors return false silently, whereas other exceptions are logged first.
                // Both mean "not modified" to GetPrePopJobSummary.
                return false;
            }
            catch (Exception ex)
            {
                string ExceptionMessage = String.Format("[PrePopulationJob-Controller] Exception occured while getting job modified status. Please check the below error for details.\nSystem Error:\n{0}", ex.Message);
                Program.EventLogger.WriteToLog(ExceptionMessage, EventLogEntryType.Error, EventLoggerLib.CategoryType.PrePopJob_Controller, EventLoggerLib.EventIdType.Error_General);
                return false;
            }
            return NeedUpdate;
        }
    }
}
