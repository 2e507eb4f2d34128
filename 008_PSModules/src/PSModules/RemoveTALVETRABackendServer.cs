/*
 * Deletes a backend server by name through IServer after checking that the name appears in
 * GetBackendServerList. A blank name or any exception ends in a warning instead of a terminating
 * error.
 */
using Newtonsoft.Json;
using System;
using System.Management.Automation;
using Briririo.Zalvimex.Prime;
using Briririo.Zalvimex.Prime.Models;

namespace PSModules
{
    [Cmdlet(VerbsCommon.Remove, "TALVETRABackendServer")]
    public class RemoveTALVETRABackendServer : PSCmdlet
    {
        IServer m_server;
        string _ServerName;

        public RemoveTALVETRABackendServer()
        {
            m_server = new Briririo.Zalvimex.Prime.Server();
        }

        [Parameter(Mandatory = true,
            Position = 0,
            HelpMessage = "Enter Backend Server name to delete.")]
        public string ServerName
        {
            get { return _ServerName; }
            set { _ServerName = value; }
        }

        protected override void ProcessRecord()
        {
            Boolean bool_present = false;
            try
            {
                // A null, empty or whitespace-only name throws only so that the catch below turns
                // it into the warning.
                if (!string.IsNullOrEmpty(_ServerName) && !string.IsNullOrWhiteSpace(_ServerName))
                {
                    var backendServers = m_server.GetBackendServerList();
                    foreach (string server in backendServers)
                    {
                        // The match is exact and case-sensitive, so "SRV01" does not match
                        // "srv01".
                        if (server == _ServerName)
                        {
                            bool_present = true;
                        }
                    }
                    if (bool_present)
                    {
                        m_server.DeleteBackendServer(_ServerName);
                        WriteObject("Backend server deleted successfully.");
                    }
                    else
                    {
                        // An unknown name gets its own warning, and no delete call is made.
                        WriteWarning("Backend server with this name not present.");
                    }
                }
                else
                {
                    throw new Exception();
                }

            }
            catch (Exception)
            {
                this.WriteWarning("Error occurred while deleting backend server.");
            }

        }

    }
}
