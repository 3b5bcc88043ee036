/*
 * Checks the recents queries against a fresh SQLite file for each test. The constructor makes a
 * temp folder with UserData.db, points the app-data, history and chat singletons at it and creates
 * their tables, then opens the recents reader on the same file. The Call and Chat helpers write
 * rows the way the history and chat stores do, each dated a whole number of hours after one base
 * day, so every test can predict the order and the date cutoffs. The tests read those rows back
 * through SQLite3Recent: thread list, unseen counts, paging before a date, deletion, sync lookups,
 * voicemail state, attachment detection and sync dates. RecentItemTests at the end checks the
 * call-type mapping on its own, with no database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarsaRo.Modules.Recents;
using RennoZa.Common.Chat;
using RennoZa.Common.History;
using RennoZa.Common.Recent.DataTypes;
using RennoZa.Common.SQLite3;
using Xunit;

namespace GarsaRo.Tests.Recents
{
    /// <summary>
    /// The stores are process-wide singletons pointed at one file at a time, so these tests run
    /// alone.
    /// </summary>
    [CollectionDefinition("RecentsStores", DisableParallelization = true)]
    public class RecentsStoresCollection { }

    /// <summary>
    /// Rows written the way the chat and history managers write them (SQLite3History, SQLite3Chat on
    /// UserData.db, opened as AppCenter.InitializeDBs opens them), read back through SQLite3Recent
    /// opened as RecentsManager.InitializeManager opens it.
    /// </summary>
    [Collection("RecentsStores")]
    public class SQLite3RecentTests : IDisposable
    {
        /// <summary>
        /// Temp folder holding this test's UserData.db. xUnit builds a new class instance for each
        /// test, so each test starts with an empty database.
        /// </summary>
        private readonly string dir;
        /// <summary>
        /// Shared singletons. The constructor points them at this test's file each time, so they
        /// follow whichever test was built last.
        /// </summary>
        private readonly SQLite3History history = SQLite3History.getInstance();
        private readonly SQLite3Chat chat = SQLite3Chat.getInstance();
        private readonly SQLite3Recent recent;
        /// <summary>
        /// Base time for every row. A row written with hour n has DateAdded Day.AddHours(n), so the
        /// assertions name rows by their hour.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2024, 5, 6);

        public SQLite3RecentTests()
        {
            // The "N" format gives 32 hex digits with no dashes, so each folder name is unique.
            dir = Path.Combine(Path.GetTempPath(), "garsaro-recents-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "UserData.db");
            // App data is set up first because the SyncDates test reads DateSyncedFrom back from
            // this store.
            SQLite3UserAppData appData = SQLite3UserAppData.getInstance();
            appData.setFile(path);
            appData.Initialize();
            appData.initializeTables();
            history.setFile(path);
            history.Initialize();
            history.initializeTables();
            chat.setFile(path);
            chat.Initialize();
            chat.initializeTables();
            recent = SQLite3Recent.getInstance();
            recent.setFile(path);
            recent.Initialize();
        }

        public void Dispose()
        {
            // An IOException from the delete, such as a file still in use, is swallowed so cleanup
            // cannot fail a test.
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// Writes one history row with a fixed 75-second duration at Day plus hour and returns it
        /// so tests can use its Id. details carries the status, where "New" counts as unseen.
        /// entryId is the server entry id used by the sync and voicemail tests.
        /// </summary>
        private HistoryDataItem Call(string id, string address, bool isInt, CallTypeE type, int hour, string details = "", string entryId = "")
        {
            HistoryDataItem hdi = new HistoryDataItem();
            hdi.Id = id;
            hdi.Address = address;
            hdi.AddressInt = isInt;
            hdi.CallType = type;
            hdi.Duration = TimeSpan.FromSeconds(75);
            hdi.DateAdded = Day.AddHours(hour);
            hdi.Details = details;
            hdi.EntryId = entryId;
            history.updateHistoryItem(hdi, true);
            return hdi;
        }

        /// <summary>
        /// Writes one incoming chat row. MessID is "m-" plus the text, so the sync test can look up
        /// "m-draft". Id is not set here, yet tests read it after updateChatItem, so the write
        /// fills it in.
        /// </summary>
        private ChatMessage Chat(string address, string text, int hour, string status = "Read", string attType = "", string entryId = "")
        {
            ChatMessage cm = new ChatMessage();
            cm.Address = address;
            cm.Incoming = true;
            cm.MessageText = text;
            cm.Status = status;
            cm.AttType = attType;
            cm.EntryId = entryId;
            cm.MessID = "m-" + text;
            cm.DateAdded = Day.AddHours(hour);
            chat.updateChatItem(cm);
            return cm;
        }

        [Fact]
        public void List_ShowsTheNewestCallOrMessagePerAddress()
        {
            // The text address gets a call at hour 10 and a message at hour 11, so the message is
            // its newest item. The numeric address has only a missed call, at hour 9.
            Call("c1", "bob", false, CallTypeE.CallOut, 10);
            Chat("bob", "hi", 11);
            Call("c2", "555", true, CallTypeE.MissedCall, 9);

            List<RecentItem> rows = recent.getThreadsTableRecent();

            Assert.Equal(2, rows.Count);
            RecentItem bob = rows.Single(r => r.Address == "bob");
            Assert.Equal(EnumRecentType.Message, bob.ItemType);
            Assert.Equal("hi", bob.Message);
            Assert.Equal(Day.AddHours(11), bob.DateAdded);
            RecentItem num = rows.Single(r => r.Address == "555");
            Assert.True(num.AddressInt);
            Assert.Equal(EnumRecentType.Call, num.ItemType);
            // The written MissedCall reads back as CtCallMissed with Incomming true, so the
            // recents layer maps history call types to its own Ct values.
            Assert.Equal(CallTypeE.CtCallMissed, num.CallType);
            Assert.True(num.Incomming);
            Assert.Equal(TimeSpan.FromSeconds(75), num.Duration);
        }

        [Fact]
        public void UnseenCounts_ArePerAddressAndDropOnceSeen()
        {
            // Unseen rows are the missed call marked "New" and two "New" messages. The third
            // message is "Read", which gives counts of 2 for the text address and 1 for the
            // numeric one.
            Call("c1", "555", true, CallTypeE.MissedCall, 9, "New");
            ChatMessage first = Chat("bob", "a", 10, "New");
            Chat("bob", "b", 11, "New");
            Chat("bob", "c", 12, "Read");

            Dictionary<string, int> counts = recent.getRecentsNewList();
            Assert.Equal(2, counts.Count);
            Assert.Equal(2, counts["bob"]);
            // A numeric address is keyed with an "i" suffix, so "555" becomes "555i".
            Assert.Equal(1, counts["555i"]);
            // Addresses are paired by index with their numeric flags. For this single address the
            // total matches its count from the dictionary.
            Assert.Equal(2, recent.getRecentsNew(new List<string> { "bob" }, new List<bool> { false }));

            // Marking one message seen by its Id lowers that address's count from 2 to 1.
            recent.setCertainRecentSeen(new List<string> { first.Id });
            Assert.Equal(1, recent.getRecentsNewList()["bob"]);

            // With both lists null, every row is marked seen, so the dictionary comes back empty.
            recent.setRecentsSeen(null, null);
            Assert.Empty(recent.getRecentsNewList());
        }

        [Fact]
        public void Details_GiveTheNewestItemsOfTheAddressesBeforeTheDateOldestFirst()
        {
            // The text address has rows at hours 1, 2, 3 (a call) and 5. The other address has
            // hour 4 and is not asked for.
            Chat("bob", "1", 1);
            Chat("bob", "2", 2);
            Call("c3", "bob", false, CallTypeE.CallIn, 3);
            Chat("bob", "5", 5);
            Chat("carol", "4", 4);

            // The cutoff at hour 4 drops hour 5. The limit of 2 keeps the newest two earlier rows,
            // hours 2 and 3, and they come back oldest first. The ("", true) pair adds no rows.
            List<RecentItem> rows = recent.getRecentTableFromCertainDate(
                new List<string> { "bob", "" }, new List<bool> { false, true }, Day.AddHours(4), 2);

            Assert.Equal(new[] { Day.AddHours(2), Day.AddHours(3) }, rows.Select(r => r.DateAdded));
            Assert.Equal(EnumRecentType.Call, rows[1].ItemType);
            // Without the limit argument, all three rows before the cutoff come back.
            Assert.Equal(3, recent.getRecentTableFromCertainDate(
                new List<string> { "bob" }, new List<bool> { false }, Day.AddHours(4)).Count);
        }

        [Fact]
        public void Delete_RemovesOneItemOrTheWholeHistoryOfAnAddress()
        {
            Call("c1", "bob", false, CallTypeE.CallOut, 1);
            Chat("bob", "hi", 2);
            Chat("carol", "yo", 3);

            // The call is removed by the Id given to the history helper. A sort-format date one
            // day after the base is past every row, so the two messages remain.
            recent.removeRecentItem("c1");
            Assert.Empty(recent.getItemById("c1"));
            Assert.Equal(2, recent.getItemsByDate(SQLite3Base.convertDateTimeToSort(Day.AddDays(1))).Count);

            // Removing by address drops all of that address's calls and messages, leaving one
            // thread.
            recent.removeRecentTable(new List<string> { "bob" }, new List<bool> { false });
            Assert.Equal("carol", recent.getThreadsTableRecent().Single().Address);
        }

        [Fact]
        public void Sync_FindsUnsyncedItemsTheLatestItemAndKnownServerEntries()
        {
            // Rows given a server entry id ("501", "502") count as synced. The draft has none and
            // is the only row returned as not synchronized.
            Call("c1", "bob", false, CallTypeE.CallOut, 1, "", "501");
            ChatMessage offline = Chat("bob", "draft", 2);
            Chat("carol", "sent", 3, "Read", "", "502");
            string now = SQLite3Base.convertDateTimeToSort(Day.AddDays(1));

            Assert.Equal(offline.Id, recent.getNotSynchronizedItemsByDate(now).Single().ID);
            // With a count of 1, only the newest row comes back, the one at hour 3.
            Assert.Equal("carol", recent.getItemsByDate(now, 1).Single().Address);
            Assert.Equal("c1", recent.getItemsByEntryIds(new List<string> { "501" }).Single().ID);
            // An empty entry-id list gives null, not an empty list.
            Assert.Null(recent.getItemsByEntryIds(new List<string>()));
            Assert.Equal(offline.Id, recent.getChatMessageByMessID("m-draft").Id);
        }

        [Fact]
        public void Voicemail_IsMarkedOldByItsServerEntryId()
        {
            // A VoicemailNew row marked "New" with entry 9001 reads back as a VoiceMail item of
            // type CtVoicemailNew.
            Call("vm-1", "555", true, CallTypeE.VoicemailNew, 8, "New", "9001");
            RecentItem vm = recent.getItemById("vm-1").Single();
            Assert.Equal(EnumRecentType.VoiceMail, vm.ItemType);
            Assert.Equal(CallTypeE.CtVoicemailNew, vm.CallType);

            // The row is found by its entry id. Setting VoicemailIn reads back as CtVoicemailOld.
            recent.setVoicemailCallType("9001", CallTypeE.VoicemailIn);

            Assert.Equal(CallTypeE.CtVoicemailOld, recent.getItemById("vm-1").Single().CallType);
        }

        [Fact]
        public void Attachment_IsTheMessageWhoseAttTypeStartsWithADigit()
        {
            // "2;audio" starts with a digit, so the row is an Attachment with AttType 2 taken from
            // its start. "x" gives a plain Message with AttType -1.
            ChatMessage att = Chat("bob", "photo", 1, "Read", "2;audio");
            ChatMessage text = Chat("bob", "text", 2, "Read", "x");

            RecentItem a = recent.getItemById(att.Id).Single();
            RecentItem t = recent.getItemById(text.Id).Single();
            Assert.Equal(EnumRecentType.Attachment, a.ItemType);
            Assert.Equal(2, a.AttType);
            Assert.Equal(EnumRecentType.Message, t.ItemType);
            Assert.Equal(-1, t.AttType);
        }

        [Fact]
        public void SyncDates_UnsetAreStoredAsMinValueAndNow()
        {
            // One second of slack below the read time, so the stored "now" falls inside the range.
            DateTime before = DateTime.Now.AddSeconds(-1);

            // On a fresh file the unset DateSyncedTo reads as MinValue. The unset DateSyncedFrom
            // is returned as the current time and also written to app data in sort format, as the
            // last assertion checks.
            Assert.Equal(DateTime.MinValue, recent.getDateSyncedTo());
            DateTime from = recent.getDateSyncedFrom();
            Assert.InRange(from, before, DateTime.Now);
            Assert.Equal(SQLite3Base.convertDateTimeToSort(from), SQLite3UserAppData.getInstance().getAppDataField("DateSyncedFrom"));
        }
    }

    /// <summary>
    /// Voicemail types map to VoiceMail and all others here to Call. Incomming is true for
    /// voicemail, missed and inbound calls, and false for outbound and failed calls.
    /// </summary>
    public class RecentItemTests
    {
        [Theory]
        [InlineData(CallTypeE.VoicemailNew, EnumRecentType.VoiceMail, true)]
        [InlineData(CallTypeE.VoicemailIn, EnumRecentType.VoiceMail, true)]
        [InlineData(CallTypeE.MissedCall, EnumRecentType.Call, true)]
        [InlineData(CallTypeE.CallIn, EnumRecentType.Call, true)]
        [InlineData(CallTypeE.CallOut, EnumRecentType.Call, false)]
        [InlineData(CallTypeE.FailedCall, EnumRecentType.Call, false)]
        public void CallType_DecidesKindAndDirection(CallTypeE type, EnumRecentType kind, bool incoming)
        {
            RecentItem ri = new RecentItem();
            ri.decodeTypeFromCall(type);

            Assert.Equal(kind, ri.ItemType);
            Assert.Equal(incoming, ri.Incomming);
        }
    }
}
