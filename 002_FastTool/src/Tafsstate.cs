/// <summary>
/// TafsStat:Responsible for resolving the tool tip of the nodes.
/// </summary>


using System;
using System.Windows.Forms;

namespace FastTool
{
    /// <summary>
    /// Static helpers that set ToolTipText on tree nodes whose text names structure fields and
    /// their values. Each field node holds its value in its first child, so a handler reads the
    /// field name from clknode.Text and writes the tooltip onto clknode.FirstNode. The class holds
    /// only constants, so its methods can be called in any order.
    /// </summary>
    class tafsstate
    {
        /* NTCS_FS_UPPER structure Flags */
        private const uint NTCS_FS_UPPER_DATA_FLAGS_RESOURCE_INITIALIZED = 0x00000001;
        /// <summary>
        /// The global flags use one bit each, from 0x1 (RESOURCE_INITIALIZED, just above) up to
        /// 0x20000, which is bits 0 to 17. gettooltipNtcsFsdFlags tests them in ascending order, so
        /// the lowest set bit is named first and bits above 17 are never named.
        /// </summary>
        private const uint NTCS_FS_UPPER_DATA_FLAGS_UPPER_LISTS_INITIALIZED = 0x00000002;
        private const uint NTCS_FS_UPPER_DATA_FLAGS_VOLUME_LIST_INITIALIZED = 0x00000004;
        private const uint NTCS_FS_UPPER_DATA_FLAGS_VNODE_LIST_INITIALIZED = 0x00000008;
        private const uint NTCS_FS_UPPER_DATA_FLAGS_MEM_RESOURCE_INITIALIZED = 0x00000010;
        private const uint NTCS_FS_UPPER_DATA_FLAGS_SYSTEM_SHUTDOWN = 0x00000020;
        private const uint NTCS_FS_UPPER_DATA_FLAGS_MEM_LINKED_LIST_RESOURCE_INITIALIZED = 0x00000040;
        private const uint NTCS_FS_UPPER_DATA_FLAGS_TAFS_RESOURCE_INITIALIZED = 0x00000080;
        private const uint NTCS_FS_UPPER_DATA_FLAGS_TAFS_UPCALL_RESOURCE_INITIALIZED = 0x00000100;
        private const uint NTCS_FS_UPPER_DATA_FLAGS_TAFS_UPCALL_REISSUE_IN_PROGRESS = 0x00000200;
        private const uint NTCS_FS_UPPER_DATA_FLAGS_TAFS_ASYNC_LEASE_CLEANUP_IN_PROGRESS = 0x00000400;
        private const uint NTCS_FS_UPPER_DATA_FLAGS_TAFS_ATERESOURCE_INITIALIZED = 0x00000800;
        private const uint NTCS_FS_UPPER_DATA_FLAGS_TAFS_TCWBLISTLOCK_INITIALIZED = 0x00001000;
        private const uint NTCS_FS_UPPER_DATA_FLAGS_TAFS_TCWBSTATLOCK_INITIALIZED = 0x00002000;
        private const uint NTCS_FS_UPPER_DATA_FLAGS_TAFS_DIRTYFILELIST_LOGID_RESOURCE = 0x00004000;
        private const uint NTCS_FS_UPPER_DATA_FLAGS_TAFS_STATSRES_INITIALIZED = 0x00008000;
        private const uint NTCS_FS_UPPER_DATA_FLAGS_TAFS_DROPLEASE_RES_INITIALIZED = 0x00010000;
        private const uint NTCS_FS_UPPER_DATA_FLAGS_TAFS_FLUSH_THREAD_RES_INITIALIZED = 0x00020000;

        /* NTCS_FS_UPPER_VCB File set State */
        private const int FileSetStateUnknown = 0;

        /// <summary>
        /// getfilesetstate compares these values as whole numbers, not as bits. 0 (Unknown) is
        /// declared just above, and any value other than 0, 1, 2 or 4 has no match and yields null.
        /// </summary>
        private const int FileSetStateDisconnected = 1;
        private const int FileSetStateResyncing = 2;
        private const int FileSetStateConnected = 4;

        /* NTCS_FS_COMMON_FCB Flags for TAFS FCB*/
        private const uint NTCS_FS_UPPER_FCB_IN_INIT = 0x00000001;
        /// <summary>
        /// FCB flag bits, starting with IN_INIT at 0x1 just above. There is no constant for 0x40
        /// (bit 6), 0x400 (bit 10), bits 17 to 19, or bits 22 and 23. gettooltipFCBFlags has no
        /// case for those positions, so such bits are silently left out of the tooltip.
        /// </summary>
        private const uint NTCS_FS_UPPER_FCB_IN_TEARDOWN = 0x00000002;
        private const uint NTCS_FS_UPPER_FCB_PAGE_FILE = 0x00000004;
        private const uint NTCS_FS_UPPER_FCB_DIRECTORY = 0x00000008;
        private const uint NTCS_FS_UPPER_FCB_ROOT_DIRECTORY = 0x00000010;
        private const uint NTCS_FS_UPPER_FCB_VOLUME = 0x00000020;

        /// <summary>
        /// 0x80 is bit 7 and is decoded at case 8, because each case number there is the bit index
        /// plus one.
        /// </summary>
        private const uint NTCS_FS_UPPER_FCB_MAPPED = 0x00000080;
        private const uint NTCS_FS_UPPER_FCB_FAST_IO_READ_IN_PROGESS = 0x00000100;
        private const uint NTCS_FS_UPPER_FCB_FAST_IO_WRITE_IN_PROGESS = 0x00000200;
        private const uint NTCS_FS_UPPER_FCB_MODIFIED = 0x00000800;
        private const uint NTCS_FS_UPPER_FCB_ACCESSED = 0x00001000;
        private const uint NTCS_FS_UPPER_FCB_READ_ONLY = 0x00002000;
        private const uint NTCS_FS_UPPER_FCB_DELETE_ON_CLOSE = 0x00004000;
        private const uint NTCS_FS_UPPER_FCB_INITIALIZED_MAIN_RESOURCE = 0x00008000;
        private const uint NTCS_FS_UPPER_FCB_INITIALIZED_PAGING_IO_RESOURCE = 0x00010000;
        //FCB collected properly in CC flush
        private const uint NTCS_FS_UPPER_FCB_ACQUIRED_VCB_CC_FLUSH = 0x00100000;
        /// <summary>
        /// Paired with the VCB variant at 0x100000 just above. The VCB and FCB variants of each
        /// acquisition sit in adjacent bits, here 20 and 21, and the same pairing repeats at 24/25,
        /// 26/27, 28/29 and 30/31.
        /// </summary>
        private const uint NTCS_FS_UPPER_FCB_ACQUIRED_FCB_CC_FLUSH = 0x00200000;

        //FCB collected properly in CC read head
        private const uint NTCS_FS_UPPER_FCB_ACQUIRED_VCB_READ_AHEAD = 0x01000000;

        private const uint NTCS_FS_UPPER_FCB_ACQUIRED_FCB_READ_AHEAD = 0x02000000;

        //FCB collected properly in CC lazy write
        private const uint NTCS_FS_UPPER_FCB_ACQUIRED_VCB_LAZY_WRITE = 0x04000000;

        private const uint NTCS_FS_UPPER_FCB_ACQUIRED_FCB_LAZY_WRITE = 0x08000000;

        //FCB collected properly
        private const uint NTCS_FS_UPPER_FCB_ACQUIRED_VCB_CREATE_SECTION = 0x10000000;

        private const uint NTCS_FS_UPPER_FCB_ACQUIRED_FCB_CREATE_SECTION = 0x20000000;

        //FCB collected properly in CC mod write
        private const uint NTCS_FS_UPPER_FCB_ACQUIRED_VCB_MOD_WRITE = 0x40000000;

        /// <summary>
        /// 0x80000000 is bit 31, the top bit of the 32-bit value. It is tested only on the last
        /// pass of the decoder loop, where the shift count is zero and the full value is kept.
        /// </summary>
        private const uint NTCS_FS_UPPER_FCB_ACQUIRED_FCB_MOD_WRITE = 0x80000000;

        /* NTCS_FS_UPPER_FCB Flags for TAFS FCB*/
        private const uint NTCS_FS_UPPER_TAFS_FCB_CREATE_UPCALL_PENDING = 0x00000001;

        /// <summary>
        /// The TAFS FCB flags fill all 32 bits with no gaps, from CREATE_UPCALL_PENDING at 0x1
        /// (just above) to FILE_DATA_DIRTY at 0x80000000. gettooltipTAFSFCBFlags has a case for
        /// each one.
        /// </summary>
        private const uint NTCS_FS_UPPER_TAFS_FCB_MKDIR_UPCALL_PENDING = 0x00000002;
        private const uint NTCS_FS_UPPER_TAFS_FCB_OPEN_FILE_UPCALL_PENDING = 0x00000004;
        private const uint NTCS_FS_UPPER_TAFS_FCB_SETATTR_UPCALL_PENDING = 0x00000008;
        private const uint NTCS_FS_UPPER_TAFS_FCB_SET_SECURITY_UPCALL_PENDING = 0x00000010;
        private const uint NTCS_FS_UPPER_TAFS_FCB_READDIR_UPCALL_PENDING = 0x00000020;
        private const uint NTCS_FS_UPPER_TAFS_FCB_REMOVE_UPCALL_PENDING = 0x00000040;
        private const uint NTCS_FS_UPPER_TAFS_FCB_RENAME_UPCALL_PENDING = 0x00000080;
        private const uint NTCS_FS_UPPER_TAFS_FCB_HARDLINK_UPCALL_PENDING = 0x00000100;
        private const uint NTCS_FS_UPPER_TAFS_FCB_GETLEASE_UPCALL_PENDING = 0x00000200;
        private const uint NTCS_FS_UPPER_TAFS_FCB_FLUSH_UPCALL_PENDING = 0x00000400;
        private const uint NTCS_FS_UPPER_TAFS_FCB_DROPLEASE_UPCALL_PENDING = 0x00000800;
        private const uint NTCS_FS_UPPER_TAFS_FCB_READ_UPCALL_PENDING = 0x00001000;
        private const uint NTCS_FS_UPPER_TAFS_FCB_COOKIE_UPCALL_PENDING = 0x00002000;
        private const uint NTCS_FS_UPPER_TAFS_FCB_LOOKUP_UPCALL_PENDING = 0x00004000;
        private const uint NTCS_FS_UPPER_TAFS_FCB_FILE_DATA_NEED_REFRESHED = 0x00008000;
        private const uint NTCS_FS_UPPER_TAFS_FCB_INITIALIZED_TAFS_RESOURCE = 0x00010000;
        private const uint NTCS_FS_UPPER_TAFS_FCB_RENAME_LINK_IN_PROGRESS = 0x00020000;
        private const uint NTCS_FS_UPPER_TAFS_FCB_IGNORE_LEASE_DROP = 0x00040000;
        private const uint NTCS_FS_UPPER_TAFS_FCB_FILESET_DIRECTORY = 0x00080000;
        private const uint NTCS_FS_UPPER_TAFS_FCB_RNM_LNK_TARGET_RELE_PENDING = 0x00100000;

        //In flush core fcb handle will be closed if this flag is set
        private const uint NTCS_FS_UPPER_TAFS_FCB_FLUSH_DELETE_PENDING = 0x00200000;

        private const uint NTCS_FS_UPPER_TAFS_FCB_BATCH_OPLOCK_GRANTED = 0x00400000;
        private const uint NTCS_FS_UPPER_TAFS_FCB_REVALIDATELEASE_UPCALL_PENDING = 0x00800000;
        private const uint NTCS_FS_UPPER_TAFS_FCB_LEASE_ACQUIRED = 0x01000000;
        private const uint NTCS_FS_UPPER_TAFS_FCB_SYNC_BIT_MODIFIED = 0x02000000;
        private const uint NTCS_FS_UPPER_TAFS_FCB_OBJECT_INSYNC = 0x04000000;
        private const uint NTCS_FS_UPPER_TAFS_FCB_OBJECT_CACHED = 0x08000000;
        private const uint NTCS_FS_UPPER_TAFS_FCB_SYNC_UPCALL_PENDING = 0x10000000;
        private const uint NTCS_FS_UPPER_TAFS_FCB_ASYNC_UPCALL_PENDING = 0x20000000;
        private const uint NTCS_FS_UPPER_TAFS_FCB_REMOTE_CREATE_FAILED = 0x40000000;
        private const uint NTCS_FS_UPPER_TAFS_FCB_FILE_DATA_DIRTY = 0x80000000;

        /* TAFS_FCB_LEASE_FLAGS flags telling us about this lease */
        private const uint FAST_ECP_FILE_READ = 0x00000001;   // Lease allows cached read

        /// <summary>
        /// Lease bits 0 to 17 are contiguous, with FILE_READ at 0x1 just above, and bit 31 marks
        /// ECP v2 support. gettooltipLeaseFlags has cases 1 to 18 and 32, so bits 18 to 30 never
        /// appear in its tooltip.
        /// </summary>
        private const uint FAST_ECP_FILE_WRITE = 0x00000002;   // Lease allows cached write

        private const uint FAST_ECP_BR_READ = 0x00000004;   // Byte Range lease allows cached read in the range described by the BR lease byte lock

        private const uint FAST_ECP_BR_WRITE = 0x00000008;   // Byte Range lease allows cached write in the range described by the BR lease byte lock

        private const uint FAST_ECP_DROP_LEASE = 0x00000010;   // A Drop lease command is running on this file (Don't acquire any more leases on this file!!)

        private const uint FAST_ECP_DOWNGRADE_LEASE = 0x00000020;   // A Downgrade lease command is running on this file (Don't get Acquire any BR leases on this file!!)

        private const uint FAST_ECP_DROP_BR = 0x00000040;   // A command to drop a BR lease is running

        private const uint FAST_ECP_DOWNGRADE_BR = 0x00000080;   // A command to dowgrade a BR lease is running

        private const uint FAST_ECP_RESERVE_SPACE = 0x00000100;   // We are currently in the process of reserving space for a particular file

        private const uint FAST_ECP_RELEASE_SPACE = 0x00000200;   // We are currently in the process of releasing space for a particular file

        /// <summary>
        /// Bit 10, decoded as BACKOFF_SPACE_RES at case 11.
        /// </summary>
        private const uint FAST_ECP_BACKOFF_SPACE_RES = 0x00000400;

        /// <summary>
        /// Bit 11, decoded as FIRSTTIME_SIZE_REQUEST at case 12.
        /// </summary>
        private const uint FAST_ECP_FIRSTTIME_SIZE_REQUEST = 0x00000800;

        private const uint FAST_ECP_GLOBAL = 0x00001000;   // This is a normal file, visible and accessible from all nodes

        private const uint FAST_ECP_PASSTHRU = 0x00002000;   // This is a pass-through file created in a disconnected operation - just for updating attributes

        private const uint FAST_ECP_LOCAL_ONLY = 0x00004000;   // This is a local-only file opened to avoid BR lease conflicts - just for updating attributes

        private const uint FAST_ECP_PINNED = 0x00008000;   // This file system object was present when disconnected and is still unsynced. It should not be cleand.

        private const uint FAST_ECP_BLOCKED = 0x00010000;   // This file can't be cached. This node can't read from this file. Only attribute operations are allowed. Only Disconnected Operations can read from the file

        /// <summary>
        /// Bit 17, the highest of the contiguous lease bits, decoded at case 18.
        /// </summary>
        private const uint FAST_ECP_RO_DISCONNECTED = 0x00020000;

        private const uint FAST_ECP_SUPPORTED = 0x80000000;   // define if the machine supports ECP v2

        private const uint TAFS_UPDATE_LEASE_FLAG_FORCE_DROP_LEASE_TO_NULL = 0x00000001;   // The other side refused to downgrade.

        private const uint TAFS_UPDATE_LEASE_FLAG_DOWNGRADE_IF_POSSIBLE = 0x00000002;   // Downgrade only if dowgrade is possible (Opposeite reason for above!).

        /* NTCS_FS_UPPER_FCB Flags2*/
        private const uint NTCS_FS_UPPER_TAFS_FCB_FETCHCANCEL_PENDING = 0x00000001;

        /// <summary>
        /// Flags2 names bits 0 to 16 with no gaps (FETCHCANCEL_PENDING at 0x1 is just above).
        /// gettooltipTAFSFCBFlags2 has cases 1 to 17, so bits 17 to 31 are never shown.
        /// </summary>
        private const uint NTCS_FS_UPPER_TAFS_FCB_FETCHCANCEL_UPCALL_PENDING = 0x00000002;

        /// <summary>
        /// Declared out of numeric order: this 0x800 (bit 11) sits before 0x4. The decoder matches
        /// by value, so it is tested after 0x400.
        /// </summary>
        private const uint NTCS_FS_UPPER_TAFS_FCB_FLAGS2_SKIP_FETCHCANCEL = 0x00000800;
        private const uint NTCS_FS_UPPER_TAFS_FCB_FLAGS2_ATTRSET = 0x00000004;
        private const uint NTCS_FS_UPPER_TAFS_FCB_FLAGS2_OBJECT_STALE = 0x00000008;
        /// <summary>
        /// These stream bits are carried in the same Flags2 word, at bits 4 and 5, and are decoded
        /// with the label prefix STREAM_FLAG.
        /// </summary>
        private const uint NTCS_FS_UPPER_TAFS_STREAM_FLAG_LDR_NOT_SYNCH = 0x00000010;
        private const uint NTCS_FS_UPPER_TAFS_STREAM_FLAG_LDR_BIT_MODIFIED = 0x00000020;
        private const uint NTCS_FS_UPPER_TAFS_FCB_FLAGS2_UNCOMMITTED = 0x00000040;
        private const uint NTCS_FS_UPPER_TAFS_FCB_FLAGS2_ECP2_POLICY = 0x00000080;
        private const uint NTCS_FS_UPPER_TAFS_FCB_FLAGS2_SIZE_RESERVATION_DONE = 0x00000100;
        private const uint NTCS_FS_UPPER_TAFS_FCB_FLAGS2_SYNCPASS2_STARTED = 0x00000200;
        private const uint NTCS_FS_UPPER_TAFS_FCB_FLAGS2_SKIP_WRITEGATHERING = 0x00000400;

        //Flush got dir-info newer than close-to-open, but wants dirinfo tclsync
        private const uint NTCS_FS_UPPER_TAFS_FCB_FLAGS2_FLUSH_RENAME_PENDING = 0x00001000;

        // READDIR_SYNC time is undergoing.
        private const uint NTCS_FS_UPPER_TAFS_FCB_FLAGS2_READDIR_SYNC_TIME = 0x00002000;

        private const uint NTCS_FS_UPPER_TAFS_FCB_FLAGS2_DNLC_INSERTED = 0x00004000;
        private const uint NTCS_FS_UPPER_TAFS_FCB_FLAGS2_INSERTED_IN_DNLC = 0x00008000;
        /// <summary>
        /// 0x10000 is bit 16, the highest Flags2 bit, tested at case 17.
        /// </summary>
        private const uint NTCS_FS_UPPER_TAFS_FCB_FLAGS2_RECOVERLEASE_PENDING = 0x00010000;

        /* NTCS_FS_COMMON_CCB Flags for TAFS CCB*/
        private const uint NTCS_FS_UPPER_CCB_OPENED_FOR_WRITE_THROUGH = 0x00000002;

        /// <summary>
        /// There is no CCB constant for 0x1 (bit 0) or for bits 24 to 27. gettooltipCCBFlags starts
        /// at case 2 and skips cases 25 to 28 to match, so those bits never reach the tooltip.
        /// </summary>
        private const uint NTCS_FS_UPPER_CCB_OPENED_FOR_SEQ_ACCESS = 0x00000004;
        private const uint NTCS_FS_UPPER_CCB_CLEANED = 0x00000008;
        private const uint NTCS_FS_UPPER_CCB_ACCESSED = 0x00000010;
        private const uint NTCS_FS_UPPER_CCB_MODIFIED = 0x00000020;
        private const uint NTCS_FS_UPPER_CCB_SECURITY = 0x00000040;
        private const uint NTCS_FS_UPPER_CCB_ACCESS_TIME_SET = 0x00000080;
        private const uint NTCS_FS_UPPER_CCB_WRITE_TIME_SET = 0x00000100;
        private const uint NTCS_FS_UPPER_CCB_CREATE_TIME_SET = 0x00000200;
        private const uint NTCS_FS_UPPER_CCB_CHANGE_TIME_SET = 0x00000400;
        private const uint NTCS_FS_UPPER_CCB_CHANGE_SECURITY_SET = 0x00000800;
        private const uint NTCS_FS_UPPER_CCB_VOLUME_OPEN = 0x00001000;
        private const uint NTCS_FS_UPPER_CCB_DELETE_ON_CLOSE = 0x00002000;
        private const uint NTCS_FS_UPPER_CCB_SECURITY_CONTEXT_CAPTURED = 0x00004000;
        private const uint NTCS_FS_UPPER_CCB_ROOT_DIRECTORY = 0x00008000;
        private const uint NTCS_FS_UPPER_CCB_VOLUME_LOCKED = 0x00010000;
        private const uint NTCS_FS_UPPER_CCB_CASE_SENSITIVE = 0x00020000;
        private const uint NTCS_FS_UPPER_CCB_TEMPORARY = 0x00040000;
        private const uint NTCS_FS_UPPER_CCB_DELETED = 0x00080000;
        private const uint NTCS_FS_UPPER_CCB_MATCH_ALL = 0x00100000;
        private const uint NTCS_FS_UPPER_CCB_NO_WILDCARDS = 0x00200000;
        private const uint NTCS_FS_UPPER_CCB_SET_SHARE_ACCESS = 0x00400000;
        private const uint NTCS_FS_UPPER_CCB_OPEN_ON_RECALL = 0x00800000;
        /// <summary>
        /// Bit 28, decoded at case 29; this and the three flags after it fill bits 28 to 31.
        /// </summary>
        private const uint NTCS_FS_UPPER_CCB_DIRECTORY = 0x10000000;
        private const uint NTCS_FS_UPPER_CCB_POLICYDB_FILE = 0x20000000;
        private const uint NTCS_FS_UPPER_CCB_RUBYD_OPEN = 0x40000000;
        private const uint NTCS_FS_UPPER_CCB_TUMSVC_OPEN = 0x80000000;

        /* NTCS_FS_UPPER_APPN Flags2 for TAFS_CCB*/
        private const uint NTCS_FS_UPPER_TAFS_CCB_FORCED_CLEANUP = 0x00000001;

        /// <summary>
        /// The TAFS CCB flags use bits 0 to 6 and 28 to 31 (FORCED_CLEANUP at 0x1 is just above).
        /// gettooltipTAFSCCBFlags has cases 1 to 7 and 29 to 32 and no case for bits 7 to 27.
        /// </summary>
        private const uint NTCS_FS_UPPER_TAFS_CCB_REMOVE_UPCALL_PENDING = 0x00000002;
        private const uint NTCS_FS_UPPER_TAFS_CCB_RENAME_UPCALL_PENDING = 0x00000004;
        private const uint NTCS_FS_UPPER_TAFS_CCB_HARDLINK_UPCALL_PENDING = 0x00000008;

        /* NTCS_FS_UPPER_ECB Flags2 for ECB*/
        private const uint NTCS_FS_UPPER_TAFS_CCB_DIRTY = 0x00000010;

        /* CHANGE NOTIFY fields synchrinized by APPN LIST LOCK */
        private const uint NTCS_FS_UPPER_TAFS_CCB_FIRST_CHANGE_NOTIFY_DONE = 0x00000020;

        /* First-READ read fields synchronized by APPN LIST LOCK */
        private const uint NTCS_FS_UPPER_TAFS_CCB_FIRST_READ_DONE = 0x00000040;

        /* special TAFS CCB flags to denote that the server was given an existing lease with the FETCH Call */
        private const uint NTCS_FS_UPPER_TAFS_CCB_OBTAINED_LEASE = 0x10000000;

        /// <summary>
        /// Bit 29, decoded at case 30, next to OBTAINED_LEASE at bit 28.
        /// </summary>
        private const uint NTCS_FS_UPPER_TAFS_CCB_EXISTING_LEASE = 0x20000000;

        private const uint NTCS_FS_UPPER_TAFS_CCB_ASYC_NOTIFY_TIMER_FIRED = 0x40000000;

        /// <summary>
        /// Bit 31, tested on the final decoder pass, where the shift count is zero.
        /// </summary>
        private const uint NTCS_FS_UPPER_TAFS_CCB_PATH_OK_FOR_UPCALL = 0x80000000;

        /* NTCS_FS_UPPER_VCB File Set Flags */
        private const uint NTCS_FS_UPPER_FILE_SET_INITIALIZED = 0x00000001;

        /// <summary>
        /// The fileset flags are bits 0 to 5, with INITIALIZED at 0x1 just above;
        /// gettooltipFileSetInfoFlags has cases 1 to 6 only.
        /// </summary>
        private const uint NTCS_FS_UPPER_FILE_SET_INSERTED_IN_VCB_LIST = 0x00000002;
        private const uint NTCS_FS_UPPER_FILE_SET_MARKED_FOR_DELETION = 0x00000004;
        private const uint NTCS_FS_UPPER_FILE_SET_DISCONNECTED = 0x00000008; /* Filesets: we still are not connected to the client */
        private const uint NTCS_FS_UPPER_FILE_SET_REINTEGRATING = 0x00000010; /* Filesets: we are syncing journal/fileserver data */
        private const uint NTCS_FS_UPPER_FILE_SET_RODISCONNECTED_REPORTED = 0x00000020; /* read-only disconnected fileset was reported (log entror reported -- to suppress the next occurrence) */


        /*TreeView NODE Expanded Event delegate handler to get tooltip for parents child nodes*/

        public static void getchildnodetooltip(TreeNode clknode)
        {
            // Everything below runs inside the try, so a FormatException or OverflowException from
            // any hex or decimal parse in the helpers, or any other exception they throw, ends in
            // the message box below. The exception never reaches whoever called this method.
            try
            {
                // A node with no parent has nothing to dispatch on, since every branch keys on the
                // parent's text. Such nodes, for example the roots of the tree, are left without a
                // tooltip.
                if (clknode.Parent != null)
                {
                    // GetNodeCount(true) counts all descendants, so a leaf node is skipped.
                    // Requiring at least one descendant guarantees clknode.FirstNode is not null,
                    // and every handler below writes its tooltip onto that first child, which
                    // carries the field's value text.
                    if (clknode.GetNodeCount(true) != 0)
                    {
                        // The parent's text names the structure the clicked field belongs to. For
                        // example, a field node "RefCount" whose parent is "TAFSFsdFileSetInfo"
                        // and whose grandparent is "TAFSFsdVCBInfo" takes the fileset branch.
                        // String cases compare exactly and case-sensitively.
                        switch (clknode.Parent.Text)
                        {
                            // Global info fields are matched on the parent alone, with no check on
                            // the grandparent, so any node named TAFSFsdGlobalInfo at any depth is
                            // treated this way.
                            case "TAFSFsdGlobalInfo":
                                getFsdGlobalInfotip(clknode);
                                break;

                            // Every node whose parent is TAFSFsdVCBInfo lands here, including a
                            // TAFSFsdFileSetInfo node itself. getFsdVCBInfotip simply ignores
                            // names it does not list.
                            case "TAFSFsdVCBInfo":
                                getFsdVCBInfotip(clknode);
                                break;

                            case "TAFSFsdFileSetInfo":

                                // Fileset fields are decoded only when the fileset node sits
                                // directly under a TAFSFsdVCBInfo node. A TAFSFsdFileSetInfo node
                                // placed anywhere else gets no tooltip.
                                if (clknode.Parent.Parent != null && clknode.Parent.Parent.Text == "TAFSFsdVCBInfo")
                                {
                                    getVCBInfoFileSetInfo(clknode);
                                }
                                break;

                            case "FCBShareAccess":
                                // FCBShareAccess fields count only when the node three levels up
                                // is TAFSFsdFCBRootInfo. The expected chain is TAFSFsdFCBRootInfo,
                                // one node in between, FCBShareAccess, the field node, and finally
                                // its value node.
                                if (clknode.Parent.Parent.Parent != null && clknode.Parent.Parent.Parent.Text == "TAFSFsdFCBRootInfo")
                                {
                                    getFCBShareAccess(clknode);
                                }
                                break;

                            case "FSOprLock":
                                // The same three-level ancestry check as FCBShareAccess, here for
                                // the FSOprLock counters.
                                if (clknode.Parent.Parent.Parent != null && clknode.Parent.Parent.Parent.Text == "TAFSFsdFCBRootInfo")
                                {
                                    getFSOprLock(clknode);
                                }
                                break;

                            case "PtrTAFSStream":
                                // The same three-level ancestry check, so PtrTAFSStream fields are
                                // labelled only inside an FCB root tree.
                                if (clknode.Parent.Parent.Parent != null && clknode.Parent.Parent.Parent.Text == "TAFSFsdFCBRootInfo")
                                {
                                    getPtrTAFSStream(clknode);
                                }
                                break;

                            case "COREAttributes":
                                // The same three-level ancestry check for COREAttributes fields
                                // under an FCB root.
                                if (clknode.Parent.Parent.Parent != null && clknode.Parent.Parent.Parent.Text == "TAFSFsdFCBRootInfo")
                                {
                                    getCoreAttributes(clknode);
                                }
                                break;

                            // The default case covers parents whose names are not fixed strings:
                            // CCB entries matched by prefix, and other structures hanging directly
                            // off the FCB root.
                            default:
                                // StartsWith accepts any parent text that begins with PtrCCB. This
                                // test runs before the FCB-root test, so a PtrCCB node directly
                                // under TAFSFsdFCBRootInfo is decoded with the CCB field names,
                                // not the FCB root ones.
                                if (clknode.Parent.Text.StartsWith("PtrCCB"))
                                {
                                    getPtrCCBAttributes(clknode);
                                }
                                else if (clknode.Parent.Parent != null)
                                {
                                    // Any other parent directly under TAFSFsdFCBRootInfo is handed
                                    // to getFCBRootInfoGlobal. That method sets a tooltip only for
                                    // the field names it lists.
                                    if (clknode.Parent.Parent.Text == "TAFSFsdFCBRootInfo")
                                    {
                                        getFCBRootInfoGlobal(clknode);
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                // The box offers OK and Cancel, but the result is not read, so either button just
                // closes it. Because the exception interrupts a helper before its assignment, the
                // value node keeps whatever tooltip it had before.
                MessageBox.Show(e1.Message, "Exception", System.Windows.Forms.MessageBoxButtons.OKCancel);
            }
        }

        /*Getting TAFSFsdGlobalInfo tooltip*/
        public static void getFsdGlobalInfotip(TreeNode clknode)
        {
            // Maps a global info field name to the tooltip of its value node. NTCSFsdFlags,
            // MaxOutstandingReadDirUpcalls, LimitMaxWGRecords and MaxWGBytes go through helper
            // methods. The remaining counters get a fixed phrase, and unlisted names leave the
            // tooltip untouched.
            switch (clknode.Text)
            {
                case "NTCSFsdFlags":
                    // The value text must be hexadecimal. It is expanded into the names of the set
                    // bits, for example "3" gives "RESOURCE INITIALIZED  | LISTS INITIALIZED "
                    // (two spaces come from the first label).
                    clknode.FirstNode.ToolTipText = gettooltipNtcsFsdFlags(clknode.FirstNode.Text);
                    break;

                case "OutstandingNonPagedAllocations":
                    // A fixed phrase; the tooltip does not include the number, which remains the
                    // value node's own text.
                    clknode.FirstNode.ToolTipText = "Outstanding NonPagedAllocations";
                    break;

                case "OutstandingPagedAllocations":
                    clknode.FirstNode.ToolTipText = "Outstanding PagedAllocations";
                    break;

                case "MaxOutstandingReadDirUpcalls":
                    // The helper returns the text unchanged, so this tooltip repeats the displayed
                    // value.
                    clknode.FirstNode.ToolTipText = getMaxOutstandingReadDirUpcalls(clknode.FirstNode.Text);
                    break;

                case "OutstandingReadDirUpcalls":
                    clknode.FirstNode.ToolTipText = "Outstanding ReadDirs";
                    break;

                case "LimitMaxWGRecords":
                    // Passed through unchanged by getLimitMaxWGRecords, so the tooltip equals the
                    // value text.
                    clknode.FirstNode.ToolTipText = getLimitMaxWGRecords(clknode.FirstNode.Text);
                    break;

                case "MaxWGBytes":
                    // The value text is read as a decimal byte count and shown in whole megabytes,
                    // for example "8388608" becomes "8MB". This is the only field in this switch
                    // parsed as decimal rather than hexadecimal.
                    clknode.FirstNode.ToolTipText = getMaxWGBytes(clknode.FirstNode.Text);
                    break;

                case "TAFSPendingUpcallCount":
                    clknode.FirstNode.ToolTipText = "Pending Upcalls";
                    break;

                case "TAFSUpcallUniqueNumber":
                    clknode.FirstNode.ToolTipText = "Upcall UniqueNumber";
                    break;

                case "StickyLeaseListCount":
                    clknode.FirstNode.ToolTipText = "StickyLease Count";
                    break;

                case "NoOfDropLeasesPending":
                    clknode.FirstNode.ToolTipText = "Pending Drop Leases";
                    break;

                case "NoOfAsyncFlushUpcallsPending":
                    clknode.FirstNode.ToolTipText = "Pending Async Flushes";
                    break;

                case "AvailableTotalUnFlushedDataInBytes":
                    clknode.FirstNode.ToolTipText = "Total Unflushed Data";
                    break;

                default:
                    break;
            }
        }

        /*Getting TAFSFsdVCBinfo Tooltip*/
        public static void getFsdVCBInfotip(TreeNode clknode)
        {
            // VCB fields: the flag word is not decoded and the tooltip repeats its text, while the
            // two counts get fixed phrases. Any other field name leaves the tooltip as it was.
            switch (clknode.Text)
            {
                case "VCBFlags":
                    // VCBFlags is shown as its raw value text; none of the flag constants in this
                    // class is applied to it.
                    clknode.FirstNode.ToolTipText = clknode.FirstNode.Text;
                    break;

                case "VCBFileHandleCount":
                    clknode.FirstNode.ToolTipText = "File Handle Count";
                    break;

                case "VCBOpenCount":
                    clknode.FirstNode.ToolTipText = "Open Count";
                    break;

                default:
                    break;
            }
        }

        /*Getting TAFSFsdFileSetInfo Tooltip*/
        public static void getVCBInfoFileSetInfo(TreeNode clknode)
        {
            // Fileset fields under a VCB. Flags is decoded bit by bit, State is matched as a whole
            // number, FileSetName repeats its value, and the counters get fixed phrases.
            switch (clknode.Text)
            {
                case "Flags":
                    // For example, "9" (bits 0 and 3) gives "INITIALIZED | DISCONNECTED ".
                    clknode.FirstNode.ToolTipText = gettooltipFileSetInfoFlags(clknode.FirstNode.Text);
                    break;

                case "FileSetName":
                    // The tooltip is a copy of the value text, which is useful when the name is
                    // wider than the visible node.
                    clknode.FirstNode.ToolTipText = clknode.FirstNode.Text;
                    break;

                case "DirectoryFCB":
                    clknode.FirstNode.ToolTipText = "Directory FCB";
                    break;

                case "RefCount":
                    clknode.FirstNode.ToolTipText = "Ref Count";
                    break;

                case "LeasesPending":
                    clknode.FirstNode.ToolTipText = "Pending Leases";
                    break;

                case "LeasesRecovery":
                    clknode.FirstNode.ToolTipText = "Recovered Leases";
                    break;

                case "State":
                    // State is parsed as hexadecimal and must equal exactly 0, 1, 2 or 4. For any
                    // other value getfilesetstate returns null, and the tooltip is set to null.
                    clknode.FirstNode.ToolTipText = getfilesetstate(clknode.FirstNode.Text);
                    break;

                default:
                    break;
            }
        }

        /*Getting TAFSFsdFCBInfoRoot Tooltip*/
        public static void getFCBRootInfoGlobal(TreeNode clknode)
        {
            // FCB root fields. Each of the four flag words is decoded against its own constant
            // set, chosen by field name, so a value under FCBFlags is never read with TAFS FCB bit
            // meanings. Access masks and several counts repeat their raw text, and the rest get
            // fixed phrases.
            switch (clknode.Text)
            {
                case "FCBFlags":
                    // Decoded with the FCB flag constants; for example "28" (bits 3 and 5) gives
                    // "FCB_DIRECTORY | FCB_VOLUME ".
                    clknode.FirstNode.ToolTipText = gettooltipFCBFlags(clknode.FirstNode.Text);
                    break;

                case "TAFSFCBFlags":
                    // For example, "80000001" (bits 0 and 31) gives "CREATE_UPCALL_PENDING  |
                    // FILE_DATA_DIRTY ".
                    clknode.FirstNode.ToolTipText = gettooltipTAFSFCBFlags(clknode.FirstNode.Text);
                    break;

                case "TAFSFCBFlags2":
                    // For example, "C00" (bits 10 and 11) gives "SKIP_WRITEGATHERING |
                    // SKIP_FETCHCANCEL ".
                    clknode.FirstNode.ToolTipText = gettooltipTAFSFCBFlags2(clknode.FirstNode.Text);
                    break;

                case "TAFSFCBLeaseFlags":
                    // For example, "80000003" gives " FILE_READ | FILE_WRITE |  ECP_SUPPORTED ".
                    // The leading spaces of two of those labels carry into the joined text.
                    clknode.FirstNode.ToolTipText = gettooltipLeaseFlags(clknode.FirstNode.Text);
                    break;

                case "TAFSFCBRemoteDesiredAccess":
                    // The access mask is shown as its raw text, not broken into individual rights.
                    clknode.FirstNode.ToolTipText = clknode.FirstNode.Text;
                    break;

                case "TAFSFCBRemoteSharedAccess":
                    clknode.FirstNode.ToolTipText = clknode.FirstNode.Text;
                    break;

                case "TAFSFCBPendingUpcallCount":
                    // Pending-upcall, dirty-CCB and open-handle counts below also just repeat
                    // their value text.
                    clknode.FirstNode.ToolTipText = clknode.FirstNode.Text;
                    break;

                case "TAFSRenameInProgressCount":
                    clknode.FirstNode.ToolTipText = "Rename in Progress";
                    break;

                case "DirtyCCBCount":
                    clknode.FirstNode.ToolTipText = clknode.FirstNode.Text;
                    break;

                case "OpenHandleCount":
                    clknode.FirstNode.ToolTipText = clknode.FirstNode.Text;
                    break;

                case "TAFSTumsvcOpenHandleCount":
                    clknode.FirstNode.ToolTipText = "Tumsvc Open Handle";
                    break;

                case "ReferenceCount":
                    clknode.FirstNode.ToolTipText = "Reference Count";
                    break;

                case "TotalUnflushedDataInBytes":
                    clknode.FirstNode.ToolTipText = "Unflushed Data";
                    break;

                case "LowerFSDIndexNumber":
                    clknode.FirstNode.ToolTipText = "Index Number";
                    break;

                default:
                    break;
            }
        }

        /*Getting FCBShareAccess Tooltip*/
        public static void getFCBShareAccess(TreeNode clknode)
        {
            // FCBShareAccess counters each get a fixed phrase. The counts themselves are not put
            // into the tooltip, and unlisted names leave it unchanged.
            switch (clknode.Text)
            {
                case "Deleters":
                    clknode.FirstNode.ToolTipText = "Deleters";
                    break;

                case "OpenCount":
                    clknode.FirstNode.ToolTipText = "Open Count";
                    break;

                case "Readers":
                    clknode.FirstNode.ToolTipText = "Reader";
                    break;

                case "SharedDelete":
                    clknode.FirstNode.ToolTipText = "Shared Delete";
                    break;

                case "SharedRead":
                    clknode.FirstNode.ToolTipText = "Shared Read";
                    break;

                case "SharedWrite":
                    clknode.FirstNode.ToolTipText = "Shared Write";
                    break;

                case "Writers":
                    clknode.FirstNode.ToolTipText = "Writers";
                    break;

                default:
                    break;
            }
        }

        /*Getting FSOprLock Tooltip*/
        public static void getFSOprLock(TreeNode clknode)
        {
            // FSOprLock counter names are upper case and matched exactly, so a field spelled in
            // mixed case would fall to the default and get no tooltip.
            switch (clknode.Text)
            {
                case "READERS":
                    clknode.FirstNode.ToolTipText = "Readers";
                    break;

                case "WRITERS":
                    clknode.FirstNode.ToolTipText = "Writers";
                    break;

                case "RECEIVERS":
                    clknode.FirstNode.ToolTipText = "Receivers";
                    break;

                case "SENDERS":
                    clknode.FirstNode.ToolTipText = "Senders";
                    break;

                case "GETLEASERS":
                    clknode.FirstNode.ToolTipText = "Get Leasers";
                    break;

                case "DROPLEASERS":
                    clknode.FirstNode.ToolTipText = "Drop Leasers";
                    break;

                default:
                    break;
            }
        }

        /*Getting PtrTAFSStream Tooltip*/
        public static void getPtrTAFSStream(TreeNode clknode)
        {
            // Only two stream fields get a phrase; any other field under PtrTAFSStream keeps its
            // existing tooltip.
            switch (clknode.Text)
            {
                case "TAFSAttributes":
                    clknode.FirstNode.ToolTipText = "Attributes";
                    break;

                case "NumberOfDirEntries":
                    clknode.FirstNode.ToolTipText = "Directory Entries";
                    break;

                default:
                    break;
            }
        }

        /*Getting COREAttributes Tooltip*/
        public static void getCoreAttributes(TreeNode clknode)
        {
            // COREAttributes fields get fixed phrases only. Times, sizes and attribute bits are
            // not converted or decoded here.
            switch (clknode.Text)
            {
                case "AllocationSize":
                    clknode.FirstNode.ToolTipText = "Allocation Size";
                    break;

                case "CreationTime":
                    clknode.FirstNode.ToolTipText = "Creation Time";
                    break;

                case "Directory":
                    clknode.FirstNode.ToolTipText = "Directory";
                    break;

                case "EndOfFile":
                    clknode.FirstNode.ToolTipText = "End Of File";
                    break;

                case "DeletePending":
                    clknode.FirstNode.ToolTipText = "Pending Delete";
                    break;

                case "IndexNumber":
                    clknode.FirstNode.ToolTipText = "Index Number";
                    break;

                case "FileAttributes":
                    clknode.FirstNode.ToolTipText = "File Attributes";
                    break;

                default:
                    break;
            }
        }

        /*Getting PtrCCBAttributes Tooltip*/
        public static void getPtrCCBAttributes(TreeNode clknode)
        {
            // CCB fields. The two flag words use separate decoders: CCBFlags uses the common CCB
            // bits and TAFSCCBFlags the TAFS-specific ones. Pointers, handles, offsets and names
            // get a tooltip equal to their field name.
            switch (clknode.Text)
            {
                case "PtrFileObject":
                    clknode.FirstNode.ToolTipText = "PtrFileObject";
                    break;

                case "CCBFlags":
                    // For example, "10000006" (bits 1, 2 and 28) gives
                    // "CCB_OPENED_FOR_WRITE_THROUGH | CCB_OPENED_FOR_SEQ_ACCESS | CCB_DIRECTORY ".
                    clknode.FirstNode.ToolTipText = gettooltipCCBFlags(clknode.FirstNode.Text);
                    break;

                case "CoreObjectHandle":
                    clknode.FirstNode.ToolTipText = "CoreObjectHandle";
                    break;

                case "CurrentByteOffset":
                    clknode.FirstNode.ToolTipText = "CurrentByteOffset";
                    break;

                case "CoreOpenFlags":
                    clknode.FirstNode.ToolTipText = "CoreOpenFlags";
                    break;

                case "TAFSCCBFlags":
                    // For example, "31" (bits 0, 4 and 5) gives " FORCED_CLEANUP | TAFS_CCB_DIRTY
                    // | FIRST_CHANGE_NOTIFY_DONE ".
                    clknode.FirstNode.ToolTipText = gettooltipTAFSCCBFlags(clknode.FirstNode.Text);
                    break;

                case "PtrObjectName":
                    clknode.FirstNode.ToolTipText = "PtrObjectName";
                    break;

                default:
                    break;
            }
        }

        /* File Set Flags Tool Tip */
        public static string gettooltipFileSetInfoFlags(string fsdstr)
        {
            // Stays null until a named bit is found. The check at the end uses this to tell
            // "nothing set" apart from a built list.
            string tooltipinfo = null;

            int i, n;
            uint val;
            uint retVal = 0;
            // Parsed as hexadecimal into 32 bits. Text that is not hex, or is larger than
            // FFFFFFFF, throws here, and the exception travels up to the handler in
            // getchildnodetooltip.
            val = Convert.ToUInt32(fsdstr, 16);
            // n starts at 31 and falls by one on each pass while i rises from 1 to 32, so n is
            // always 32 minus i.
            n = (sizeof(uint) * 8) - 1;

            // One pass per bit of the uint. i is the bit index plus one and picks the case that
            // tests that bit, so names are appended from the lowest bit upward.
            for (i = 1; i <= (sizeof(uint) * 8); --n, i++)
            {
                // Shifting left and then right by n clears every bit above the lowest i bits. For
                // example, at i = 3 (n = 29), 0x2C becomes 0x4. The bit under test, bit i - 1,
                // always stays inside the kept range, so each check gives the same answer as
                // testing val directly.
                retVal = val << n; //Left Shift the Bits
                retVal = retVal >> n; //Right Shift to get back the original Bits

                // Only cases 1 to 6 exist, matching the six fileset flags, so passes 7 to 32 fall
                // to the default. Higher bits are never reported even when set.
                switch (i)
                {
                    case 1:
                        if ((retVal & NTCS_FS_UPPER_FILE_SET_INITIALIZED) == NTCS_FS_UPPER_FILE_SET_INITIALIZED)
                        {
                            tooltipinfo += "INITIALIZED | ";
                        }
                        break;

                    case 2:
                        if ((retVal & NTCS_FS_UPPER_FILE_SET_INSERTED_IN_VCB_LIST) == NTCS_FS_UPPER_FILE_SET_INSERTED_IN_VCB_LIST)
                        {
                            tooltipinfo += "INSERTED_IN_VCB_LIST | ";
                        }
                        break;

                    case 3:
                        if ((retVal & NTCS_FS_UPPER_FILE_SET_MARKED_FOR_DELETION) == NTCS_FS_UPPER_FILE_SET_MARKED_FOR_DELETION)
                        {
                            tooltipinfo += "MARKED_FOR_DELETION | ";
                        }
                        break;

                    case 4:
                        if ((retVal & NTCS_FS_UPPER_FILE_SET_DISCONNECTED) == NTCS_FS_UPPER_FILE_SET_DISCONNECTED)
                        {
                            tooltipinfo += "DISCONNECTED | ";
                        }
                        break;

                    case 5:
                        if ((retVal & NTCS_FS_UPPER_FILE_SET_REINTEGRATING) == NTCS_FS_UPPER_FILE_SET_REINTEGRATING)
                        {
                            tooltipinfo += "REINTEGRATING | ";
                        }
                        break;

                    case 6:
                        if ((retVal & NTCS_FS_UPPER_FILE_SET_RODISCONNECTED_REPORTED) == NTCS_FS_UPPER_FILE_SET_RODISCONNECTED_REPORTED)
                        {
                            tooltipinfo += "RODISCONNECTED_REPORTED | ";
                        }
                        break;

                    default:
                        break;
                }
            }
            // A value of 0, or one with only unnamed bits set, leaves the string null and yields
            // an empty tooltip instead of a failing Substring.
            if (tooltipinfo == null)
                return string.Empty;
            // Drops the last two characters, the bar and the space after it, and keeps the space
            // before the bar. For example, "INITIALIZED | " becomes "INITIALIZED ".
            return tooltipinfo.Substring(0, tooltipinfo.Length - 2);
        }

        /// <summary>
        /// Turns a fileset state into a phrase by exact match against the four FileSetState
        /// constants. The text is parsed as signed hexadecimal, so "FFFFFFFF" reads as -1 and, like
        /// every unmatched value, returns null.
        /// </summary>
        public static string getfilesetstate(string instateval)
        {
            string retstate = null;
            int tempstval = Convert.ToInt32(instateval, 16);
            switch (tempstval)
            {
                case FileSetStateUnknown:
                    retstate = "State Unknown";
                    break;

                case FileSetStateDisconnected:
                    retstate = "State Disconnected";
                    break;

                case FileSetStateResyncing:
                    retstate = "State Resyncing";
                    break;

                case FileSetStateConnected:
                    retstate = "State Connected";
                    break;

                // Values such as 3 or 5, which are not one of the four constants, end here and
                // leave retstate null.
                default:
                    break;
            }
            return retstate;
        }

        /* Responsible for creating the value for LimitMaxWGRecords Node*/

        public static string getLimitMaxWGRecords(string fsdstr)
        {
            // Returns the text unchanged, so the LimitMaxWGRecords tooltip repeats the displayed
            // value.
            return fsdstr;
        }

        /* Responsible for creating the value for MaxWGBytes Node*/

        public static string getMaxWGBytes(string fsdstr)
        {
            // Parses decimal text, and integer division by 1048576 truncates. For example, 1572864
            // gives "1MB", and anything below 1048576 gives "0MB". Text above int.MaxValue, or
            // text that is not decimal, throws into the caller's handler.
            return Convert.ToString(Convert.ToInt32(fsdstr, 10) / (1024 * 1024)) + "MB";
        }

        /* Responsible for creating the value for MaxOutstandingReadDirUpcalls Node*/

        public static string getMaxOutstandingReadDirUpcalls(string fsdstr)
        {
            // Returns the text unchanged, so the MaxOutstandingReadDirUpcalls tooltip repeats the
            // displayed value.
            return fsdstr;
        }

        /*Responsible for resolving the tooltip for TAFS global NTCS FDD FLAGS*/

        public static string gettooltipNtcsFsdFlags(string fsdstr)
        {
            // Uses the same null-until-found string and 32-pass bit walk as
            // gettooltipFileSetInfoFlags, here over the global flags in bits 0 to 17.
            string tooltipinfo = null;

            int i, n;
            uint val;
            uint retVal = 0;
            // The NTCSFsdFlags value is hexadecimal; text that cannot be parsed throws out to
            // getchildnodetooltip.
            val = Convert.ToUInt32(fsdstr, 16);
            n = (sizeof(uint) * 8) - 1;

            // Cases 1 to 18 test bits 0 to 17. The later passes reach the default and add nothing.
            for (i = 1; i <= (sizeof(uint) * 8); --n, i++)
            {
                retVal = val << n; //Left Shift the Bits
                retVal = retVal >> n; //Right Shift to get back the original Bits

                //This will display all the Flags that has been set

                switch (i)
                {
                    case 1:
                        if ((retVal & NTCS_FS_UPPER_DATA_FLAGS_RESOURCE_INITIALIZED) == NTCS_FS_UPPER_DATA_FLAGS_RESOURCE_INITIALIZED)
                            tooltipinfo += "RESOURCE INITIALIZED  | ";

                        break;

                    case 2:
                        if ((retVal & NTCS_FS_UPPER_DATA_FLAGS_UPPER_LISTS_INITIALIZED) == NTCS_FS_UPPER_DATA_FLAGS_UPPER_LISTS_INITIALIZED)
                            tooltipinfo += "LISTS INITIALIZED | ";

                        break;

                    case 3:
                        // This label begins with a newline character, as do several others below.
                        // The returned string therefore breaks before those names, and a value
                        // with many bits set spreads across several lines of text.
                        if ((retVal & NTCS_FS_UPPER_DATA_FLAGS_VOLUME_LIST_INITIALIZED) == NTCS_FS_UPPER_DATA_FLAGS_VOLUME_LIST_INITIALIZED)
                            tooltipinfo += "\nVOLUME LIST_INITIALIZED | ";

                        break;

                    case 4:
                        if ((retVal & NTCS_FS_UPPER_DATA_FLAGS_VNODE_LIST_INITIALIZED) == NTCS_FS_UPPER_DATA_FLAGS_VNODE_LIST_INITIALIZED)
                            tooltipinfo += "VNODE LIST_INITIALIZED  | ";

                        break;

                    case 5:
                        // Also newline-led, so MEM RESOURCE_INITIALIZED begins a new line of the
                        // string whenever bit 4 is set.
                        if ((retVal & NTCS_FS_UPPER_DATA_FLAGS_MEM_RESOURCE_INITIALIZED) == NTCS_FS_UPPER_DATA_FLAGS_MEM_RESOURCE_INITIALIZED)
                            tooltipinfo += "\nMEM RESOURCE_INITIALIZED  | ";

                        break;

                    case 6:
                        if ((retVal & NTCS_FS_UPPER_DATA_FLAGS_SYSTEM_SHUTDOWN) == NTCS_FS_UPPER_DATA_FLAGS_SYSTEM_SHUTDOWN)
                            tooltipinfo += "SYSTEM SHUTDOWN  | ";

                        break;

                    case 7:
                        if ((retVal & NTCS_FS_UPPER_DATA_FLAGS_MEM_LINKED_LIST_RESOURCE_INITIALIZED) == NTCS_FS_UPPER_DATA_FLAGS_MEM_LINKED_LIST_RESOURCE_INITIALIZED)
                            tooltipinfo += "\nMEM LINKEDLIST_RESOURCE_INITIALIZED  | ";

                        break;

                    case 8:
                        if ((retVal & NTCS_FS_UPPER_DATA_FLAGS_TAFS_RESOURCE_INITIALIZED) == NTCS_FS_UPPER_DATA_FLAGS_TAFS_RESOURCE_INITIALIZED)
                            tooltipinfo += "TAFS RESOURCE_INITIALIZED | ";

                        break;

                    case 9:
                        if ((retVal & NTCS_FS_UPPER_DATA_FLAGS_TAFS_UPCALL_RESOURCE_INITIALIZED) == NTCS_FS_UPPER_DATA_FLAGS_TAFS_UPCALL_RESOURCE_INITIALIZED)
                            tooltipinfo += "\nUPCALL RESOURCE_INITIALIZED | ";

                        break;

                    case 10:
                        if ((retVal & NTCS_FS_UPPER_DATA_FLAGS_TAFS_UPCALL_REISSUE_IN_PROGRESS) == NTCS_FS_UPPER_DATA_FLAGS_TAFS_UPCALL_REISSUE_IN_PROGRESS)
                            tooltipinfo += "\nUPCALL REISSUE_IN_PROGRESS | ";

                        break;

                    case 11:
                        if ((retVal & NTCS_FS_UPPER_DATA_FLAGS_TAFS_ASYNC_LEASE_CLEANUP_IN_PROGRESS) == NTCS_FS_UPPER_DATA_FLAGS_TAFS_ASYNC_LEASE_CLEANUP_IN_PROGRESS)
                            tooltipinfo += "ASYNC LEASE_CLEANUP_IN_PROGRESS | ";

                        break;

                    case 12:
                        if ((retVal & NTCS_FS_UPPER_DATA_FLAGS_TAFS_ATERESOURCE_INITIALIZED) == NTCS_FS_UPPER_DATA_FLAGS_TAFS_ATERESOURCE_INITIALIZED)
                            tooltipinfo += "ATERESOURCE INITIALIZED | ";

                        break;

                    case 13:
                        if ((retVal & NTCS_FS_UPPER_DATA_FLAGS_TAFS_TCWBLISTLOCK_INITIALIZED) == NTCS_FS_UPPER_DATA_FLAGS_TAFS_TCWBLISTLOCK_INITIALIZED)
                            tooltipinfo += "TCWBLISTLOCK INITIALIZED | ";

                        break;

                    case 14:
                        if ((retVal & NTCS_FS_UPPER_DATA_FLAGS_TAFS_TCWBSTATLOCK_INITIALIZED) == NTCS_FS_UPPER_DATA_FLAGS_TAFS_TCWBSTATLOCK_INITIALIZED)
                            tooltipinfo += "\nTCWBSTATLOCK INITIALIZED | ";

                        break;

                    case 15:
                        if ((retVal & NTCS_FS_UPPER_DATA_FLAGS_TAFS_DIRTYFILELIST_LOGID_RESOURCE) == NTCS_FS_UPPER_DATA_FLAGS_TAFS_DIRTYFILELIST_LOGID_RESOURCE)
                            tooltipinfo += "DIRTYFILELIST LOGID_RESOURCE | ";

                        break;

                    case 16:
                        if ((retVal & NTCS_FS_UPPER_DATA_FLAGS_TAFS_STATSRES_INITIALIZED) == NTCS_FS_UPPER_DATA_FLAGS_TAFS_STATSRES_INITIALIZED)
                            tooltipinfo += "STATSRES INITIALIZED | ";

                        break;

                    case 17:
                        if ((retVal & NTCS_FS_UPPER_DATA_FLAGS_TAFS_DROPLEASE_RES_INITIALIZED) == NTCS_FS_UPPER_DATA_FLAGS_TAFS_DROPLEASE_RES_INITIALIZED)
                            tooltipinfo += "DROPLEASE RES_INITIALIZED | ";

                        break;

                    case 18:
                        if ((retVal & NTCS_FS_UPPER_DATA_FLAGS_TAFS_FLUSH_THREAD_RES_INITIALIZED) == NTCS_FS_UPPER_DATA_FLAGS_TAFS_FLUSH_THREAD_RES_INITIALIZED)
                            tooltipinfo += "FLUSHTHREAD RES_INITIALIZED | ";

                        break;

                    default:
                        break;
                }
            }
            //Removing the Extra | Symbol at the End
            if (tooltipinfo == null)
                return string.Empty;
            // Trims the final bar and the space after it. With a newline-led label last, for
            // example value "4", the result is a newline followed by "VOLUME LIST_INITIALIZED ".
            return tooltipinfo.Substring(0, tooltipinfo.Length - 2);
        }

        /// <summary>
        /// Decodes the FCB flag word with the same 32-pass bit walk. There is a case for each named
        /// FCB bit, and case numbers 7, 11, 18 to 20, 23 and 24 are absent to follow the gaps in
        /// the constants.
        /// </summary>
        public static string gettooltipFCBFlags(string fsdstr)
        {
            string tooltipinfo = null;

            int i, n;
            uint val;
            uint retVal = 0;
            // The FCBFlags value is hexadecimal; for example "80000080" sets bits 7 and 31.
            val = Convert.ToUInt32(fsdstr, 16);
            n = (sizeof(uint) * 8) - 1;

            // Every one of the 32 passes runs even though several bit positions have no case, so
            // the cost does not depend on which bits are set.
            for (i = 1; i <= (sizeof(uint) * 8); --n, i++)
            {
                // As in the other decoders, only the lowest i bits survive, which always include
                // bit i - 1 tested by case i.
                retVal = val << n; //Left Shift the Bits
                retVal = retVal >> n; //Right Shift to get back the original Bits

                switch (i)
                {
                    case 1:
                        if ((retVal & NTCS_FS_UPPER_FCB_IN_INIT) == NTCS_FS_UPPER_FCB_IN_INIT)
                            tooltipinfo += "FCB_IN_INIT | ";

                        break;

                    case 2:
                        if ((retVal & NTCS_FS_UPPER_FCB_IN_TEARDOWN) == NTCS_FS_UPPER_FCB_IN_TEARDOWN)
                            tooltipinfo += "FCB_IN_TEARDOWN | ";

                        break;

                    case 3:
                        if ((retVal & NTCS_FS_UPPER_FCB_PAGE_FILE) == NTCS_FS_UPPER_FCB_PAGE_FILE)
                            tooltipinfo += "FCB_PAGE_FILE |  ";

                        break;

                    case 4:
                        if ((retVal & NTCS_FS_UPPER_FCB_DIRECTORY) == NTCS_FS_UPPER_FCB_DIRECTORY)
                            tooltipinfo += "FCB_DIRECTORY | ";

                        break;

                    case 5:
                        if ((retVal & NTCS_FS_UPPER_FCB_ROOT_DIRECTORY) == NTCS_FS_UPPER_FCB_ROOT_DIRECTORY)
                            tooltipinfo += "FCB_ROOT_DIRECTORY | ";

                        break;

                    case 6:
                        if ((retVal & NTCS_FS_UPPER_FCB_VOLUME) == NTCS_FS_UPPER_FCB_VOLUME)
                            tooltipinfo += "FCB_VOLUME | ";

                        break;

                    // 0x80 is bit 7, so it is tested at case 8; case 7 is skipped because bit 6
                    // has no FCB constant.
                    case 8:
                        if ((retVal & NTCS_FS_UPPER_FCB_MAPPED) == NTCS_FS_UPPER_FCB_MAPPED)
                            tooltipinfo += "FCB_MAPPED | ";

                        break;

                    case 9:
                        if ((retVal & NTCS_FS_UPPER_FCB_FAST_IO_READ_IN_PROGESS) == NTCS_FS_UPPER_FCB_FAST_IO_READ_IN_PROGESS)
                            tooltipinfo += "FAST_IO_READ_IN_PROGESS | ";

                        break;

                    case 10:
                        if ((retVal & NTCS_FS_UPPER_FCB_FAST_IO_WRITE_IN_PROGESS) == NTCS_FS_UPPER_FCB_FAST_IO_WRITE_IN_PROGESS)
                            tooltipinfo += "FAST_IO_WRITE_IN_PROGESS | ";

                        break;

                    // Case 11 is absent because bit 10 has no FCB constant; 0x800 (bit 11) is
                    // tested here at case 12.
                    case 12:
                        if ((retVal & NTCS_FS_UPPER_FCB_MODIFIED) == NTCS_FS_UPPER_FCB_MODIFIED)
                            tooltipinfo += "FCB_MODIFIED | ";

                        break;

                    case 13:
                        if ((retVal & NTCS_FS_UPPER_FCB_ACCESSED) == NTCS_FS_UPPER_FCB_ACCESSED)
                            tooltipinfo += "FCB_ACCESSED  | ";

                        break;

                    case 14:
                        if ((retVal & NTCS_FS_UPPER_FCB_READ_ONLY) == NTCS_FS_UPPER_FCB_READ_ONLY)
                            tooltipinfo += "FCB_READ_ONLY | ";

                        break;

                    case 15:
                        if ((retVal & NTCS_FS_UPPER_FCB_DELETE_ON_CLOSE) == NTCS_FS_UPPER_FCB_DELETE_ON_CLOSE)
                            tooltipinfo += "FCB_DELETE_ON_CLOSE | ";

                        break;

                    case 16:
                        if ((retVal & NTCS_FS_UPPER_FCB_INITIALIZED_MAIN_RESOURCE) == NTCS_FS_UPPER_FCB_INITIALIZED_MAIN_RESOURCE)
                            tooltipinfo += "FCB_INITIALIZED_MAIN_RESOURCE | ";

                        break;

                    case 17:
                        if ((retVal & NTCS_FS_UPPER_FCB_INITIALIZED_PAGING_IO_RESOURCE) == NTCS_FS_UPPER_FCB_INITIALIZED_PAGING_IO_RESOURCE)
                            tooltipinfo += "FCB_INITIALIZED_PAGING_IO_RESOURCE | ";

                        break;

                    // Cases 18 to 20 are absent because bits 17 to 19 are unnamed. 0x100000 is bit
                    // 20, hence case 21.
                    case 21:
                        if ((retVal & NTCS_FS_UPPER_FCB_ACQUIRED_VCB_CC_FLUSH) == NTCS_FS_UPPER_FCB_ACQUIRED_VCB_CC_FLUSH)
                            tooltipinfo += "FCB_ACQUIRED_VCB_CC_FLUSH | ";

                        break;

                    case 22:
                        if ((retVal & NTCS_FS_UPPER_FCB_ACQUIRED_FCB_CC_FLUSH) == NTCS_FS_UPPER_FCB_ACQUIRED_FCB_CC_FLUSH)
                            tooltipinfo += "FCB_ACQUIRED_FCB_CC_FLUSH | ";

                        break;

                    // Cases 23 and 24 are absent because bits 22 and 23 are unnamed. 0x01000000 is
                    // bit 24, hence case 25.
                    case 25:
                        if ((retVal & NTCS_FS_UPPER_FCB_ACQUIRED_VCB_READ_AHEAD) == NTCS_FS_UPPER_FCB_ACQUIRED_VCB_READ_AHEAD)
                            tooltipinfo += "FCB_ACQUIRED_VCB_READ_AHEAD | ";

                        break;

                    case 26:
                        if ((retVal & NTCS_FS_UPPER_FCB_ACQUIRED_FCB_READ_AHEAD) == NTCS_FS_UPPER_FCB_ACQUIRED_FCB_READ_AHEAD)
                            tooltipinfo += "FCB_ACQUIRED_FCB_READ_AHEAD | ";

                        break;

                    case 27:
                        if ((retVal & NTCS_FS_UPPER_FCB_ACQUIRED_VCB_LAZY_WRITE) == NTCS_FS_UPPER_FCB_ACQUIRED_VCB_LAZY_WRITE)
                            tooltipinfo += "FCB_ACQUIRED_VCB_LAZY_WRITE | ";

                        break;

                    case 28:
                        if ((retVal & NTCS_FS_UPPER_FCB_ACQUIRED_FCB_LAZY_WRITE) == NTCS_FS_UPPER_FCB_ACQUIRED_FCB_LAZY_WRITE)
                            tooltipinfo += "FCB_ACQUIRED_FCB_LAZY_WRITE | ";

                        break;

                    case 29:
                        if ((retVal & NTCS_FS_UPPER_FCB_ACQUIRED_VCB_CREATE_SECTION) == NTCS_FS_UPPER_FCB_ACQUIRED_VCB_CREATE_SECTION)
                            tooltipinfo += "FCB_ACQUIRED_VCB_CREATE_SECTION | ";

                        break;

                    case 30:
                        if ((retVal & NTCS_FS_UPPER_FCB_ACQUIRED_FCB_CREATE_SECTION) == NTCS_FS_UPPER_FCB_ACQUIRED_FCB_CREATE_SECTION)
                            tooltipinfo += "FCB_ACQUIRED_FCB_CREATE_SECTION | ";

                        break;

                    case 31:
                        if ((retVal & NTCS_FS_UPPER_FCB_ACQUIRED_VCB_MOD_WRITE) == NTCS_FS_UPPER_FCB_ACQUIRED_VCB_MOD_WRITE)
                            tooltipinfo += "FCB_ACQUIRED_VCB_MOD_WRITE | ";

                        break;

                    // Tested on the last pass, where n is 0 and retVal equals the whole parsed
                    // value.
                    case 32:
                        if ((retVal & NTCS_FS_UPPER_FCB_ACQUIRED_FCB_MOD_WRITE) == NTCS_FS_UPPER_FCB_ACQUIRED_FCB_MOD_WRITE)
                            tooltipinfo += "FCB_ACQUIRED_FCB_MOD_WRITE | ";

                        break;

                    default:
                        break;
                }
            }
            //Removing the Extra | Symbol at the End
            if (tooltipinfo == null)
                return string.Empty;
            // For example, "80000080" gives "FCB_MAPPED | FCB_ACQUIRED_FCB_MOD_WRITE ".
            return tooltipinfo.Substring(0, tooltipinfo.Length - 2);
        }

        /* TAFS FCB Flags 1 Tool Tip */
        public static string gettooltipTAFSFCBFlags(string fsdstr)
        {
            // Walks all 32 bits against the TAFS FCB flags. Every bit has a constant and a case
            // here, so any nonzero value produces a non-empty tooltip.
            string tooltipinfo = null;

            int i, n;
            uint val;
            uint retVal = 0;
            // The TAFSFCBFlags value is hexadecimal; a parse failure throws into
            // getchildnodetooltip's handler.
            val = Convert.ToUInt32(fsdstr, 16);
            n = (sizeof(uint) * 8) - 1;

            for (i = 1; i <= (sizeof(uint) * 8); --n, i++)
            {
                // Keeps the lowest i bits, enough to test bit i - 1 at case i.
                retVal = val << n; //Left Shift the Bits
                retVal = retVal >> n; //Right Shift to get back the original Bits

                // Cases run 1 to 32 without a gap, one per TAFS FCB constant, so no pass reaches
                // the default.
                switch (i)
                {
                    case 1:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_CREATE_UPCALL_PENDING) == NTCS_FS_UPPER_TAFS_FCB_CREATE_UPCALL_PENDING)
                            tooltipinfo += "CREATE_UPCALL_PENDING  | ";

                        break;

                    case 2:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_MKDIR_UPCALL_PENDING) == NTCS_FS_UPPER_TAFS_FCB_MKDIR_UPCALL_PENDING)
                            tooltipinfo += "MKDIR_UPCALL_PENDING | ";

                        break;

                    case 3:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_OPEN_FILE_UPCALL_PENDING) == NTCS_FS_UPPER_TAFS_FCB_OPEN_FILE_UPCALL_PENDING)
                            tooltipinfo += "OPEN_FILE_UPCALL_PENDING | ";

                        break;

                    case 4:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_SETATTR_UPCALL_PENDING) == NTCS_FS_UPPER_TAFS_FCB_SETATTR_UPCALL_PENDING)
                            tooltipinfo += "SETATTR_UPCALL_PENDING | ";

                        break;

                    case 5:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_SET_SECURITY_UPCALL_PENDING) == NTCS_FS_UPPER_TAFS_FCB_SET_SECURITY_UPCALL_PENDING)
                            tooltipinfo += "SET_SECURITY_UPCALL_PENDING | ";

                        break;

                    case 6:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_READDIR_UPCALL_PENDING) == NTCS_FS_UPPER_TAFS_FCB_READDIR_UPCALL_PENDING)
                            tooltipinfo += "READDIR_UPCALL_PENDING | ";

                        break;

                    case 7:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_REMOVE_UPCALL_PENDING) == NTCS_FS_UPPER_TAFS_FCB_REMOVE_UPCALL_PENDING)
                            tooltipinfo += "REMOVE_UPCALL_PENDING | ";

                        break;

                    case 8:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_RENAME_UPCALL_PENDING) == NTCS_FS_UPPER_TAFS_FCB_RENAME_UPCALL_PENDING)
                            tooltipinfo += "RENAME_UPCALL_PENDING | ";

                        break;

                    case 9:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_HARDLINK_UPCALL_PENDING) == NTCS_FS_UPPER_TAFS_FCB_HARDLINK_UPCALL_PENDING)
                            tooltipinfo += "HARDLINK_UPCALL_PENDING | ";

                        break;

                    case 10:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_GETLEASE_UPCALL_PENDING) == NTCS_FS_UPPER_TAFS_FCB_GETLEASE_UPCALL_PENDING)
                            tooltipinfo += "GETLEASE_UPCALL_PENDING | ";

                        break;

                    case 11:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_FLUSH_UPCALL_PENDING) == NTCS_FS_UPPER_TAFS_FCB_FLUSH_UPCALL_PENDING)
                            tooltipinfo += "FLUSH_UPCALL_PENDING | ";

                        break;

                    case 12:
                        // Some labels in this decoder begin with one or two spaces, and those
                        // spaces stay in the joined text, for example " DROPLEASE_UPCALL_PENDING".
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_DROPLEASE_UPCALL_PENDING) == NTCS_FS_UPPER_TAFS_FCB_DROPLEASE_UPCALL_PENDING)
                            tooltipinfo += " DROPLEASE_UPCALL_PENDING | ";

                        break;

                    case 13:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_READ_UPCALL_PENDING) == NTCS_FS_UPPER_TAFS_FCB_READ_UPCALL_PENDING)
                            tooltipinfo += "READ_UPCALL_PENDING | ";

                        break;

                    case 14:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_COOKIE_UPCALL_PENDING) == NTCS_FS_UPPER_TAFS_FCB_COOKIE_UPCALL_PENDING)
                            tooltipinfo += " COOKIE_UPCALL_PENDING | ";

                        break;

                    case 15:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_LOOKUP_UPCALL_PENDING) == NTCS_FS_UPPER_TAFS_FCB_LOOKUP_UPCALL_PENDING)
                            tooltipinfo += " LOOKUP_UPCALL_PENDING | ";

                        break;

                    case 16:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_FILE_DATA_NEED_REFRESHED) == NTCS_FS_UPPER_TAFS_FCB_FILE_DATA_NEED_REFRESHED)
                            tooltipinfo += "FILE_DATA_NEED_REFRESHED | ";

                        break;

                    case 17:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_INITIALIZED_TAFS_RESOURCE) == NTCS_FS_UPPER_TAFS_FCB_INITIALIZED_TAFS_RESOURCE)
                            tooltipinfo += " FCB_INITIALIZED_TAFS_RESOURCE | ";

                        break;

                    case 18:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_RENAME_LINK_IN_PROGRESS) == NTCS_FS_UPPER_TAFS_FCB_RENAME_LINK_IN_PROGRESS)
                            tooltipinfo += "RENAME_LINK_IN_PROGRESS | ";

                        break;

                    case 19:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_IGNORE_LEASE_DROP) == NTCS_FS_UPPER_TAFS_FCB_IGNORE_LEASE_DROP)
                            tooltipinfo += "FCB_IGNORE_LEASE_DROP | ";

                        break;

                    case 20:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_FILESET_DIRECTORY) == NTCS_FS_UPPER_TAFS_FCB_FILESET_DIRECTORY)
                            tooltipinfo += "FCB_FILESET_DIRECTORY | ";

                        break;

                    case 21:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_RNM_LNK_TARGET_RELE_PENDING) == NTCS_FS_UPPER_TAFS_FCB_RNM_LNK_TARGET_RELE_PENDING)
                            tooltipinfo += " RNM_LNK_TARGET_RELE_PENDING | ";

                        break;

                    case 22:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_FLUSH_DELETE_PENDING) == NTCS_FS_UPPER_TAFS_FCB_FLUSH_DELETE_PENDING)
                            tooltipinfo += "  FLUSH_DELETE_PENDING | ";

                        break;

                    case 23:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_BATCH_OPLOCK_GRANTED) == NTCS_FS_UPPER_TAFS_FCB_BATCH_OPLOCK_GRANTED)
                            tooltipinfo += "BATCH_OPLOCK_GRANTED | ";

                        break;

                    case 24:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_REVALIDATELEASE_UPCALL_PENDING) == NTCS_FS_UPPER_TAFS_FCB_REVALIDATELEASE_UPCALL_PENDING)
                            tooltipinfo += "REVALIDATELEASE_UPCALL_PENDING | ";

                        break;

                    case 25:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_LEASE_ACQUIRED) == NTCS_FS_UPPER_TAFS_FCB_LEASE_ACQUIRED)
                            tooltipinfo += "FCB_LEASE_ACQUIRED | ";

                        break;

                    case 26:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_SYNC_BIT_MODIFIED) == NTCS_FS_UPPER_TAFS_FCB_SYNC_BIT_MODIFIED)
                            tooltipinfo += "SYNC_BIT_MODIFIED | ";

                        break;

                    case 27:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_OBJECT_INSYNC) == NTCS_FS_UPPER_TAFS_FCB_OBJECT_INSYNC)
                            tooltipinfo += "FCB_OBJECT_INSYNC | ";

                        break;

                    case 28:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_OBJECT_CACHED) == NTCS_FS_UPPER_TAFS_FCB_OBJECT_CACHED)
                            tooltipinfo += "FCB_OBJECT_CACHED | ";

                        break;

                    case 29:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_SYNC_UPCALL_PENDING) == NTCS_FS_UPPER_TAFS_FCB_SYNC_UPCALL_PENDING)
                            tooltipinfo += "SYNC_UPCALL_PENDING | ";

                        break;

                    case 30:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_ASYNC_UPCALL_PENDING) == NTCS_FS_UPPER_TAFS_FCB_ASYNC_UPCALL_PENDING)
                            tooltipinfo += "ASYNC_UPCALL_PENDING | ";

                        break;

                    case 31:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_REMOTE_CREATE_FAILED) == NTCS_FS_UPPER_TAFS_FCB_REMOTE_CREATE_FAILED)
                            tooltipinfo += "REMOTE_CREATE_FAILED | ";

                        break;

                    case 32:
                        // 0x80000000 is bit 31, tested on the final pass when the shift count is
                        // 0.
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_FILE_DATA_DIRTY) == NTCS_FS_UPPER_TAFS_FCB_FILE_DATA_DIRTY)
                            tooltipinfo += "FILE_DATA_DIRTY | ";

                        break;

                    default:
                        break;
                }
            }
            //Removing the Extra | Symbol at the End
            if (tooltipinfo == null)
                return string.Empty;
            // For example, "800" alone gives " DROPLEASE_UPCALL_PENDING ", keeping its leading
            // space.
            return tooltipinfo.Substring(0, tooltipinfo.Length - 2);
        }

        /// <summary>
        /// Decodes the second TAFS FCB flag word. Cases 1 to 17 cover bits 0 to 16, and each case
        /// is tied to a constant by its value rather than by where the constant is declared.
        /// </summary>
        public static string gettooltipTAFSFCBFlags2(string fsdstr)
        {
            string tooltipinfo = null;

            int i, n;
            uint val;
            uint retVal = 0;
            // The TAFSFCBFlags2 value is hexadecimal; bits 17 to 31 have no case and are ignored.
            val = Convert.ToUInt32(fsdstr, 16);
            n = (sizeof(uint) * 8) - 1;

            for (i = 1; i <= (sizeof(uint) * 8); --n, i++)
            {
                // Keeps the lowest i bits so that case i can test bit i - 1.
                retVal = val << n; //Left Shift the Bits
                retVal = retVal >> n; //Right Shift to get back the original Bits

                switch (i)
                {
                    case 1:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_FETCHCANCEL_PENDING) == NTCS_FS_UPPER_TAFS_FCB_FETCHCANCEL_PENDING)
                            tooltipinfo += " FETCHCANCEL_PENDING | ";

                        break;

                    case 2:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_FETCHCANCEL_UPCALL_PENDING) == NTCS_FS_UPPER_TAFS_FCB_FETCHCANCEL_UPCALL_PENDING)
                            tooltipinfo += "FETCHCANCEL_UPCALL_PENDING | ";

                        break;

                    case 3:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_FLAGS2_ATTRSET) == NTCS_FS_UPPER_TAFS_FCB_FLAGS2_ATTRSET)
                            tooltipinfo += "ATTRSET | ";

                        break;

                    case 4:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_FLAGS2_OBJECT_STALE) == NTCS_FS_UPPER_TAFS_FCB_FLAGS2_OBJECT_STALE)
                            tooltipinfo += "OBJECT_STALE | ";

                        break;

                    case 5:
                        if ((retVal & NTCS_FS_UPPER_TAFS_STREAM_FLAG_LDR_NOT_SYNCH) == NTCS_FS_UPPER_TAFS_STREAM_FLAG_LDR_NOT_SYNCH)
                            tooltipinfo += "STREAM_FLAG_LDR_NOT_SYNCH | ";

                        break;

                    case 6:
                        if ((retVal & NTCS_FS_UPPER_TAFS_STREAM_FLAG_LDR_BIT_MODIFIED) == NTCS_FS_UPPER_TAFS_STREAM_FLAG_LDR_BIT_MODIFIED)
                            tooltipinfo += "STREAM_FLAG_LDR_BIT_MODIFIED | ";

                        break;

                    case 7:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_FLAGS2_UNCOMMITTED) == NTCS_FS_UPPER_TAFS_FCB_FLAGS2_UNCOMMITTED)
                            tooltipinfo += "UNCOMMITTED | ";

                        break;

                    case 8:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_FLAGS2_ECP2_POLICY) == NTCS_FS_UPPER_TAFS_FCB_FLAGS2_ECP2_POLICY)
                            tooltipinfo += "ECP2_POLICY | ";

                        break;

                    case 9:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_FLAGS2_SIZE_RESERVATION_DONE) == NTCS_FS_UPPER_TAFS_FCB_FLAGS2_SIZE_RESERVATION_DONE)
                            tooltipinfo += "SIZE_RESERVATION_DONE | ";

                        break;

                    case 10:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_FLAGS2_SYNCPASS2_STARTED) == NTCS_FS_UPPER_TAFS_FCB_FLAGS2_SYNCPASS2_STARTED)
                            tooltipinfo += "SYNCPASS2_STARTED | ";

                        break;

                    case 11:
                        // 0x400 is bit 10, tested at case 11, one place before SKIP_FETCHCANCEL.
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_FLAGS2_SKIP_WRITEGATHERING) == NTCS_FS_UPPER_TAFS_FCB_FLAGS2_SKIP_WRITEGATHERING)
                            tooltipinfo += "SKIP_WRITEGATHERING | ";

                        break;

                    case 12:
                        // SKIP_FETCHCANCEL is 0x800 (bit 11), so it is tested here at case 12,
                        // even though its constant comes first in the Flags2 group.
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_FLAGS2_SKIP_FETCHCANCEL) == NTCS_FS_UPPER_TAFS_FCB_FLAGS2_SKIP_FETCHCANCEL)
                            tooltipinfo += "SKIP_FETCHCANCEL | ";

                        break;

                    case 13:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_FLAGS2_FLUSH_RENAME_PENDING) == NTCS_FS_UPPER_TAFS_FCB_FLAGS2_FLUSH_RENAME_PENDING)
                            tooltipinfo += "FLUSH_RENAME_PENDING | ";

                        break;

                    case 14:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_FLAGS2_READDIR_SYNC_TIME) == NTCS_FS_UPPER_TAFS_FCB_FLAGS2_READDIR_SYNC_TIME)
                            tooltipinfo += "READDIR_SYNC_TIME | ";

                        break;

                    case 15:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_FLAGS2_DNLC_INSERTED) == NTCS_FS_UPPER_TAFS_FCB_FLAGS2_DNLC_INSERTED)
                            tooltipinfo += "DNLC_INSERTED | ";

                        break;

                    case 16:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_FLAGS2_INSERTED_IN_DNLC) == NTCS_FS_UPPER_TAFS_FCB_FLAGS2_INSERTED_IN_DNLC)
                            tooltipinfo += "INSERTED_IN_DNLC | ";

                        break;

                    case 17:
                        if ((retVal & NTCS_FS_UPPER_TAFS_FCB_FLAGS2_RECOVERLEASE_PENDING) == NTCS_FS_UPPER_TAFS_FCB_FLAGS2_RECOVERLEASE_PENDING)
                            tooltipinfo += "RECOVERLEASE_PENDING | ";

                        break;

                    default:
                        break;
                }
            }
            //Removing the Extra | Symbol at the End
            if (tooltipinfo == null)
                return string.Empty;
            // For example, "10001" (bits 0 and 16) gives " FETCHCANCEL_PENDING |
            // RECOVERLEASE_PENDING ".
            return tooltipinfo.Substring(0, tooltipinfo.Length - 2);
        }

        /* TAFS Lease Flags Tool Tip */

        public static string gettooltipLeaseFlags(string fsdstr)
        {
            // The lease flag decoder. Cases 1 to 18 cover bits 0 to 17 and case 32 covers bit 31,
            // so passes 19 to 31 reach the default.
            string tooltipinfo = null;

            int i, n;
            uint val;
            uint retVal = 0;
            // The TAFSFCBLeaseFlags value is hexadecimal; a parse failure throws into
            // getchildnodetooltip's handler.
            val = Convert.ToUInt32(fsdstr, 16);
            n = (sizeof(uint) * 8) - 1;

            for (i = 1; i <= (sizeof(uint) * 8); --n, i++)
            {
                // Keeps the lowest i bits; on the final pass nothing is cleared.
                retVal = val << n; //Left Shift the Bits
                retVal = retVal >> n; //Right Shift to get back the original Bits

                switch (i)
                {
                    case 1:
                        if ((retVal & FAST_ECP_FILE_READ) == FAST_ECP_FILE_READ)
                            tooltipinfo += " FILE_READ | ";

                        break;

                    case 2:
                        if ((retVal & FAST_ECP_FILE_WRITE) == FAST_ECP_FILE_WRITE)
                            tooltipinfo += "FILE_WRITE | ";

                        break;

                    case 3:
                        if ((retVal & FAST_ECP_BR_READ) == FAST_ECP_BR_READ)
                            tooltipinfo += "BR_READ | ";

                        break;

                    case 4:
                        if ((retVal & FAST_ECP_BR_WRITE) == FAST_ECP_BR_WRITE)
                            tooltipinfo += "BR_WRITE | ";

                        break;

                    case 5:
                        if ((retVal & FAST_ECP_DROP_LEASE) == FAST_ECP_DROP_LEASE)
                            tooltipinfo += "DROP_LEASE | ";

                        break;

                    case 6:
                        if ((retVal & FAST_ECP_DOWNGRADE_LEASE) == FAST_ECP_DOWNGRADE_LEASE)
                            tooltipinfo += "DOWNGRADE_LEASE | ";

                        break;

                    case 7:
                        if ((retVal & FAST_ECP_DROP_BR) == FAST_ECP_DROP_BR)
                            tooltipinfo += "DROP_BR | ";

                        break;

                    case 8:
                        if ((retVal & FAST_ECP_DOWNGRADE_BR) == FAST_ECP_DOWNGRADE_BR)
                            tooltipinfo += "DOWNGRADE_BR | ";

                        break;

                    case 9:
                        if ((retVal & FAST_ECP_RESERVE_SPACE) == FAST_ECP_RESERVE_SPACE)
                            tooltipinfo += "RESERVE_SPACE | ";

                        break;

                    case 10:
                        if ((retVal & FAST_ECP_RELEASE_SPACE) == FAST_ECP_RELEASE_SPACE)
                            tooltipinfo += "RELEASE_SPACE | ";

                        break;

                    case 11:
                        if ((retVal & FAST_ECP_BACKOFF_SPACE_RES) == FAST_ECP_BACKOFF_SPACE_RES)
                            tooltipinfo += "BACKOFF_SPACE_RES | ";

                        break;

                    case 12:
                        if ((retVal & FAST_ECP_FIRSTTIME_SIZE_REQUEST) == FAST_ECP_FIRSTTIME_SIZE_REQUEST)
                            tooltipinfo += "FIRSTTIME_SIZE_REQUEST | ";

                        break;

                    case 13:
                        if ((retVal & FAST_ECP_GLOBAL) == FAST_ECP_GLOBAL)
                            tooltipinfo += " GLOBAL | ";

                        break;

                    case 14:
                        if ((retVal & FAST_ECP_PASSTHRU) == FAST_ECP_PASSTHRU)
                            tooltipinfo += "PASSTHRU | ";

                        break;

                    case 15:
                        if ((retVal & FAST_ECP_LOCAL_ONLY) == FAST_ECP_LOCAL_ONLY)
                            tooltipinfo += "LOCAL_ONLY | ";

                        break;

                    case 16:
                        if ((retVal & FAST_ECP_PINNED) == FAST_ECP_PINNED)
                            tooltipinfo += "PINNED | ";

                        break;

                    case 17:
                        if ((retVal & FAST_ECP_BLOCKED) == FAST_ECP_BLOCKED)
                            tooltipinfo += "BLOCKED | ";

                        break;

                    case 18:
                        // 0x20000 is bit 17 at case 18, the highest contiguous lease bit; cases 19
                        // to 31 do not exist.
                        if ((retVal & FAST_ECP_RO_DISCONNECTED) == FAST_ECP_RO_DISCONNECTED)
                            tooltipinfo += "RO_DISCONNECTED | ";

                        break;

                    case 32:
                        // Reached on the last pass, where n is 0 and retVal equals the full parsed
                        // value, so bit 31 is read directly.
                        if ((retVal & FAST_ECP_SUPPORTED) == FAST_ECP_SUPPORTED)
                            tooltipinfo += " ECP_SUPPORTED | ";

                        break;

                    default:
                        break;
                }
            }
            //Removing the Extra | Symbol at the End
            if (tooltipinfo == null)
                return string.Empty;
            // For example, "20000" (bit 17 only) gives "RO_DISCONNECTED ".
            return tooltipinfo.Substring(0, tooltipinfo.Length - 2);
        }

        /* TAFS CCB Flags Tool Tip */

        public static string gettooltipTAFSCCBFlags(string fsdstr)
        {
            // The TAFS CCB decoder. It has cases 1 to 7 and 29 to 32, the two bit ranges used by
            // the TAFS CCB constants, and bits 7 to 27 are ignored.
            string tooltipinfo = null;

            int i, n;
            uint val;
            uint retVal = 0;
            // The TAFSCCBFlags value is hexadecimal; a parse failure throws into
            // getchildnodetooltip's handler.
            val = Convert.ToUInt32(fsdstr, 16);
            n = (sizeof(uint) * 8) - 1;

            for (i = 1; i <= (sizeof(uint) * 8); --n, i++)
            {
                // Keeps the lowest i bits so that case i can test bit i - 1.
                retVal = val << n; //Left Shift the Bits
                retVal = retVal >> n; //Right Shift to get back the original Bits

                switch (i)
                {
                    case 1:
                        if ((retVal & NTCS_FS_UPPER_TAFS_CCB_FORCED_CLEANUP) == NTCS_FS_UPPER_TAFS_CCB_FORCED_CLEANUP)
                            tooltipinfo += " FORCED_CLEANUP | ";

                        break;

                    case 2:
                        if ((retVal & NTCS_FS_UPPER_TAFS_CCB_REMOVE_UPCALL_PENDING) == NTCS_FS_UPPER_TAFS_CCB_REMOVE_UPCALL_PENDING)
                            tooltipinfo += " | REMOVE_UPCALL_PENDING | ";

                        break;

                    case 3:
                        if ((retVal & NTCS_FS_UPPER_TAFS_CCB_RENAME_UPCALL_PENDING) == NTCS_FS_UPPER_TAFS_CCB_RENAME_UPCALL_PENDING)
                            tooltipinfo += "RENAME_UPCALL_PENDING | ";

                        break;

                    case 4:
                        if ((retVal & NTCS_FS_UPPER_TAFS_CCB_HARDLINK_UPCALL_PENDING) == NTCS_FS_UPPER_TAFS_CCB_HARDLINK_UPCALL_PENDING)
                            tooltipinfo += "HARDLINK_UPCALL_PENDING | ";

                        break;

                    case 5:
                        // 0x10 is bit 4, so TAFS_CCB_DIRTY is tested at case 5 together with the
                        // other TAFS CCB bits, although it is declared under its own heading.
                        if ((retVal & NTCS_FS_UPPER_TAFS_CCB_DIRTY) == NTCS_FS_UPPER_TAFS_CCB_DIRTY)
                            tooltipinfo += "TAFS_CCB_DIRTY | ";

                        break;

                    case 6:
                        if ((retVal & NTCS_FS_UPPER_TAFS_CCB_FIRST_CHANGE_NOTIFY_DONE) == NTCS_FS_UPPER_TAFS_CCB_FIRST_CHANGE_NOTIFY_DONE)
                            tooltipinfo += "FIRST_CHANGE_NOTIFY_DONE | ";

                        break;

                    case 7:
                        if ((retVal & NTCS_FS_UPPER_TAFS_CCB_FIRST_READ_DONE) == NTCS_FS_UPPER_TAFS_CCB_FIRST_READ_DONE)
                            tooltipinfo += "FIRST_READ_DONE | ";

                        break;

                    case 29:
                        // 0x10000000 is bit 28, hence case 29.
                        if ((retVal & NTCS_FS_UPPER_TAFS_CCB_OBTAINED_LEASE) == NTCS_FS_UPPER_TAFS_CCB_OBTAINED_LEASE)
                            tooltipinfo += "OBTAINED_LEASE | ";

                        break;

                    case 30:
                        if ((retVal & NTCS_FS_UPPER_TAFS_CCB_EXISTING_LEASE) == NTCS_FS_UPPER_TAFS_CCB_EXISTING_LEASE)
                            tooltipinfo += "EXISTING_LEASE | ";

                        break;

                    case 31:
                        if ((retVal & NTCS_FS_UPPER_TAFS_CCB_ASYC_NOTIFY_TIMER_FIRED) == NTCS_FS_UPPER_TAFS_CCB_ASYC_NOTIFY_TIMER_FIRED)
                            tooltipinfo += "ASYC_NOTIFY_TIMER_FIRED | ";

                        break;

                    case 32:
                        if ((retVal & NTCS_FS_UPPER_TAFS_CCB_PATH_OK_FOR_UPCALL) == NTCS_FS_UPPER_TAFS_CCB_PATH_OK_FOR_UPCALL)
                            tooltipinfo += "PATH_OK_FOR_UPCALL | ";

                        break;

                    default:
                        break;
                }
            }
            //Removing the Extra | Symbol at the End
            if (tooltipinfo == null)
                return string.Empty;
            // For example, "C0000000" (bits 30 and 31) gives "ASYC_NOTIFY_TIMER_FIRED |
            // PATH_OK_FOR_UPCALL ".
            return tooltipinfo.Substring(0, tooltipinfo.Length - 2);
        }

        /* CCB Flags Tool Tip */

        public static string gettooltipCCBFlags(string fsdstr)
        {
            // The common CCB decoder. It has no case 1 because bit 0 has no constant, and cases 25
            // to 28 are absent to match the unnamed bits 24 to 27.
            string tooltipinfo = null;

            int i, n;
            uint val;
            uint retVal = 0;
            // The CCBFlags value is hexadecimal; a parse failure throws into getchildnodetooltip's
            // handler.
            val = Convert.ToUInt32(fsdstr, 16);
            n = (sizeof(uint) * 8) - 1;

            for (i = 1; i <= (sizeof(uint) * 8); --n, i++)
            {
                // Keeps the lowest i bits so that case i can test bit i - 1.
                retVal = val << n; //Left Shift the Bits
                retVal = retVal >> n; //Right Shift to get back the original Bits

                switch (i)
                {
                    // The first case is 2 because bit 1 (0x2) is the lowest named CCB flag; a
                    // value of "1" therefore returns an empty string.
                    case 2:
                        if ((retVal & NTCS_FS_UPPER_CCB_OPENED_FOR_WRITE_THROUGH) == NTCS_FS_UPPER_CCB_OPENED_FOR_WRITE_THROUGH)
                            tooltipinfo += "CCB_OPENED_FOR_WRITE_THROUGH | ";

                        break;

                    case 3:
                        if ((retVal & NTCS_FS_UPPER_CCB_OPENED_FOR_SEQ_ACCESS) == NTCS_FS_UPPER_CCB_OPENED_FOR_SEQ_ACCESS)
                            tooltipinfo += "CCB_OPENED_FOR_SEQ_ACCESS | ";

                        break;

                    case 4:
                        if ((retVal & NTCS_FS_UPPER_CCB_CLEANED) == NTCS_FS_UPPER_CCB_CLEANED)
                            tooltipinfo += "CCB_CLEANED | ";

                        break;

                    case 5:
                        if ((retVal & NTCS_FS_UPPER_CCB_ACCESSED) == NTCS_FS_UPPER_CCB_ACCESSED)
                            tooltipinfo += "CCB_ACCESSED | ";

                        break;

                    case 6:
                        if ((retVal & NTCS_FS_UPPER_CCB_MODIFIED) == NTCS_FS_UPPER_CCB_MODIFIED)
                            tooltipinfo += "CCB_MODIFIED | ";

                        break;

                    case 7:
                        if ((retVal & NTCS_FS_UPPER_CCB_SECURITY) == NTCS_FS_UPPER_CCB_SECURITY)
                            tooltipinfo += "CCB_SECURITY | ";

                        break;

                    case 8:
                        if ((retVal & NTCS_FS_UPPER_CCB_ACCESS_TIME_SET) == NTCS_FS_UPPER_CCB_ACCESS_TIME_SET)
                            tooltipinfo += "CCB_ACCESS_TIME_SET | ";

                        break;

                    case 9:
                        if ((retVal & NTCS_FS_UPPER_CCB_WRITE_TIME_SET) == NTCS_FS_UPPER_CCB_WRITE_TIME_SET)
                            tooltipinfo += "CCB_WRITE_TIME_SET | ";

                        break;

                    case 10:
                        if ((retVal & NTCS_FS_UPPER_CCB_CREATE_TIME_SET) == NTCS_FS_UPPER_CCB_CREATE_TIME_SET)
                            tooltipinfo += "CCB_CREATE_TIME_SET | ";

                        break;

                    case 11:
                        if ((retVal & NTCS_FS_UPPER_CCB_CHANGE_TIME_SET) == NTCS_FS_UPPER_CCB_CHANGE_TIME_SET)
                            tooltipinfo += "CCB_CHANGE_TIME_SET | ";

                        break;

                    case 12:
                        if ((retVal & NTCS_FS_UPPER_CCB_CHANGE_SECURITY_SET) == NTCS_FS_UPPER_CCB_CHANGE_SECURITY_SET)
                            tooltipinfo += "CCB_CHANGE_SECURITY_SET | ";

                        break;

                    case 13:
                        if ((retVal & NTCS_FS_UPPER_CCB_VOLUME_OPEN) == NTCS_FS_UPPER_CCB_VOLUME_OPEN)
                            tooltipinfo += "CCB_VOLUME_OPEN | ";

                        break;

                    case 14:
                        if ((retVal & NTCS_FS_UPPER_CCB_DELETE_ON_CLOSE) == NTCS_FS_UPPER_CCB_DELETE_ON_CLOSE)
                            tooltipinfo += "CCB_DELETE_ON_CLOSE | ";

                        break;

                    case 15:
                        if ((retVal & NTCS_FS_UPPER_CCB_SECURITY_CONTEXT_CAPTURED) == NTCS_FS_UPPER_CCB_SECURITY_CONTEXT_CAPTURED)
                            tooltipinfo += "CCB_SECURITY_CONTEXT_CAPTURED | ";

                        break;

                    case 16:
                        if ((retVal & NTCS_FS_UPPER_CCB_ROOT_DIRECTORY) == NTCS_FS_UPPER_CCB_ROOT_DIRECTORY)
                            tooltipinfo += "CCB_ROOT_DIRECTORY | ";

                        break;

                    case 17:
                        if ((retVal & NTCS_FS_UPPER_CCB_VOLUME_LOCKED) == NTCS_FS_UPPER_CCB_VOLUME_LOCKED)
                            tooltipinfo += "CCB_VOLUME_LOCKED | ";

                        break;

                    case 18:
                        if ((retVal & NTCS_FS_UPPER_CCB_CASE_SENSITIVE) == NTCS_FS_UPPER_CCB_CASE_SENSITIVE)
                            tooltipinfo += "CCB_CASE_SENSITIVE | ";

                        break;

                    case 19:
                        if ((retVal & NTCS_FS_UPPER_CCB_TEMPORARY) == NTCS_FS_UPPER_CCB_TEMPORARY)
                            tooltipinfo += "CCB_TEMPORARY | ";

                        break;

                    case 20:
                        if ((retVal & NTCS_FS_UPPER_CCB_DELETED) == NTCS_FS_UPPER_CCB_DELETED)
                            tooltipinfo += "CCB_DELETED | ";

                        break;

                    case 21:
                        if ((retVal & NTCS_FS_UPPER_CCB_MATCH_ALL) == NTCS_FS_UPPER_CCB_MATCH_ALL)
                            tooltipinfo += "CCB_MATCH_ALL | ";

                        break;

                    case 22:
                        if ((retVal & NTCS_FS_UPPER_CCB_NO_WILDCARDS) == NTCS_FS_UPPER_CCB_NO_WILDCARDS)
                            tooltipinfo += "CCB_NO_WILDCARDS | ";

                        break;

                    case 23:
                        if ((retVal & NTCS_FS_UPPER_CCB_SET_SHARE_ACCESS) == NTCS_FS_UPPER_CCB_SET_SHARE_ACCESS)
                            tooltipinfo += "CCB_SET_SHARE_ACCESS | ";

                        break;

                    case 24:
                        // 0x800000 is bit 23 at case 24, the last of the lower CCB range.
                        if ((retVal & NTCS_FS_UPPER_CCB_OPEN_ON_RECALL) == NTCS_FS_UPPER_CCB_OPEN_ON_RECALL)
                            tooltipinfo += "CCB_OPEN_ON_RECALL | ";

                        break;

                    case 29:
                        // 0x10000000 is bit 28; cases 29 to 32 cover the four top CCB bits.
                        if ((retVal & NTCS_FS_UPPER_CCB_DIRECTORY) == NTCS_FS_UPPER_CCB_DIRECTORY)
                            tooltipinfo += "CCB_DIRECTORY | ";

                        break;

                    case 30:
                        if ((retVal & NTCS_FS_UPPER_CCB_POLICYDB_FILE) == NTCS_FS_UPPER_CCB_POLICYDB_FILE)
                            tooltipinfo += "CCB_POLICYDB_FILE | ";

                        break;

                    case 31:
                        if ((retVal & NTCS_FS_UPPER_CCB_RUBYD_OPEN) == NTCS_FS_UPPER_CCB_RUBYD_OPEN)
                            tooltipinfo += "CCB_RUBYD_OPEN | ";

                        break;

                    case 32:
                        if ((retVal & NTCS_FS_UPPER_CCB_TUMSVC_OPEN) == NTCS_FS_UPPER_CCB_TUMSVC_OPEN)
                            tooltipinfo += "CCB_TUMSVC_OPEN | ";

                        break;

                    default:
                        break;
                }
            }
            //Removing the Extra | Symbol at the End
            if (tooltipinfo == null)
                return string.Empty;
            // For example, "8000" (bit 15) gives "CCB_ROOT_DIRECTORY ".
            return tooltipinfo.Substring(0, tooltipinfo.Length - 2);
        }
    }
}
