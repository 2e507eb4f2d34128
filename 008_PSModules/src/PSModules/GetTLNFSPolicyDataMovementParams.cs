/*
 * Fetches a policy's fetch and flush schedule from the policy server and writes it as two readable
 * DataParams rows. The interval, start and stop values arrive as seconds. They are converted with
 * TimeSpan into decimal hours and hh:mm text. A null reply from the server becomes a
 * DATA_NOT_AVAILABLE error.
 */
using System;
using Briririo.Zalvimex.Prime;
using Briririo.Zalvimex.Prime.Models;
using System.Management.Automation;

namespace PSModules
{
    [Cmdlet(VerbsCommon.Get, "TLNFSPolicyDataMovementParams")]
    public class GetTLNFSPolicyDataMovementParams : PSCmdlet
    {
        IPolicyClientInterface m_policyClient;
        String _PolicyName;

        public GetTLNFSPolicyDataMovementParams()
        {
            m_policyClient = new PolicyHTTPClient();
        }

        [Parameter(Mandatory = true,
            Position = 0,
            HelpMessage = "Enter Policy Name to get the fetch and flush data movement parameters")]
        public string PolicyName
        {
            get { return _PolicyName; }
            set { _PolicyName = value; }
        }

        protected override void ProcessRecord()
        {
            try
            {
                var taskGetRequest = System.Threading.Tasks.Task.Run(async () =>
                {
                    return await m_policyClient.GetDataMovementParams(PolicyName);
                });

                // The array is read as holding at least two entries, with index 0 as the fetch
                // schedule and index 1 as the flush schedule.
                DataMovementParams[] dataInterval = taskGetRequest.Result;

                if (null != dataInterval)
                {
                    DataParams[] paramData = new DataParams[2];

                    paramData[0] = new DataParams();
                    paramData[0].Type = "Fetch Interval";
                    // Seconds become fractional hours, so 5400 s gives 1.5.
                    TimeSpan timeSpan = TimeSpan.FromSeconds(dataInterval[0]._interval);
                    paramData[0].IntervalInHrs = Convert.ToDecimal(timeSpan.TotalHours);
                    timeSpan = TimeSpan.FromSeconds(dataInterval[0]._startTime);
                    // The seconds value is shown as hours and minutes with seconds dropped, so
                    // 34230 s gives "09:30".
                    paramData[0].StartTime = timeSpan.ToString(@"hh\:mm");
                    timeSpan = TimeSpan.FromSeconds(dataInterval[0]._stopTime);
                    paramData[0].StopTime = timeSpan.ToString(@"hh\:mm");

                    paramData[1] = new DataParams();
                    paramData[1].Type = "Flush Interval";
                    timeSpan = TimeSpan.FromSeconds(dataInterval[1]._interval);
                    paramData[1].IntervalInHrs = Convert.ToDecimal(timeSpan.TotalHours);
                    timeSpan = TimeSpan.FromSeconds(dataInterval[1]._startTime);
                    paramData[1].StartTime = timeSpan.ToString(@"hh\:mm");
                    timeSpan = TimeSpan.FromSeconds(dataInterval[1]._stopTime);
                    paramData[1].StopTime = timeSpan.ToString(@"hh\:mm");

                    // Both rows are written together as one array object.
                    WriteObject(paramData);
                }
                else
                {
                    // A null reply means the server sent no data, which is reported with the
                    // DATA_NOT_AVAILABLE message.
                    throw new Exception(ErrorStrings.DATA_NOT_AVAILABLE);
                }
             }
             catch (Exception ex)
             {
                 throw ex;
             }
        }
    }
}
