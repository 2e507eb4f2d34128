using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Quartz;
using IxdaDor.Models;

namespace IxdaDor.Helpers
{
    /// <summary>
    /// Runs pre-population: reads through the files under a path in the cache mount, so the file system fetches them
    /// from the data centre into the edge cache.
    /// </summary>
    public class JobManager
    {
        private static JobManager instance;
        private static readonly object instanceLock = new object();

        public static JobManager getInstance()
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new JobManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// Runs the job whose data QuartzManager.AddJobToScheduler stored.
        /// </summary>
        public void AddJob(JobDataMap dataMap)
        {
            JobModel job = new JobModel
            {
                UNCPath = dataMap.GetString("UNCPath"),
                Recursive = Convert.ToInt32(dataMap.Get("Recursive")),
                MetaDataOnly = Convert.ToInt32(dataMap.Get("MetadataOnly")),
                ExtensionFlag = (ExtensionType)dataMap.GetInt("ExtensionFlag"),
                Extensions = dataMap.GetString("Extensions"),
                LastModifiedTime = Convert.ToUInt64(dataMap.Get("LastModifiedTime")),
            };
            int count = FetchFiles(job);
            Program.fileProcessLog.Information("[JobManager] Job ID : " + dataMap.GetString("JobID") + " fetched " + count + " file(s) under " + job.UNCPath);
        }

        /// <summary>
        /// Fetches one file, or the files of a folder that pass the job's filters: Recursive (sub-folders too),
        /// ExtensionFlag with Extensions (".txt,.doc" to include or exclude), LastModifiedTime (only files written
        /// within that many milliseconds; 0 for all), MetaDataOnly (attributes only, no content).
        /// Returns how many files were fetched.
        /// </summary>
        public static int FetchFiles(JobModel job)
        {
            IEnumerable<string> files;
            if (File.Exists(job.UNCPath))
            {
                files = new[] { job.UNCPath };
            }
            else if (Directory.Exists(job.UNCPath))
            {
                files = Directory.EnumerateFiles(job.UNCPath, "*", job.Recursive == 1 ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
            }
            else
            {
                Program.log.Error("[JobManager] Path not found : " + job.UNCPath);
                return 0;
            }

            string[] extensions = (job.Extensions ?? string.Empty).Split(',').Select(x => x.Trim()).Where(x => x != string.Empty).ToArray();
            DateTime modifiedSince = job.LastModifiedTime > 0 ? DateTime.Now.AddMilliseconds(-(double)job.LastModifiedTime) : DateTime.MinValue;
            byte[] buffer = new byte[64 * 1024];
            int count = 0;
            foreach (string file in files)
            {
                bool listed = extensions.Contains(Path.GetExtension(file), StringComparer.OrdinalIgnoreCase);
                if ((job.ExtensionFlag == ExtensionType.Include && !listed) || (job.ExtensionFlag == ExtensionType.Exclude && listed))
                {
                    continue;
                }
                try
                {
                    FileInfo info = new FileInfo(file);
                    if (info.LastWriteTime < modifiedSince)
                    {
                        continue;
                    }
                    if (job.MetaDataOnly != 1)
                    {
                        using (FileStream stream = info.OpenRead())
                        {
                            while (stream.Read(buffer, 0, buffer.Length) > 0)
                            {
                            }
                        }
                    }
                    count++;
                    Program.fileProcessLog.Information("[JobManager] Fetched " + (job.MetaDataOnly == 1 ? "metadata of " : string.Empty) + file + " (" + info.Length + " bytes)");
                }
                catch (Exception ex)
                {
                    Program.log.Error("[JobManager] Error fetching " + file + ". Error Details : " + ex.Message);
                }
            }
            return count;
        }
    }
}
