/*
 * Creates a policy on the policy server. It first asks for the policy's details and stops with
 * POLICY_ALREADY_EXISTS if any come back. It then maps -MatchType to RuleMatchType and builds a
 * Policy with rules enabled. The Policy is sent through UpdatePolicy, whose boolean result decides
 * between the success message and FAILED_TO_ADD_POLICY.
 */
using System;
using System.Linq;
using System.Management.Automation;
using System.Threading.Tasks;
using Briririo.Zalvimex.Prime;
using Briririo.Zalvimex.Prime.Models;

namespace PSModules
{
    [Cmdlet(VerbsCommon.New, "TLNFSPolicy")]
    public class NewTLNFSPolicy : PSCmdlet
    {

        String _Name;

        String _MatchType;     

        IPolicyClientInterface m_policyClient;

        public NewTLNFSPolicy()
        {
            m_policyClient = new PolicyHTTPClient();
        }

        [Parameter(Mandatory = true,
            Position = 0,
            HelpMessage = "Enter Policy Name to filter")]
        [Alias("PolicyName")]
        public String Name
        {
            get { return _Name; }
            set { _Name = value; }
        }


        /// <summary>
        /// ValidateSet limits binding to the three words, so the switch below only falls back to
        /// "all" in its default branch.
        /// </summary>
        [Parameter(Mandatory = true,
            Position = 1,
            HelpMessage = "Filter out items matching [all/any/none] of the rules. e.g. any ")]
        [Alias("PolicyRuleMatchType")]
        [ValidateSet("all", "any", "none")]
        public string MatchType
        {
            get { return _MatchType; }
            set { _MatchType = value; }
        }


        protected override void ProcessRecord()
        {
            try
            {
                /** Get the Policy from policy server. If not present then proceed with the addition of policy. */
                var taskGetPolicy = Task.Run(async () =>
                {
                    return await m_policyClient.GetPolicyDetails(Name);
                });

                var policy = taskGetPolicy.Result;

                // Non-null details mean a policy with this name exists; any null reply is taken by
                // this cmdlet as "not present" and the add goes ahead.
                if (policy != null)
                {
                    //This means that policy is already defined. Return.
                    throw new Exception(ErrorStrings.POLICY_ALREADY_EXISTS);
                }

                /** Policy doesn't exists. Proceed with adding the policy. */
                RuleMatchType matchType = new RuleMatchType();

                switch (MatchType)
                {
                    case "all":
                        matchType = RuleMatchType.all;
                        break;
                    case "any":
                        matchType = RuleMatchType.any;
                        break;
                    case "none":
                        matchType = RuleMatchType.none;
                        break;
                    default:
                        matchType = RuleMatchType.all;
                        break;

                }

                // The name and match type come from the parameters, and rules start enabled.
                Policy newPolicy = new Policy();
                newPolicy._policyName = Name;
                newPolicy._matchType = matchType;
                //need to set isRule Enable true, cause initially we need to execute with rules.
                newPolicy._isRuleEnabled = true;

                var taskSetPolicy = Task.Run(async () =>
                {
                    // UpdatePolicy, keyed by name, is also used to create the policy, and true
                    // means the server accepted it.
                    return await m_policyClient.UpdatePolicy(Name, newPolicy);
                });

                var setPolicyOutput = taskSetPolicy.Result;
                if (setPolicyOutput == true)
                {
                    WriteObject("Policy added successfully.");
                }
                else
                {
                    throw new Exception(ErrorStrings.FAILED_TO_ADD_POLICY);
                }
            }
            catch(Exception ex)
            {
                throw ex;
            }
            
        }

    }
}
