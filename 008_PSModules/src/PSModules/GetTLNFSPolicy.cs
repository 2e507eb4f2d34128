/*
 * Reads policies from the policy server through PolicyHTTPClient and writes them to the pipeline.
 * Without -Name it writes the whole list, or a message when the list is empty; with -Name it
 * writes that one policy's details. The asynchronous client calls run on the thread pool and are
 * blocked on with Result, so ProcessRecord stays synchronous. ErrorStrings, declared here, holds
 * the message texts that the policy cmdlets put into the exceptions they throw.
 */
using System;
using System.Linq;
using System.Management.Automation;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Briririo.Zalvimex.Prime;
using Briririo.Zalvimex.Prime.Models;

namespace PSModules
{
    /// <summary>
    /// Static message texts shared by the policy cmdlets, which use them as Exception messages so
    /// the user sees them in the PowerShell error.
    /// </summary>
    public static class ErrorStrings
    {
        public static string FAILED_TO_GET_POLICY = "Failed to get policy from the policy server! Please make sure that the server is reachable and running.";
        public static string FAILED_TO_GET_POLICY_DETAILS = "Failed to get policy details from the policy server! Please check the policy name and make sure that the server is reachable and running.";
        public static string FAILED_TO_GET_POLICY_RULE_LIST = "Failed to get policy rules from the policy server! Please make sure that the server is reachable and running.";
        public static string INSUFFICIENT_ARGUMENTS = "Insufficient arguments provieded, Provide appropriate arguments and try the command again.";
        public static string POLICY_ALREADY_EXISTS = "Policy with the same name already exists.";
        public static string FAILED_TO_ADD_POLICY = "Failed to add policy on policy server. Please make sure that the server is reachable and running.";
        public static string FAILED_REORDER_POLICY =  "Failed to move policy to the entered position. Enter valid position and try again.";
        public static string DATA_NOT_AVAILABLE = "Data not avaialble. Please verify that the policy server is running and reachable.";
    }

    [Cmdlet(VerbsCommon.Get, "TLNFSPolicy")]
    public class GetTLNFSPolicy : PSCmdlet
    {

        String _Name;
        IPolicyClientInterface m_policyClient;

        public GetTLNFSPolicy()
        {
            m_policyClient = new PolicyHTTPClient();
        }

        [Parameter(Mandatory = false,
            Position = 0,
            HelpMessage = "Enter Policy Name to filter")]
        [Alias("PolicyName")]
        public String Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        protected override void ProcessRecord()
        {
            try
            {
                // An omitted -Name leaves the property null and selects the list branch; an empty
                // string still goes to the details branch.
                if (Name == null)
                {
                    //get all policies
                    var taskPolicyList = Task.Run(async () =>
                    {
                        return await m_policyClient.GetPolicies();
                    });

                    // Result blocks until the call finishes, and a failure inside the call
                    // surfaces as an AggregateException wrapping it.
                    var policies = taskPolicyList.Result;
                    // A null list is treated as the server being unreachable, which is distinct
                    // from an empty list.
                    if (policies == null)
                    {
                        throw new Exception(ErrorStrings.FAILED_TO_GET_POLICY);
                    }

                    if (policies.Count == 0)
                    {
                        WriteObject("No policies found on policy server.");

                    }
                    else

                    {
                        // The list goes out as one pipeline object rather than one object per
                        // policy.
                        WriteObject(policies);
                    }

                }
                else
                {
                    /** Check for policy present. */
                    var taskGetPolicy = Task.Run(async () =>
                    {
                        return await m_policyClient.GetPolicyDetails(Name); ;
                    });

                    // A null result means the policy could not be fetched, and this cmdlet reports
                    // it with the FAILED_TO_GET_POLICY_DETAILS message.
                    var currentPolicy = taskGetPolicy.Result;
                    if (currentPolicy == null)
                    {
                        throw new Exception(ErrorStrings.FAILED_TO_GET_POLICY_DETAILS);
                    }

                    WriteObject(currentPolicy);
                }

            }
            catch (Exception ex)
            {
                // Rethrown so the error terminates the cmdlet; no local handling is done.
                throw ex;
            }

        }

    }
}
