/*
 * Defines plain data holders for pre-population job filters, schedules and data parameters, each
 * in a general form and an LMS form, plus the numeric job-type codes.
 */
using System;

namespace PSModules
{
    public class JobPathFilters
    {
        public String UNCPath;
        public bool Recurse;
        public bool MetadataOnly;
        public String[] ExcludeExt;
        public String[] IncludeExt;
        public TimeSpan LastModifiedTime;
    }

    public class JobFrequency
    {
        public bool Once;
        public bool Daily;
        public uint DaysInterval;
        /// <summary>
        /// Null means no day of week was set.
        /// </summary>
        public Nullable<DayOfWeek> DaysOfWeek;
        public uint DayOfMonth;
        public TimeSpan At;
    }

    public class JobPathFiltersLMS
    {
        public String UNCPath;
        public bool Recurse;
        public bool MetadataOnly;
        public ExtensionType ExtensionFlag;
        public String Extensions;
        public TimeSpan LastModifiedTime;
    }

    /// <summary>
    /// JobFrequency.JobType values, as the scheduler reads them.
    /// </summary>
    public static class JobType
    {
        public const uint OneTime = 0;
        public const uint Day = 1;
        public const uint Week = 2;
        public const uint Month = 3;
    }

    public class JobFrequencyLMS
    {
        /// <summary>
        /// Typed uint so it can hold the JobType constants, such as JobType.Week, which is 2.
        /// </summary>
        public uint JobType;
        public string Value;
        public string ExecuteAt;
    }

    public class DataParams
    {
        public string Type;
        /// <summary>
        /// Decimal, so fractional intervals such as 1.5 hours are kept exactly.
        /// </summary>
        public Decimal IntervalInHrs;
        public string StartTime;
        public string StopTime;
    }
}
