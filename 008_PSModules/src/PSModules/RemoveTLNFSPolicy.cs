/*
 * Deletes a policy by name through the policy HTTP client after a ShouldProcess confirmation. A
 * success message is written only when the server answers with HTTP 200 OK.
 */
using System;
using System.Management.Automation;
using System.Net;
using System.Threading.Tasks;
using Briririo.Zalvimex.Prime;
using Briririo.Zalvimex.Prime.Models;

namespace PSModules
{
    [Cmdlet("Remove", "TLNFSPolicy",SupportsShouldProcess = true)]
    public class RemoveTLNFSPolicy : PSCmdlet
    {
        private IPolicyClientInterface m_policyClient;
        private string _Name;

        public RemoveTLNFSPolicy()
        {
            m_policyClient = new PolicyHTTPClient();
        }

        [Parameter(Mandatory = true, Position = 0, HelpMessage = "Enter Policy Name to delete")]
        [Alias("PolicyName")]
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        protected override void ProcessRecord()
        {
            try
            {
                // The policy name appears in both the WhatIf description and the confirmation
                // prompt. Declining skips the deletion and writes nothing.
                if(ShouldProcess(String.Format("Deleting Policy {0}", Name),String.Format("Are you sure you want to delete the policy {0}?",Name), "Delete Policy"))
                { 
                    // Any status other than OK raises the same error, so a wrong name and a server
                    // fault look alike to the caller.
                    if (Task.Run(async () => { return await m_policyClient.DeletePolicy(Name); }).Result != HttpStatusCode.OK)
                    {
                        throw new Exception("Error occurred while deleting the Policy. Please check the policy name.");
                    }

                    WriteObject("Policy deleted successfully.");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
