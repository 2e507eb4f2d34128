// Stand-in for the Windows Update Agent COM API (WUApiLib interop of wuapi.dll), which exists only on
// Windows. It has only the members 005's WinUpdatesDataCollector calls. No Windows updates exist on
// this machine, so the agent reports itself enabled and its update history holds no entries.
using System;
using System.Collections;
using System.Collections.Generic;

namespace WUApiLib
{
    public enum OperationResultCode
    {
        orcNotStarted = 0,
        orcInProgress = 1,
        orcSucceeded = 2,
        orcSucceededWithErrors = 3,
        orcFailed = 4,
        orcAborted = 5
    }

    public enum UpdateOperation
    {
        uoInstallation = 1,
        uoUninstallation = 2
    }

    public interface IUpdateIdentity
    {
        int RevisionNumber { get; }
        string UpdateID { get; }
    }

    public interface IUpdateHistoryEntry
    {
        DateTime Date { get; }
        OperationResultCode ResultCode { get; }
        UpdateOperation Operation { get; }
        string Title { get; }
        IUpdateIdentity UpdateIdentity { get; }
    }

    public interface IUpdateHistoryEntryCollection : IEnumerable
    {
        IUpdateHistoryEntry this[int index] { get; }
    }

    public interface IUpdateSearcher
    {
        int GetTotalHistoryCount();
        IUpdateHistoryEntryCollection QueryHistory(int startIndex, int count);
    }

    /// <summary>The automatic-updates service of this stand-in agent, always running.</summary>
    public class AutomaticUpdates
    {
        public bool ServiceEnabled { get { return true; } }
    }

    public class UpdateSession
    {
        public IUpdateSearcher CreateUpdateSearcher()
        {
            return new UpdateSearcher();
        }
    }

    /// <summary>The installed-update history of this machine: empty, as no Windows updates run here.</summary>
    internal class UpdateSearcher : IUpdateSearcher
    {
        public int GetTotalHistoryCount()
        {
            return 0;
        }

        public IUpdateHistoryEntryCollection QueryHistory(int startIndex, int count)
        {
            return new UpdateHistoryEntryCollection();
        }
    }

    internal class UpdateHistoryEntryCollection : IUpdateHistoryEntryCollection
    {
        private readonly List<IUpdateHistoryEntry> entries = new List<IUpdateHistoryEntry>();

        public IUpdateHistoryEntry this[int index] { get { return entries[index]; } }

        public IEnumerator GetEnumerator()
        {
            return entries.GetEnumerator();
        }
    }
}
