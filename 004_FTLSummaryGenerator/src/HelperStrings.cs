/*
 * Holds shared constants, process-wide settings and the per-group record used to build file
 * transfer summaries. HelperStrings keeps registry key paths, value names and default file and
 * folder names. GlobalValues keeps the device role and the cache mount point in static properties
 * the whole process can see. FTLSummary pairs an FTLKey of five strings with running counts, size
 * bounds and totals, derives averages from them and renders a row either through a format the
 * caller supplies or through a fixed pipe-separated layout.
 */
using System;

namespace FTLSummaryGenerator
{
    public sealed class HelperStrings
    {
        /// <summary>
        /// The first key path starts with SOFTWARE while the TAFS path does not, so the two resolve
        /// to different places under whatever root they are opened from.
        /// </summary>
        public const string REGSTR_KEY_BRIRIRIO = @"SOFTWARE\Briririo";
        public const string REGSTR_KEY_TAFS = @"Briririo\Tafs";
        public const string REGSTR_VAL_DEBUG_LOG_DIR = "DebugLogDir";
        public const string REGSTR_VAL_LAST_PARSED_FILE = "LastParsedFile";
        public const string REGSTR_VAL_LAST_PARSED_LINE = "LastParsedLine";
        public const string REGSTR_VAL_CACHE_MOUNT_POINT = "CacheMountPoint";
        public const string DEFAULT_LOG_FILE = "FAST_File_Transfer.log";
        /// <summary>
        /// Same folder name that FileLogger uses for its debug log.
        /// </summary>
        public const string FTSUMMARY_FOLDER= "FileTransferSummary";
        public const string REGSTR_VAL_LAST_PARSED_LOG_INDEX = "LastParsedLogIndex";
    }


    /// <summary>
    /// Get the role of current device
    /// </summary>
    public enum ConfiguredRoles
    {
        CORE,
        EDGE
    }
    /// <summary>
    /// A static class which holds the Global values used for the application
    /// </summary>
    public static class GlobalValues
    {
        /// <summary>
        /// Holds CORE, the first enum member, until it is assigned.
        /// </summary>
        public static ConfiguredRoles CurrentRole { get; set; }

        public static string CacheMountPoint { get; set; }
    }

    /// <summary>
    /// FTL summary data for a single row.
    /// </summary>
    public class FTLSummary
    {
        public FTLSummary()
        {
        }
        public FTLKey keyInfo { get; set; }
        public int Count { get; set; }
        public UInt64 MinSizeofFileTransferred { get; set; }

        public UInt64 MaxSizeofFileTransferred { get; set; }

        public double TotalFileSize { get; set; }

        /// <summary>
        /// Worked out on each read; with Count 0 the double division gives NaN or infinity rather
        /// than throwing. Example: TotalFileSize 10 and Count 4 give 2.5.
        /// </summary>
        private double AverageFileSize { get { return (TotalFileSize / Count); } }

        public double TotalTransferEfficiency { get; set; }

        private double AvgTransferEfficiency { get { return (TotalTransferEfficiency / Count); } }

        /// <summary>
        /// True only when obj is an FTLKey, not another FTLSummary, whose five fields match keyInfo
        /// by ordinal string equality; keyInfo must be non-null.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is FTLKey)
            {
                FTLKey compairingKey = (FTLKey)obj;
                if (keyInfo.FileType == compairingKey.FileType &&
                    keyInfo.Direction == compairingKey.Direction &&
                    keyInfo.Backend == compairingKey.Backend &&
                    keyInfo.Share == compairingKey.Share &&
                    keyInfo.Edge == compairingKey.Edge)
                {
                    return true;
                }
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Hashes the same five fields that Equals compares, so matching keys get equal hashes;
            // Tuple accepts null parts.
            Tuple<string, string, string, string, string> keyTuple = Tuple.Create(keyInfo.FileType, keyInfo.Direction,
                keyInfo.Backend, keyInfo.Share, keyInfo.Edge);

            return keyTuple.GetHashCode();
        }

        /// <summary>
        /// strFormat must use placeholders {0} to {9}: the five key fields, Count, min size, max
        /// size, then average size and average efficiency, each rounded to two decimals, so 3.3333
        /// becomes 3.33.
        /// </summary>
        public string ToDelimitedString(string strFormat)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.Append(string.Format(
                strFormat,
                keyInfo.FileType, keyInfo.Direction, keyInfo.Backend, keyInfo.Share, keyInfo.Edge,
                Count, MinSizeofFileTransferred, MaxSizeofFileTransferred, Math.Round(AverageFileSize, 2), Math.Round(AvgTransferEfficiency, 2)));

            return sb.ToString();
        }
        /// <summary>
        /// Only builds and returns the text; entrytime is argument {10} but shows first in the
        /// line.
        /// </summary>
        public string WriteToLog(string entrytime)
        {
            System.Text.StringBuilder FormattedMessageBuilder = new System.Text.StringBuilder();
            FormattedMessageBuilder.Append(string.Format(
                "EntryTime:{10} | FileType:{0} | Direction:{1} | Backend:{2} | Share:{3} | Edge:{4} | Count:{5} | MinSize:{6} | MaxSize:{7} | AvgSize:{8} | AvgTransEff:{9}",
                keyInfo.FileType, keyInfo.Direction, keyInfo.Backend, keyInfo.Share, keyInfo.Edge,
                Count, MinSizeofFileTransferred, MaxSizeofFileTransferred, Math.Round(AverageFileSize, 2), Math.Round(AvgTransferEfficiency, 2), entrytime));
            return FormattedMessageBuilder.ToString();
        }
        public class FTLKey
        {
            public string FileType { get; set; }

            public string Direction { get; set; }

            public string Backend { get; set; }

            public string Share { get; set; }

            public string Edge { get; set; }
        }
    }

}
