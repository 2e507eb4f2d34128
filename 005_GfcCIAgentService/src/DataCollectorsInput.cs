/*
 * Declares the contracts for sending collected data, either tagged with a DataCollectorType or all
 * at once, and for collectors that gather items into a list, plus enums naming the collector
 * kinds.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GfcCIAgentService
{
    public interface IAPIProviderHelper
    {
        void Send<T>(IEnumerable<T> data, DataCollectorType collectorType);
        void SendAll<T>(IEnumerable<T> data);
    }

    interface IDataCollectorHelper<T>
    {
        IList<T> Collect();
        List<T> DataCollection { get; }
    }

    public enum DataCollectorType
    {
        Metrics,
        Logs
    }

    public enum DataCollectors
    {
        EVENT_LOGS,
        GFC_PERFORMANCE,
        GFC_SERVER_INFO,
        GFC_FILE_TRANSFERS,
        INSTANCE_PERFORMANCE,
        LMS_DETAILS,
        WINDOWS_UPDATES
    }
}
