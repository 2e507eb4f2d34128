/*
 * Registers this site with the license server for each requested role that is not already recorded
 * locally. It reads siteGUID from the registry and compares the requested roles against
 * GetIntendedRole without regard to case. Each missing role is registered with
 * RegisterSiteWithLMS, and a successful role is recorded locally through SetIntendedRole. The
 * result code for every role goes into _roleErrorMap. After the loop, one summary line is written,
 * plus a warning listing each role's entry from Defs.ErrorBucket when any role failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Management.Automation;
using Briririo.Zalvimex.Prime;

namespace PSModules
{
    [Cmdlet("Set", "TALVETRALicenseConfiguration_v2")]
    public class TALVETRALicenseConfiguration_v2 : PSCmdlet
    {
        private ILicense m_license;

        public TALVETRALicenseConfiguration_v2()
        {
            m_license = new License();
        }

        [Parameter(Mandatory = true, Position = 0, HelpMessage = "Enter License Server Public IP Address/DNS name.")]
        [Alias("IP Address", "DNS Name")]
        public string IPAddress
        {
            get { return _ipAddress; }
            set { _ipAddress = value; }
        }
        private string _ipAddress;

        [Parameter(Mandatory = true, Position = 1, HelpMessage = "Enter CustomerID.")]
        [Alias("Customer ID")]
        public string CustomerID
        {
            get { return _CustomerID; }
            set { _CustomerID = value; }
        }
        private string _CustomerID;

        [Parameter(Mandatory = true, Position = 2, HelpMessage = "Enter Intended Server Role.")]
        [Alias("Intended Server Role")]
        public string[] ServerRole
        {
            get { return _ServerRole; }
            set { _ServerRole = value; }
        }
        private string[] _ServerRole;

        /// <summary>
        /// This map is keyed by role name as the caller typed it. Except returns distinct values,
        /// so the same role cannot be added twice in one run.
        /// </summary>
        private Dictionary<string, string> _roleErrorMap = new Dictionary<string, string>();

        protected override void ProcessRecord()
        {
            string siteGUID = string.Empty;
            bool isRegisterSiteSuccess = false;

            try
            {
                // A null value or a failed read leads to a warning and a return before the license
                // server is contacted.
                siteGUID = (string)RegistryBackend.GetValue(@"Software\Briririo\LicenseKey", "siteGUID");
                if(siteGUID == null)
                {
                    throw new Exception();
                }
            }
            catch 
            {
                WriteWarning("Unable to retrieve the siteGUID. Please configure the siteGUID and try again.");
                return;
            }

            try
            {
                string[] intendedRoles = m_license.GetIntendedRole();
                // Case-insensitive set difference. For example, requested {"Edge","Hub","hub"}
                // with recorded {"edge"} gives {"Hub"}. The query is deferred and is enumerated
                // again by the loop, but intendedRoles is a fixed array, so both passes see the
                // same result.
                IEnumerable<string> missingRoles = ServerRole.Except(intendedRoles, StringComparer.OrdinalIgnoreCase);

                // If every requested role is already recorded, the cmdlet warns and registers
                // nothing.
                if (missingRoles.Count() == 0)
                {
                    WriteWarning("The selected role(s) has already been registered. The registration request will be ignored.");
                    return;
                }
                foreach (string myRole in missingRoles)
                {
                    var msg = string.Empty;

                    // The role is sent to the server and recorded locally in lowercase, while the
                    // map keeps the original casing.
                    if (m_license.RegisterSiteWithLMS(IPAddress, CustomerID, siteGUID, myRole.ToString().ToLower(), out msg))
                    {
                        m_license.SetIntendedRole(myRole.ToLower());
                        _roleErrorMap.Add(myRole, "ERROR_SUCCESS");
                    }
                    else
                    {
                        _roleErrorMap.Add(myRole, msg);
                        // Setting this flag to true marks that at least one role failed, which
                        // selects the failure branch below.
                        isRegisterSiteSuccess = true;
                    }
                }

                if (!isRegisterSiteSuccess)
                {
                    WriteObject("Site registered successfully.");
                }
                else
                {
                    WriteObject("Site registration failed!");
                    var message = new StringBuilder("Error encountered while registering for one or more roles. Details as below\n\n");
                    foreach(var key in _roleErrorMap.Keys)
                    {
                        // Every role in the map is listed, including the successful ones under the
                        // "ERROR_SUCCESS" key. Both that key and the server messages are looked up
                        // in Defs.ErrorBucket.
                        message.AppendFormat("{0} - {1}\n", key, Defs.ErrorBucket[_roleErrorMap[key]]);
                    }
                    WriteWarning(message.ToString());
                }
            }
            catch (Exception ex)
            {   
                throw ex;
            }           
        }
    }
}
