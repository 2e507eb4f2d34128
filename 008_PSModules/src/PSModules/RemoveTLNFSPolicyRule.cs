/*
 * Deletes either one rule or every rule of a policy through the policy HTTP client. ProcessRecord
 * checks that a target was given, asks for confirmation and confirms that the policy exists. It
 * then either lists the policy's rules and deletes them one at a time, or deletes the single
 * RuleID. Each deletion must return HTTP OK, or the cmdlet stops with an error.
 */
using System;
using System.Threading.Tasks;
using Briririo.Zalvimex.Prime;
using Briririo.Zalvimex.Prime.Models;
using System.Management.Automation;
using PSModules;
using System.Net;
using System.Collections.Generic;

namespace PSModules
{
    [Cmdlet(VerbsCommon.Remove, "TLNFSPolicyRule", SupportsShouldProcess = true)]
    public class RemoveTLNFSPolicyRule : PSCmdlet
    {
        private IPolicyClientInterface m_policyClient;
        private string _policyName;
        private SwitchParameter _allRules;
        /// <summary>
        /// Zero is the unset default and is treated as no rule ID given.
        /// </summary>
        private uint _ruleID;

        public RemoveTLNFSPolicyRule()
        {
            m_policyClient = new PolicyHTTPClient();
        }

        [Parameter(Mandatory = true, Position = 0, HelpMessage = "Enter Policy Name to delete.")]
        public string PolicyName
        {
            get { return _policyName; }
            set { _policyName = value; }
        }

        [Parameter(Mandatory = false, Position = 1, HelpMessage = "Enter all to delete all rules of policy.")]
        public SwitchParameter AllRules
        {
            get { return _allRules; }
            set { _allRules = value; }
        }

        [Parameter(Mandatory = false, Position = 2, HelpMessage = "Enter rule ID.")]
        [Alias("Rule ID")]
        public uint RuleID
        {
            get { return _ruleID; }
            set { _ruleID = value; }
        }

        protected override void ProcessRecord()
        {
            try
            {
                // With neither the switch nor an ID, this fails before any prompt or server call.
                // When both are given, AllRules wins and RuleID is ignored.
                if (!AllRules && RuleID == 0)
                {
                    throw new ArgumentException(ErrorStrings.INSUFFICIENT_ARGUMENTS);
                }

                if (ShouldProcess(String.Format("Deleting rule"), String.Format("Are you sure you want to delete the policy rule?"), "Delete Policy Rule"))
                {
                    // The policy lookup runs after confirmation, so an unknown name is reported
                    // only once the user has agreed.
                    Policy policyDetail = Task.Run(async () => { return await m_policyClient.GetPolicyDetails(PolicyName); }).Result;
                    if (policyDetail == null)
                    {
                        throw new Exception(ErrorStrings.FAILED_TO_GET_POLICY);
                    }

                    if (AllRules)
                    {
                        List<Rule> ruleList = Task.Run(async () => { return await m_policyClient.GetRules(PolicyName); }).Result;
                        if (ruleList == null)
                        {
                            throw new Exception();
                        }

                        // Deletion stops at the first failure, and rules already removed stay
                        // removed. An empty list deletes nothing but still reports success.
                        foreach (Rule rule in ruleList)
                        {
                            if (Task.Run(async () => { return await m_policyClient.DeleteRule(PolicyName, rule._ruleID); }).Result != HttpStatusCode.OK)
                            {
                                throw new Exception("Error occurred while deleting the Policy rule.");
                            }
                        }

                        WriteObject("Policy rules deleted successfully.");
                    }
                    else
                    {
                        // The unsigned ID is cast to int in an unchecked context, so IDs above
                        // int.MaxValue wrap; for example, 4294967295 becomes -1.
                        if (Task.Run(async () => { return await m_policyClient.DeleteRule(PolicyName, (int)RuleID); }).Result != HttpStatusCode.OK)
                        {
                            throw new Exception("Error occurred while deleting the Policy rule. Please check the ruleID.");
                        }

                        WriteObject("Policy rule deleted successfully.");
                    }
                }
            }
            catch (ArgumentException)
            {
                // The bare throw rethrows the ArgumentException with its original stack trace.
                throw;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
