/*
 * Holds aggregated statistics for one group of file transfers and renders them as text, either
 * through a caller-supplied format string or as a fixed pipe-separated log line with a timestamp.
 */
using System;
using System.Linq;
using System.Text;
using Briririo.Zalvimex.Prime;

namespace PSModules
{
    public class FileTransferLogSummary
    {
        public string FileType { get; set; }
        public string Direction { get; set; }
        public string Backend { get; set; }
        public string Share { get; set; }
        public string Edge { get; set; }
        public int Count { get; set; }
        public UInt64 MinSizeofFileTransferred { get; set; }
        public UInt64 MaxSizeofFileTransferred { get; set; }
        public double AverageFileSize { get; set; }
        public double AvgTransferEfficiency { get; set; }

        /// <summary>
        /// Format all the values using the given format string
        /// </summary>
        /// <returns></returns>
        public string ToDelimitedString(string strFormat)
        {
            // Arguments are passed in a fixed order, indices 0 to 9 from FileType to
            // AvgTransferEfficiency, so strFormat must use those indices; a placeholder such as
            // {10} throws FormatException.
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(
               string.Format(strFormat, FileType, Direction, Backend, Share, Edge, Count, MinSizeofFileTransferred,
               MaxSizeofFileTransferred, AverageFileSize, AvgTransferEfficiency));
            return stringBuilder.ToString();
        }

        public string WriteToLog(string entrytime)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // entrytime is passed as index 10, so the other fields keep the same indices as in
            // ToDelimitedString while the timestamp is printed first.
            stringBuilder.Append(
            string.Format("EntryTime:{10} | FileType:{0} | Direction:{1} | Backend:{2} | Share:{3} | Edge:{4} | Count:{5} | MinSize:{6} | MaxSize:{7} | AvgSize:{8} | AvgTransEff:{9}", FileType, Direction, Backend, Share, Edge, Count, MinSizeofFileTransferred,
              MaxSizeofFileTransferred, AverageFileSize, AvgTransferEfficiency, entrytime));
            return stringBuilder.ToString();
        }
    }
}
