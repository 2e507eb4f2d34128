/*
 * Lists the rules of a policy, or one rule, from the policy server. ProcessRecord first confirms
 * that the policy exists with GetPolicyDetails. It then calls GetRules when no rule id is given,
 * or GetRuleDetails when one is. Missing data becomes an Exception with a message, which is
 * rethrown to PowerShell.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Threading.Tasks;
using Briririo.Zalvimex.Prime;
using Briririo.Zalvimex.Prime.Models;
using Newtonsoft.Json;

namespace PSModules
{
    [Cmdlet(VerbsCommon.Get, "TLNFSPolicyRules")]
    public class GetTLNFSPolicyRules : PSCmdlet
    {
        String _PolicyName;
        /// <summary>
        /// Stays 0 when -RuleId is omitted, and 0 is read as "no rule id".
        /// </summary>
        uint _RuleId;

        IPolicyClientInterface m_policyClient;

        public GetTLNFSPolicyRules()
        {
            m_policyClient = new PolicyHTTPClient();
        }

        [Parameter(Mandatory = true,
            Position =0,
            HelpMessage ="Enter Policy Name to filter")]
        public string PolicyName
        {
            get { return _PolicyName; }
            set { _PolicyName = value; }
        }

        [Parameter(Mandatory = false,
            Position = 1 ,
            HelpMessage = "Enter Rule ID")]
        public UInt32 RuleId
        {
            get { return _RuleId; }
            set { _RuleId = value; }
        }

        protected override void ProcessRecord()
        {
            try
            {
                /** Check whether policy is valid. */
                var taskGetPolicy = Task.Run(async () =>
                {
                    return await m_policyClient.GetPolicyDetails(PolicyName); ;
                });

                var policy = taskGetPolicy.Result;
                // Checked first so that a bad policy name fails with this message before any rule
                // call is made.
                if (policy == null)
                {
                    throw new Exception(ErrorStrings.FAILED_TO_GET_POLICY);
                }
                

                // Because RuleId is unsigned, this is true only for 0, which means an omitted or
                // explicit 0 lists all rules.
                if (RuleId < 1)
                {
                    /** If no ruleID specified then get list of rules. This block will be in UI where the user will query to get the list of rules. */
                    var taskGetRuleList = Task.Run(async () =>
                    {
                        return await m_policyClient.GetRules(PolicyName);
                    });

                    List<Rule> ruleList = taskGetRuleList.Result;
                    // A null list signals a failed request, while an empty list means the policy
                    // simply has no rules.
                    if (ruleList == null)
                    {
                        throw new Exception(ErrorStrings.FAILED_TO_GET_POLICY_RULE_LIST);
                    }

                    if (ruleList.Count == 0)
                    {
                        WriteObject("No rules present for given policy name.");
                    }
                    else
                    {
                        WriteObject(ruleList);
                    }
                        
                }
                else
                {
                    /** Get rule with given ruleId. This block will be used when user will send request to get particulat rule. */
                    //get rule detials
                    var taskGetRuleDetails = Task.Run(async () =>
                    {
                        return await m_policyClient.GetRuleDetails(PolicyName, RuleId);
                    });

                    Rule rule = taskGetRuleDetails.Result;

                    // A null result means no rule with this id exists in the policy.
                    if(rule == null)
                    {
                        throw new Exception("RuleID does not exist.");
                    }

                    WriteObject(rule);
                }

                
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

    }
}
