/*
 * Serves HTTP endpoints over the policy store for listing and reading policies, their
 * data-movement parameters and rules. It also creates, updates and deletes policies and rules,
 * reorders policies, and reports whether policies changed since a given time. Each action builds
 * its own PolicyXMLDataSource, makes a single call on it, and maps the outcome the same way. A
 * PolicyExceptionBase message is returned as the 400 body unchanged. Any other exception is
 * written to the event log and answered with the generic ERROR_UNKNOWN_EXCEPTION code. The
 * controller holds no fields, so nothing carries over between requests.
 */
using LMServerService.Models;
using LMServerService.PolicyConfig;
using LMServerService.PolicyConfig.PolicyException;
using LMServerService.Routing;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace LMServerService.Controllers.V1
{
	/// <summary>
	/// Several actions share the template {policyName:alphanum} and are told apart only by verb:
	/// GET reads, POST creates or updates, PUT reorders and DELETE removes. A name with any
	/// non-alphanumeric character never matches these routes.
	/// </summary>
	[ApiVersion1RoutePrefix("policies")]
	public class PolicyController : ApiController
	{
		/// <summary>
		/// With no verb attribute, Web API treats this as GET because the method name starts with
		/// Get. The empty template binds it to the prefix root.
		/// </summary>
		[Route("", Name = "GetPolicyListRoute")]
		public IHttpActionResult GetPolicies()
		{
			System.Collections.Generic.List<Policy> policies;
			// The PolicyExceptionBase clause must stay above the general Exception clause, because
			// C# rejects a catch that an earlier, broader catch already covers.
			try
			{
				IPolicyDataSource policyDataSource = new PolicyXMLDataSource();
				policies = policyDataSource.GetPolicies();
			}
			catch (PolicyExceptionBase pe)
			{
				return BadRequest(pe.Message);
			}
			catch (Exception e)
			{
				// The pieces join into one log entry, and only e.Message is recorded, not the
				// stack trace.
				Program.EventLogger.WriteToLog("[Policy-Controller] Exception occured while getting policy list." +
											   "Please check the below error for details." +
											   "\nSystem Error:\n" + e.Message, EventLogEntryType.Error,
												EventLoggerLib.CategoryType.ControllerApi, EventLoggerLib.EventIdType.PolicyApiException);
				return BadRequest("ERROR_UNKNOWN_EXCEPTION");
			}
			return Ok(policies);
		}

		/// <summary>
		/// Example: a name such as my-policy fails the alphanum constraint, so it never reaches
		/// this action.
		/// </summary>
		[Route("{policyName:alphanum}", Name = "GetPolicyRoute")]
		public IHttpActionResult GetPolicy(string policyName)
		{
			if (string.IsNullOrWhiteSpace(policyName))
			{
				return BadRequest("ERROR_NULL_ARGUMENT_POLICYNAME");
			}

			Policy policy = new Policy();

			try
			{
				IPolicyDataSource policyDataSource = new PolicyXMLDataSource();
				policy = policyDataSource.GetPolicyDetails(policyName);
			}
			catch (PolicyExceptionBase pe)
			{
				return BadRequest(pe.Message);
			}
			catch (Exception e)
			{
				Program.EventLogger.WriteToLog("[Policy-Controller] Exception occured when retrieving the policy details." +
											   "\n\nError Description\n" + e.Message, EventLogEntryType.Error,
											   EventLoggerLib.CategoryType.Database, EventLoggerLib.EventIdType.PolicyConfigException);
				return BadRequest("ERROR_UNKNOWN_EXCEPTION");
			}

			return Ok(policy);
		}

		/// <summary>
		/// This is the GET counterpart of UpdateDataMovementParams, on the same route template.
		/// </summary>
		[Route("{policyName:alphanum}/dm", Name = "GetDMParameterRoute")]
		public IHttpActionResult GetDMParametersForPolicy(string policyName)
		{
			if (string.IsNullOrWhiteSpace(policyName))
			{
				return BadRequest("ERROR_NULL_ARGUMENT_POLICYNAME");
			}

			DataMovementParams[] dmParams = new DataMovementParams[2];

			try
			{
				IPolicyDataSource policyDataSource = new PolicyXMLDataSource();
				dmParams = policyDataSource.GetDMParametersForPolicy(policyName);
			}
			catch (PolicyExceptionBase pe)
			{
				return BadRequest(pe.Message);
			}
			catch (Exception e)
			{
				Program.EventLogger.WriteToLog("[Policy-Controller] Exception occured when retrieving the policy details." +
											   "\n\nError Description\n" + e.Message, EventLogEntryType.Error,
											   EventLoggerLib.CategoryType.Database, EventLoggerLib.EventIdType.PolicyConfigException);
				return BadRequest("ERROR_UNKNOWN_EXCEPTION");
			}

			return Ok(dmParams);
		}

		[Route("{policyName:alphanum}/rules", Name = "GetPolicyRulesRoute")]
		public IHttpActionResult GetPolicyRules(string policyName)
		{

			if (string.IsNullOrWhiteSpace(policyName))
			{
				return BadRequest("ERROR_NULL_ARGUMENT_POLICYNAME");
			}

			System.Collections.Generic.List<Rule> rules = new System.Collections.Generic.List<Rule>();
			try
			{
				IPolicyDataSource policyDataSource = new PolicyXMLDataSource();
				rules = policyDataSource.GetRules(policyName);
			}
			catch (PolicyExceptionBase pe)
			{
				return BadRequest(pe.Message);
			}
			catch (Exception e)
			{
				Program.EventLogger.WriteToLog("[Policy-Controller] Exception occured while getting rules for policy [" + policyName + "]. " +
											   "Please check the below error for details." +
											   "\nSystem Error:\n" + e.Message, EventLogEntryType.Error,
												EventLoggerLib.CategoryType.ControllerApi, EventLoggerLib.EventIdType.PolicyApiException);
				return BadRequest("ERROR_UNKNOWN_EXCEPTION");
			}
			return Ok(rules);
		}

		/// <summary>
		/// A non-numeric ruleId fails the int constraint and never reaches this method. A rule is
		/// looked up by policy name plus id.
		/// </summary>
		[Route("{policyName:alphanum}/rules/{ruleId:int}", Name = "GetPolicyRulesDetailsRoute")]
		public IHttpActionResult GetPolicyRuleDetails(string policyName, int ruleId)
		{
			if (string.IsNullOrWhiteSpace(policyName))
			{
				return BadRequest("ERROR_NULL_ARGUMENT_POLICYNAME");
			}

			Rule rule = new Rule();

			try
			{
				IPolicyDataSource policyDataSource = new PolicyXMLDataSource();
				rule = policyDataSource.GetRuleDetails(policyName, ruleId);
			}

			catch (PolicyExceptionBase pe)
			{
				return BadRequest(pe.Message);
			}
			catch (Exception e)
			{
				Program.EventLogger.WriteToLog("[Policy-Controller] Exception occured while getting details for rule [" + ruleId + "] for policy [" + policyName + "]. Please check the below error for details." +
											   "\nSystem Error:\n" + e.Message, EventLogEntryType.Error,
												EventLoggerLib.CategoryType.ControllerApi, EventLoggerLib.EventIdType.PolicyApiException);
				return BadRequest("ERROR_UNKNOWN_EXCEPTION");
			}
			return Ok(rule);
		}

		/// <summary>
		/// Web API attribute routing ranks this literal segment above the {policyName:alphanum}
		/// parameter. As a result, GET policies/ismodified reaches this action rather than
		/// GetPolicy.
		/// </summary>
		[Route("ismodified")]
		public HttpResponseMessage GetPolicyModifiedStatus([FromUri] string lastupdated)
		{
			// lastupdated comes from the query string and is passed unchanged to the data source.
			// The data source returns the status text and fills modifiedTS through the out
			// parameter.
			string policyStatus = string.Empty;
			string modifiedTS = string.Empty;

			try
			{
				IPolicyDataSource policyDataSource = new PolicyXMLDataSource();
				policyStatus = policyDataSource.GetPolicyModifiedStatus(lastupdated, out modifiedTS);
			}
			catch (PolicyExceptionBase pe)
			{
				return new HttpResponseMessage()
				{
					StatusCode = HttpStatusCode.BadRequest,
					Content = new StringContent(pe.Message)
				};
			}
			catch (Exception e)
			{
				Program.EventLogger.WriteToLog("[Policy-Controller] Exception occured while getting policy modified status." +
											   "Please check the below error for details." +
											   "\nSystem Error:\n" + e.Message, EventLogEntryType.Error,
												EventLoggerLib.CategoryType.ControllerApi, EventLoggerLib.EventIdType.PolicyApiException);
				return new HttpResponseMessage()
				{
					StatusCode = HttpStatusCode.BadRequest,
					Content = new StringContent("ERROR_UNKNOWN_EXCEPTION")
				};
			}

			// The status text is the body, and the modification timestamp goes in the header named
			// by Constants.HttpHeaders.PolicyStatusModifiedTS. Both 400 paths above return bare
			// messages without that header.
			HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK);
			response.Headers.Add(Constants.HttpHeaders.PolicyStatusModifiedTS, modifiedTS);
			response.Content = new StringContent(policyStatus);
			return response;
		}

		/// <summary>
		/// Like ismodified, the literal summary segment outranks the policy-name parameter. The
		/// content is returned as a plain string body, not a serialized object.
		/// </summary>
		[Route("summary", Name = "GetPolicySummary")]
		public HttpResponseMessage GetPolicySummary()
		{
			string policyContent;
			try
			{
				PolicyXMLDataSource policyXmlSource = new PolicyXMLDataSource();
				policyContent = policyXmlSource.GetPolicyAsString();
			}
			catch (PolicyExceptionBase pe)
			{
				return new HttpResponseMessage()
				{
					StatusCode = HttpStatusCode.BadRequest,
					Content = new StringContent(pe.Message)
				};
			}
			catch (Exception e)
			{
				Program.EventLogger.WriteToLog("[Policy-Controller] Exception occured while getting policy summary." +
											   "Please check the below error for details." +
											   "\nSystem Error:\n" + e.Message, EventLogEntryType.Error,
												EventLoggerLib.CategoryType.ControllerApi, EventLoggerLib.EventIdType.PolicyApiException);
				return new HttpResponseMessage()
				{
					StatusCode = HttpStatusCode.BadRequest,
					Content = new StringContent("ERROR_UNKNOWN_EXCEPTION")
				};
			}
			return new HttpResponseMessage()
			{
				StatusCode = HttpStatusCode.OK,
				Content = new StringContent(policyContent)
			};
		}

		/// <summary>
		/// policyName comes from the route and the policy from the body. An empty or unreadable
		/// payload binds to null and returns 400 before the data source is built.
		/// </summary>
		[Route("{policyName:alphanum}", Name = "CreatePolicyRoute")]
		[HttpPost]
		public IHttpActionResult CreateOrUpdatePolicy(string policyName, [FromBody] Policy policyParams)
		{
			if (policyParams == null)
			{
				return BadRequest("ERROR_NULL_ARGUMENT_POLICY");
			}

			try
			{
				PolicyXMLDataSource policyXmlSource = new PolicyXMLDataSource();
				policyXmlSource.CreateOrUpdatePolicy(policyName, policyParams);
			}
			catch (PolicyExceptionBase pe)
			{
				return BadRequest(pe.Message);
			}
			catch (Exception e)
			{
				Program.EventLogger.WriteToLog("[Policy-Controller] Exception occured when creating/updating policy ." +
											   "\n\nError Description\n" + e.Message, EventLogEntryType.Error,
											   EventLoggerLib.CategoryType.Database, EventLoggerLib.EventIdType.PolicyConfigException);
				return BadRequest("ERROR_UNKNOWN_EXCEPTION");
			}
			return Ok();
		}

		[Route("{policyName:alphanum}/rules", Name = "CreateRuleRoute")]
		[HttpPost]
		public IHttpActionResult CreateRule(string policyName, [FromBody] Rule ruleParams)
		{
			if (ruleParams == null)
			{
				return BadRequest("ERROR_NULL_ARGUMENT_RULE");
			}
			// The integer returned by CreateNewRule becomes the 200 response body. Both catch
			// paths return before it is read.
			int result = 0;
			try
			{
				PolicyXMLDataSource policyXmlSource = new PolicyXMLDataSource();
				result = policyXmlSource.CreateNewRule(policyName, ruleParams);
			}
			catch (PolicyExceptionBase pe)
			{
				return BadRequest(pe.Message);
			}
			catch (Exception e)
			{
				Program.EventLogger.WriteToLog("[Policy-Controller] Exception occured when creating rule for policy [" + policyName + "]." +
											   "\n\nError Description\n" + e.Message, EventLogEntryType.Error,
											   EventLoggerLib.CategoryType.Database, EventLoggerLib.EventIdType.PolicyConfigException);
				return BadRequest("ERROR_UNKNOWN_EXCEPTION");
			}
			return Ok(result);
		}

		/// <summary>
		/// This uses the same URL as GetPolicyRuleDetails but with POST. The body goes to
		/// UpdateRule together with the policy name and rule id.
		/// </summary>
		[Route("{policyName:alphanum}/rules/{ruleId:int}", Name = "UpdateRuleRoute")]
		[HttpPost]
		public IHttpActionResult UpdateRule(string policyName, int ruleId, [FromBody] Rule ruleParams)
		{
			if (ruleParams == null)
			{
				return BadRequest("ERROR_NULL_ARGUMENT_RULE");
			}
			try
			{
				PolicyXMLDataSource policyXmlSource = new PolicyXMLDataSource();
				policyXmlSource.UpdateRule(policyName, ruleId, ruleParams);
			}
			catch (PolicyExceptionBase pe)
			{
				return BadRequest(pe.Message);
			}
			catch (Exception e)
			{
				Program.EventLogger.WriteToLog("[Policy-Controller] Exception occured when creating rule for policy [" + policyName + "]." +
											   "\n\nError Description\n" + e.Message, EventLogEntryType.Error,
											   EventLoggerLib.CategoryType.Database, EventLoggerLib.EventIdType.PolicyConfigException);
				return BadRequest("ERROR_UNKNOWN_EXCEPTION");
			}
			return Ok();
		}

		[Route("{policyName:alphanum}/dm", Name = "UpdateDataMovementRoute")]
		[HttpPost]
		public IHttpActionResult UpdateDataMovementParams(string policyName, [FromBody] DataMovementParams[] dmParams)
		{
			// There must be at least two elements, and the first two must not be null. Example: a
			// one-element array, or [a, null], returns 400. [a, b, c] passes, and all three
			// elements are forwarded with the third unchecked.
			if (dmParams == null || dmParams.Length < 2 || dmParams[0] == null || dmParams[1] == null)
			{
				return BadRequest("ERROR_NULL_ARGUMENT_DM");
			}
			try
			{
				PolicyXMLDataSource policyXmlSource = new PolicyXMLDataSource();
				policyXmlSource.UpdateDMParams(policyName, dmParams);
			}
			catch (PolicyExceptionBase pe)
			{
				return BadRequest(pe.Message);
			}
			catch (Exception e)
			{
				Program.EventLogger.WriteToLog("[Policy-Controller] Exception occured when creating rule for policy [" + policyName + "]." +
											   "\n\nError Description\n" + e.Message, EventLogEntryType.Error,
											   EventLoggerLib.CategoryType.Database, EventLoggerLib.EventIdType.PolicyConfigException);
				return BadRequest("ERROR_UNKNOWN_EXCEPTION");
			}
			return Ok();
		}

		/// <summary>
		/// DELETE on the collection root removes every policy in a single call, with no argument to
		/// narrow it.
		/// </summary>
		[Route("", Name = "DeleteAllPoliciesRoute")]
		[HttpDelete]
		public IHttpActionResult DeleteAllPolicies()
		{
			try
			{
				PolicyXMLDataSource policyXmlSource = new PolicyXMLDataSource();
				policyXmlSource.DeleteAllPolicies();
			}
			catch (PolicyExceptionBase pe)
			{
				return BadRequest(pe.Message);
			}
			catch (Exception e)
			{
				Program.EventLogger.WriteToLog("[Policy-Controller] Exception occured when deleting all policies." +
											   "\n\nError Description\n" + e.Message, EventLogEntryType.Error,
											   EventLoggerLib.CategoryType.Database, EventLoggerLib.EventIdType.PolicyConfigException);
				return BadRequest("ERROR_UNKNOWN_EXCEPTION");
			}
			return Ok();
		}

		[Route("{policyName:alphanum}", Name = "DeletePolicyRoute")]
		[HttpDelete]
		public IHttpActionResult DeletePolicy(string policyName)
		{
			try
			{
				PolicyXMLDataSource policyXmlSource = new PolicyXMLDataSource();
				policyXmlSource.DeletePolicy(policyName);
			}
			catch (PolicyExceptionBase pe)
			{
				return BadRequest(pe.Message);
			}
			catch (Exception e)
			{
				Program.EventLogger.WriteToLog("[Policy-Controller] Exception occured when deleting policy [" + policyName +
											   "\n\nError Description\n" + e.Message, EventLogEntryType.Error,
											   EventLoggerLib.CategoryType.Database, EventLoggerLib.EventIdType.PolicyConfigException);
				return BadRequest("ERROR_UNKNOWN_EXCEPTION");
			}
			return Ok();
		}

		/// <summary>
		/// All rules of the named policy are cleared in one call. DeleteRule below removes a single
		/// rule by id.
		/// </summary>
		[Route("{policyName:alphanum}/rules", Name = "DeleteAllRulesRoute")]
		[HttpDelete]
		public IHttpActionResult DeleteAllRules(string policyName)
		{
			try
			{
				PolicyXMLDataSource policyXmlSource = new PolicyXMLDataSource();
				policyXmlSource.DeleteAllRules(policyName);
			}
			catch (PolicyExceptionBase pe)
			{
				return BadRequest(pe.Message);
			}
			catch (Exception e)
			{
				Program.EventLogger.WriteToLog("[Policy-Controller] Exception occured when deleting policy [" + policyName +
											   "\n\nError Description\n" + e.Message, EventLogEntryType.Error,
											   EventLoggerLib.CategoryType.Database, EventLoggerLib.EventIdType.PolicyConfigException);
				return BadRequest("ERROR_UNKNOWN_EXCEPTION");
			}
			return Ok();
		}

		/// <summary>
		/// Like the GET actions, this calls through IPolicyDataSource, while most write actions use
		/// the concrete PolicyXMLDataSource. Any change to the interface therefore affects this
		/// action too.
		/// </summary>
		[Route("{policyName:alphanum}/rules/{ruleId:int}", Name = "DeleteRuleRoute")]
		[HttpDelete]
		public IHttpActionResult DeleteRule(string policyName, int ruleId)
		{
			try
			{
				IPolicyDataSource policyDataSource = new PolicyXMLDataSource();
				policyDataSource.DeleteRule(policyName, ruleId);
			}
			catch (PolicyExceptionBase pe)
			{
				return BadRequest(pe.Message);
			}
			catch (Exception e)
			{
				Program.EventLogger.WriteToLog("[Policy-Controller] Exception occured when creating rule for policy [" + policyName + "]." +
											   "\n\nError Description\n" + e.Message, EventLogEntryType.Error,
											   EventLoggerLib.CategoryType.Database, EventLoggerLib.EventIdType.PolicyConfigException);
				return BadRequest("ERROR_UNKNOWN_EXCEPTION");
			}
			return Ok();
		}

		/// <summary>
		/// The position comes from the query string, as in PUT policies/abc?position=2, and is
		/// passed with the name to ReorderPolicy.
		/// </summary>
		[Route("{policyName:alphanum}", Name = "ReorderPolicyRoute")]
		[HttpPut]
		public IHttpActionResult ReorderPolicy(string policyName, [FromUri] int position)
		{
			try
			{
				IPolicyDataSource policyDataSource = new PolicyXMLDataSource();
				policyDataSource.ReorderPolicy(policyName, position);
			}
			catch (PolicyExceptionBase pe)
			{
				return BadRequest(pe.Message);
			}
			catch (Exception e)
			{
				Program.EventLogger.WriteToLog("[Policy-Controller] Exception occured when deleting all policies." +
											   "\n\nError Description\n" + e.Message, EventLogEntryType.Error,
											   EventLoggerLib.CategoryType.Database, EventLoggerLib.EventIdType.PolicyConfigException);
				return BadRequest("ERROR_UNKNOWN_EXCEPTION");
			}
			return Ok();
		}
	}
}
