/*
 * Checks two shared libraries. The event log writer is checked by finding the newest entry with
 * the same source and message in the named log. The two encryption helpers are checked by
 * round-tripping a string and requiring that the cipher text differs from the plain text.
 */
using System;
using System.Diagnostics;
using System.Linq;
using EventLoggerLib;
using LicenseManagerCryptoLib;
using LicenseManagerCryptoLib.CryptoProviders;
using Xunit;

namespace Libraries.Tests
{
    public class EventViewerLoggerTests
    {
        private static EventLogEntry LastEntry(string source, string message)
        {
            // Takes the last match, so the newest entry wins; the GUID in each message already
            // makes matches unique.
            return new EventLog("Briririo").Entries.Cast<EventLogEntry>()
                .LastOrDefault(e => e.Source == source && e.Message == message);
        }

        [Fact]
        public void WriteToLog_EntryIsReadBackWithTypeCategoryAndId()
        {
            string message = "summary row " + Guid.NewGuid();
            new EventViewerLogger("Briririo", "FileTransferParser")
                .WriteToLog(message, EventLogEntryType.Information, CategoryType.General, EventIdType.General);

            EventLogEntry entry = LastEntry("FileTransferParser", message);
            Assert.NotNull(entry);
            Assert.Equal(EventLogEntryType.Information, entry.EntryType);
            Assert.Equal((int)EventIdType.General, entry.EventID);
            // CategoryNumber is a short, so the enum is cast to short to compare.
            Assert.Equal((short)CategoryType.General, entry.CategoryNumber);
        }

        [Fact]
        public void WriteToLog_ModuleForm_GivesANonZeroId()
        {
            string message = "transfer " + Guid.NewGuid();
            // This overload takes a module and a description instead of a category and an id; the
            // test checks only that some non-zero id was derived.
            new EventViewerLogger("Briririo", "IxdaDor")
                .WriteToLog(message, EventLogEntryType.Error, EventIDModule.SubscriberEdge, EventIDLogDescription.GEN_ERROR);

            EventLogEntry entry = LastEntry("IxdaDor", message);
            Assert.NotNull(entry);
            Assert.NotEqual(0, entry.EventID);
        }
    }

    public class CryptoTests
    {
        [Fact]
        public void DpapiRoundTrip()
        {
            string secret = "{\"clientSecret\":\"s3cr3t\"}";
            string cipher = GaldaLorLMSCryptoFunc.Encrypt(secret);
            Assert.NotEqual(secret, cipher);
            Assert.Equal(secret, GaldaLorLMSCryptoFunc.Decrypt(cipher));
        }

        [Fact]
        public void DesRoundTrip()
        {
            string cipher = LMCryptoProvider.Instance.Encrypt("storage-password");
            Assert.NotEqual("storage-password", cipher);
            Assert.Equal("storage-password", LMCryptoProvider.Instance.Decrypt(cipher));
        }
    }
}
