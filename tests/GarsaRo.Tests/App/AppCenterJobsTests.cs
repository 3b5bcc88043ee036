/*
 * Integration tests for AppCenter's jobs: sign-in, outgoing and incoming calls, chat, the SMS
 * gateway, voicemail and presence. All of them run against the one SignedInPhone collection
 * fixture. Each test starts a job through App and polls the fixture's recorded listener callbacks
 * with WaitCall, WaitChat, HasPresence or Stored, each waiting up to ten seconds. It then checks
 * App state or the SQLite row. The recorded lists are never cleared between tests, so each wait
 * matches on a call id, a remote number, a message instance or a text unique to that test.
 */
using System;
using RennoZa.App;
using RennoZa.Common.Chat;
using RennoZa.Common.History;
using SipEngine;
using Xunit;

namespace GarsaRo.Tests.App
{
    /// <summary>
    /// The jobs AppCenter does for the program, each through AppCenter on the signed-in phone, the
    /// engine stand-in playing the server and the remote parties.
    /// </summary>
    [Collection("AppCenter")]
    public class AppCenterJobsTests
    {
        /// <summary>
        /// xUnit passes the same SignedInPhone instance to every test in the "AppCenter"
        /// collection.
        /// </summary>
        private readonly SignedInPhone phone;

        public AppCenterJobsTests(SignedInPhone phone)
        {
            this.phone = phone;
            // This runs before each test, waiting until account 0 has reported PJSIP_SC_OK, so no
            // test starts before registration.
            Assert.True(phone.HasStatus(0, pjsip_status_code.PJSIP_SC_OK), "account 0 did not register");
        }

        private AppCenter App
        {
            get { return phone.App; }
        }

        [Fact]
        public void SignIn_AccountFromSipLoginRegistersAndStatus200ReachesTheListener()
        {
            // These are the login state and account name and domain that the fixture's sign-in
            // produced for alice at pbx.example.
            Assert.True(App.IsLoggedIn);
            Assert.Equal(pjsip_status_code.PJSIP_SC_OK, App.LoginStatus);
            Assert.Equal(SignedInPhone.User, App.AppAcc.Name);
            Assert.Equal(SignedInPhone.Domain, App.AppAcc.Domain);
        }

        [Fact]
        public void OutgoingCall_NewThenConfirmedThenEndedAndLoggedAsDialed()
        {
            App.MakeCall("101", false);
            // The "new" event is matched by the dialed number, and its CallId then ties every
            // later wait to this call.
            SignedInPhone.CallEvent started = phone.WaitCall(e => e.Kind == "new" && e.Remote.Contains("101@"));
            Assert.False(started.Incoming);
            // Confirmation and active audio can arrive in any later "changed" event. WaitCall
            // finds the first recorded event that matches.
            phone.WaitCall(e => e.CallId == started.CallId && e.Confirmed && e.ActiveAudio);

            App.EndCall(started.CallId);
            phone.WaitCall(e => e.CallId == started.CallId && e.Kind == "end");
            // Removal is polled rather than asserted once, giving it up to Until's ten seconds
            // after the end event.
            Assert.True(phone.Until(() => !App.CallExists(started.CallId)));

            // Stored waits for the listener to have written this call id to history, then reads it
            // back from the database.
            HistoryDataItem logged = phone.Stored(started.CallId);
            Assert.Equal(CallTypeE.dialed, logged.CallType);
        }

        [Fact]
        public void IncomingCall_AnsweredHeldUnheldWithDtmfAndLoggedAsReceived()
        {
            // The engine reports an incoming call for account 0 and returns its own numeric id.
            int engineId = ClassPhone.instance().IncomingCall("\"Eve\" <sip:202@" + SignedInPhone.Domain + ">", 0, false);
            SignedInPhone.CallEvent ringing = phone.WaitCall(e => e.Kind == "new" && e.Remote.Contains("202@"));
            Assert.True(ringing.Incoming);
            string callId = ringing.CallId;
            // This links the app's string call id to the engine's numeric id.
            Assert.Equal(engineId, App.GetCallInfo(callId).id);

            App.answerCall(callId, false);
            phone.WaitCall(e => e.CallId == callId && e.Confirmed && e.ActiveAudio);

            App.CallHold(callId);
            // A local hold is expected to drop active audio in the same recorded event.
            phone.WaitCall(e => e.CallId == callId && e.LocalHold && !e.ActiveAudio);
            App.CallUnHold(callId);
            // The unhold is checked on App's call state directly, polled until both the hold
            // clears and audio is active.
            Assert.True(phone.Until(() => !App.IsCallOnHold(callId) && App.GetCallInfo(callId).currState.IsActiveAudio));

            // The digit goes out as an RTP event on the answered call; nothing comes back for it.
            App.sendDTMF(callId, '5');
            App.EndCall(callId);
            phone.WaitCall(e => e.CallId == callId && e.Kind == "end");
            // An answered incoming call is logged as received.
            Assert.Equal(CallTypeE.received, phone.Stored(callId).CallType);
        }

        [Fact]
        public void Chat_SentMessageCompletesAndIncomingMessageArrives_BothStored()
        {
            ChatMessage sent = new ChatMessage();
            sent.Address = "bob@" + SignedInPhone.Domain;
            sent.MessageText = "hi Bob";
            sent.Status = "Pending";
            // The second argument selects account 0, the registered account.
            App.sendSMS(sent, 0);
            // The match uses reference equality on the sent instance, plus the status recorded at
            // callback time, so an earlier "Pending" callback cannot satisfy it.
            phone.WaitChat((cm, status) => cm == sent && status == "Sent");
            Assert.Equal("Sent", SQLite3Chat.getInstance().getMessageWithID(sent.Id).Status);

            // The display name Bob in the From header is expected to become the incoming message's
            // DisplayName.
            phone.Deliver("\"Bob\" <sip:bob@" + SignedInPhone.Domain + ">", "hello Alice");
            ChatMessage got = phone.WaitChat((cm, status) => cm.Incoming && cm.MessageText == "hello Alice");
            Assert.Equal("New", got.Status);
            Assert.Equal("Bob", got.DisplayName);
            Assert.Equal("hello Alice", SQLite3Chat.getInstance().getMessageWithID(got.Id).MessageText);
        }

        [Fact]
        public void Sms_GoesOutOnTheGatewayAccountAndOfflineSmsComeInAsSiplinkReply()
        {
            ChatMessage sms = new ChatMessage();
            sms.Address = "int5550100";
            sms.AddressInt = true;
            sms.MessageText = "on my way";
            sms.Status = "Pending";
            // Account 1 is the fixture's unregistered account, whose destination carries the "int"
            // prefix that this address starts with.
            App.sendSMS(sms, 1);
            phone.WaitChat((cm, status) => cm == sms && status == "Sent");

            // The reply comes from the user's own URI. Its SIPLINK_COMMAND body is expected to
            // yield a chat message built from sms_text and display_name.
            phone.Deliver("<sip:" + SignedInPhone.User + "@" + SignedInPhone.Domain + ">",
                "SIPLINK_COMMAND : SMS messages : <sms_messages><sms_message><id_sms>s1</id_sms><display_name>Dan</display_name>"
                + "<from_number>5550100</from_number><to_number>alice</to_number><delivery_time>2024-05-01 10:00:00</delivery_time>"
                + "<sms_text>see you</sms_text></sms_message></sms_messages>");
            ChatMessage got = phone.WaitChat((cm, status) => cm.Incoming && cm.MessageText == "see you");
            Assert.Equal("Dan", got.DisplayName);
        }

        private static string Voicemail(string id, string ani, string name, string type)
        {
            // One voicemail_message element. Only id, caller, name and type vary; start and
            // duration are the same for every entry.
            return "<voicemail_message><id>" + id + "</id><caller_ani>" + ani + "</caller_ani><display_name>" + name
                + "</display_name><message_type>" + type + "</message_type><message_start>2024-05-01 10:00:00</message_start>"
                + "<duration>12</duration></voicemail_message>";
        }

        [Fact]
        public void Voicemail_ListArrivingAsMessageBecomesHistoryItems()
        {
            // The request is sent first. The list then arrives as an ordinary MESSAGE from the
            // user's own URI.
            App.sendVoicemailUpdate();
            phone.Deliver("<sip:" + SignedInPhone.User + "@" + SignedInPhone.Domain + ">",
                "SIPLINK_COMMAND : VoiceMail messages : <voicemail_messages>" + Voicemail("vm1", "300", "Carol", "0")
                + Voicemail("vm2", "301", "Dave", "1") + "</voicemail_messages>");

            // message_type "0" is expected to give an unheard item with Details "New", and "1" a
            // heard one.
            HistoryDataItem unheard = phone.Stored("vm1");
            Assert.Equal(CallTypeE.unheard, unheard.CallType);
            Assert.Equal("New", unheard.Details);
            Assert.Equal("Carol", unheard.DisplayName);
            Assert.Equal(CallTypeE.heard, phone.Stored("vm2").CallType);
        }

        [Fact]
        public void Presence_OwnStatusIsPublishedAndNotifyReachesTheListener()
        {
            App.setUserComment("In a meeting");
            App.PublishUserComment(0);
            ClassPhone engine = ClassPhone.instance();
            // Publishing is checked on the engine object itself: a publish was sent and the note
            // holds the comment as a text element.
            Assert.True(engine.publishSent);
            Assert.Contains("<text>In a meeting</text>", engine.noteString());

            string notify = "<presence entity=\"sip:bob@" + SignedInPhone.Domain + "\"><note>Away</note></presence>";
            // The notify is fed straight to the engine's processing. The listener must receive the
            // same string unchanged, since HasPresence compares whole lines.
            engine.ThreadNotifyProcess(notify);
            Assert.True(phone.HasPresence(notify));
        }
    }
}
