/*
 * Checks the calls module through recorded fakes. A CallsManager is wired in the constructor to a
 * recorded region manager and a recorded ICallsClient, so each test reads back the navigations and
 * notifications the manager made. Adding a call navigates two regions, notifies the client and
 * stores its own instance; updates and removals change the stored id list. The return-to-call
 * banner's visibility follows both the stored calls and the CurrentViewNotifier's state for the
 * calls view. A last test drives HistoryManager with its own recorded IHistoryClient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarsaRo.Infrastructure;
using GarsaRo.Modules.Calls;
using GarsaRo.Tests.Chat;
using Microsoft.Practices.Prism.Regions;
using RennoZa.App.DataTypes;
using RennoZa.Common.History;
using Xunit;

namespace GarsaRo.Tests.Calls
{
    /// <summary>
    /// The calls module's managers and the return-to-call banner's model as the program joins them,
    /// with the region manager and the listeners recorded.
    /// </summary>
    public class CallsManagerTests
    {
        /// <summary>
        /// Keeps every RequestNavigate the manager or the banner makes; Navigations turns them into
        /// region/view pairs.
        /// </summary>
        private readonly Recorder<IRegionManager> mRegions = new Recorder<IRegionManager>();
        /// <summary>
        /// Registered as the manager's listener in the constructor, so onCallAdded and
        /// onCallRemoved are recorded here.
        /// </summary>
        private readonly Recorder<ICallsClient> mClient = new Recorder<ICallsClient>();
        private readonly CallsManager mCalls = new CallsManager();

        /// <summary>
        /// Wires the region manager and the listener before any test body runs, so the first
        /// callAdd already navigates through the recorder and notifies the client.
        /// </summary>
        public CallsManagerTests()
        {
            mCalls.RegionManager = mRegions.Object;
            mCalls.registerClient(mClient.Object);
        }

        /// <summary>
        /// Builds a call that carries only its id; the manager keys its store by call_id, as
        /// getCallsIDs and getCallInfo show.
        /// </summary>
        private static AppCallInfo Call(string id)
        {
            AppCallInfo call = new AppCallInfo();
            call.call_id = id;
            return call;
        }

        /// <summary>
        /// Joins the first two arguments of each RequestNavigate in call order, e.g.
        /// "RegionCurrentView" and "CallsViewBasic" give "RegionCurrentView/CallsViewBasic"; any
        /// further arguments are ignored.
        /// </summary>
        private IEnumerable<string> Navigations()
        {
            return mRegions.Calls("RequestNavigate").Select(a => a[0] + "/" + a[1]);
        }

        [Fact]
        public void IncomingCall_ShowsTheCallsView_IsStoredAsACopy_ClientsHear_ThenReturnToCallShows()
        {
            AppCallInfo call = Call("c1");
            mCalls.callAdd(call);

            // One callAdd makes exactly two navigations: the calls view first, the banner second.
            Assert.Equal(new[] { "RegionCurrentView/CallsViewBasic", "RegionInformation/ReturnToCallViewBasic" }, Navigations());
            // The client receives the very object passed in, while the store holds a different
            // instance with the same id.
            Assert.Same(call, mClient.Args<object>("onCallAdded").Single());
            Assert.Equal(new[] { "c1" }, mCalls.getCallsIDs());
            AppCallInfo stored = (AppCallInfo)mCalls.getCallInfo("c1");
            Assert.NotSame(call, stored);
            Assert.Equal("c1", stored.call_id);
        }

        [Fact]
        public void UpdateOfAnUnseenCallIsStored_RemoveDropsIt_OtherObjectsAreNotPassedOn()
        {
            // A callUpdate for an id never added is stored, not ignored.
            mCalls.callUpdate(Call("c2"));
            Assert.Equal(new[] { "c2" }, mCalls.getCallsIDs());

            // Two removals of the same id, one by object and one by id string, empty the store and
            // give a single onCallRemoved.
            mCalls.callRemove(Call("c2"));
            mCalls.callRemove("c2");

            Assert.Empty(mCalls.getCallsIDs());
            Assert.Null(mCalls.getCallInfo("c2"));
            Assert.Single(mClient.Calls("onCallRemoved"));
        }

        [Fact]
        public void ReturnToCall_BannerShowsOnlyWhileACallIsKnownAndTheCallsViewIsHidden()
        {
            // The notifier starts with the calls view shown, which keeps the banner hidden even
            // once a call exists.
            CurrentViewNotifier notifier = new CurrentViewNotifier();
            notifier.NotifyViewState("CallsViewBasic", true);
            ReturnToCallViewModel banner = new ReturnToCallViewModel();
            // The banner reads the region manager, the view notifier and the calls manager; all
            // three are set before any call is added.
            banner.RegMan = mRegions.Object;
            banner.CurrNoti = notifier;
            banner.CallsMan = mCalls;

            mCalls.callAdd(Call("c3"));
            Assert.False(banner.FrameVisible);
            // A known call with the calls view hidden is the case that shows the banner.
            notifier.NotifyViewState("CallsViewBasic", false);
            Assert.True(banner.FrameVisible);

            // Clicking the banner navigates the current-view region back to the calls view.
            banner.ClickWholeCommand.Execute(null);
            Assert.Equal("RegionCurrentView/CallsViewBasic", Navigations().Last());

            // Removing the only call hides the banner again, although the calls view is still
            // hidden.
            mCalls.callRemove(Call("c3"));
            Assert.False(banner.FrameVisible);
        }

        [Fact]
        public void History_VoicemailEntriesAreHeldBack_OtherEntriesAndRemovalsReachClients()
        {
            // HistoryManager is checked with its own recorder, apart from the calls manager.
            HistoryManager history = new HistoryManager();
            Recorder<IHistoryClient> client = new Recorder<IHistoryClient>();
            history.registerClient(client.Object);
            HistoryDataItem voicemail = new HistoryDataItem();
            voicemail.Address = "950msg17";
            HistoryDataItem dialed = new HistoryDataItem();
            dialed.Address = "bob";

            history.historyUpdate(voicemail);
            history.historyUpdate(dialed);
            history.historyRemove("h1");

            // Of the two updates only the item not named as voicemail reaches the client, as the
            // same object; the removal id passes through unchanged.
            Assert.Same(dialed, client.Args<HistoryDataItem>("onHistoryUpdate").Single());
            Assert.Equal("h1", client.Args<string>("onHistoryRemoved").Single());
        }
    }
}
