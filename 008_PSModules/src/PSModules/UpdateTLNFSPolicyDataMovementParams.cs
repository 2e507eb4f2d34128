/*
 * Updates a policy's fetch and flush schedules by merging the supplied parameters over the current
 * server values. After confirmation, ProcessRecord reads the current DataMovementParams array and
 * builds a two-entry array, with index 0 for fetch and index 1 for flush. Each interval, start and
 * stop comes from the parameter when it is nonzero, and from the current entry otherwise. The
 * result is then sent back. A missing current read or a false update result raises an error.
 */
using System;
using System.Management.Automation;
using System.Threading.Tasks;
using Briririo.Zalvimex.Prime;
using Briririo.Zalvimex.Prime.Models;


namespace PSModules
{
    [Cmdlet(VerbsData.Update, "TLNFSPolicyDataMovementParams", SupportsShouldProcess = true)]
    public class UpdateTLNFSPolicyDataMovementParams : PSCmdlet
    {
        private IPolicyClientInterface m_policyClient;

        private string _PolicyName;
        private double _FetchInterval;
        /// <summary>
        /// TimeSpan parameters default to TimeSpan.Zero, which the merge treats as not supplied.
        /// </summary>
        private TimeSpan _FetchStartTime;
        private TimeSpan _FetchStopTime;
        private double _FlushInterval;
        private TimeSpan _FlushStartTime;
        private TimeSpan _FlushStopTime;


        [Parameter(Mandatory = true, Position = 0, HelpMessage = "Enter Policy Name to update data movement parameters")]
        public string PolicyName
        {
            get { return _PolicyName; }
            set { _PolicyName = value; }
        }

        /// <summary>
        /// ValidateRange keeps an explicit interval between 1 and 24, so the zero default reliably
        /// means the interval was omitted.
        /// </summary>
        [Parameter(Mandatory = false, Position = 1, HelpMessage = "Enter fetch interval in hours (1 to 24)")]
        [ValidateRange(1, 24)]
        public double FetchInterval
        {
            get { return _FetchInterval; }
            set { _FetchInterval = value; }
        }

        /// <summary>
        /// A start of 00:00 equals TimeSpan.Zero, so it keeps the stored start time instead of
        /// setting midnight.
        /// </summary>
        [Parameter(Mandatory = false, Position = 2, HelpMessage = "Enter fetch start time [HH:mm]")]
        public TimeSpan FetchStartTime
        {
            get { return _FetchStartTime; }
            set { _FetchStartTime = value; }
        }

        [Parameter(Mandatory = false, Position = 3, HelpMessage = "Enter fetch stop time [HH:mm]")]
        public TimeSpan FetchStopTime
        {
            get { return _FetchStopTime; }
            set { _FetchStopTime = value; }
        }

        [Parameter(Mandatory = false, Position = 4, HelpMessage = "Enter flush interval in hours (1 to 24)")]
        [ValidateRange(1, 24)]
        public double FlushInterval
        {
            get { return _FlushInterval; }
            set { _FlushInterval = value; }
        }

        [Parameter(Mandatory = false, Position = 5, HelpMessage = "Enter flush start time [HH:mm]")]
        public TimeSpan FlushStartTime
        {
            get { return _FlushStartTime; }
            set { _FlushStartTime = value; }
        }

        [Parameter(Mandatory = false, Position = 6, HelpMessage = "Enter flush stop time [HH:mm]")]
        public TimeSpan FlushStopTime
        {
            get { return _FlushStopTime; }
            set { _FlushStopTime = value; }
        }

        public UpdateTLNFSPolicyDataMovementParams()
        {
            m_policyClient = new PolicyHTTPClient();
        }

        protected override void ProcessRecord()
        {
            // ShouldProcess sits outside the try, so declining or using -WhatIf skips the server
            // calls entirely.
            if (ShouldProcess(String.Format("Updating policy data movement parameters {0}", PolicyName), String.Format("Are you sure you want to update the policy data movement parameters {0}?", PolicyName), "Update Policy Data Movement Parameters"))
            {
                try
                {
                    DataMovementParams[] currentParams = Task.Run(async () => { return await m_policyClient.GetDataMovementParams(this.PolicyName); }).Result;

                    // The merge reads currentParams[0] and currentParams[1], so the server data
                    // must hold at least two entries, with fetch first.
                    if (currentParams != null)
                    {
                        // A new array is built rather than editing currentParams, and only the
                        // three merged fields are set on each entry.
                        DataMovementParams[] objFinalParams = new DataMovementParams[2];

                        objFinalParams[0] = new DataMovementParams();
                        // Intervals are given in hours and stored in seconds, so 6 becomes 21600
                        // and 1.5 becomes 5400.
                        if (FetchInterval != 0)
                            objFinalParams[0]._interval = TimeSpan.FromHours(Convert.ToDouble(FetchInterval)).TotalSeconds;
                        else
                            objFinalParams[0]._interval = currentParams[0]._interval;

                        // Times of day are stored as seconds since midnight, so 02:30 becomes
                        // 9000.
                        if (FetchStartTime != TimeSpan.Zero)
                            objFinalParams[0]._startTime = FetchStartTime.TotalSeconds;
                        else
                            objFinalParams[0]._startTime = currentParams[0]._startTime;

                        if (FetchStopTime != TimeSpan.Zero)
                            objFinalParams[0]._stopTime = FetchStopTime.TotalSeconds;
                        else
                            objFinalParams[0]._stopTime = currentParams[0]._stopTime;

                        // The flush entry follows the same rules as the fetch entry, using the
                        // Flush parameters and currentParams[1].
                        objFinalParams[1] = new DataMovementParams();
                        if(FlushInterval != 0)
                            objFinalParams[1]._interval = TimeSpan.FromHours(Convert.ToDouble(FlushInterval)).TotalSeconds;
                        else
                            objFinalParams[1]._interval = currentParams[1]._interval;

                        if (FlushStartTime != TimeSpan.Zero)
                            objFinalParams[1]._startTime = FlushStartTime.TotalSeconds;
                        else
                            objFinalParams[1]._startTime = currentParams[1]._startTime;

                        if (FlushStopTime != TimeSpan.Zero)
                            objFinalParams[1]._stopTime = FlushStopTime.TotalSeconds;
                        else
                            objFinalParams[1]._stopTime = currentParams[1]._stopTime;

                        // The whole merged array is sent, so omitted values are written back with
                        // the values just read from the server.
                        if(Task.Run(async () => { return await m_policyClient.UpdateDataMovementParams(this.PolicyName, objFinalParams); }).Result == true)
                            WriteObject("Policy data parameters updated successfully.");
                        else
                            throw new Exception("Failed to update the policy data parameters on Policy Server.");
                    }
                    else
                    {
                        // A null read ends here, before any update is sent.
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
}
