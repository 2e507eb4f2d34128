/*
 * Provides three throttling cmdlets over one remote storage QoS setting: Set writes user-given
 * limits, Reset writes fixed defaults, and Get reads the current values. Each cmdlet creates its
 * own Remote in its constructor. Set and Reset both call AddStorageQOSDetails with six integers in
 * the order write rate, write max, fetch max, fetch rate, flush max, flush rate, so arguments must
 * stay in that order. Input errors surface as terminating ArgumentExceptions, while Set turns
 * remote failures into warnings.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using Briririo.Zalvimex.Prime;

namespace PSModules
{
    [Cmdlet(VerbsCommon.Set, "TALVETRAThrottling")]
    public class SetThrottling : PSCmdlet
    {
        // Data member
        IRemote m_remote = null;
        public SetThrottling()
        {
            this.m_remote = new Remote();
        }

        private string _writeByteRate;
        private string _writeByteMax;
        private string _fetchByteMax;
        private string _fetchByteRate;
        private string _flushByteMax;
        private string _flushByteRate;

        /// <summary>
        /// Kept as a string and converted in ProcessRecord; an omitted value becomes 0, and the
        /// number is passed on as given, with no KB scaling.
        /// </summary>
        [Parameter(Mandatory = false,Position = 0,HelpMessage = "Enter Max Write Byte in KB")]
        public string WriteByteMax
        {
            get { return this._writeByteMax; }
            set { this._writeByteMax = value; }
        }

        [Parameter(Mandatory = false, Position = 1, HelpMessage = "Enter Write Byte Rate in KB")]
        public string WriteByteRate
        {
            get { return this._writeByteRate; }
            set { this._writeByteRate = value; }
        }


        [Parameter(Mandatory = false, Position = 2, HelpMessage = "Enter Max Fetch Byte in KB")]
        public string FetchByteMax
        {
            get { return this._fetchByteMax; }
            set { this._fetchByteMax = value; }
        }

      
        [Parameter(Mandatory = false, Position = 3, HelpMessage = "Enter Fetch Byte Rate in KB")]
        public string FetchByteRate
        {
            get { return this._fetchByteRate; }
            set { this._fetchByteRate = value; }
        }


        [Parameter(Mandatory = false,Position = 4,HelpMessage = "Enter Max Flush Byte in KB")]
        public string FlushByteMax
        {
            get { return this._flushByteMax; }
            set { this._flushByteMax = value; }
        }

        [Parameter(Mandatory = false, Position = 5, HelpMessage = "Enter Flush Byte Rate in KB")]
        public string FlushByteRate
        {
            get { return this._flushByteRate; }
            set { this._flushByteRate = value; }
        }
        protected override void ProcessRecord()
        {
            try
            {
                int throtWrRate, throtWrMax, throtFetMax, throtFetRate, throtFlushMax,throtFlushRate;
                // Every parse sits in one try, so any bad value, such as "12ab" (FormatException)
                // or "3000000000" (beyond Int32, OverflowException), becomes the single
                // ArgumentException below and nothing is sent to the remote.
                try
                {
                    throtWrRate = string.IsNullOrEmpty(this._writeByteRate) ? 0 : Convert.ToInt32(this._writeByteRate);
                    throtWrMax = string.IsNullOrEmpty(this._writeByteMax) ? 0 : Convert.ToInt32(this._writeByteMax);
                    throtFetMax = string.IsNullOrEmpty(this._fetchByteMax) ? 0 : Convert.ToInt32(this._fetchByteMax);
                    throtFetRate = string.IsNullOrEmpty(this._fetchByteRate) ? 0 : Convert.ToInt32(this._fetchByteRate);
                    throtFlushMax = string.IsNullOrEmpty(this._flushByteMax) ? 0 : Convert.ToInt32(this._flushByteMax);
                    throtFlushRate = string.IsNullOrEmpty(this._flushByteRate) ? 0 : Convert.ToInt32(this._flushByteRate);
                }
                catch
                {
                    throw new ArgumentException("Input string was not in a correct format.");
                }
                
                
                // Argument order alternates: rate then max for write, but max then rate for fetch
                // and flush; ResetThrottling passes its defaults in the same order.
                m_remote.AddStorageQOSDetails(throtWrRate, throtWrMax, throtFetMax, throtFetRate, throtFlushMax, throtFlushRate);
                WriteObject("Throttling settings modified successfully.");
            }

            catch (ArgumentException exArg)
            {
                // Rethrown so bad input ends the cmdlet with an error instead of the warning used
                // for remote failures; this catch must precede the general one, which would
                // otherwise take it.
                throw exArg;
            }
            catch (Exception ex)
            {
                WriteWarning("Error occurred while modifying Throttling settings. ");
            }
        }
    }

    /// <summary>
    /// Writes the fixed default limits on Y. N leaves the limits as they are, and any other answer
    /// throws.
    /// </summary>
    [Cmdlet(VerbsCommon.Reset, "TALVETRAThrottling")]
    public class ResetThrottling : PSCmdlet
    {
        // Data member
        IRemote m_remote = null;


        /// <summary>
        /// Compared by exact value: only y, Y, n or N are accepted, so "yes" or " y" throws.
        /// </summary>
        private string _resetThrottling;

        [Parameter(Mandatory = true, Position = 0, HelpMessage = "Reset throttling settings to default. [Y/N]")]
        public string ResetToDefault
        {
            get { return this._resetThrottling; }
            set { this._resetThrottling = value; }
        }

        /// <summary>
        /// Defaults written on reset: each rate is 1024 and each max is 1048576, which is 1024
        /// times 1024.
        /// </summary>
        private int _writeByteRate=1024;
        private int _writeByteMax=1048576;
        private int _fetchByteRate=1024;
        private int _fetchByteMax=1048576;
        private int _flushByteRate=1024;
        private int _flushByteMax=1048576;

        public ResetThrottling()
        {
            this.m_remote = new Remote();
        }

        protected override void ProcessRecord()
        {
      

             // N and n pass this check only to return without writing or printing anything.
             if (_resetThrottling == "y" || _resetThrottling == "Y" || _resetThrottling == "n" || _resetThrottling == "N")
            {
                if (_resetThrottling == "n" || _resetThrottling == "N")
                    return;
                m_remote.AddStorageQOSDetails(_writeByteRate, _writeByteMax, _fetchByteMax, _fetchByteRate, _flushByteMax,_flushByteRate);
                WriteObject("Throttling settings modified successfully.");
            }
        
           else
            {
                 throw new ArgumentException("Please provide input as Y/y or N/n only.");
            }
          }

      
    }

    [Cmdlet(VerbsCommon.Get, "TALVETRAThrottling")]
    public class GetThrottling:PSCmdlet
    {
        // Data member
        IRemote m_remote = null;

        public GetThrottling()
        {
            this.m_remote = new Remote();
        }

        protected override void ProcessRecord()
        {
            try
            {
                // Written as one object, so the pipeline receives the whole dictionary rather than
                // its entries one by one; any failure is rethrown as a terminating error.
                Dictionary<string, int> result = m_remote.FetchStorageQOSDetails();
                WriteObject(result);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            
          
        }
    }
}
