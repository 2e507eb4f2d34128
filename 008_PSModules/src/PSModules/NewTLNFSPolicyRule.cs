/*
 * Creates a path rule under an existing policy through the policy HTTP client. ProcessRecord
 * fetches the policy first, so an unknown name fails before anything is created. It then maps the
 * validated Type and Condition strings to enum values, builds a Rule from them and Value, and asks
 * the client to create it. The returned rule ID is reported in a message, and -1 is treated as
 * failure.
 */
using System;
using Briririo.Zalvimex.Prime;
using Briririo.Zalvimex.Prime.Models;
using System.Management.Automation;
using PSModules;
using System.Threading.Tasks;


namespace PSModules
{
    [Cmdlet(VerbsCommon.New, "TLNFSPolicyRule")]
    public class NewTLNFSPolicyRule : PSCmdlet
    {
        /// <summary>
        /// Created in the constructor and used for both the policy lookup and the rule creation.
        /// </summary>
        private IPolicyClientInterface m_policyClient;
        private string _PolicyName;
        private string _type;
        private string _condition;
        private string _value;

        public NewTLNFSPolicyRule()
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

        [Parameter(Mandatory = true, Position = 1, HelpMessage = "Enter type of the rule.")]
        [ValidateSet("path")]
        [Alias("RuleType")]
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        [Parameter(Mandatory = true, Position = 2, HelpMessage = "Enter condition for the rule [contains / isequalto / beginswith / endswith / doesnotcontain].")]
        [ValidateSet("contains", "isequalto", "beginswith", "endswith", "doesnotcontain")]
        [Alias("RuleCondition")]
        public string Condition
        {
            get { return _condition; }
            set { _condition = value; }
        }

        /// <summary>
        /// Value goes into the rule unchanged, so * and any other text reach the server exactly as
        /// typed.
        /// </summary>
        [Parameter(Mandatory = true, Position = 3, HelpMessage = "Enter value for the rule. Enter * if rule applied for all.")]
        [Alias("RuleValue")]
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        protected override void ProcessRecord()
        {
            try
            {
                // Task.Run with .Result runs the asynchronous call on the thread pool and blocks
                // until it finishes, so a failure inside it arrives wrapped in an
                // AggregateException.
                Policy policyDetail = Task.Run(async () => { return await m_policyClient.GetPolicyDetails(PolicyName); }).Result;
                if (policyDetail == null)
                {
                    throw new Exception(ErrorStrings.FAILED_TO_GET_POLICY_DETAILS);
                }

                // Only "path" passes ValidateSet, so both branches map to RuleType.filePath.
                RuleType ruleType = RuleType.noVal;
                switch (Type.ToLower())
                {
                    case "path":
                        ruleType = RuleType.filePath;
                        break;
                    default:
                        ruleType = RuleType.filePath;
                        break;
                }

                // ValidateSet limits Condition to these five values, so one of the cases always
                // matches and the condition never stays noVal.
                RuleCondition ruleCondition = RuleCondition.noVal;
                // ValidateSet ignores case by default, so input such as Contains passes
                // validation, and ToLower turns it into contains so that a case label matches.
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

                Rule rule = new Rule();
                rule._ruleType = ruleType;
                rule._ruleCondition = ruleCondition;
                // No rule ID is set on the new Rule; the created rule's ID comes back from
                // CreateNewRule.
                rule._ruleValue = Value;

                int ruleID = Task.Run(async () => { return await m_policyClient.CreateNewRule(PolicyName, rule); }).Result;
                // Only -1 is treated as failure; any other integer, including 0, is reported as
                // the new rule ID.
                if (ruleID == -1)
                {
                    throw new Exception("Error occurred while adding new rule.");
                }

                WriteObject("Rule created successfully under " + PolicyName + " with ruleId " + ruleID.ToString());
            }
            catch (ArgumentException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
