/*
 * Unit tests for the call and account rules that work without a signed-in AppCenter. They cover
 * the action diff between two AppCallInfo snapshots, the flags that calculateFromConn derives
 * after copyAppCallInfo, AccUri's split of a SIP URI, and AppAccInfo's status mapping. Snapshot
 * builds a confirmed-or-not call from hold flags alone. Update replays one engine report in the
 * same order for each change: fill a fresh PjsuaCallInfo, copy it into the reused AppCallInfo,
 * then recompute. The AppCallInfo keeps state between Update calls, so later asserts can rest on
 * flags set by earlier reports.
 */
using System;
using RennoZa.App.DataTypes;
using SipEngine;
using Xunit;

namespace GarsaRo.Tests.App
{
    /// <summary>
    /// The rules the call, sign-in and history jobs rest on: the action diff between two call
    /// snapshots, the flags derived from the engine's call info, URI parsing and account status.
    /// </summary>
    public class AppCallRulesTests
    {
        /// <summary>
        /// Local and remote info differ on purpose: when they are equal, getActions treats the
        /// change as a call to oneself and returns false, as the offerer test shows. Only the three
        /// currState flags and rem_offerer are set; everything else keeps its default.
        /// </summary>
        private static AppCallInfo Snapshot(bool confirmed, bool localHold, bool remoteHold, bool remOfferer = false)
        {
            AppCallInfo aci = new AppCallInfo();
            aci.local_info = "<sip:me@pbx.example>";
            aci.remote_info = "<sip:100@pbx.example>";
            aci.rem_offerer = remOfferer;
            aci.currState.IsConfirmed = confirmed;
            aci.currState.IsLocalHold = localHold;
            aci.currState.IsRemoteHold = remoteHold;
            return aci;
        }

        /// <summary>
        /// Worked rows: prev unheld and curr locally held gives only doLocalHold plus
        /// disconnectAudio. The last row has both holds appearing while prev was unconfirmed, so
        /// every do-flag and disconnectAudio stay false.
        /// </summary>
        [Theory]
        // prevConfirmed, prevLocal, currLocal, prevRemote, currRemote -> localHold, localUnhold, remoteHold, remoteUnhold
        [InlineData(true, false, true, false, false, true, false, false, false)]
        [InlineData(true, true, false, false, false, false, true, false, false)]
        [InlineData(true, false, false, false, true, false, false, true, false)]
        [InlineData(true, false, false, true, false, false, false, false, true)]
        [InlineData(false, false, true, false, true, false, false, false, false)]
        public void HoldChangesBecomeActionsOnceTheCallWasConfirmed(bool prevConfirmed, bool prevLocal, bool currLocal,
            bool prevRemote, bool currRemote, bool localHold, bool localUnhold, bool remoteHold, bool remoteUnhold)
        {
            // curr is always confirmed, so the confirmation gate being tested is the one on the
            // previous snapshot.
            AppCallInfo prev = Snapshot(prevConfirmed, prevLocal, prevRemote);
            AppCallInfo curr = Snapshot(true, currLocal, currRemote);

            // getActions is asserted true for every row, including the unconfirmed one whose flags
            // all come out false.
            Assert.True(curr.needAction.getActions(ref prev));
            Assert.Equal(localHold, curr.needAction.doLocalHold);
            Assert.Equal(localUnhold, curr.needAction.doLocalUnhold);
            Assert.Equal(remoteHold, curr.needAction.doRemoteHold);
            Assert.Equal(remoteUnhold, curr.needAction.doRemoteUnhold);
            // A new hold drops the media; media arriving in the same change is not connected.
            Assert.Equal(localHold || remoteHold, curr.needAction.disconnectAudio);
        }

        [Fact]
        public void MediaIsConnectedUnlessAHoldArrivesWithIt()
        {
            // Both snapshots are identical on hold, so any action found must come from the media
            // fields set next.
            AppCallInfo prev = Snapshot(true, false, false);
            AppCallInfo curr = Snapshot(true, false, false);
            // The test sets the media request and both audio flags before it expects connectAudio.
            curr.reqMediaState = true;
            curr.currState.HasRemoteAudio = true;
            curr.currState.HasLocalAudio = true;
            Assert.True(curr.needAction.getActions(ref prev));
            Assert.True(curr.needAction.connectAudio);

            // Clearing the flags set by the first pass means the second check sees only what the
            // new diff sets. The return value of the second getActions is not asserted.
            curr.needAction.ClearActions();
            curr.currState.IsLocalHold = true;
            curr.needAction.getActions(ref prev);
            Assert.False(curr.needAction.connectAudio);
        }

        [Fact]
        public void OffererChangeCountsOnlyWithoutHoldAndNotOnACallToOneself()
        {
            // getActions also writes HasOffererChanged into curr's currState, which is why the
            // state is read after the call.
            AppCallInfo prev = Snapshot(true, false, false, remOfferer: false);
            AppCallInfo curr = Snapshot(true, false, false, remOfferer: true);
            Assert.True(curr.needAction.getActions(ref prev));
            Assert.True(curr.currState.HasOffererChanged);

            // The new local hold still makes getActions return true, but the offerer change is not
            // counted alongside it.
            AppCallInfo held = Snapshot(true, true, false, remOfferer: true);
            Assert.True(held.needAction.getActions(ref prev));
            Assert.False(held.currState.HasOffererChanged);

            AppCallInfo self = Snapshot(true, false, false, remOfferer: true);
            // Equal local and remote info makes getActions return false, even though rem_offerer
            // changed against prev.
            self.remote_info = self.local_info;
            Assert.False(self.needAction.getActions(ref prev));
        }

        private static void Update(AppCallInfo aci, Action<PjsuaCallInfo> engine)
        {
            // Each report starts from a fresh PjsuaCallInfo, so any field the callback does not
            // set is at its default. call_id and a default remote_info are set before the
            // callback, so the callback can override them.
            PjsuaCallInfo pci = new PjsuaCallInfo();
            pci.call_id = "c1";
            pci.remote_info = "\"Ann\" <sip:100@pbx.example>";
            engine(pci);
            // The copy is followed by calculateFromConn. The flags asserted by the tests come from
            // that recompute, not from the copy alone.
            AppCallInfo.copyAppCallInfo(pci, ref aci);
            aci.currState.calculateFromConn();
        }

        [Fact]
        public void DisplayNameIsReadWhenTheQuoteDoesNotOpenTheInfo()
        {
            AppCallInfo aci = new AppCallInfo();
            // The info opens with an unquoted word, and only the quoted part "Lee" becomes the
            // display name.
            Update(aci, p => p.remote_info = "Ann \"Lee\" <sip:100@pbx.example>");
            Assert.Equal("Lee", aci.remote_display_name);
        }

        [Fact]
        public void CallStateFlagsFollowTheInviteState()
        {
            AppCallInfo incoming = new AppCallInfo();
            // An early state with rem_offerer set is expected to read as incoming, ringing and
            // ringing at the remote side.
            Update(incoming, p => { p.reqCallState = true; p.state = (int)pjsip_inv_state.PJSIP_INV_STATE_EARLY; p.rem_offerer = true; p.rem_aud_cnt = 1; p.media_status = 1; });
            Assert.True(incoming.currState.IsIncoming);
            Assert.True(incoming.currState.IsRinging);
            Assert.True(incoming.currState.HasRemoteRing);
            Assert.False(incoming.currState.IsConfirmed);

            Update(incoming, p => { p.reqCallState = true; p.state = (int)pjsip_inv_state.PJSIP_INV_STATE_CONFIRMED; p.rem_offerer = true; p.rem_aud_cnt = 1; });
            Assert.False(incoming.currState.IsRinging);
            Assert.True(incoming.currState.IsConfirmed);

            // IsConfirmed is still true after the disconnect because the same AppCallInfo was
            // confirmed by the previous report.
            Update(incoming, p => { p.reqCallState = true; p.state = (int)pjsip_inv_state.PJSIP_INV_STATE_DISCONNECTED; p.rem_offerer = true; });
            Assert.True(incoming.currState.IsEnded);
            Assert.True(incoming.currState.IsRemoteEnded);
            Assert.True(incoming.currState.IsConfirmed);

            AppCallInfo outgoing = new AppCallInfo();
            // Without rem_offerer, the calling state rings but sets no remote ring.
            Update(outgoing, p => { p.reqCallState = true; p.state = (int)pjsip_inv_state.PJSIP_INV_STATE_CALLING; p.rem_aud_cnt = 1; p.media_status = 1; });
            Assert.True(outgoing.currState.IsRinging);
            Assert.False(outgoing.currState.HasRemoteRing);
            // This disconnect report lacks the rem_offerer that the incoming one carried, and
            // IsRemoteEnded comes out false here.
            Update(outgoing, p => { p.reqCallState = true; p.state = (int)pjsip_inv_state.PJSIP_INV_STATE_DISCONNECTED; });
            Assert.True(outgoing.currState.IsEnded);
            Assert.False(outgoing.currState.IsRemoteEnded);
        }

        [Fact]
        public void CallStateFlagsFollowTheMediaList()
        {
            AppCallInfo aci = new AppCallInfo();
            // Two media entries with differing type and dir values, plus media_status 2, are
            // expected to give remote audio and active remote video, with the hold on the local
            // side.
            Update(aci, p =>
            {
                p.reqMediaState = true;
                p.media[0].type = 1; p.media[0].dir = 3; p.media[0].status = 1;
                p.media[1].type = 2; p.media[1].dir = 2; p.media[1].status = 1;
                p.media_status = 2;
            });
            Assert.True(aci.currState.HasRemoteAudio);
            Assert.True(aci.currState.HasRemoteVideo);
            Assert.True(aci.currState.HasRemoteVideoActive);
            Assert.True(aci.currState.IsLocalHold);
            Assert.False(aci.currState.IsRemoteHold);

            // Video announced by the peer without a video stream is present but not active.
            Update(aci, p => { p.reqMediaState = true; p.media[0].type = 1; p.media[0].dir = 3; p.rem_vid_cnt = 1; p.media_status = 3; });
            // HasRemoteVideo here comes from rem_vid_cnt alone. The hold side also swaps to remote
            // with the new dir and media_status.
            Assert.True(aci.currState.HasRemoteVideo);
            Assert.False(aci.currState.HasRemoteVideoActive);
            Assert.True(aci.currState.IsRemoteHold);
            Assert.False(aci.currState.IsLocalHold);
        }

        [Theory]
        [InlineData("\"Ann Lee\" <sip:101@pbx.example>", "Ann Lee", "101", "pbx.example", "101@pbx.example")]
        [InlineData("sip:101@pbx.example", "", "101", "pbx.example", "101@pbx.example")]
        [InlineData("\"A\" <sip:101@pbx.example;transport=tcp>", "", "101", "pbx.example;transport=tcp", "101@pbx.example;transport=tcp")]
        [InlineData("\"Ann:1\" <sip:@pbx.example>", "Ann:1", "", "", "@pbx.example")]
        [InlineData("101@pbx.example", "", "", "", "")]
        public void AccUriSplitsDisplayNameUserAndDomain(string uri, string dispName, string name, string domain, string longName)
        {
            AccUri au = new AccUri(uri);
            Assert.Equal(dispName, au.dispName);
            Assert.Equal(name, au.name);
            Assert.Equal(domain, au.domain);
            Assert.Equal(longName, au.longName);
        }

        /// <summary>
        /// Before any copy, Status reads PJSIP_SC_UNAUTHORIZED.
        /// </summary>
        [Fact]
        public void AccountStatusComesFromTheEngineAndStartsUnauthorized()
        {
            AppAccInfo acc = new AppAccInfo();
            // view is read after each copy, so the test expects copyPjsuaAccInfo to update the
            // instance that view refers to, even though acc is passed by ref.
            IAppAccInfo view = acc;
            Assert.Equal(pjsip_status_code.PJSIP_SC_UNAUTHORIZED, view.Status);

            PjsuaAccInfo engine = new PjsuaAccInfo();
            engine.id = 1;
            engine.status = 200;
            engine.acc_uri = "\"Bob\" <sip:bob@s1.example>";
            // The copy maps integer status 200 to PJSIP_SC_OK and parses acc_uri into Name, Domain
            // and DispName.
            AppAccInfo.copyPjsuaAccInfo(engine, ref acc);
            Assert.Equal(pjsip_status_code.PJSIP_SC_OK, view.Status);
            Assert.Equal(1, view.Id);
            Assert.Equal("bob", view.Name);
            Assert.Equal("s1.example", view.Domain);
            Assert.Equal("Bob", view.DispName);

            engine.status = 403;
            AppAccInfo.copyPjsuaAccInfo(engine, ref acc);
            // Status 403 comes through as its number cast to pjsip_status_code.
            Assert.Equal(403, (int)view.Status);
        }
    }
}
