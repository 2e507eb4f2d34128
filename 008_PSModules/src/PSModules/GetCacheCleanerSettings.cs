/*
 * Reads the cache cleaner settings through a Remote instance that each cmdlet object creates for
 * itself, and writes the returned string dictionary to the pipeline.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using Briririo.Zalvimex.Prime;

namespace PSModules
{
    [Cmdlet(VerbsCommon.Get, "TALVETRACacheCleaner")]
    public class GetCacheCleanerSettings : PSCmdlet
    {
        private IRemote m_remote;

        public GetCacheCleanerSettings()
        {
            m_remote = new Remote();
        }

        protected override void ProcessRecord()
        {
            try
            {
                Dictionary<string, string> dictCacheCleanerDetails = m_remote.FetchCacheCleanerDetails();
                // The whole dictionary goes out as one pipeline object; its key-value pairs are
                // not enumerated.
                WriteObject(dictCacheCleanerDetails);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
