/*
 * Changes an existing policy on the policy server: its name, match type, rule-enabled flag and its
 * position in the policy order. Under -WhatIf, or when -Confirm is declined, nothing runs. The
 * current policy is fetched first. When any of -NewName, -MatchType or -Enabled is given, a full
 * Policy is built from the new values, with current values filling the gaps, and sent with
 * UpdatePolicy under the old name. After that, when -Position is given, ReorderPolicy moves the
 * policy. Either step that succeeds sets isUpdate, and if neither step reports success the cmdlet
 * throws.
 */
using System;
using System.Net;
using System.Management.Automation;
using System.Threading.Tasks;
using Briririo.Zalvimex.Prime;
using Briririo.Zalvimex.Prime.Models;

namespace PSModules
{
    [Cmdlet(VerbsData.Update, "TLNFSPolicy", SupportsShouldProcess = true)]
    public class UpdateTLNFSPolicy : PSCmdlet
    {

        String _Name;
        String _NewName;
        String _MatchType;        
        SwitchParameter _Enabled;
        /// <summary>
        /// A value of -1 means no reorder was requested, and real positions start at 0.
        /// </summary>
        int _position = -1;

        IPolicyClientInterface m_policyClient;

        public UpdateTLNFSPolicy()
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

        [Parameter(Mandatory = false,
            Position =1,
            HelpMessage = "Enter new Policy Name to filter")]
        [Alias("NewPolicyName")]
        public string NewName
        {
            get { return _NewName; }
            set { _NewName = value; }
        }

        /// <summary>
        /// The MatchType ValidateSet also allows "", so -MatchType "" is non-null, enters the
        /// update block, and keeps the current match type through the default branch.
        /// </summary>
        [Parameter(Mandatory = false,
            Position = 2,
            HelpMessage ="Filter out items matching [all/any/none] of the rules. e.g. any ")]
        [Alias("PolicyRuleMatchType")]
        [ValidateSet("all", "any", "none", "")]
        public string MatchType
        {
            get { return _MatchType; }
            set { _MatchType = value; }
        }

        [Parameter(Mandatory =false,
            Position = 3,
            HelpMessage = "Is Rule Enabled for this policy.")]
        [Alias("IsRuleEnabled")]
        public SwitchParameter Enabled
        {
            get { return _Enabled; }
            set { _Enabled = value; }
        }

        [Parameter(Mandatory = false,
            Position = 4,
            HelpMessage = "Enter position to re-order policy. Position starts with 0.")]
        [Alias("Re-order position")]
        public int Position
        {
            get { return _position; }
            set { _position = value; }
        }
        protected override void ProcessRecord()
        {

            Boolean isUpdate = false;

            // Under -WhatIf this writes the first message and returns false; -Confirm shows the
            // second message as a prompt.
            if (ShouldProcess(String.Format("Updating policy {0}", Name), 
                String.Format("Are you sure you want to update the policy {0}?", Name), "Update Policy")) 
            {
                try
                {
                    Policy currentPolicy;

                    /** Check for policy present. */
                    var taskGetCurrentPolicy = Task.Run(async () =>
                    {
                        return await m_policyClient.GetPolicyDetails(Name);
                    });

                    currentPolicy = taskGetCurrentPolicy.Result;

                    // A policy that cannot be fetched stops the cmdlet before any change is made.
                    if (currentPolicy == null)
                    {
                        throw new Exception(ErrorStrings.FAILED_TO_GET_POLICY_DETAILS);
                    }


                    // Passing only -Position skips the field update entirely. -Enabled:$false
                    // counts as given.
                    if ((NewName != null) || (MatchType != null) || MyInvocation.BoundParameters.ContainsKey("Enabled"))
                    {
                        // An omitted or empty NewName falls back to Name, so -Name p1 with only
                        // -MatchType any sends "p1" as the name again.
                        if (String.IsNullOrEmpty(NewName))
                        {
                            //User has not queried for new name then keep the old name.
                            NewName = Name;
                        }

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
                            // default(RuleMatchType) serves as the marker for "keep the current
                            // match type" in the check below.
                            default:
                                /* User doesn't want to query for change in matchType. */
                                matchType = default(RuleMatchType);
                                break;

                        }

                        /** Form a new policy object. */
                        Policy newPolicy = new Briririo.Zalvimex.Prime.Models.Policy();
                        newPolicy._policyName = NewName;

                        // Any mapped value other than the default replaces the match type;
                        // otherwise the current policy's value is copied.
                        if (matchType != default(RuleMatchType))
                        {
                            //User has asked for new match type
                            newPolicy._matchType = matchType;
                        }
                        else
                        {
                            /* User has not queried for new match type. */
                            newPolicy._matchType = currentPolicy._matchType;
                        }


                        // The flag is taken from -Enabled when given, else the current one is kept.
                        newPolicy._isRuleEnabled = MyInvocation.BoundParameters.ContainsKey("Enabled") ? Enabled.IsPresent : currentPolicy._isRuleEnabled;

                        //Updating the policy on policy server.
                        var taskUpdatePolicy = Task.Run(async () =>
                        {
                            // The old Name identifies the policy on the server, and newPolicy
                            // carries the possibly new name.
                            return await m_policyClient.UpdatePolicy(Name, newPolicy);
                        });

                        // A false result does not throw here; isUpdate stays as it is and the
                        // final check decides.
                        if (taskUpdatePolicy.Result)
                        {
                            isUpdate = true;
                        }

                    }

                    //Re-order the policy.

                    if (Position > -1)
                    {
                        // ReorderPolicy runs after any field update and is addressed by the name
                        // given in -Name.
                        var taskReorderPolicy = Task.Run(async () =>
                        {
                            return await m_policyClient.ReorderPolicy(Name, Position);
                        });

                        // Only HTTP 200 counts as success, and any other status throws
                        // FAILED_REORDER_POLICY.
                        if (taskReorderPolicy.Result == HttpStatusCode.OK)
                        {
                            isUpdate = true;
                        }
                        else
                        {
                            throw new Exception(ErrorStrings.FAILED_REORDER_POLICY);
                        }
                    }

                    // This is false when only the field update was attempted and UpdatePolicy
                    // returned false.
                    if (isUpdate)
                    {
                        WriteObject("Policy details updated successfully.");
                    }
                    else
                    {
                        throw new Exception("Failed to update the policy on Policy Server.");
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

    }
}
