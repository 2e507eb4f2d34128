/*
 * Wraps one Windows event log and source so that writing never throws: the constructor registers
 * the source when it is missing and leaves the logger disabled if that or opening the log fails,
 * and every write swallows its errors. Both WriteToLog overloads end in one private Write; the
 * first takes the id and category straight from EventIdType and CategoryType, the second packs a
 * module and a description into one id.
 */
using System;
using System.Diagnostics;

namespace EventLoggerLib
{
    /// <summary>
    /// Writes the product's entries to a Windows event log (one log, one source per program).
    /// Never throws: its callers use it inside catch blocks and logger fallbacks.
    /// </summary>
    public class EventViewerLogger
    {
        private readonly EventLog eventLog;

        public EventViewerLogger(string logName, string sourceName)
        {
            try
            {
                // SourceExists and CreateEventSource can throw, for example without administrator
                // rights; the catch then leaves eventLog null, and every later write is silently
                // dropped.
                if (!EventLog.SourceExists(sourceName))
                {
                    EventLog.CreateEventSource(sourceName, logName);
                }
                eventLog = new EventLog(logName) { Source = sourceName };
            }
            catch (Exception)
            {
                eventLog = null;
            }
        }

        public void WriteToLog(string message, EventLogEntryType type, CategoryType category, EventIdType eventId = EventIdType.None)
        {
            Write(message, type, (int)eventId, (short)category);
        }

        public void WriteToLog(string message, EventLogEntryType type, EventIDModule module, EventIDLogDescription description)
        {
            // The id is module * 100 + description, so Ixdador (3) with GEN_ERROR (4) gives 304,
            // and the category is the module's own number, here 3.
            Write(message, type, (int)module * 100 + (int)description, (short)module);
        }

        private void Write(string message, EventLogEntryType type, int eventId, short category)
        {
            try
            {
                // The ?. skips writing when the constructor failed; an exception WriteEntry still
                // throws, such as for an over-long message, is discarded by the empty catch.
                eventLog?.WriteEntry(message, type, eventId, category);
            }
            catch (Exception)
            {
            }
        }
    }

    public enum CategoryType
    {
        None = 0,
        /// <summary>
        /// Members after None take 1, 2, 3 and so on in declaration order, so inserting or
        /// reordering them changes the category numbers written to the log.
        /// </summary>
        General,
        EXCEPTION,
        AzureManagement,
        Cache,
        Cached_Content_Retrieval,
        Client,
        ConfigurationManagement,
        ControllerApi,
        DBError,
        Database,
        IIS_Interaction,
        InitLicenseMasterCacheFail,
        LMS,
        LicServer_Controllers,
        License,
        PrePopJob_Controller,
        Regular,
        Service,
        Utility
    }

    /// <summary>Event ids. General (2) marks the file-transfer summary rows that the monitoring agent reads back.</summary>
    public enum EventIdType
    {
        None = 0,
        EXCEPTION = 1,
        General = 2,
        /// <summary>
        /// Values continue from 3 in declaration order, so inserting or reordering members shifts
        /// every id after the change.
        /// </summary>
        APIException,
        ApplicationWarning,
        AzureLicenseConfig,
        Cache,
        CacheCreationFailed,
        Conflict_or_Duplicate_Specified,
        Error,
        Error_CheckIn,
        Error_General,
        Error_Write_Registry,
        License,
        Platform,
        PolicyApiException,
        PolicyConfigException,
        PolicyMgmt,
        ServiceWorker,
        Utility,
        WorkFlow
    }

    public enum EventIDModule
    {
        /// <summary>
        /// Reordering these changes the first digits of every packed id and the category that the
        /// module-based WriteToLog writes.
        /// </summary>
        ConfigFileMonitor = 1,
        IxdaDorPush,
        Ixdador,
        PublisherEdge,
        SubscriberEdge
    }

    public enum EventIDLogDescription
    {
        Cloud = 1,
        Configuration,
        EXE_STARTED,
        GEN_ERROR,
        PPJobReadFailure,
        System
    }
}
