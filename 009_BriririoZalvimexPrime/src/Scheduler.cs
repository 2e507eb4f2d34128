/*
 * Keeps a list of job records in an XML policy file and lets callers add a job, delete one by id,
 * or read them all back as node objects. Every public operation pairs OpenPolicyDB with
 * ClosePolicyDB through a PolicyDBParam. Opening copies the live file to a temp file, loads the
 * document from that copy, then opens the live file with no sharing, so other openers fail until
 * the close. Changes are saved to the temp file, copied back through the locked stream, and the
 * temp file is deleted. Job ids come from next_avail_id, and parse_policy_entry maps one job
 * element back into a node.
 */
using System;
using System.Diagnostics;
using System.Xml;
using System.IO;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.ServiceProcess;

namespace Briririo.Zalvimex.Prime
{
    /// <summary>
    /// Class           Scheduler
    /// 
    /// Description     Implements the IScheduler interface. All Scheduler 
    ///                     related services are available from this class
    /// </summary>
    public class Scheduler : IScheduler
    {
        ////////////////////////////////////////////////////////////////////////////
        ///
        /// Private member variables
        /// 
        ////////////////////////////////////////////////////////////////////////////
        private node _mnode;                //store the current node
        /// <summary>
        /// Each instance opens its own handle on the "Zalvimex" event source in the "Briririo" log
        /// on the local machine; every WriteEntry in this class goes there.
        /// </summary>
        private EventLog m_log = new EventLog("Briririo", ".", "Zalvimex");

        /// <summary>
        /// File name shared by both live-path forms and by the temp-file name built in
        /// OpenPolicyDB.
        /// </summary>
        private const string POLICYDB_FILE = "policydb.xml";
        /// <summary>
        /// Relative path used after the config directory when the cache name is empty.
        /// </summary>
        private const string SERVER_ROOT = "FASTShare$\\Scheduler\\" + POLICYDB_FILE;
        /// <summary>
        /// Relative path used after the cache mount point and cache name for a named cache; the
        /// constructor replaces the loopback prefix with the machine name.
        /// </summary>
        private string POLICY_FILE = "127.0.0.1\\FASTShare$\\Scheduler\\" + POLICYDB_FILE;

        /// <summary>
        /// Element names of a job record: add_node_entry writes children with these names and
        /// parse_policy_entry and next_avail_id read them back, so the three must stay in step.
        /// </summary>
        private const string ID = "id";
        private const string CACHENAME = "cachename";
        private const string SERVERNAME = "servername";
        private const string FILESET = "fileset";
        private const string PATHNAME = "pathname";
        private const string STARTTIME = "start_time";
        private const string STOPTIME = "stop_time";
        private const string ENDTIME = "end_time";
        private const string RECURSIVE = "recursive";
        private const string METADATAONLY = "metadataonly";
        private const string LAST_MOD_TIME = "last_mod_time";
        private const string FREQUENCY = "frequency";
        private const string FLAGS = "flags";
        private const string PATTERN = "pattern";
        private const string JOB = "job";

        //clas PolicyDBParam - Used with OpenPolicyDB and ClosePolicyDB functions.
        public class PolicyDBParam
        {
            //private member variables
            private StringBuilder _sCacheName;
            /// <summary>
            /// Full path of the live policy file, set by OpenPolicyDB.
            /// </summary>
            private StringBuilder _sDocPath;
            /// <summary>
            /// Path of the temp copy that the document is loaded from and saved to.
            /// </summary>
            private StringBuilder _sTempDocPath;
            //public member variables
            public XmlDocument oXMLDoc;
            /// <summary>
            /// Stream on the live file opened with FileShare.None; while it stays open it acts as
            /// the lock, and the rewritten contents go through it.
            /// </summary>
            public FileStream oXFile;

            public PolicyDBParam()
            {
                this._sCacheName = new StringBuilder();
                this._sDocPath = new StringBuilder();
                this._sTempDocPath = new StringBuilder();
                this.oXMLDoc = null;
                this.oXFile = null;
            }
            //properties
            public string sCachename
            {
                get { return this._sCacheName.ToString(); }
                set
                {
                    // Setting clears the builder and appends the value; assigning null leaves it
                    // empty, so after ClosePolicyDB the getter returns an empty string rather than
                    // null.
                    this._sCacheName.Remove(0, this._sCacheName.Length);
                    this._sCacheName.Append(value);
                }
            }
            public string sDocPath
            {
                get { return this._sDocPath.ToString(); }
                set
                {
                    this._sDocPath.Remove(0, this._sDocPath.Length);
                    this._sDocPath.Append(value);
                }
            }
            public string sTempDocPath
            {
                get { return this._sTempDocPath.ToString(); }
                set
                {
                    this._sTempDocPath.Remove(0, this._sTempDocPath.Length);
                    this._sTempDocPath.Append(value);
                }
            }
        };

        //class node
        public class node
        {
            //private member variables
            private StringBuilder _id;
            private StringBuilder _server;
            private StringBuilder _cache;
            private StringBuilder _path;
            /// <summary>
            /// The times are kept as unsigned numbers and written to the XML as their decimal text.
            /// </summary>
            private UInt64 _start_time;
            private UInt64 _end_time;
            private UInt64 _stop_time;
            private UInt64 _last_modified_time;
            private StringBuilder _recursive;
            private StringBuilder _metadataonly;
            private StringBuilder _frequency;
            private StringBuilder _flags;
            private StringBuilder _file_extns;

            /// <summary>
            /// Every string field starts empty and every time at 0, which is what a record keeps
            /// for any element that parse_policy_entry doesn't find.
            /// </summary>
            public node()
            {
                this._id = new StringBuilder();
                this._server = new StringBuilder();
                this._cache = new StringBuilder();
                this._path = new StringBuilder();
                this._recursive = new StringBuilder();
                this._metadataonly = new StringBuilder();
                this._frequency = new StringBuilder();
                this._flags = new StringBuilder();
                this._file_extns = new StringBuilder();
                this._start_time = 0;
                this._stop_time = 0;
                this._end_time = 0;
                this._last_modified_time = 0;
            }
            //public member variables
            public string id
            {
                get { return this._id.ToString(); }
                set
                {
                    this._id.Remove(0, this._id.Length);
                    this._id.Append(value);
                }
            }
            public string server
            {
                get { return this._server.ToString(); }
                set
                {
                    this._server.Remove(0, this._server.Length);
                    this._server.Append(value);
                }
            }
            public string cache
            {
                get { return this._cache.ToString(); }
                set
                {
                    this._cache.Remove(0, this._cache.Length);
                    this._cache.Append(value);
                }
            }
            public string path
            {
                get { return this._path.ToString(); }
                set
                {
                    this._path.Remove(0, this._path.Length);
                    this._path.Append(value);
                }
            }
            public string recursive
            {
                get { return this._recursive.ToString(); }
                set
                {
                    this._recursive.Remove(0, this._recursive.Length);
                    this._recursive.Append(value);
                }
            }

            public string metadataonly
            {
                get { return this._metadataonly.ToString(); }
                set
                {
                    this._metadataonly.Remove(0, this._metadataonly.Length);
                    this._metadataonly.Append(value);
                }
            }

            public string frequency
            {
                get { return this._frequency.ToString(); }
                set
                {
                    this._frequency.Remove(0, this._frequency.Length);
                    this._frequency.Append(value);
                }

            }
            public string flags
            {
                get { return this._flags.ToString(); }
                set
                {
                    this._flags.Remove(0, this._flags.Length);
                    this._flags.Append(value);
                }

            }

            public string file_extns
            {
                get { return this._file_extns.ToString(); }
                set
                {
                    // Assigning null, as parse_policy_entry does when flags is "0", leaves an
                    // empty string, so the getter never returns null.
                    this._file_extns.Remove(0, this._file_extns.Length);
                    this._file_extns.Append(value);
                }
            }
            //properties
            public UInt64 start_time
            {
                get { return this._start_time; }
                set
                {
                    this._start_time = value;
                }
            }
            public UInt64 end_time
            {
                get { return this._end_time; }
                set
                {
                    this._end_time = value;
                }
            }
            public UInt64 stop_time
            {
                get { return this._stop_time; }
                set
                {
                    this._stop_time = value;
                }
            }
            public UInt64 last_modified_time
            {
                get { return this._last_modified_time; }
                set
                {
                    this._last_modified_time = value;
                }
            }
        };

        public Scheduler()
        {
            this._mnode = new node();
            // Rebuilds the named-cache relative path with this machine's name, e.g. a machine
            // named HOSTA gives HOSTA\FASTShare$\Scheduler\policydb.xml.
            POLICY_FILE = System.Environment.MachineName + "\\FASTShare$\\Scheduler\\" + POLICYDB_FILE;
        }

        /// <summary>
        /// Appends one job built from nd to the policy file chosen by sCacheName (empty selects the
        /// config-directory file) and returns 0 on success or 1 on any failure.
        /// </summary>
        public UInt64 add_node_entry(string sCacheName, node nd)
        {
            XmlNodeList xmlnlJobs = null;
            XmlNode xmlnNode, xmlnLocalNode;
            XmlDocumentFragment xmldfContents;
            int iNextAvailID;
            UInt64 ulRet = 0;
            //Construct the PolicyDBParam
            PolicyDBParam oDBParm = new PolicyDBParam();
            oDBParm.sCachename = sCacheName;

            // Any failure while copying, loading or locking returns 1 before the document is
            // touched.
            ulRet = OpenPolicyDB(ref oDBParm);
            if (ulRet != 0)
            {
                m_log.WriteEntry(string.Format("Failed to open policydb file with Error:{0}.", System.Runtime.InteropServices.Marshal.GetLastWin32Error()));
                ClosePolicyDB(ref oDBParm);
                return 1;
            }
            // Negative means the job list, the last job or its id text could not be read; e.g. a
            // last id of 7 gives 8, and no jobs gives 1.
            iNextAvailID = this.next_avail_id(oDBParm.oXMLDoc, ref xmlnlJobs);

            if (iNextAvailID < 0)
            {
                m_log.WriteEntry(string.Format("Failed to retrieve the next available Job ID. Error:{0}.", System.Runtime.InteropServices.Marshal.GetLastWin32Error()));
                ClosePolicyDB(ref oDBParm);
                return 1;
            }
            // The job element is built inside a fragment and joins the document only after all of
            // its children are filled in.
            xmlnNode = oDBParm.oXMLDoc.CreateNode(XmlNodeType.Element, JOB, "");
            xmldfContents = oDBParm.oXMLDoc.CreateDocumentFragment();
            xmldfContents.AppendChild(xmlnNode);

            xmlnLocalNode = oDBParm.oXMLDoc.CreateNode(XmlNodeType.Element, ID, "");
            xmlnLocalNode.InnerText = iNextAvailID.ToString();
            xmlnNode.AppendChild(xmlnLocalNode);

            xmlnLocalNode = oDBParm.oXMLDoc.CreateNode(XmlNodeType.Element, CACHENAME, "");
            xmlnLocalNode.InnerText = nd.cache;
            xmlnNode.AppendChild(xmlnLocalNode);

            xmlnLocalNode = oDBParm.oXMLDoc.CreateNode(XmlNodeType.Element, SERVERNAME, "");
            xmlnLocalNode.InnerText = nd.server;
            xmlnNode.AppendChild(xmlnLocalNode);

            xmlnLocalNode = oDBParm.oXMLDoc.CreateNode(XmlNodeType.Element, PATHNAME, "");
            xmlnLocalNode.InnerText = nd.path;
            xmlnNode.AppendChild(xmlnLocalNode);

            xmlnLocalNode = oDBParm.oXMLDoc.CreateNode(XmlNodeType.Element, STARTTIME, "");
            xmlnLocalNode.InnerText = nd.start_time.ToString();
            xmlnNode.AppendChild(xmlnLocalNode);

            xmlnLocalNode = oDBParm.oXMLDoc.CreateNode(XmlNodeType.Element, STOPTIME, "");
            xmlnLocalNode.InnerText = nd.stop_time.ToString();
            xmlnNode.AppendChild(xmlnLocalNode);

            xmlnLocalNode = oDBParm.oXMLDoc.CreateNode(XmlNodeType.Element, ENDTIME, "");
            xmlnLocalNode.InnerText = nd.end_time.ToString();
            xmlnNode.AppendChild(xmlnLocalNode);

            xmlnLocalNode = oDBParm.oXMLDoc.CreateNode(XmlNodeType.Element, RECURSIVE, "");
            xmlnLocalNode.InnerText = nd.recursive;
            xmlnNode.AppendChild(xmlnLocalNode);

            xmlnLocalNode = oDBParm.oXMLDoc.CreateNode(XmlNodeType.Element, METADATAONLY, "");
            xmlnLocalNode.InnerText = nd.metadataonly;
            xmlnNode.AppendChild(xmlnLocalNode);

            xmlnLocalNode = oDBParm.oXMLDoc.CreateNode(XmlNodeType.Element, LAST_MOD_TIME, "");
            xmlnLocalNode.InnerText = nd.last_modified_time.ToString();
            xmlnNode.AppendChild(xmlnLocalNode);

            xmlnLocalNode = oDBParm.oXMLDoc.CreateNode(XmlNodeType.Element, FLAGS, "");
            xmlnLocalNode.InnerText = nd.flags;
            xmlnNode.AppendChild(xmlnLocalNode);

            // frequency is written only when non-empty, so records without it lack the element and
            // read back with an empty frequency.
            if (0 != nd.frequency.Length)
            {
                xmlnLocalNode = oDBParm.oXMLDoc.CreateNode(XmlNodeType.Element, FREQUENCY, "");
                xmlnLocalNode.InnerText = nd.frequency;
                xmlnNode.AppendChild(xmlnLocalNode);
            }

            // file_extns returns builder text and is never null, so pattern is written, possibly
            // empty, for any flags value other than "0"; with "0" it is left out, and
            // parse_policy_entry would ignore it anyway.
            if (nd.flags != "0" && nd.file_extns != null)
            {
                xmlnLocalNode = oDBParm.oXMLDoc.CreateNode(XmlNodeType.Element, PATTERN, "");
                xmlnLocalNode.InnerText = nd.file_extns;
                xmlnNode.AppendChild(xmlnLocalNode);
            }

            // Appending as the document element's last child keeps the newest job last, and
            // next_avail_id takes the next id from the last job.
            oDBParm.oXMLDoc.DocumentElement.AppendChild(xmldfContents);
            string sTempDocPath = oDBParm.sTempDocPath;
            //Save the XmlDoc
            try
            {
                // Saving to the temp copy first means the live file is rewritten only after
                // serialization has succeeded.
                oDBParm.oXMLDoc.Save(sTempDocPath);
            }
            catch
            {
                ClosePolicyDB(ref oDBParm);
                return 1;
            }
            //Copy the temp file to original
            try
            {
                // The live file is rewritten through the stream that holds its exclusive lock, and
                // the lock is released only after the new contents are written.
                byte[] abContents = File.ReadAllBytes(sTempDocPath);
                // Truncating before writing removes leftover bytes when the new contents are
                // shorter than the old.
                oDBParm.oXFile.SetLength(0);
                oDBParm.oXFile.Write(abContents, 0, abContents.Length);
                oDBParm.oXFile.Flush();
                ClosePolicyDB(ref oDBParm);
            }
            catch
            {
                ulRet = 1;
            }
            m_log.WriteEntry(string.Format("Prepoulation Job ID {0} added successfully.", iNextAvailID.ToString()));

            //Finally delete the temp file
            try
            {
                // A failed delete turns the result into 1 even though the job has already been
                // written.
                File.Delete(sTempDocPath);
            }
            catch
            {
                m_log.WriteEntry(string.Format("Failed to delete the temp file {0} with Error:{1}.",oDBParm.sTempDocPath, System.Runtime.InteropServices.Marshal.GetLastWin32Error()));
                ulRet = 1;
            }
            // Closing again only closes the already closed stream and clears fields that are
            // already empty.
            ClosePolicyDB(ref oDBParm);

            return ulRet;
        }

        /// <summary>
        /// Removes the first job whose id parses to id and rewrites the file; returns 2 when a job
        /// was removed and written back, 0 when none matched (the file is rewritten unchanged), and
        /// 1 on failure.
        /// </summary>
        public UInt64 delete_node_entry(string sCacheName, int id)
        {
            XmlNodeList xmlnlJobs = null;
            XmlNode xmlnJobIdNode, xmlnJobNode;
            UInt64 ulRet = 0;
            long lCount = 0;
            int i = 0;
            //Construct the PolicyDBParam
            PolicyDBParam oDBParm = new PolicyDBParam();
            oDBParm.sCachename = sCacheName;

            ulRet = OpenPolicyDB(ref oDBParm);
            if (ulRet != 0)
            {
                ClosePolicyDB(ref oDBParm);
                return 1;
            }

            xmlnlJobs = oDBParm.oXMLDoc.GetElementsByTagName(JOB);
            if (xmlnlJobs == null)
            {
                ClosePolicyDB(ref oDBParm);
                ulRet = 1;
            }

            lCount = xmlnlJobs.Count;

            StringBuilder sName = new StringBuilder();
            //Iterate thru the list of nodes
            for (i = 0; i < lCount; i++)
            {
                // The job's id child must exist and its text must parse as an int, or this method
                // throws.
                xmlnJobIdNode = xmlnlJobs.Item(i).SelectSingleNode(ID);

                sName.Append(xmlnJobIdNode.InnerText);
                //Check whether its the node to be deleted
                if (id == int.Parse(sName.ToString()))
                {
                    //delete the node
                    xmlnJobNode = xmlnJobIdNode.ParentNode;
                    // The whole job element is removed, not just its id child, and break stops at
                    // the first match; e.g. ids 3, 5, 5 with id 5 removes only the second job.
                    xmlnJobNode.ParentNode.RemoveChild(xmlnJobNode);
                    ulRet = 2;
                    break;
                }
                else
                {
                    // The buffer is cleared only on a mismatch, because a match leaves the loop.
                    sName.Remove(0, sName.Length);
                }
            }
            string sTempDocPath = oDBParm.sTempDocPath;
            //Save the XmlDoc
            try
            {
                oDBParm.oXMLDoc.Save(sTempDocPath);
            }
            catch
            {
                ClosePolicyDB(ref oDBParm);
                return 1;
            }

            //Copy the temp file to original
            try
            {
                // The live file is overwritten with the temp copy through the stream that holds
                // its lock, and the lock is released afterwards.
                byte[] abContents = File.ReadAllBytes(sTempDocPath);
                oDBParm.oXFile.SetLength(0);
                oDBParm.oXFile.Write(abContents, 0, abContents.Length);
                oDBParm.oXFile.Flush();
                ClosePolicyDB(ref oDBParm);
            }
            catch
            {
                ClosePolicyDB(ref oDBParm);
                ulRet = 1;
            }
            // A copy failure replaces 2 with 1, so only a removal that was also written back gets
            // logged.
            if (ulRet == 2)
            {
                m_log.WriteEntry(string.Format("Deleted Prepoulation Job ID {0} successfully.", id.ToString()));
            }
            //Finally delete the temp file
            try
            {
                File.Delete(sTempDocPath);
            }
            catch
            {
                ulRet = 1;
            }
            return ulRet;
        }

        /// <summary>
        /// Reads every job into a new nodes array in document order and sets lCount to their
        /// number; returns 0, or 1 if opening fails or the temp file can't be deleted. The live
        /// file is locked while parsing but never written.
        /// </summary>
        public UInt64 get_node_entries(string sCacheName, ref node[] nodes, ref Int64 lCount)
        {
            int i = 0;
            XmlNode xmlnJobNode = null;
            Int64 lTempCount = 0;
            XmlNodeList xmlnJobs = null;
            UInt64 ulRet = 0;

            // lCount is reset first so that an early failure reports 0.
            lCount = 0;
            //Construct the PolicyDBParam
            PolicyDBParam oDBParm = new PolicyDBParam();
            oDBParm.sCachename = sCacheName;

            ulRet = OpenPolicyDB(ref oDBParm);
            if (ulRet != 0)
            {
                ClosePolicyDB(ref oDBParm);
                return 1;
            }
            xmlnJobs = oDBParm.oXMLDoc.GetElementsByTagName(JOB);
            if (xmlnJobs == null)
            {
                ClosePolicyDB(ref oDBParm);
                return 1;
            }
            lTempCount = xmlnJobs.Count;
            lCount = lTempCount;

            // A policy with no jobs gives a zero-length array, not null.
            nodes = new node[lTempCount];
            //Since 'new' does not construct each node class, let's construct here
            for (i = 0; i < lTempCount; i++)
            {
                nodes[i] = new node();
            }
            for (i = 0; i < lTempCount; i++)
            {
                xmlnJobNode = xmlnJobs.Item(i);

                // parse_policy_entry fills the node in place; a numeric element that won't parse
                // throws out of this method.
                this.parse_policy_entry(xmlnJobNode, ref nodes[i]);
            }
            try
            {
                // The temp copy was needed only to load the document, so it is removed before the
                // lock is released.
                File.Delete(oDBParm.sTempDocPath);
            }
            catch
            {
                ulRet = 1;
            }
            ClosePolicyDB(ref oDBParm);

            return ulRet;
        }

        ////////////////////////////////////////////////////////////////////////
        ///
        ///     Private implementation
        /// 
        ////////////////////////////////////////////////////////////////////////
        private UInt64 OpenPolicyDB(ref PolicyDBParam oDBParm)
        {
            // Fills oDBParm with the live path, the temp path, the loaded document and the locking
            // stream; returns 0 only when the copy, the load and the lock all succeed, else 1.
            StringBuilder sTempBuilder = new StringBuilder();
            int iRandNum;

            // An empty cache name gives <config>\FASTShare$\Scheduler\policydb.xml; any other
            // gives <mount>\<cache>\<machine>\FASTShare$\Scheduler\policydb.xml.
            if (String.Empty == oDBParm.sCachename)
            {//Construct the complete path to PolicyDB file
                sTempBuilder.Append(DirectoryHelper.getConfigDir());
                sTempBuilder.Append("\\");
                sTempBuilder.Append(SERVER_ROOT);
            }
            else
            {
                new PrimeHelper();
                String sTemp = PrimeHelper.GetCacheMountPoint();

                sTempBuilder.Append(sTemp);
                sTempBuilder.Append("\\");
                sTempBuilder.Append(oDBParm.sCachename);
                sTempBuilder.Append("\\");
                sTempBuilder.Append(POLICY_FILE);
            }
            oDBParm.sDocPath = sTempBuilder.ToString();
            sTempBuilder.Remove(0, sTempBuilder.Length);

            //Construct the temp path name
            iRandNum = System.Environment.TickCount & System.Int32.MaxValue;
            // The tick count is masked with Int32.MaxValue so the number is never negative; e.g. a
            // tick count of 123456 gives <temp>\123456_policydb.xml.
            sTempBuilder.Append(System.IO.Path.GetTempPath());
            sTempBuilder.Append(iRandNum.ToString());
            sTempBuilder.Append("_");
            sTempBuilder.Append(POLICYDB_FILE);
            oDBParm.sTempDocPath = sTempBuilder.ToString();

            //Create XmlDoc
            oDBParm.oXMLDoc = new XmlDocument();
            //Copy the original DB to temp DB
            try
            {
                // The copy overwrites any file of that name, and the document is loaded from the
                // copy, not from the live file.
                File.Copy(oDBParm.sDocPath, oDBParm.sTempDocPath, true);
            }
            catch
            {
                return 1;
            }

            //Load the XMLDoc
            try
            {
                oDBParm.oXMLDoc.Load(oDBParm.sTempDocPath);
            }
            catch
            {
                return 1;
            }

            //Lock the legacy PolicyDb file
            try
            {
                // Locking comes after the copy and the load; FileShare.None makes this open fail
                // while the file is open elsewhere, and that failure returns 1.
                oDBParm.oXFile = File.Open(oDBParm.sDocPath, FileMode.Open,
                    FileAccess.ReadWrite, FileShare.None);
            }
            catch
            {
                if (null != oDBParm.oXFile)
                {
                    oDBParm.oXFile.Close();
                }
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Closes the stream, which releases the lock, and clears the paths and the document;
        /// always returns 0. The stream reference is kept, so a later close only closes it again.
        /// </summary>
        private UInt64 ClosePolicyDB(ref PolicyDBParam oDBParm)
        {
            if (null != oDBParm.oXFile)
            {
                oDBParm.oXFile.Close();
            }

            // After this, sTempDocPath reads as an empty string, so callers that still need the
            // temp path use a local copy taken earlier.
            oDBParm.sCachename = null;
            oDBParm.sDocPath = null;
            oDBParm.sTempDocPath = null;

            if (null != oDBParm.oXMLDoc)
            {
                oDBParm.oXMLDoc = null;
            }
            return 0;
        }

        ////////////////////////////////////////////////////////////////////////////
        ///
        /// Private helper methods
        /// 
        ////////////////////////////////////////////////////////////////////////////
        int next_avail_id(XmlDocument oXmlDoc, ref XmlNodeList oXmlNodeList)
        {
            // Returns one more than the id of the last job in document order, 1 when there are
            // none, and -1 when that id isn't an int. The last job counts, not the largest id;
            // e.g. ids 9 then 3 give 4.
            int iNumJobs = 0;
            int iNextAvailId = 0;

            //Extract all the Jobs
            oXmlNodeList = oXmlDoc.GetElementsByTagName(JOB);
            if (null == oXmlNodeList)
            {
                return (-1);
            }

            iNumJobs = oXmlNodeList.Count;
            //if there are no Jobs, then the iNextAvailId is 1
            if (0 == iNumJobs)
            {
                return (1);
            }

            //extract the last node in the node set
            XmlNode oLastNode = oXmlNodeList.Item(iNumJobs - 1);
            if (null == oLastNode)
            {
                return (-1);
            }

            // A last job without an id child throws here, outside the try below.
            string sLastId = oLastNode.SelectSingleNode(ID).InnerText;

            try
            {
                iNextAvailId = (int.Parse(sLastId)) + 1;
            }
            catch
            {
                iNextAvailId = -1;
            }
            return (iNextAvailId);
        }

        /// <summary>
        /// Copies each known child of one job element into oNode, and an absent element leaves the
        /// node's default. Start, end, stop and last-modified text goes through UInt64.Parse, which
        /// throws on text that isn't an unsigned number. Always returns 0.
        /// </summary>
        int parse_policy_entry(XmlNode oXmlNode, ref node oNode)
        {
            XmlNode xmlnNode = null;
            StringBuilder sName = new StringBuilder();

            xmlnNode = oXmlNode.SelectSingleNode(ID);
            if (null != xmlnNode && null != xmlnNode.InnerText)
            {
                oNode.id = xmlnNode.InnerText;
            }
            xmlnNode = oXmlNode.SelectSingleNode(CACHENAME);
            if (null != xmlnNode && null != xmlnNode.InnerText)
            {
                oNode.cache = xmlnNode.InnerText;
            }
            xmlnNode = oXmlNode.SelectSingleNode(SERVERNAME);
            if (null != xmlnNode && null != xmlnNode.InnerText)
            {
                oNode.server = xmlnNode.InnerText;
            }
            xmlnNode = oXmlNode.SelectSingleNode(PATHNAME);
            if (null != xmlnNode && null != xmlnNode.InnerText)
            {
                oNode.path = xmlnNode.InnerText;
            }
            xmlnNode = oXmlNode.SelectSingleNode(STARTTIME);
            if (null != xmlnNode && null != xmlnNode.InnerText)
            {
                oNode.start_time = UInt64.Parse(xmlnNode.InnerText);
            }
            xmlnNode = oXmlNode.SelectSingleNode(ENDTIME);
            if (null != xmlnNode && null != xmlnNode.InnerText)
            {
                oNode.end_time = UInt64.Parse(xmlnNode.InnerText);
            }
            xmlnNode = oXmlNode.SelectSingleNode(STOPTIME);
            if (null != xmlnNode && null != xmlnNode.InnerText)
            {
                oNode.stop_time = UInt64.Parse(xmlnNode.InnerText);
            }
            xmlnNode = oXmlNode.SelectSingleNode(LAST_MOD_TIME);
            if (null != xmlnNode)
            {
                if (null != xmlnNode.InnerText)
                    oNode.last_modified_time = UInt64.Parse(xmlnNode.InnerText);
                else
                    oNode.last_modified_time = 0;
            }
            xmlnNode = oXmlNode.SelectSingleNode(RECURSIVE);
            if (null != xmlnNode && null != xmlnNode.InnerText)
            {
                oNode.recursive = xmlnNode.InnerText;
            }
            xmlnNode = oXmlNode.SelectSingleNode(METADATAONLY);
            if (null != xmlnNode && null != xmlnNode.InnerText)
            {
                oNode.metadataonly = xmlnNode.InnerText;
            }
            xmlnNode = oXmlNode.SelectSingleNode(FREQUENCY);
            if (null != xmlnNode && null != xmlnNode.InnerText)
            {
                oNode.frequency = xmlnNode.InnerText;
            }

            xmlnNode = oXmlNode.SelectSingleNode(FLAGS);
            // When flags is absent, oNode.flags stays empty, which is not "0", so the pattern
            // below is still read.
            if (null != xmlnNode)
            {
                if (null != xmlnNode.InnerText)
                    oNode.flags = xmlnNode.InnerText;
                else
                    oNode.flags = "0";
                
            }
            // The == here compares string values: flags "0" empties file_extns and skips any
            // pattern element, while any other value, such as "1", reads it.
            if ("0" == oNode.flags)
                oNode.file_extns = null;
            else
            {
                xmlnNode = oXmlNode.SelectSingleNode(PATTERN);
                if (null != xmlnNode && null != xmlnNode.InnerText)
                {
                    oNode.file_extns = xmlnNode.InnerText;
                }

            }
            return 0;
        }
    }
}
