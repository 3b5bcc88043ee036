/*
 * Shared hub that receives call and video events and passes each one on to every registered
 * ICallsClient. It also keeps its own table of call info copies keyed by call id, written and read
 * under a reader-writer lock, so getCallsIDs and getCallInfo can answer without the clients.
 * Adding a call also switches the current view region to the calls view before the clients are
 * told, and switches the information region to the return-to-call view afterwards.
 */
using Microsoft.Practices.Prism.Regions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Threading;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Calls
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ICallsManager))]
    public class CallsManager : ICallsManager
    {
        private CompositionContainer mCompCont;
        [Import]
        public CompositionContainer CompCont { get { return mCompCont; } set { mCompCont = value; } }

        private IRegionManager mRegionManager;
        [Import]
        public IRegionManager RegionManager { get { return mRegionManager; } set { mRegionManager = value; } }

        /// <summary>
        /// Plain list with no lock; registerClient skips duplicates, so each client receives each
        /// event once.
        /// </summary>
        private List<ICallsClient> mClients = new List<ICallsClient>();

        public List<ICallsClient> Clients
        {
            get { return mClients; }
            set { mClients = value; }
        }

        private Dictionary<string, RennoZa.App.DataTypes.AppCallInfo> calls = new Dictionary<string, RennoZa.App.DataTypes.AppCallInfo>();
        private ReaderWriterLock callsLock = new ReaderWriterLock();

        public CallsManager()
        {
        }

        public void InitializeManager()
        {
        }

        //////// interface
        public void registerClient(ICallsClient client)
        {
            if (!mClients.Contains(client))
                mClients.Add(client);
        }
        public void unregisterClient(ICallsClient client)
        {
            if (mClients.Contains(client))
                mClients.Remove(client);
        }
        /// <summary>
        /// The table stores a new AppCallInfo filled by CopyTo rather than the caller's instance; a
        /// null source yields an empty AppCallInfo.
        /// </summary>
        private RennoZa.App.DataTypes.AppCallInfo getCallCopy(RennoZa.App.DataTypes.AppCallInfo source)
        {
            RennoZa.App.DataTypes.AppCallInfo call = new RennoZa.App.DataTypes.AppCallInfo();
            if (source != null)
                source.CopyTo(ref call);
            return call;
        }
        /// <summary>
        /// Replaces any entry with the same id, so the table holds the latest state reported for
        /// each call.
        /// </summary>
        private void updateCallInTable(RennoZa.App.DataTypes.AppCallInfo call)
        {
            callsLock.AcquireWriterLock(-1);
            if (calls.ContainsKey(call.call_id))
                calls.Remove(call.call_id);
            calls.Add(call.call_id, call);
            callsLock.ReleaseWriterLock();
        }
        private void removeCallFromTable(string callID)
        {
            callsLock.AcquireWriterLock(-1);
            if (calls.ContainsKey(callID))
                calls.Remove(callID);
            callsLock.ReleaseWriterLock();
        }
        /// <summary>
        /// The navigation happens even when the argument is not an AppCallInfo, and clients get the
        /// original object in every case. They are called over a copy of the list, so a client may
        /// register or unregister inside onCallAdded.
        /// </summary>
        public void callAdd(object newCall)
        {
            mRegionManager.RequestNavigate("RegionCurrentView", new Uri("CallsViewBasic", UriKind.Relative));
            if (newCall is RennoZa.App.DataTypes.AppCallInfo)
            {
                updateCallInTable(getCallCopy(newCall as RennoZa.App.DataTypes.AppCallInfo));
            }
            List<ICallsClient> localClients = new List<ICallsClient>();
            foreach (ICallsClient client in mClients)
                localClients.Add(client);
            foreach (ICallsClient client in localClients)
                client.onCallAdded(newCall);
            mRegionManager.RequestNavigate("RegionInformation", new Uri("ReturnToCallViewBasic", UriKind.Relative));
        }
        public void callUpdate(object newCall)
        {
            if (newCall is RennoZa.App.DataTypes.AppCallInfo)
            {
                updateCallInTable(getCallCopy(newCall as RennoZa.App.DataTypes.AppCallInfo));
            }
            
            // This loop runs over the live list, so clients must not register or unregister inside
            // onCallUpdate, or the enumeration throws.
            foreach (ICallsClient client in Clients)
                client.onCallUpdate(newCall);
        }
        /// <summary>
        /// Unlike callAdd and callUpdate, only AppCallInfo arguments reach the clients. The table
        /// entry goes first, and clients are called over a snapshot, so one may unregister while
        /// handling the removal.
        /// </summary>
        public void callRemove(object newCall)
        {
            if (newCall is RennoZa.App.DataTypes.AppCallInfo)
            {
                RennoZa.App.DataTypes.AppCallInfo call = newCall as RennoZa.App.DataTypes.AppCallInfo;
                removeCallFromTable(call.call_id);
                foreach (ICallsClient client in Clients.ToList())
                    client.onCallRemoved(call);
            }
        }
        /// <summary>
        /// Video events skip the call table and reach every client unchanged, over the live list.
        /// </summary>
        public void videoAdd(object newVid)
        {
            foreach (ICallsClient client in Clients)
                client.onVideoAdded(newVid);
        }
        public void videoRemove(object oldVid)
        {
            foreach (ICallsClient client in Clients)
                client.onVideoRemoved(oldVid);
        }
        /// <summary>
        /// Returns a copy of the ids taken under the lock, so it stays stable while the table
        /// changes.
        /// </summary>
        public List<string> getCallsIDs()
        {
            callsLock.AcquireReaderLock(-1);
            List<string> tmpList = calls.Keys.ToList();
            callsLock.ReleaseReaderLock();
            return tmpList;
        }
        /// <summary>
        /// Returns the stored copy for the id, or null when the id is unknown.
        /// </summary>
        public object getCallInfo(string callID)
        {
            callsLock.AcquireReaderLock(-1);
            object ret = null;
            if (calls.ContainsKey(callID))
                ret = calls[callID];
            callsLock.ReleaseReaderLock();
            return ret;
        }
    }
}
