/*
 * Validates and saves the cache cleaner schedule and disk thresholds. The four string parameters
 * are converted to integers and checked against inclusive ranges. They are then passed together to
 * the Remote object's AddCacheCleanerDetails. A value outside its range raises an
 * ArgumentException.
 */
using System;
using System.Management.Automation;
using Briririo.Zalvimex.Prime;

namespace PSModules
{
    [Cmdlet(VerbsCommon.Set, "TALVETRACacheCleaner")]
    public class SetTALVETRACacheCleaner : PSCmdlet
    {
        private IRemote m_remote;
        private string _startHour;
        private string _stopHour;
        private string _dskMaxPer;
        private string _dskHrdMaxPer;

        [Parameter(Mandatory = true, Position = 0, HelpMessage = "Enter Cache Cleaner start time (24 hours format, e.g. 00-23)")]
        public string StartTime
        {
            get { return _startHour; }
            set { _startHour = value; }
        }

        [Parameter(Mandatory = true, Position = 1, HelpMessage = "Enter Cache Cleaner stop time (24 hours format, e.g. 00-23)")]
        public string EndTime
        {
            get { return _stopHour; }
            set { _stopHour = value; }
        }

        [Parameter(Mandatory = true, Position = 2, HelpMessage = "Enter Disk Max Percentage")]
        public string DskMaxPercentage
        {
            get { return _dskMaxPer; }
            set { _dskMaxPer = value; }
        }

        [Parameter(Mandatory = true, Position = 3, HelpMessage = "Enter Hard Disk Max Percentage")]
        public string DskHrdMaxPercentage
        {
            get { return _dskHrdMaxPer; }
            set { _dskHrdMaxPer = value; }
        }

        #region Helper method
        /// <summary>
        /// Both bounds are inclusive, so IsWithin(23, 0, 23) and IsWithin(0, 0, 100) are both true.
        /// </summary>
        private static bool IsWithin(int value, int minimum, int maximum)
        {
            return value >= minimum && value <= maximum;
        }
        #endregion

        public SetTALVETRACacheCleaner()
        {
            m_remote = new Remote();
        }

        protected override void ProcessRecord()
        {
            try
            {
                // Convert.ToInt32 accepts leading zeros such as 04. It throws FormatException for
                // non-numeric text such as 4.5, and that exception is rethrown.
                int startHr = Convert.ToInt32(_startHour);
                int endHr = Convert.ToInt32(_stopHour);
                int dskMax = Convert.ToInt32(_dskMaxPer);
                int dskHrdMax = Convert.ToInt32(_dskHrdMaxPer);

                // Hours must be 0 to 23 and percentages 0 to 100, so 24 or 101 fail. Start and
                // stop are not compared with each other, so start 22 with stop 6 passes.
                if (IsWithin(startHr, 0, 23) && IsWithin(endHr, 0, 23) && IsWithin(dskMax, 0, 100) && IsWithin(dskHrdMax, 0, 100))
                {
                    // All four values go in one call, so either every setting is passed on or,
                    // after a range failure, none is.
                    m_remote.AddCacheCleanerDetails(startHr, endHr, dskMax, dskHrdMax);
                    WriteObject("Cache cleaner settings modified successfully.");
                }
                else {
                    throw new ArgumentException("Please specify correct range");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
