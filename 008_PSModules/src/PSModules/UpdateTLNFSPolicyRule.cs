/*
 * Changes a rule of an existing policy, updating only the fields the caller supplies.
 * ProcessRecord checks the policy, reads the stored rule and maps the optional Type and Condition
 * strings to enum values. It then builds a new Rule where each field comes from the parameter if
 * given and from the stored rule otherwise. The merged rule is sent with UpdateRule, and a false
 * result raises an error.
 */
using System;
using System.Threading.Tasks;
using Briririo.Zalvimex.Prime;
using Briririo.Zalvimex.Prime.Models;
using System.Management.Automation;
using PSModules;


namespace PSModules
{
    [Cmdlet(VerbsData.Update, "TLNFSPolicyRule", SupportsShouldProcess = true)]
    public class UpdateTLNFSPolicyRule : PSCmdlet
    {
        private IPolicyClientInterface m_policyClient;
        private string _PolicyName;
        /// <summary>
        /// Mandatory, so the rule to change is always named. It is passed as a uint to
        /// GetRuleDetails and cast to int for UpdateRule.
        /// </summary>
        private uint _ruleID;

        private string _type;
        private string _condition;
        private string _value;

        public UpdateTLNFSPolicyRule()
        {
            m_policyClient = new PolicyHTTPClient();
        }

        [Parameter(Mandatory = true, Position = 0, HelpMessage = "Enter Policy Name for the rule.")]
        [Alias("Name")]
        public string PolicyName
        {
            get { return _PolicyName; }
            set { _PolicyName = value; }
        }

        [Parameter(Mandatory = true, Position = 1, HelpMessage = "Enter rule ID.")]
        [Alias("Rule ID")]
        public uint RuleID
        {
            get { return _ruleID; }
            set { _ruleID = value; }
        }

        [Parameter(Mandatory = false, Position = 2, HelpMessage = "Enter type of the rule.")]
        [ValidateSet("path")]
        [Alias("RuleType")]
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        [Parameter(Mandatory = false, Position = 3, HelpMessage = "Enter condition for the rule [contains / isequalto / beginswith / endswith / doesnotcontain].")]
        [ValidateSet("contains", "isequalto", "beginswith", "endswith", "doesnotcontain")]
        [Alias("RuleCondition")]
        public string Condition
        {
            get { return _condition; }
            set { _condition = value; }
        }

        [Parameter(Mandatory = false, Position = 4, HelpMessage = "Enter value for the rule. Enter * if rule applied for all.")]
        [Alias("RuleValue")]
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        protected override void ProcessRecord()
        {
            // The noVal values mean "not supplied" and are later replaced by the rule's stored
            // type and condition.
            RuleType ruleType = RuleType.noVal;
            RuleCondition ruleCondition = RuleCondition.noVal;

            try
            {
                // The policy lookup comes first, so a wrong policy name is reported before the
                // rule lookup runs.
                Policy policyDetail = Task.Run(async () => { return await m_policyClient.GetPolicyDetails(PolicyName); }).Result;
                if (policyDetail == null)
                {
                    throw new Exception(ErrorStrings.FAILED_TO_GET_POLICY_DETAILS);
                }

                // The stored rule supplies every field the caller leaves out, so the update cannot
                // go ahead without it.
                Rule ruleDetails = Task.Run(async () => { return await m_policyClient.GetRuleDetails(PolicyName, RuleID); }).Result;
                if (ruleDetails == null)
                {
                    throw new Exception("RuleID does not exist.");
                }

                // An omitted Type is null and leaves ruleType noVal, so the stored type is kept.
                if (Type != null)
                {
                    // When Type is given, ValidateSet has already limited it to path, so ruleType
                    // becomes filePath.
                    switch (Type.ToLower())
                    {
                        case "path":
                            ruleType = RuleType.filePath;
                            break;
                        default:
                            ruleType = RuleType.filePath;
                            break;
                    }
                }

                if (Condition != null)
                {
                    // ValidateSet ignores case, so ToLower lets input such as EndsWith reach the
                    // endswith case.
                    switch (Condition.ToLower())
                    {
                        case "contains":
                            ruleCondition = RuleCondition.contains;
                            break;
                        case "isequalto":
                            ruleCondition = RuleCondition.isequalto;
                            break;
                        case "beginswith":
                            ruleCondition = RuleCondition.beginswith;
                            break;
                        case "endswith":
                            ruleCondition = RuleCondition.endswith;
                            break;
                        case "doesnotcontain":
                            ruleCondition = RuleCondition.doesnotcontain;
                            break;
                    }
                }

                // The new Rule carries only the type, condition and value; the rule ID is passed
                // separately in the UpdateRule call.
                Rule ruleParams = new Rule();

                // For example, supplying only -Condition endswith keeps the stored type and value
                // and changes only the condition.
                if (ruleType == RuleType.noVal)
                {
                    ruleParams._ruleType = ruleDetails._ruleType;
                }
                else
                {
                    ruleParams._ruleType = ruleType;
                }

                if (ruleCondition == RuleCondition.noVal)
                {
                    ruleParams._ruleCondition = ruleDetails._ruleCondition;
                }
                else
                {
                    ruleParams._ruleCondition = ruleCondition;
                }

                // An empty string counts as not supplied, so this cmdlet cannot set Value to an
                // empty string.
                if (String.IsNullOrEmpty(Value))
                {
                    ruleParams._ruleValue = ruleDetails._ruleValue;
                }
                else
                {
                    ruleParams._ruleValue = Value;
                }

                // UpdateRule returns a bool: true writes the success message, and false raises an
                // error.
                if (Task.Run(async () => { return await m_policyClient.UpdateRule(PolicyName, (int)RuleID, ruleParams); }).Result)
                {
                    WriteObject("Rule updated successfully.");
                }
                else
                    throw new Exception("Error occurred while updating the rule.");
            }
            catch (Exception ex)
            {
                // Failures from the awaited calls reach this point wrapped in an
                // AggregateException by .Result.
                throw ex;
            }
        }
    }
}
