/*
 * Lists registered core appliances: for each ID from GetServerList it looks up the address and SSL
 * flag, then emits one CoreAppliance object per appliance.
 */
using System.Management.Automation;
using Briririo.Zalvimex.Prime;

namespace PSModules
{
    [Cmdlet(VerbsCommon.Get, "TALVETRACoreApplianceList")]
    public class GetTALVETRACoreApplianceList : PSCmdlet
    {
		// Data member
		IRemote m_remote = null;
        public GetTALVETRACoreApplianceList()
        {
            this.m_remote = new Remote();
        }

        protected override void ProcessRecord()
        {
            foreach (string applianceID in m_remote.GetServerList())
            {
                string ipAddress = null, fqdn = null;
                // Initialized because it is passed by ref; it stays 0 if the lookup leaves it
                // unchanged.
                int sslFlag = 0;
                m_remote.GetServerIPDRAddress(applianceID, out ipAddress, out fqdn, ref sslFlag);
                CoreAppliance obj = new CoreAppliance();
                obj.ApplianceID = applianceID;
                obj.IPAddress = ipAddress;
                obj.SSL = sslFlag;
                WriteObject(obj);
            }
        }

    }
}
