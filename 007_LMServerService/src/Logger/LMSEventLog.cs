using System.Diagnostics;
using EventLoggerLib;

namespace LMServerService
{
    /// <summary>
    /// Categories of the licence controller's event-log entries, as event-log categories.
    /// </summary>
    public enum LMSServiceCategory
    {
        ApiRequestResponse = CategoryType.LicServer_Controllers,
        LicenseAuthenticationRequest = CategoryType.License
    }

    /// <summary>
    /// Event ids of the licence controller's event-log entries.
    /// </summary>
    public enum EventId
    {
        GetLicenseRequest = EventIdType.License,
        SvcGetLicenseStatus = EventIdType.APIException
    }

    /// <summary>
    /// Categories of the Azure licence workflow's entries, cast to CategoryType by their callers.
    /// </summary>
    public enum CategoryTask
    {
        LMService = CategoryType.LMS,
        Platform = CategoryType.AzureManagement
    }

    public static class LMSEventLogExtensions
    {
        public static void WriteToLog(this EventViewerLogger logger, string message, EventLogEntryType type, LMSServiceCategory category, EventId eventId)
        {
            logger.WriteToLog(message, type, (CategoryType)category, (EventIdType)eventId);
        }
    }
}
