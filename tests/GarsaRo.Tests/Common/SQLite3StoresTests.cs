/*
 * Checks each SQLite-backed store of the common library against a real database file in a fresh
 * temp folder per test. Each store is pointed at the file, opened, given its tables, then written
 * and read back through its own methods. The contacts, history, chat and app-data stores use a
 * UserData.db in that folder, and the users store uses its own users.db. The stores come from
 * getInstance, so each test re-points one at its own file before use. Raw queries check the stored
 * text formats that other readers parse.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using RennoZa.Common.Chat;
using RennoZa.Common.Contacts;
using RennoZa.Common.DataTypes;
using RennoZa.Common.Enumerations;
using RennoZa.Common.History;
using RennoZa.Common.SQLite3;
using Xunit;

namespace GarsaRo.Tests.Common
{
    /// <summary>
    /// Each store on a real database file in a temp folder, opened the way AppCenter opens it
    /// (setFile, Initialize, initializeTables), written and read back through its own methods.
    /// </summary>
    public class SQLite3StoresTests : IDisposable
    {
        /// <summary>
        /// Unique to each test instance and removed in Dispose.
        /// </summary>
        private readonly string dir;

        public SQLite3StoresTests()
        {
            dir = Path.Combine(Path.GetTempPath(), "garsaro-common-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // An IOException on delete is ignored so that cleanup never fails a test; the folder
            // may then remain.
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// Runs setFile, Initialize, then the store's own table setup, in that order, and returns
        /// the same store.
        /// </summary>
        private T Open<T>(T store, Action initTables) where T : SQLite3Base
        {
            store.setFile(Path.Combine(dir, "UserData.db"));
            store.Initialize();
            initTables();
            return store;
        }

        [Fact]
        public void Contacts_StoredContactIsFoundByItsSipLoginAndTurnsUnknownOnDelete()
        {
            SQLite3Contacts db = SQLite3Contacts.getInstance();
            Open(db, db.initializeTables);

            Contact con = new Contact("17");
            con.FirstName = "Ann";
            con.DisplayName = "Ann Lee";
            con.Username = "ann";
            ContactItemProfile pro = new ContactItemProfile();
            pro.Login = "ann.lee";
            pro.Value = "";
            pro.Type = 1;
            con.Profiles.itemAddEnd(pro);
            db.updateContact(con, true, false);

            // The lookup by address finds the contact through its profile Login.
            List<Contact> found = db.getContactsWithAddress("ann.lee", false);
            Assert.Single(found);
            Assert.Equal("Ann Lee", found[0].DisplayName);
            Assert.Equal("ann.lee", found[0].Profiles.itemAt(0).Login);
            Assert.Equal("17", db.getContactID_SIP("ann.lee"));
            // getContactID_SIP returns the id, while the INT lookup for the same text gives an
            // empty string, not null.
            Assert.Equal("", db.getContactID_INT("ann.lee"));
            Assert.Equal("ann", db.getUsername_ID("17"));

            // A contact marked unknown leaves the threads table but stays in the unknown list with
            // Unknown set.
            db.setContactAsUnknown("17");
            Assert.DoesNotContain(db.getThreadsTable(false), c => c.Id == "17");
            Assert.Contains(db.getUnknownContacts(), c => c.Id == "17" && c.Unknown);

            // Changing the id moves the whole contact, profiles included, and the old id then
            // gives null.
            db.updateContactID("17", "42");
            Assert.Null(db.getContactForID("17"));
            Assert.Equal("ann.lee", db.getContactForID("42").Profiles.itemAt(0).Login);
        }

        [Fact]
        public void Contacts_StatusIsAbsentUntilStoredThenReadBack()
        {
            SQLite3Contacts db = SQLite3Contacts.getInstance();
            Open(db, db.initializeTables);

            // With no row yet, the read gives null, not a default status.
            Assert.Null(db.getContactStatus("sip:bob@host"));
            DateTime lc = new DateTime(2023, 4, 5, 6, 7, 8);
            // Two writes for one address keep a single status, the later one: away replaces busy.
            db.updateContactStatus(new ContactStatus("sip:bob@host", lc, "", "busy", lc));
            db.updateContactStatus(new ContactStatus("sip:bob@host", lc, "", "away", lc));

            ContactStatus st = db.getContactStatus("sip:bob@host");
            Assert.Equal("away", st.StatusLine);
            // The avatar change time round-trips exactly to the second.
            Assert.Equal(lc, st.AvatarLC);
        }

        [Fact]
        public void History_VoicemailIsReadBackByItsIdAndInTheRecentsFormat()
        {
            SQLite3History db = SQLite3History.getInstance();
            Open(db, db.initializeTables);

            HistoryDataItem hdi = new HistoryDataItem();
            hdi.Id = "vm-1";
            hdi.Address = "555";
            hdi.AddressInt = true;
            hdi.DisplayName = "+555";
            hdi.CallType = CallTypeE.unheard;
            hdi.Details = "New";
            hdi.Duration = TimeSpan.FromSeconds(42);
            hdi.DateAdded = new DateTime(2024, 3, 5, 7, 8, 9);
            // The voicemail entry is stored as unheard, with an internal address and a 42-second
            // duration.
            db.updateHistoryItem(hdi, true);

            // getHistoryItemAtInd reads the curr table, which oneCallTable_update fills with only
            // the entry for that id, so index 1 gives null.
            db.oneCallTable_update("vm-1");
            HistoryDataItem back = db.getHistoryItemAtInd(0, EHistoryTableType.curr);
            Assert.Equal("555", back.Address);
            Assert.True(back.AddressInt);
            Assert.Equal(CallTypeE.CtVoicemailUnheard, back.CallType);
            Assert.Equal(TimeSpan.FromSeconds(42), back.Duration);
            Assert.Equal(hdi.DateAdded, back.DateAdded);
            Assert.Null(db.getHistoryItemAtInd(1, EHistoryTableType.curr));

            // What the recents reader parses: sortable date, "True"/"False", ticks, an enum value.
            DataTable raw = db.executeDataQuery("select dateAdded, addressInt, duration, callType, details from callHistory;");
            // dateAdded is kept as yyyyMMddHHmmss, so 2024-03-05 07:08:09 becomes 20240305070809;
            // duration is kept as TimeSpan ticks, so 42 s becomes 420000000.
            Assert.Equal("20240305070809", raw.Rows[0]["dateAdded"].ToString());
            Assert.True(Convert.ToBoolean(raw.Rows[0]["addressInt"].ToString()));
            Assert.Equal(TimeSpan.FromSeconds(42).Ticks.ToString(), raw.Rows[0]["duration"].ToString());
            Assert.Equal("New", raw.Rows[0]["details"].ToString());

            // After the voicemail is changed to VoicemailIn and curr is refreshed, it reads back
            // as CtVoicemailOld.
            db.changeVoicemailCallType("vm-1", CallTypeE.VoicemailIn);
            db.oneCallTable_update("vm-1");
            Assert.Equal(CallTypeE.CtVoicemailOld, db.getHistoryItemAtInd(0, EHistoryTableType.curr).CallType);
        }

        [Fact]
        public void Chat_MessageIsFoundByIdAndMessIdAndTakesNewStatus()
        {
            SQLite3Chat db = SQLite3Chat.getInstance();
            Open(db, db.initializeTables);

            ChatMessage cm = new ChatMessage();
            cm.Address = "bob";
            cm.Incoming = false;
            cm.MessageText = "hello";
            cm.MessID = "m-77";
            cm.Status = "Sent";
            // After updateChatItem, cm.Id names the stored row, which the lookups below use.
            db.updateChatItem(cm);

            Assert.Equal("hello", db.getMessageWithID(cm.Id).MessageText);
            // getMessageForConfirmation matches MessID exactly and returns null for any other
            // value.
            Assert.Equal(cm.Id, db.getMessageForConfirmation("m-77").Id);
            Assert.Null(db.getMessageForConfirmation("m-78"));

            // The status is changed by MessID, and the Incoming flag survives the rewrite.
            db.changeStatusForMessID("m-77", "Displayed");
            ChatMessage back = db.getMessageWithID(cm.Id);
            Assert.Equal("Displayed", back.Status);
            Assert.False(back.Incoming);
        }

        [Fact]
        public void UserAppData_MissingKeyIsEmptyAndUpdateReplacesTheValue()
        {
            SQLite3UserAppData db = SQLite3UserAppData.getInstance();
            Open(db, db.initializeTables);

            // A missing key reads as an empty string, not null.
            Assert.Equal("", db.getAppDataField("DateSyncedTo"));
            db.UpdateAppDataField("DateSyncedTo", "20240101000000");
            // An update inside a transaction replaces the earlier value, and the table still holds
            // a single row.
            db.BeginTransaction();
            db.UpdateAppDataField("DateSyncedTo", "20240202000000");
            db.Commit();

            Assert.Equal("20240202000000", db.getAppDataField("DateSyncedTo"));
            Assert.Single(db.executeDataQuery("select * from appdata;").Rows.Cast<DataRow>());
        }

        [Fact]
        public void UserAppData_SecondBeginTransactionKeepsTheOpenOne()
        {
            SQLite3UserAppData db = SQLite3UserAppData.getInstance();
            Open(db, db.initializeTables);

            db.BeginTransaction();
            db.UpdateAppDataField("LastCallAddress", "bob");
            // A second BeginTransaction while one is open leaves the first in place, so the single
            // Commit still saves the update made before it.
            db.BeginTransaction();
            db.Commit();

            Assert.Equal("bob", db.getAppDataField("LastCallAddress"));
        }

        [Fact]
        public void Users_ProfileIsStoredUnderItsUserIdAndListed()
        {
            SQLite3Users db = SQLite3Users.getInstance();
            db.setFile(Path.Combine(dir, "users.db"));
            db.Initialize();
            db.initializeTables();
            // IsNewDB is true for a file that was just created.
            Assert.True(db.IsNewDB);

            UserDef user = new UserDef();
            user.UserID = "ann@host";
            user.UserName = "ann";
            user.Password = "pw";
            user.UseTransport = EnumTransportType.trpTCP;
            user.Server = new List<ServerDef> { new ServerDef("host", "5060", true) };
            db.writeUserDbData(user);
            // The held user is changed after the first write, and writeUserDbData(null) then saves
            // that held profile, which is why Enabled reads back false.
            user.Server[0].Enabled = false;
            db.writeUserDbData(null);

            db.readUserDbData("ann@host");
            Assert.Equal("ann", db.UserData.UserName);
            Assert.Equal("5060", db.UserData.Server[0].Port);
            Assert.False(db.UserData.Server[0].Enabled);
            // A transport written as trpTCP reads back as TCP.
            Assert.Equal(EnumTransportType.TCP, db.UserData.UseTransport);

            // getDbUsersList refreshes the list that the count and index reads use; after the
            // delete it gives zero.
            db.getDbUsersList();
            Assert.Equal(1, db.getDbUsersListCount());
            Assert.Equal("ann@host", db.getDbUserNameAtInd(0));

            db.deleteUserFromList("ann@host");
            db.getDbUsersList();
            Assert.Equal(0, db.getDbUsersListCount());
        }
    }
}
