using System.Management.Automation;
using System.Collections.Generic;
using Briririo.Zalvimex.Prime;

namespace PSModules
{
    /// <summary>
    /// Writes one TALVETRAServer record per backend, each with its local path.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "TALVETRABackendServerList")]
    public class GetTALVETRABackendServerList : PSCmdlet
    {
        IServer m_server;


        public GetTALVETRABackendServerList()
        {
            m_server = new Briririo.Zalvimex.Prime.Server();

        }

        protected override void ProcessRecord()
        {
            string[] serverList = m_server.GetBackendServerList();

            foreach (string server in serverList)
            {
                string local_path;
                // The out value is used whatever the call reports, so a failed lookup leaves the
                // path as the callee set it.
                m_server.GetLocalPath(server, out local_path);
                
                // default() gives zeroed fields to fill in, as TALVETRAServer is used here as a
                // value type.
                TALVETRAServer data = default(TALVETRAServer);
                data.Server = server;
                data.LocalPath = local_path;

                WriteObject(data);
            }
        }
    }
}
