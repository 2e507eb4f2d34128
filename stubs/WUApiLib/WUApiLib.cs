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
        int Count { get; }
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
            return new UpdateSearcher(UpdateHistory.Entries);
        }
    }

    /// <summary>The installed-update history of this machine: empty, as no Windows updates run here.</summary>
    internal static class UpdateHistory
    {
        internal static readonly List<IUpdateHistoryEntry> Entries = new List<IUpdateHistoryEntry>();
    }

    internal class UpdateSearcher : IUpdateSearcher
    {
        private readonly List<IUpdateHistoryEntry> history;

        internal UpdateSearcher(List<IUpdateHistoryEntry> history)
        {
            this.history = history;
        }

        public int GetTotalHistoryCount()
        {
            return history.Count;
        }

        /// <summary>Newest first, like the agent's history; the range is clipped to what exists.</summary>
        public IUpdateHistoryEntryCollection QueryHistory(int startIndex, int count)
        {
            if (startIndex < 0 || count < 0)
                throw new ArgumentOutOfRangeException(startIndex < 0 ? "startIndex" : "count");
            List<IUpdateHistoryEntry> newestFirst = new List<IUpdateHistoryEntry>(history);
            newestFirst.Sort((a, b) => b.Date.CompareTo(a.Date));
            int available = Math.Max(0, newestFirst.Count - startIndex);
            return new UpdateHistoryEntryCollection(newestFirst.GetRange(Math.Min(startIndex, newestFirst.Count), Math.Min(count, available)));
        }
    }

    internal class UpdateHistoryEntryCollection : IUpdateHistoryEntryCollection
    {
        private readonly List<IUpdateHistoryEntry> entries;

        internal UpdateHistoryEntryCollection(List<IUpdateHistoryEntry> entries)
        {
            this.entries = entries;
        }

        public IUpdateHistoryEntry this[int index] { get { return entries[index]; } }

        public int Count { get { return entries.Count; } }

        public IEnumerator GetEnumerator()
        {
            return entries.GetEnumerator();
        }
    }
}
