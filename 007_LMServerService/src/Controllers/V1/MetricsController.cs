/*
 * Takes a site's metrics report by HTTP POST and merges it into a cached record keyed by customer
 * ID and site GUID. If the site is already known, its host, CPU, memory, version and config fields
 * are overwritten in place, and its role may widen to the combined "core|edge". If the site is
 * unknown, a fresh record is created with the current time. A null body returns 400 with an error
 * code. Any exception during the cache work is logged to both the event log and the service
 * logger, then answered with 400.
 */
using LMServerService.LMSCacher;
using LMServerService.Logger;
using LMServerService.Models;
using LMServerService.Routing;
using System;
using System.Diagnostics;
using System.Web.Http;

namespace LMServerService.Controllers.V1
{
	[ApiVersion1RoutePrefix("metrics")]
	public class MetricsController : ApiController
	{
		/// <summary>
		/// The body binds to SiteMetricsParams. Success returns 200 with no content, and each
		/// failure path returns 400 with a fixed error-code string.
		/// </summary>
		[Route("sites", Name = "SiteMetricsRoute")]
		[HttpPost]
		public IHttpActionResult UpdateSiteMetrics([FromBody] SiteMetricsParams siteMetricsParam)
		{
			// This is passed to Replace as its last argument, and only the role merge below sets
			// it to true.
			bool changeRole = false;
			try
			{
				// The null-conditional lets this log line run safely before the null check below.
				PrilaRiaLogger.Instance.log.Information("[Site-Metrics] Update request received for site [{0}]", siteMetricsParam?.SiteGUID);

				if (siteMetricsParam == null)
				{
					string strErr = "[Site-Metrics] Input parameter is null. Update request ignored.";
					PrilaRiaLogger.Instance.log.Error(strErr);
					Program.EventLogger.WriteToLog(strErr, EventLogEntryType.Error,
												   EventLoggerLib.CategoryType.IIS_Interaction, EventLoggerLib.EventIdType.APIException);
					return BadRequest("ERROR_NULL_ARGUMENT_METRICS");
				}
				PrilaRiaLogger.Instance.log.Verbose("Site Metrics: {@0}", siteMetricsParam);

				// A new provider is built for each request, and entries are looked up by
				// CustomerID and SiteGUID together.
				CacheProvider cacheProvider = new CacheProvider("siteMetrics");

				SiteMetricsEntity entity = cacheProvider.GetSingle<SiteMetricsEntity>(siteMetricsParam.CustomerID, siteMetricsParam.SiteGUID);

				if (entity != null)
				{
					PrilaRiaLogger.Instance.log.Debug("[Site-Metrics] Metrics available. Updating to the latest info.");
					entity.HostName = siteMetricsParam.HostName;
					entity.CPUCount = siteMetricsParam.CPUCount;
					entity.BackendInfo = siteMetricsParam.BackendInfo;
					entity.BriririoConfigInfo = siteMetricsParam.BriririoConfigInfo;
					entity.AvailableMemory = siteMetricsParam.AvailableMemory;
					entity.MemoryInUse = siteMetricsParam.MemoryInUse;
					entity.TotalMemory = siteMetricsParam.TotalMemory;
					entity.WindowsVersion = siteMetricsParam.WindowsVersion;
					entity.ProductVersion = siteMetricsParam.ProductVersion;

					if (!string.IsNullOrEmpty(entity.Role))
					{
						PrilaRiaLogger.Instance.log.Information("[Site-Metrics] Existing role found to be [{0}]", entity.Role);
						// A cached "core|edge" is kept, and so is a reported role equal to the
						// cached one, compared case-insensitively. Example: cached "Core" with
						// reported "edge" gives temp "core|edge", and cached "edge" with reported
						// "core" gives "edge|core"; both become "core|edge". Any other pair, such
						// as "core" and "gateway", fails the test and keeps the cached role.
						if (entity.Role.ToLower() != "core|edge" && entity.Role.ToLower() != siteMetricsParam.Role.ToLower())
						{
							string temp = (entity.Role.ToLower() + "|" + siteMetricsParam.Role.ToLower());
							if (temp == "core|edge" || temp == "edge|core")
							{
								entity.Role = "core|edge";
								changeRole = true;
								PrilaRiaLogger.Instance.log.Information("[Site-Metrics] Updating the role to [{0}]", entity.Role);
							}
						}
					}

					cacheProvider.Replace(siteMetricsParam.CustomerID, siteMetricsParam.SiteGUID, entity, changeRole);
				}
				else
				{
					PrilaRiaLogger.Instance.log.Debug("[Site-Metrics] Metrics not available. Creating a new entry.");
					// Unlike the update branch, a new record takes its role straight from the
					// report and stamps LastAccessTime with local time.
					entity = new SiteMetricsEntity(siteMetricsParam.CustomerID, siteMetricsParam.SiteGUID)
					{
						HostName = siteMetricsParam.HostName,
						CPUCount = siteMetricsParam.CPUCount,
						BackendInfo = siteMetricsParam.BackendInfo,
						AvailableMemory = siteMetricsParam.AvailableMemory,
						MemoryInUse = siteMetricsParam.MemoryInUse,
						TotalMemory = siteMetricsParam.TotalMemory,
						WindowsVersion = siteMetricsParam.WindowsVersion,
						ProductVersion = siteMetricsParam.ProductVersion,
						BriririoConfigInfo = siteMetricsParam.BriririoConfigInfo,
						Role = siteMetricsParam.Role,
						LastAccessTime = DateTime.Now
					};
					cacheProvider.Insert(entity, true);
				}
			}
			catch (Exception ex)
			{
				// Only ex.Message reaches the event log; the stack trace and any inner exception
				// go to the verbose logger.
				string strErr = string.Format("[Site-Metrics] Exception when updating customer {0} with site {1}. Error details:\n{2}", siteMetricsParam.CustomerID, siteMetricsParam.SiteGUID, ex.Message);

				Program.EventLogger.WriteToLog(strErr, EventLogEntryType.Error, EventLoggerLib.CategoryType.IIS_Interaction, EventLoggerLib.EventIdType.APIException);
				PrilaRiaLogger.Instance.log.Error(strErr);
				PrilaRiaLogger.Instance.log.Verbose(ex, "Stack Trace:");
				if (ex.InnerException != null)
				{
					PrilaRiaLogger.Instance.log.Verbose(ex.InnerException, "Inner Exception:");
				}

				return BadRequest("EXCEPTION_SITE_METRIC_UPDATE");
			}

			PrilaRiaLogger.Instance.log.Information("[Site-Metrics] Updated successful for site [{0}]", siteMetricsParam.SiteGUID);
			return Ok();
		}
	}
}
