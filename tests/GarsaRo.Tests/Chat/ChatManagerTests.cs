/*
 * Drives ChatManager end to end. Messages given to messageNew or processMessage are parsed for the
 * inline markers ~[ID:..], ~[CONF:..], ~[READ:..] and ~[ATT ...], written to the shared
 * SQLite3Chat store and passed to the registered client. Outgoing text, SMS, confirmations and
 * attachment markers leave through the recorded PelneDex. The test class itself is the IChatClient
 * and copies each onMessageUpdate into mSeen. The chat store is a process-wide singleton
 * re-pointed at a fresh file per test, so the collection runs without parallelism; results that
 * arrive later are polled with Seen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using GarsaRo.Infrastructure;
using GarsaRo.Modules.Chat;
using GarsaRo.Tests.WebApi;
using RennoZa.Common.Chat;
using Xunit;

namespace GarsaRo.Tests.Chat
{
    /// <summary>
    /// The chat store and the web API address are process-wide, so these tests run alone.
    /// </summary>
    [CollectionDefinition("ChatManager", DisableParallelization = true)]
    public class ChatManagerCollection : ICollectionFixture<WebApiFixture>
    {
    }

    /// <summary>
    /// ChatManager as the program joins it: a view registered as IChatClient, the phone (PelneDex)
    /// recorded, the web API client on the server stand-in, the chat store on a temp file.
    /// </summary>
    [Collection("ChatManager")]
    public class ChatManagerTests : IChatClient, IDisposable
    {
        /// <summary>
        /// Gives the manager its web API client and provides SignUp for the file test; it is shared
        /// across the collection.
        /// </summary>
        private readonly WebApiFixture mFx;
        /// <summary>
        /// Every message leaving the manager is read back here by method name, SendMessage or
        /// SendSMS.
        /// </summary>
        private readonly Recorder<PelneDex> mPhone = new Recorder<PelneDex>();
        private readonly ChatManager mChat = new ChatManager();
        /// <summary>
        /// Guarded by its own lock because onMessageUpdate can run on another thread while Seen
        /// polls the list.
        /// </summary>
        private readonly List<ChatMessage> mSeen = new List<ChatMessage>();
        /// <summary>
        /// A folder unique to each test instance holds the database, attachments and thumbnails;
        /// Dispose deletes it.
        /// </summary>
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "garsaro-chat-" + Guid.NewGuid().ToString("N"));

        public ChatManagerTests(WebApiFixture fx)
        {
            mFx = fx;
            Directory.CreateDirectory(mDir);
            // The singleton is pointed at this test's new file and its tables are created before
            // the manager uses it, so each test starts with an empty chat table.
            SQLite3Chat db = SQLite3Chat.getInstance();
            db.setFile(Path.Combine(mDir, "UserData.db"));
            db.Initialize();
            db.initializeTables();

            mChat.RennoZa = mPhone.Object;
            mChat.WebApi = fx.Api;
            // Attachments and thumbnails both go to the temp folder, so downloaded files land
            // there.
            mChat.AppData = new ApplicationData { AppPathAtt = mDir, AppPathThumb = mDir };
            mChat.registerClient(this);
        }

        public void Dispose()
        {
            // An IOException on delete is ignored so that cleanup can't fail the test; the folder
            // may then remain.
            try { Directory.Delete(mDir, true); } catch (IOException) { }
        }

        public void onMessageUpdate(ChatMessage cm)
        {
            // Storing a copy keeps each reported state, so a later update of the same object can't
            // change what an earlier assertion reads.
            lock (mSeen) mSeen.Add(new ChatMessage(cm));
        }

        public void onMessageRemoved(string messageID)
        {
        }

        /// <summary>
        /// A received message from one fixed address, with the raw wire text whose markers are not
        /// yet parsed.
        /// </summary>
        private static ChatMessage Incoming(string text)
        {
            ChatMessage cm = new ChatMessage();
            cm.Incoming = true;
            cm.Address = "bob";
            cm.MessageText = text;
            return cm;
        }

        /// <summary>
        /// Polls for up to 20000 ms for the latest seen message that matches, taking mSeen's lock
        /// on each check, and fails with "message not seen" on timeout.
        /// </summary>
        private ChatMessage Seen(Func<ChatMessage, bool> match)
        {
            ChatMessage found = null;
            Assert.True(SpinWait.SpinUntil(() => { lock (mSeen) return (found = mSeen.LastOrDefault(match)) != null; }, 20000), "message not seen");
            return found;
        }

        [Fact]
        public void Send_GoesOutWithIdMarkerAndTheViewSeesItPendingWithoutIt()
        {
            // The text itself starts with a tilde, which shows that the marker is put in front of
            // the text and not merged with it.
            mChat.sendMessage("bob", "~hi");

            string wire = mPhone.Args<ChatMessage>("SendMessage").Single().MessageText;
            // Wire form: ~[ID:xxxxxx]~ followed by the text, with six lower-case hex digits as the
            // id.
            Assert.Matches(@"^~\[ID:[0-9a-f]{6}\]~~hi$", wire);
            ChatMessage shown = mSeen.Single();
            Assert.Equal("~hi", shown.MessageText);
            Assert.Equal("Pending", shown.Status);
            // Characters 5 to 10 of the wire text are the id, right after the five characters
            // "~[ID:"; the view gets that id as MessID and the text without the prefix.
            Assert.Equal(wire.Substring(5, 6), shown.MessID);
        }

        [Fact]
        public void Receive_MessageWithIdIsShownAndConfirmedToTheSender()
        {
            // A received ID marker causes exactly one outgoing ~[CONF:id] to the same address, and
            // the shown text loses the marker.
            mChat.messageNew(Incoming("~[ID:a1b2c3]hello"));

            ChatMessage conf = mPhone.Args<ChatMessage>("SendMessage").Single();
            Assert.Equal("~[CONF:a1b2c3]", conf.MessageText);
            Assert.Equal("bob", conf.Address);
            Assert.Equal("hello", mSeen.Single().MessageText);
            Assert.Equal("a1b2c3", mSeen.Single().MessID);
        }

        [Fact]
        public void Sms_GoesOutAsTypedOnTheSmsPath()
        {
            // The text goes out as typed through SendSMS with AddressInt set, and nothing is sent
            // through SendMessage.
            mChat.sendSMS("int5550100", "on my way");

            ChatMessage sms = mPhone.Args<ChatMessage>("SendSMS").Single();
            Assert.Equal("on my way", sms.MessageText);
            Assert.True(sms.AddressInt);
            Assert.Empty(mPhone.Calls("SendMessage"));
            Assert.Equal("Pending", mSeen.Single().Status);
        }

        [Fact]
        public void ReadReceipts_ConfirmAndReadMarkTheStoredMessage_DisplayedNeverGoesBack()
        {
            SQLite3Chat db = SQLite3Chat.getInstance();
            ChatMessage mine = new ChatMessage();
            mine.Address = "bob";
            mine.MessageText = "hi";
            mine.MessID = "c0ffee";
            mine.Status = "Pending";
            // A stored outgoing row whose MessID is the id that the CONF and READ markers below
            // name.
            db.updateChatItem(mine);

            mChat.messageNew(Incoming("~[CONF:c0ffee]"));
            // Each marker updates the stored row in place, because the seen message keeps the
            // stored Id: Pending becomes Confirmed, then Displayed.
            Assert.Equal("Confirmed", Seen(m => m.Id == mine.Id).Status);
            mChat.messageNew(Incoming("~[READ:c0ffee]"));
            Assert.Equal("Displayed", Seen(m => m.Id == mine.Id).Status);

            // Once the row is Displayed, a late CONF doesn't lower it, so the last message seen is
            // not that row.
            db.changeStatusForMessID("c0ffee", "Displayed");
            mChat.messageNew(Incoming("~[CONF:c0ffee]"));
            Assert.NotEqual(mine.Id, mSeen.Last().Id);
        }

        [Fact]
        public void Attachment_MarkerGivesIdAndType_ReceivedExtensionGetsItsDot()
        {
            // Markers are read in order, the ID and then ATT with RID, type and ext; an
            // attachment-only message shows empty text, and AttType joins type and ext as
            // type:.ext.
            mChat.messageNew(Incoming("~[ID:a2]~[ATT RID:'r9' type:'2' ext:'mp3']"));
            ChatMessage got = mSeen.Single();
            Assert.Equal("r9", got.AttID);
            Assert.Equal("2:.mp3", got.AttType);
            Assert.Equal("", got.MessageText);

            // The history path reads the stored text as it is.
            ChatMessage stored = Incoming("~[ATT RID:'r9' type:'2' ext:'mp3']");
            // setMessageAtributes, the path for stored history, keeps the extension without a dot,
            // giving 2:mp3.
            mChat.setMessageAtributes(ref stored);
            Assert.Equal("2:mp3", stored.AttType);
        }

        [Fact]
        public void UnknownOrMalformedSecondMarker_ShowsUnsupportedContent()
        {
            // A second marker of an unknown kind, or an ATT marker lacking type and ext, replaces
            // the text with "Unsupported content" instead of dropping the message.
            mChat.messageNew(Incoming("~[ID:a3]~[VOTE:1]"));
            mChat.messageNew(Incoming("~[ID:a4]~[ATT RID:'r1']"));

            Assert.All(mSeen, m => Assert.Equal("Unsupported content", m.MessageText));
            Assert.Equal(2, mSeen.Count);
        }

        [Fact]
        public void OwnConfirmation_IsNotShown()
        {
            ChatMessage conf = Incoming("~[CONF:a1b2c3]");
            // A CONF sent by this side, with Incoming false, is not shown at all.
            conf.Incoming = false;
            mChat.processMessage(conf);

            Assert.Empty(mSeen);
        }

        [Fact]
        public void File_UploadSendsAttachmentMarker_DownloadFetchesTheSameBytes()
        {
            CTauthorize me = mFx.SignUp("kim" + Guid.NewGuid().ToString("N").Substring(0, 8));
            string file = Path.Combine(mDir, "note.mp3");
            File.WriteAllBytes(file, new byte[] { 7, 8, 9, 10 });

            // The local copy is reported at once with its full path; the marker is awaited because
            // it arrives later and carries the uploaded RID in hex, type 2 and the extension
            // without a dot.
            mChat.sendFile(me.l, file);
            Assert.Equal(file, Seen(m => true).PathFull);
            Assert.True(SpinWait.SpinUntil(() => mPhone.Calls("SendMessage").Count > 0, 20000), "marker not sent");
            Match marker = Regex.Match(mPhone.Args<ChatMessage>("SendMessage").Single().MessageText,
                @"^~\[ID:[0-9a-f]{6}\]~\[ATT RID:'([0-9a-f]+)' type:'2' ext:'mp3'\]$");
            Assert.True(marker.Success);
            // The id in the outgoing marker equals the MessID the view saw for the local copy.
            Assert.StartsWith("~[ID:" + Seen(m => true).MessID + "]", mPhone.Args<ChatMessage>("SendMessage").Single().MessageText);

            // A received row that points at the uploaded RID is stored first so that
            // downloadAttachment can find it by Id.
            ChatMessage got = Incoming("");
            got.AttID = marker.Groups[1].Value;
            got.AttType = "2:.mp3";
            SQLite3Chat.getInstance().updateChatItem(got);
            mChat.downloadAttachment(got.Id);
            // The row is reported as Downloading, then as Downloaded with a local path whose bytes
            // equal the uploaded ones.
            Assert.Equal(got.Id, Seen(m => m.Status == "Downloading").Id);
            ChatMessage done = Seen(m => m.Status == "Downloaded");
            Assert.Equal(new byte[] { 7, 8, 9, 10 }, File.ReadAllBytes(done.PathFull));
        }
    }
}
