using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace GfcCIAgentService
{
    /// <summary>
    /// Reads TUM's file-transfer record (event 280 of source "tum"), the text 004 and 011 read too:
    /// Key=Value fields joined by ':', e.g. "Result=SUCCESS:ErrorCode=0:Peer=10.0.0.12:...:
    /// Filename=\\?\TafsMtPt:\fs1\projects\plan.docx:...:SID=S-1-5-18\n". "TafsMtPt:" is the only ':'
    /// a value holds. Numbers are in the invariant culture.
    /// </summary>
    public static class FileTransferEntryParser
    {
        private const string TAFS_MOUNT_POINT = "TafsMtPt:";

        /// <summary>TUM keys whose FileTransferDetails property has another name; the others match by name.</summary>
        private static readonly Dictionary<string, string> PropertyNames = new Dictionary<string, string>
        {
            { "Result", "TransferResult" },
            { "Filename", "FileName" },
            { "SID", "UserSID" }
        };

        /// <summary>
        /// Splits the record into its fields, values trimmed. A field without '=' throws FormatException.
        /// </summary>
        public static Dictionary<string, string> Parse(string message)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (string field in message.Replace(TAFS_MOUNT_POINT, "TafsMtPt").Split(':'))
            {
                int separator = field.IndexOf('=');
                if (separator < 0)
                    throw new FormatException("File transfer record field without '=': " + field);
                fields[field.Substring(0, separator)] = field.Substring(separator + 1).Replace("TafsMtPt", TAFS_MOUNT_POINT).Trim();
            }
            return fields;
        }

        /// <summary>
        /// Sets the FileTransferDetails property of each known key; unknown keys are ignored and a
        /// number that does not parse throws.
        /// </summary>
        public static void GetEntryDetails(Dictionary<string, string> entries, ref FileTransferDetails fileTransferDetails)
        {
            foreach (KeyValuePair<string, string> entry in entries)
            {
                string propertyName;
                PropertyInfo property = typeof(FileTransferDetails).GetProperty(PropertyNames.TryGetValue(entry.Key, out propertyName) ? propertyName : entry.Key);
                if (property != null)
                    property.SetValue(fileTransferDetails, Convert.ChangeType(entry.Value, property.PropertyType, CultureInfo.InvariantCulture));
            }
        }
    }
}
