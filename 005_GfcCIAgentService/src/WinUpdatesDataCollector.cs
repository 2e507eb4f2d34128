/*
 * Reports recent Windows Update activity through the Windows Update Agent COM API. When the
 * automatic updates service is enabled, Collect reads the full update history, keeps entries dated
 * within the last ten minutes, and appends one Influx record per entry to a list copied from the
 * caller's. Unlike the other collectors, Collect here is a public method and never rethrows:
 * errors are logged and the records gathered so far are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WUApiLib;

namespace GfcCIAgentService
{
    /// <summary>
    /// WinUpdates Systems data GFC karaf collector for GFC data streaming
    /// IDataCollectorHelper impliments WinUpdates Interface to access and parse the data to convert into inlfux format 
    /// </summary>
    
    public class WinUpdatesDataCollector : IDataCollectorHelper<InfluxDataFormat>
    {
        #region Properties
        public List<InfluxDataFormat> DataCollection { get; private set; }

        public WinUpdatesDataCollector(IList<InfluxDataFormat> influxDatas)
        {
            this.DataCollection = influxDatas.ToList();
        }
        #endregion

        #region Public Methods

        public IList<InfluxDataFormat> Collect()
        {
            int updateCount = 0;
            PrilaRiaLogger.Instance.log.Information("[WinUpdatesDataCollector.Collect] Windows Update data execution started...");
            try
            {
                if (new AutomaticUpdates().ServiceEnabled)
                {
                    IUpdateSearcher updateSearcher = new UpdateSession().CreateUpdateSearcher();
                    int getTotalHistoryCount = updateSearcher.GetTotalHistoryCount();
                    // Requests the whole history, from index 0 up to the total count, and the loop
                    // below checks every entry.
                    IUpdateHistoryEntryCollection queryHistory = updateSearcher.QueryHistory(0, getTotalHistoryCount);
                    System.Collections.IEnumerator enumeratorUpdateHistory = queryHistory.GetEnumerator();

                    // The cutoff is ten minutes before now, converted to UTC before it is compared
                    // with the history dates. Example: at 14:00 local time the cutoff is 13:50
                    // local, expressed in UTC, and entries at or after it are kept.
                    DateTime timeFlagForUpdate, time = DateTime.Now;
                    time = time.AddMinutes(-10);
                    timeFlagForUpdate = time.ToUniversalTime();

                    for (int i = 0; i < getTotalHistoryCount; i++)
                    {
                        time = queryHistory[i].Date;
                        if (time >= timeFlagForUpdate)
                        {
                            // Drops the prefix of the enum name, three characters for the result
                            // code and two for the operation, e.g. orcSucceeded becomes Succeeded
                            // and uoInstallation becomes Installation; the numeric codes are
                            // stored alongside.
                            String status = queryHistory[i].ResultCode.ToString().Remove(0, 3);
                            String opertaion = queryHistory[i].Operation.ToString().Remove(0, 2);
                            // DateFileTime holds the same date as a Windows file time, next to its
                            // text form.
                            Win_updates winUpdates = new Win_updates
                            {
                                Date = queryHistory[i].Date.ToString(),
                                Title = queryHistory[i].Title,
                                Operation = opertaion,
                                OperationCode = (int)queryHistory[i].Operation,
                                Result = status,
                                ResultCode = (int)queryHistory[i].ResultCode,
                                RevisionNumber = queryHistory[i].UpdateIdentity.RevisionNumber,
                                UpdateId = queryHistory[i].UpdateIdentity.UpdateID,
                                DateFileTime = queryHistory[i].Date.ToFileTime()
                            };

                            var winUpdateData = winUpdates;
                            var type = typeof(Win_updates);
                            InfluxDataFormat influxData = new InfluxDataFormat();
                            influxData = DataBuilderHelper.ObjectBasedDataBuilder(type, winUpdateData, true);
                            this.DataCollection.Add(influxData);
                            // Counts only entries that passed the cutoff; the total is logged when
                            // the loop finishes.
                            updateCount++;
                        }
                    }
                    PrilaRiaLogger.Instance.log.Information("[WinUpdatesDataCollector.Collect] Windows Update data execution completed. Windows Update Count : " + updateCount);
                }
                else
                {
                    PrilaRiaLogger.Instance.log.Information("[WinUpdatesDataCollector.Collect]Windows Update is Disabled on the instance.");
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed, so the caller gets whatever records were appended
                // before the failure.
                string errorMsg = "[WinUpdatesDataCollector.Collect] An error occurred while processing Windows Updates data.";
                PrilaRiaLogger.Instance.log.Error(errorMsg);
                PrilaRiaLogger.Instance.log.Error(ex.Message);

            }
            return DataCollection;
        }
        #endregion

    }
}
