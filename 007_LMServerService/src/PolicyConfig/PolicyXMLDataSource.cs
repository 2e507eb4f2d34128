/*
 * Keeps server data policies, each with its rules and its fetch and flush timer settings, in one
 * XML file under an install directory read from the registry, and offers listing, lookup, create,
 * update, delete and reorder operations on it. Each public method works the same way: LoadXML
 * parses the file into the shared xDoc field, the body reads or edits that tree through the
 * QueryXML helpers, and methods that change it stamp the root lastUpdated attribute and call
 * SaveXML. A finally block then calls UnloadXML. An XmlException raised in the body is logged and
 * rethrown as PolicyManagementException, while a missing policy, rule or timer block surfaces as
 * PolicyDetailsException or RuleDetailsException. Because xDoc is a single instance field, a call
 * relies on no other call on the same instance replacing or clearing it between its load and its
 * finally.
 */
using System.Collections.Generic;
using LMServerService.Models;
using LMServerService.PolicyConfig.PolicyException;
using System.Xml.Linq;
using System.Xml;
using System.Linq;
using System.IO;
using System;
using Microsoft.Win32;

namespace LMServerService.PolicyConfig
{
    /// <summary>
    /// Backs IPolicyDataSource with a file on disk; the only state kept is the xDoc tree, and it
    /// lives only for the length of one public call.
    /// </summary>
    public class PolicyXMLDataSource : IPolicyDataSource
    {
        /// <summary>
        /// LoadXML and SaveXML both append this name to the install directory plus
        /// \policies\server\, so reads and writes always address the same file.
        /// </summary>
        private const string policyXMLName = "DataPolicy.xml";

        /// <summary>
        /// Set by LoadXML at the start of each public method and cleared by UnloadXML in its
        /// finally, so it is null between calls. Every private helper that reads it requires
        /// LoadXML to have run earlier in the same call.
        /// </summary>
        private XDocument xDoc;

        /// <summary>
        /// Resolves the path again on each call, so a changed registry value takes effect on the
        /// next operation. Public methods call this before their try block, so an XmlException from
        /// parsing the file reaches their caller unwrapped rather than through their XmlException
        /// handler.
        /// </summary>
        private void LoadXML()
        {
            try
            {
                string policyFilePath = GetDefaultInstallDir() + @"\policies\server\" + policyXMLName;
                
                // The existence check sends a missing file through the same FileNotFoundException
                // handler below, which logs it and converts it.
                if (File.Exists(policyFilePath))
                {
                    if (xDoc != null)
                    {
                        xDoc = null;
                    }
                    xDoc = XDocument.Load(policyFilePath);
                }
                else
                {
                    // Thrown only so that the catch below can log it and convert it to the policy
                    // error code.
                    throw new FileNotFoundException();
                }
            }
            catch (FileNotFoundException)
            {
                Program.EventLogger.WriteToLog("[Get-PolicyDETAIL] Error loading policy file. Please verify that the policy file exists in the installation folder.", System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.AzureManagement, EventLoggerLib.EventIdType.PolicyMgmt);
                // Callers receive this error code instead of the IO exception, with the details
                // left in the event log.
                throw new PolicyManagementException("ERROR_POLICY_FILE_NOT_FOUND");
            }

        }

        /// <summary>
        /// Called from every public method's finally, so no tree is kept in memory between calls
        /// and each operation reads the file again.
        /// </summary>
        private void UnloadXML()
        {
            xDoc = null;
        }

        /// <summary>
        /// Reads InstallationDir from the 64-bit view of HKLM, so a 32-bit process still sees the
        /// 64-bit key. If the key is absent, or the value is null, empty or whitespace, the
        /// hard-coded default directory is returned instead.
        /// </summary>
        private string GetDefaultInstallDir()
        {
            string strInstallDir = @"C:\Program Files\LormeVan";
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                // OpenSubKey returns null when the key does not exist; the null check below then
                // keeps the default.
                RegistryKey briririoSubKey = hklm.OpenSubKey(@"Software\Briririo");
                if (briririoSubKey != null)
                {
                    // A missing value gives null here, and IsNullOrWhiteSpace rejects it, leaving
                    // the default in place.
                    string strTemp = (string)briririoSubKey.GetValue("InstallationDir");
                    if (!string.IsNullOrWhiteSpace(strTemp))
                    {
                        strInstallDir = strTemp;
                    }
                }
            }
            return strInstallDir;
        }

        /// <summary>
        /// Overwrites the file at the same path LoadXML read. With loadAfterSave the file is parsed
        /// again into xDoc. No caller here passes true, so after a save xDoc still holds the edited
        /// tree until the caller's finally clears it.
        /// </summary>
        private void SaveXML(bool loadAfterSave = false)
        {
            try
            {
                string policyFilePath = GetDefaultInstallDir() + @"\policies\server\" + policyXMLName;
                // Requires LoadXML to have filled xDoc in the same call; the edits made by the
                // caller are written together in one save.
                xDoc.Save(policyFilePath);
                if (loadAfterSave)
                {
                    xDoc = null;
                    xDoc = XDocument.Load(policyFilePath);
                }
            }
            catch (FileNotFoundException fileNotFoundExc)
            {
                Program.EventLogger.WriteToLog("[Get-PolicyDETAIL] Error loading policy file. Please verify that the policy file exists in the installation folder.\nSystem Error:\n" + fileNotFoundExc.Message, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.AzureManagement, EventLoggerLib.EventIdType.PolicyMgmt);
                // Uses the same error code as LoadXML, so callers cannot tell a failed save from a
                // failed load by the code alone.
                throw new PolicyManagementException("ERROR_POLICY_FILE_NOT_FOUND");
            }
        }

        /// <summary>
        /// Returns lastId + 1; for example, lastId="4" gives 5. A missing or empty attribute is
        /// logged and returns 0, which CreateNewRule treats as failure. A value that does not
        /// convert is logged in the catch, ruleId stays 0, and the increment below still runs, so
        /// the result is 1.
        /// </summary>
        private int GenerateRuleId(XAttribute lastId, string policyName)
        {
            if (lastId == null || string.IsNullOrEmpty(lastId.Value))
            {
                Program.EventLogger.WriteToLog("[Get-PolicyDetails] Error generating ruleId for policy [" + policyName + "]. The base ruleID attribute/value missing from the <Rules> node.", System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.AzureManagement, EventLoggerLib.EventIdType.PolicyMgmt);
                return 0;
            }
            int ruleId = 0;
            try
            {
                ruleId = Convert.ToInt32(lastId.Value);
            }
            catch
            {
                Program.EventLogger.WriteToLog("[Get-PolicyDetails] Error generating ruleId for policy [" + policyName + "]. Invalid base ruleID Value.", System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.AzureManagement, EventLoggerLib.EventIdType.PolicyMgmt);
            }
            // This runs after the catch as well, which is why an unparseable base yields 1 rather
            // than 0.
            ruleId = ruleId + 1;
            return ruleId;
        }

        /// <summary>
        /// Finds the first Policy element at any depth whose Name child text equals policyName
        /// exactly, with case-sensitive ordinal string equality. notFoundErrorMsg is prefixed to
        /// the log line so each caller is identified. A miss is logged and thrown as
        /// PolicyDetailsException with ERROR_POLICY_NOT_FOUND.
        /// </summary>
        private XElement QueryXMLPolicyByName(string policyName, string notFoundErrorMsg)
        {
            XElement targetPolicy = xDoc.Root.Descendants("Policy").FirstOrDefault(p => p.Element("Name").Value == policyName);
            if(targetPolicy == null)
            {
                Program.EventLogger.WriteToLog(notFoundErrorMsg + "Policy [" + policyName + "] not found.", System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.AzureManagement, EventLoggerLib.EventIdType.PolicyMgmt);
                throw new PolicyDetailsException("ERROR_POLICY_NOT_FOUND");
            }
            return targetPolicy;
        }

        /// <summary>
        /// Looks for the rule only inside the named policy, so a missing policy throws from
        /// QueryXMLPolicyByName before any rule is searched. Ids are compared as text against
        /// ruleId.ToString(), so an Id stored as "07" does not match 7, while "7" does.
        /// </summary>
        private XElement QueryXMLRuleById(string policyName, int ruleId, string notFoundErrorMsg)
        {
            XElement targetRule = QueryXMLPolicyByName(policyName, notFoundErrorMsg).Descendants("Rule").FirstOrDefault(r => r.Element("Id").Value == ruleId.ToString());
            if(targetRule == null)
            {
                Program.EventLogger.WriteToLog(notFoundErrorMsg + "Rule with id [" + ruleId.ToString() + "] not found in policy[" + policyName + "].", System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.AzureManagement, EventLoggerLib.EventIdType.PolicyMgmt);
                throw new RuleDetailsException("ERROR_RULE_NOT_FOUND");
            }
            return targetRule;
        }

        /// <summary>
        /// Returns the DataMovement element directly under the policy; the FetchTimer and
        /// FlushTimer settings both sit beneath it. Its absence is reported with its own error
        /// code, apart from a missing policy.
        /// </summary>
        private XElement QueryXMLDMParameterByPolicyName(string policyName, string notFoundErrorMsg)
        {
            XElement DMParams = QueryXMLPolicyByName(policyName, notFoundErrorMsg).Element("DataMovement");
            if(DMParams == null)
            {
                Program.EventLogger.WriteToLog(notFoundErrorMsg + " Data movement parameters for policy [" + policyName + "] not found.",System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.AzureManagement, EventLoggerLib.EventIdType.PolicyMgmt);
                throw new PolicyDetailsException("ERROR_DMPARAMS_NOT_FOUND");
            }
            return DMParams;
        }

        /// <summary>
        /// Writes the current UTC time in the sortable "s" format
        /// (year-month-dayThour:minute:second with no offset) to the root lastUpdated attribute,
        /// which GetPolicyModifiedStatus compares against. If the attribute is absent, the call
        /// throws NullReferenceException, the empty catch swallows it, and the save goes ahead
        /// without a stamp.
        /// </summary>
        private void UpdateTimeStamp()
        {
            try
            {
                xDoc.Root.Attribute("lastUpdated").SetValue(DateTime.UtcNow.ToString("s"));
            }
            catch
            {

            }
        }

        /// <summary>
        /// Reads every direct child of the root, in document order, as a policy.
        /// CreateOrUpdatePolicy appends new policies and ReorderPolicy changes their places, so
        /// both affect the order of this list. Name, MatchType and the enabled attribute are passed
        /// as raw strings to the Policy constructor.
        /// </summary>
        public List<Policy> GetPolicies()
        {
            List<Policy> lstPolicyList = new List<Policy>();

            this.LoadXML();

            try
            {
                //Query the whole XML doc for Policies                
                foreach (XElement policyElement in xDoc.Root.Elements())
                {
                    // Each child must have Name and MatchType elements and an enabled attribute,
                    // because .Value is read on each of them with no null check.
                    lstPolicyList.Add(new Policy(policyElement.Element("Name").Value, policyElement.Element("MatchType").Value, policyElement.Attribute("enabled").Value));
                }
            }
            catch (XmlException e)
            {
                Program.EventLogger.WriteToLog("[Get-PolicyLIST] Invalid XML operation.Please check the below error for details.\nSystem Error:\n" + e.Message, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.AzureManagement, EventLoggerLib.EventIdType.PolicyMgmt);
                throw new PolicyManagementException("ERROR_INVALID_XML_OPERATION");
            }
            finally
            {
                this.UnloadXML();
            }
            return lstPolicyList;
        }

        /// <summary>
        /// Unlike GetPolicies, this converts the stored text into typed fields on a fresh Policy.
        /// </summary>
        public Policy GetPolicyDetails(string policyName)
        {
            Policy retPolicy = new Policy();

            this.LoadXML();

            try
            {
                //Query the whole XML doc for the specific policy
                XElement policyElement = QueryXMLPolicyByName(policyName, "[Get-PolicyDetails] Policy listing failed.");
                {
                    retPolicy._policyName = policyElement.Element("Name").Value;
                    // Parsed ignoring case. A name that RuleMatchType lacks makes Enum.Parse throw
                    // ArgumentException, which is not among the exception types caught here.
                    retPolicy._matchType = (RuleMatchType)Enum.Parse(typeof(RuleMatchType), policyElement.Element("MatchType").Value, true);
                    // Only the exact text "true" counts as enabled, so "True" or "1" read as
                    // false. CreateOrUpdatePolicy lowercases what it writes, so values it stores
                    // read back correctly.
                    retPolicy._isRuleEnabled = (policyElement.Attribute("enabled").Value == "true") ? true : false;
                }
            }
            catch (XmlException xmlExc)
            {
                Program.EventLogger.WriteToLog("[Get-PolicyDetails] Invalid XML operation.Please check the below error for details.\nSystem Error:\n" + xmlExc.Message, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.AzureManagement, EventLoggerLib.EventIdType.PolicyMgmt);
                throw new PolicyManagementException("ERROR_INVALID_XML_OPERATION");
            }
            finally
            {
                this.UnloadXML();
            }

            return retPolicy;
        }

        /// <summary>
        /// Returns a two-element array in a fixed layout: index 0 holds the FetchTimer settings and
        /// index 1 the FlushTimer settings. UpdateDMParams reads its argument in the same layout.
        /// </summary>
        public DataMovementParams[] GetDMParametersForPolicy(string policyName)
        {
            DataMovementParams[] retDMParams = new DataMovementParams[2];

            this.LoadXML();

            try
            {
                XElement dmParamsElement = QueryXMLDMParameterByPolicyName(policyName, "[Get-DMParameters] Data movement parameters listing failed.");

                retDMParams[0] = new DataMovementParams();
                retDMParams[0]._interval = Convert.ToDouble(dmParamsElement.Element("FetchTimer").Element("Interval").Value);
                retDMParams[0]._startTime = Convert.ToDouble(dmParamsElement.Element("FetchTimer").Element("StartTime").Value);
                retDMParams[0]._stopTime = Convert.ToDouble(dmParamsElement.Element("FetchTimer").Element("StopTime").Value);

                retDMParams[1] = new DataMovementParams();
                retDMParams[1]._interval = Convert.ToDouble(dmParamsElement.Element("FlushTimer").Element("Interval").Value);
                retDMParams[1]._startTime = Convert.ToDouble(dmParamsElement.Element("FlushTimer").Element("StartTime").Value);
                retDMParams[1]._stopTime = Convert.ToDouble(dmParamsElement.Element("FlushTimer").Element("StopTime").Value);
            }
            catch (XmlException xmlExc)
            {
                Program.EventLogger.WriteToLog("[Get-DMParameters] Invalid XML operation.Please check the below error for details.\nSystem Error:\n" + xmlExc.Message, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.AzureManagement, EventLoggerLib.EventIdType.PolicyMgmt);
                throw new PolicyManagementException("ERROR_INVALID_XML_OPERATION");
            }
            finally
            {
                this.UnloadXML();
            }

            return retDMParams;
        }

        /// <summary>
        /// Returns only the Rule elements directly under the policy's Rules child, in document
        /// order. Because CreateNewRule appends, that order is the order in which the rules were
        /// created. Id, Type, Condition and Value are passed as raw strings to Rule.
        /// </summary>
        public List<Rule> GetRules(string policyName)
        {
            List<Rule> lstRuleList = new List<Rule>();

            this.LoadXML();

            try
            {
                //Query the whole XML doc for Rules
                foreach (XElement rule in QueryXMLPolicyByName(policyName, "[Get-RulesLIST] Policy query failed. Policy [" + policyName + "] not found.").Elements("Rules").Elements("Rule"))
                {
                    // The Type and Condition text here is the integer form of the enums, as
                    // CreateNewRule and UpdateRule write it.
                    Rule curRule = new Rule(rule.Element("Id").Value, rule.Element("Type").Value, rule.Element("Condition").Value, rule.Element("Value").Value);
                    lstRuleList.Add(curRule);
                }
            }
            catch (XmlException xmlExc)
            {
                Program.EventLogger.WriteToLog("[Get-RulesLIST] Invalid XML operation.Please check the below error for details.\nSystem Error:\n" + xmlExc.Message, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.AzureManagement, EventLoggerLib.EventIdType.PolicyMgmt);
                throw new PolicyManagementException("ERROR_INVALID_XML_OPERATION");
            }
            finally
            {
                this.UnloadXML();
            }
            return lstRuleList;
        }

        /// <summary>
        /// Finds the rule through QueryXMLRuleById, so a missing policy or a missing rule each
        /// throws its own detail exception before any field is read.
        /// </summary>
        public Rule GetRuleDetails(string policyName, int ruleId)
        {
            Rule retRule = new Rule();

            this.LoadXML();

            try
            {
                XElement ruleElement = QueryXMLRuleById(policyName, ruleId, "[Get-RuleDetails] Rules listing failed.");
                // The Id text must convert to an int. It already matched ruleId as text, so the
                // value read back equals ruleId.
                retRule._ruleID = Convert.ToInt32(ruleElement.Element("Id").Value);
                // Type and Condition are stored as integer text. Enum.Parse accepts a numeric
                // string, so "2" maps to the value 2 even if no named member has that value.
                retRule._ruleType = (RuleType)Enum.Parse(typeof(RuleType), ruleElement.Element("Type").Value);
                retRule._ruleCondition = (RuleCondition)Enum.Parse(typeof(RuleCondition), ruleElement.Element("Condition").Value);
                retRule._ruleValue = ruleElement.Element("Value").Value;
            }
            catch (XmlException xmlExc)
            {
                Program.EventLogger.WriteToLog("[Get-RuleDetails] Invalid XML operation.Please check the below error for details.\nSystem Error:\n" + xmlExc.Message, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.AzureManagement, EventLoggerLib.EventIdType.PolicyMgmt);
                throw new PolicyManagementException("ERROR_INVALID_XML_OPERATION");
            }
            finally
            {
                this.UnloadXML();
            }

            return retRule;
        }

        /// <summary>
        /// Lets a client holding a timestamp ask whether the policy file changed since then. If
        /// receivedTS is blank or differs from lastUpdated, the status stays
        /// SUCCESS_POLICY_MODIFIED and updatedTS returns the file's lastUpdated text. If both parse
        /// to the same DateTime, the status becomes SUCCESS_POLICY_NOT_MODIFIED and the client's
        /// own string is echoed back.
        /// </summary>
        public string GetPolicyModifiedStatus(string receivedTS,out string updatedTS)
        {
            string retStatusMsg = "SUCCESS_POLICY_MODIFIED";
            // Set before LoadXML so the out parameter has a value even when loading throws.
            updatedTS = string.Empty;

            this.LoadXML();
            try
            {
                //Read the policy last updated timestamp
                string policyLastUpDatedMessage = xDoc.Root.Attribute("lastUpdated").Value;

                // With no timestamp from the client, the policy counts as modified and the client
                // receives the current stamp to use next time.
                if (!string.IsNullOrWhiteSpace(receivedTS))
                {
                    DateTime policyLastUpTimestamp;
                    // TryParse leaves DateTime.MinValue when parsing fails, so two unparseable
                    // strings compare equal and produce the not-modified status.
                    DateTime.TryParse(policyLastUpDatedMessage, out policyLastUpTimestamp);

                    DateTime receivedTSVal;
                    DateTime.TryParse(receivedTS, out receivedTSVal);

                    // The comparison is on parsed values rather than text, so two strings for the
                    // same instant written differently still count as unchanged.
                    if (receivedTSVal == policyLastUpTimestamp)
                    {
                        retStatusMsg = "SUCCESS_POLICY_NOT_MODIFIED";
                        updatedTS = receivedTS;
                    }
                    else
                    {
                        updatedTS = policyLastUpDatedMessage;
                    }
                }
                else
                {
                    updatedTS = policyLastUpDatedMessage;
                }
            }
            catch (XmlException e)
            {
                Program.EventLogger.WriteToLog("[Get-PolicySummary] Invalid XML operation.Please check the below error for details.\nSystem Error:\n" + e.Message, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.AzureManagement, EventLoggerLib.EventIdType.PolicyMgmt);
                throw new PolicyManagementException("ERROR_INVALID_XML_OPERATION");
            }
            finally
            {
                this.UnloadXML();
            }
            return retStatusMsg;
        }

        /// <summary>
        /// Returns the whole document, indented, from XDocument.ToString. That output omits the XML
        /// declaration, so it is the parsed tree written out again, not the file's raw text.
        /// </summary>
        public string GetPolicyAsString()
        {
            string strPolicyXML = string.Empty;
            this.LoadXML();
            try
            {
                strPolicyXML = xDoc.ToString();
            }
            catch (XmlException e)
            {
                Program.EventLogger.WriteToLog("[Get-PolicySummary] Invalid XML operation.Please check the below error for details.\nSystem Error:\n" + e.Message, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.AzureManagement, EventLoggerLib.EventIdType.PolicyMgmt);
                throw new PolicyManagementException("ERROR_INVALID_XML_OPERATION");
            }
            finally
            {
                this.UnloadXML();
            }
            return strPolicyXML;
        }

        /// <summary>
        /// policyName selects the target, and policyParams carries the new values, possibly
        /// including a new name. An existing policy is updated in place, and a rename to a name
        /// another policy already uses is rejected. When no policy matches, a new one is created
        /// only if both names agree.
        /// </summary>
        public void CreateOrUpdatePolicy(string policyName, Policy policyParams)
        {
            this.LoadXML();

            try
            {
                //Query XML doc for the targetted policy                
                IEnumerable<XElement> xePolicyNames = from nm in xDoc.Root.Elements("Policy") where (string)nm.Element("Name") == policyName select nm;

                //Perform operation
                if (xePolicyNames.Count() > 0)
                {
                    // This check runs before any edit, so a rejected rename leaves the tree
                    // unchanged and nothing is saved. Keeping the same name skips the check, since
                    // the policy would otherwise collide with itself.
                    if (policyName != policyParams._policyName && xDoc.Root.Elements("Policy").Where(nm => (string)nm.Element("Name") == policyParams._policyName).Count() > 0)
                    {
                        // Handle PolicyUpdateEvent due to targetted name change to an existing policy name
                        Program.EventLogger.WriteToLog("[CreateUpdate-Policy] Policy updation failed. Policy with name [" + policyParams._policyName + "] already exists.", System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.AzureManagement, EventLoggerLib.EventIdType.PolicyMgmt);
                        throw new PolicyDetailsException("ERROR_POLICY_ALREADY_EXISTS");
                    }

                    xePolicyNames.ElementAt(0).Element("MatchType").ReplaceNodes(policyParams._matchType.ToString());
                    // Written in lowercase "true" or "false" so that the exact "true" check in
                    // GetPolicyDetails reads it back correctly.
                    xePolicyNames.ElementAt(0).Attribute("enabled").SetValue(policyParams._isRuleEnabled.ToString().ToLower());
                    // This must remain the last of the three edits. xePolicyNames is a deferred
                    // query filtered on Name and is run again by each ElementAt(0), so after a
                    // rename it would no longer find the element and ElementAt would throw.
                    xePolicyNames.ElementAt(0).Element("Name").ReplaceNodes(policyParams._policyName);
                }
                else
                {
                    //New Policy case
                    if (policyName != policyParams._policyName)
                    {
                        // Handle PolicyNameMismatchEvent due to targetted policy name not matching the one supplied as a parameter.
                        Program.EventLogger.WriteToLog("[CreateUpdate-Policy] Policy creation failed. Policy specified in URL [" + policyName + "] does not match the name supplied as parameter [" + policyParams._policyName + "]", System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.AzureManagement, EventLoggerLib.EventIdType.PolicyMgmt);
                        // A create through a URL name different from the body's name is refused,
                        // so the new policy cannot end up stored under a name the caller did not
                        // address.
                        throw new PolicyDetailsException("ERROR_POLICY_NAME_MISMATCH");
                    }

                    // New policies are appended at the end of the root, so they list last until
                    // ReorderPolicy moves them. Each starts with an empty Rules node whose lastId
                    // is "0", so its first rule gets id 1, and with a fetch Interval of 86400, a
                    // flush Interval of 3600, and start and stop times of 0.
                    xDoc.Root.Add(
                                        new XElement("Policy",
                                            new XAttribute("enabled", policyParams._isRuleEnabled.ToString().ToLower()),
                                            new XElement("Name", policyParams._policyName),
                                            new XElement("MatchType", policyParams._matchType.ToString()),
                                            new XElement("Rules", new XAttribute("lastId", "0")),
                                            new XElement("DataMovement",
                                                new XElement("FetchTimer",
                                                    new XElement("Interval", 86400),
                                                    new XElement("StartTime", 0),
                                                    new XElement("StopTime", 0)
                                                ), 
                                                new XElement("FlushTimer",
                                                    new XElement("Interval", 3600),
                                                    new XElement("StartTime", 0),
                                                    new XElement("StopTime", 0)
                                                )
                                            )
                                        )
                                    );
                }

                //Update Policy Last Updated time stamp
                UpdateTimeStamp();
                // The timestamp is set before the save so that the written file carries it. Both
                // branches of the if reach this point, so creates and updates are stamped alike.
                this.SaveXML();
            }
            catch (XmlException xmlExc)
            {
                Program.EventLogger.WriteToLog("[CreateUpdate-Policy] Invalid XML operation.Please check the below error for details.\nSystem Error:\n" + xmlExc.Message, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.AzureManagement, EventLoggerLib.EventIdType.PolicyMgmt);
                throw new PolicyManagementException("ERROR_INVALID_XML_OPERATION");
            }
            finally
            {
                this.UnloadXML();
            }
        }

        /// <summary>
        /// Adds a rule to the named policy with id lastId + 1 and then moves lastId up to that id,
        /// so ids keep rising within a policy even after DeleteRule; only DeleteAllRules resets the
        /// counter. Type and Condition are stored as their integer enum values, and the new id is
        /// returned.
        /// </summary>
        public int CreateNewRule(string policyName, Rule ruleParams)
        {
            int ruleId = 0;
            this.LoadXML();

            try
            {
                //Query XML xDoc for the specific policy
                XElement targetPolicy = QueryXMLPolicyByName(policyName, "[Create-NewRule] Failed to create new rule.");

                // Reads the counter from the policy's Rules child; CreateOrUpdatePolicy creates
                // that child with lastId "0" for every new policy.
                ruleId = GenerateRuleId(targetPolicy.Element("Rules").Attribute("lastId"), policyName);
                // 0 is GenerateRuleId's signal that the Rules node has no usable lastId. The
                // exception leaves the tree unsaved, and the finally drops it.
                if (ruleId == 0)
                {   // We cannot generate a ruleId and hence discard the request
                    throw new RuleDetailsException("ERROR_INVALID_XML_FORMAT");
                }

                //Add new rule to the targeted policy
                targetPolicy.Element("Rules")
                                .Add(
                                        new XElement("Rule",
                                                new XElement("Id", ruleId),
                                                new XElement("Type", ((int)ruleParams._ruleType).ToString()),
                                                new XElement("Condition", ((int)ruleParams._ruleCondition).ToString()),
                                                new XElement("Value", ruleParams._ruleValue)
                                    )
                                );


                //Update lastID attribute in <Rules> node
                targetPolicy.Element("Rules").SetAttributeValue("lastId", ruleId);

                //Update policy last updated timestamp
                UpdateTimeStamp();

                //Save XML doc back to disk
                this.SaveXML();


            }
            catch (XmlException xmlExc)
            {
                Program.EventLogger.WriteToLog("[Create-NewRule] Invalid XML operation.Please check the below error for details.\nSystem Error:\n" + xmlExc.Message, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.AzureManagement, EventLoggerLib.EventIdType.PolicyMgmt);
                throw new PolicyManagementException("ERROR_INVALID_XML_OPERATION");
            }
            finally
            {
                this.UnloadXML();
            }

            return ruleId;
        }

        /// <summary>
        /// Overwrites the Value, Condition and Type of an existing rule. The Id element and the
        /// Rules lastId are not touched, so the _ruleID in ruleParams is ignored.
        /// </summary>
        public void UpdateRule(string policyName, int ruleId, Rule ruleParams)
        {
            this.LoadXML();

            try
            {
                //Query XML xDoc for the specific rule
                XElement targetRule = QueryXMLRuleById(policyName, ruleId, "[Update-Rule]Failed to update rule.");

                //Update rule values
                targetRule.Element("Value").ReplaceNodes(ruleParams._ruleValue);
                // Stored as the integer enum value, matching what CreateNewRule writes and what
                // GetRuleDetails parses.
                targetRule.Element("Condition").ReplaceNodes(((int)ruleParams._ruleCondition).ToString());
                targetRule.Element("Type").ReplaceNodes(((int)ruleParams._ruleType).ToString());

                //Update policy last updated timestamp
                UpdateTimeStamp();

                //Save XML doc back to disk
                this.SaveXML();
            }
            catch (XmlException xmlExc)
            {
                Program.EventLogger.WriteToLog("[Update-Rule] Invalid XML operation.Please check the below error for details.\nSystem Error:\n" + xmlExc.Message, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.AzureManagement, EventLoggerLib.EventIdType.PolicyMgmt);
                throw new PolicyManagementException("ERROR_INVALID_XML_OPERATION");
            }
            finally
            {
                this.UnloadXML();
            }
        }

        /// <summary>
        /// Expects dmParams to have at least two entries, in the layout GetDMParametersForPolicy
        /// returns: [0] for the fetch timer and [1] for the flush timer. Each number replaces the
        /// text of its element under DataMovement.
        /// </summary>
        public void UpdateDMParams(string policyName, DataMovementParams[] dmParams)
        {
            this.LoadXML();

            try
            {
                //Query XML xDoc for the data movement parameters of the policy
                XElement DMParams = QueryXMLDMParameterByPolicyName(policyName, "[Update-DM] Failed to update DM parameters.");

                //Update DMParams values                
                DMParams.Element("FetchTimer").Element("Interval").ReplaceNodes(dmParams[0]._interval);
                DMParams.Element("FetchTimer").Element("StartTime").ReplaceNodes(dmParams[0]._startTime);
                DMParams.Element("FetchTimer").Element("StopTime").ReplaceNodes(dmParams[0]._stopTime);

                // The flush timer values come from index 1; with a one-element array this indexing
                // throws IndexOutOfRangeException, which is not among the exception types caught
                // here.
                DMParams.Element("FlushTimer").Element("Interval").ReplaceNodes(dmParams[1]._interval);
                DMParams.Element("FlushTimer").Element("StartTime").ReplaceNodes(dmParams[1]._startTime);
                DMParams.Element("FlushTimer").Element("StopTime").ReplaceNodes(dmParams[1]._stopTime);

                //Update policy last updated timestamp
                UpdateTimeStamp();

                //Save XML doc back to disk
                this.SaveXML();
            }
            catch (XmlException xmlExc)
            {
                Program.EventLogger.WriteToLog("[Update-DM] Invalid XML operation.Please check the below error for details.\nSystem Error:\n" + xmlExc.Message, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.AzureManagement, EventLoggerLib.EventIdType.PolicyMgmt);
                throw new PolicyManagementException("ERROR_INVALID_XML_OPERATION");
            }
            finally
            {
                this.UnloadXML();
            }
        }

        /// <summary>
        /// Removes Policy elements at any depth below the root. The root and its lastUpdated
        /// attribute stay, and the stamp is refreshed, so a client polling GetPolicyModifiedStatus
        /// sees the change.
        /// </summary>
        public void DeleteAllPolicies()
        {
            this.LoadXML();

            try
            {
                //Query XML xDoc for all policies and delete them
                xDoc.Root.Descendants("Policy").Remove();

                //Update policy timestamp
                UpdateTimeStamp();

                //Save XML doc back to disk
                this.SaveXML();
            }
            catch (XmlException xmlExc)
            {
                Program.EventLogger.WriteToLog("[Delete-AllPolicies] Invalid XML operation.Please check the below error for details.\nSystem Error:\n" + xmlExc.Message, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.AzureManagement, EventLoggerLib.EventIdType.PolicyMgmt);
                throw new PolicyManagementException("ERROR_INVALID_XML_OPERATION");
            }
            finally
            {
                this.UnloadXML();
            }
        }

        /// <summary>
        /// Removes the first policy whose Name matches, with its rules and timers. A missing name
        /// throws before anything is saved.
        /// </summary>
        public void DeletePolicy(string policyName)
        {
            this.LoadXML();

            try
            {
                //Query XML xDoc for the specific policy and delete it
                XElement targetPolicy = QueryXMLPolicyByName(policyName, "[Delete-Policy] Failed to delete policy.");
                {
                    targetPolicy.Remove();
                }

                //Update policy timestamp
                UpdateTimeStamp();

                //Save XML doc back to disk
                this.SaveXML();
            }
            catch (XmlException xmlExc)
            {
                Program.EventLogger.WriteToLog("[Delete-Policy] Invalid XML operation.Please check the below error for details.\nSystem Error:\n" + xmlExc.Message, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.AzureManagement, EventLoggerLib.EventIdType.PolicyMgmt);
                throw new PolicyManagementException("ERROR_INVALID_XML_OPERATION");
            }
            finally
            {
                this.UnloadXML();
            }
        }

        /// <summary>
        /// Removes every Rule in the policy and resets lastId to "0", so the next CreateNewRule on
        /// this policy returns id 1.
        /// </summary>
        public void DeleteAllRules(string policyName)
        {
            this.LoadXML();

            try
            {
                //Query XML xDoc for the specific policy
                XElement targetPolicy = QueryXMLPolicyByName(policyName, "[Delete-AllRules] Failed to delete rules.");
                // Descendants is deferred; Remove on the sequence takes a snapshot first, so nodes
                // are removed without changing the sequence while it is being walked.
                IEnumerable<XElement> lstRules = targetPolicy.Descendants("Rule");
                {
                    lstRules.Remove();
                    targetPolicy.Element("Rules").SetAttributeValue("lastId","0");
                }

                //Update policy timestamp
                UpdateTimeStamp();

                //Save XML doc back to disk
                this.SaveXML();
            }
            catch (XmlException xmlExc)
            {
                Program.EventLogger.WriteToLog("[Delete-AllRules] Invalid XML operation.Please check the below error for details.\nSystem Error:\n" + xmlExc.Message, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.AzureManagement, EventLoggerLib.EventIdType.PolicyMgmt);
                throw new PolicyManagementException("ERROR_INVALID_XML_OPERATION");
            }
            finally
            {
                this.UnloadXML();
            }
        }

        /// <summary>
        /// Removes one rule but leaves the Rules lastId as it is, so the deleted id is never handed
        /// out again by CreateNewRule.
        /// </summary>
        public void DeleteRule(string policyName, int ruleId)
        {
            this.LoadXML();

            try
            {
                //Query XML xDoc for the specific rule and delete it
                XElement targetRule = QueryXMLRuleById(policyName, ruleId, "[Delete-Rule]Failed to delete rule.");
                {
                    targetRule.Remove();
                }

                //Update policy timestamp
                UpdateTimeStamp();

                //Save XML doc back to disk
                this.SaveXML();
            }
            catch (XmlException xmlExc)
            {
                Program.EventLogger.WriteToLog("[Delete-Rule] Invalid XML operation.Please check the below error for details.\nSystem Error:\n" + xmlExc.Message, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.AzureManagement, EventLoggerLib.EventIdType.PolicyMgmt);
                throw new PolicyManagementException("ERROR_INVALID_XML_OPERATION");
            }
            finally
            {
                this.UnloadXML();
            }
        }

        /// <summary>
        /// Moves a policy to a 0-based position, as the cmdlet's help gives it. The position is
        /// shifted down by one here, so 0 becomes -1 (front of the list) and 3 becomes index 2
        /// (after the third policy). Because this happens before the try, the range log below
        /// reports the shifted value.
        /// </summary>
        public void ReorderPolicy(string policyName, int toPostion)
        {            
            this.LoadXML();
            // This shift happens before the try, so it applies even when the lookup below fails.
            toPostion--;

            try
            {
                //Query XML xDoc for the specific policy
                XElement targetPolicy = QueryXMLPolicyByName(policyName, "[Reorder-Policy]Reordering operation failed.");

                if(toPostion == -1)
                {
                    // targetPolicy still has a parent here, so AddFirst and AddAfterSelf insert a
                    // copy of it. Removing the original further down turns the insert into a move.
                    xDoc.Root.AddFirst(targetPolicy);
                }
                else
                {
                    // Positions count the moved policy's current place, since it is still in the
                    // list when Skip runs. For example, with A,B,C and A moved to position 2,
                    // toPostion becomes 1 and Skip(1) yields B. A's copy goes after B, giving
                    // A,B,A',C, and removing the original leaves B,A',C.
                    IEnumerable<XElement> beforeElement = xDoc.Root.Descendants("Policy").Skip(toPostion).Take(1);
                    // A position past the last policy leaves the sequence empty, and ElementAt(0)
                    // then throws ArgumentOutOfRangeException, which the handler below reports as
                    // ERROR_POLICY_INVALID_POSITION.
                    XElement secondPolicy = beforeElement.ElementAt(0);
                    secondPolicy.AddAfterSelf(targetPolicy);
                }

                // Removes the original element, leaving only the copy at its new place.
                targetPolicy.Remove();             

                //Update policy timestamp
                UpdateTimeStamp();

                //Save XML doc back to disk
                this.SaveXML();
            }
            catch (XmlException xmlExc)
            {
                Program.EventLogger.WriteToLog("[Reorder-Policy] Invalid XML operation.Please check the below error for details.\nSystem Error:\n" + xmlExc.Message, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.AzureManagement, EventLoggerLib.EventIdType.PolicyMgmt);
                throw new PolicyManagementException("ERROR_INVALID_XML_OPERATION");
            }
            catch(System.ArgumentOutOfRangeException rangeExc)
            {
                // The thrown code tells the caller the position was out of range, separate from
                // XML errors, while the event log keeps the exception message.
                Program.EventLogger.WriteToLog("[Reorder-Policy] Invalid position [" + toPostion.ToString() + "] for the policy [" + policyName + "]. Please check the below error for details.\nSystem Error:\n" + rangeExc.Message, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.AzureManagement, EventLoggerLib.EventIdType.PolicyMgmt);
                throw new PolicyManagementException("ERROR_POLICY_INVALID_POSITION");
            }
            finally
            {
                this.UnloadXML();
            }            
        }
    }
}
