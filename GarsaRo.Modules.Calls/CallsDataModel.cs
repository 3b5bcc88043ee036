/*
 * Keeps the call lists that the calls view binds to in step with the calls manager, which calls
 * the ICallsClient methods once this model has registered on import. An added call becomes a
 * CallDataModel entry in ActiCalls, an update goes to the matching entry, and a removal drops
 * entries from the active and suspended lists. When the last call ends, LastCalls keeps the
 * removed active call so getFirstCall can still return it. Each entry is filled by updateData or
 * updateVoicemailData, chosen by the call name. Video events go to a PanelVideoConf that the
 * PnlVideo setter creates inside the host panel.
 */
using Microsoft.Practices.Prism.ViewModel;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Threading;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Calls
{
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[Export]
	public class CallsDataModel : NotificationObject, ICallsClient
	{
        /// <summary>
        /// Used by addCall to create entries; because CallDataModel is a NonShared export, each
        /// GetExportedValue returns a fresh model with its own imports satisfied.
        /// </summary>
        private CompositionContainer mCompCont;
        [Import]
        public CompositionContainer CompCont { get { return mCompCont; } set { mCompCont = value; } }

        /// <summary>
        /// On import the model registers with the calls manager, so its lists follow the calls.
        /// </summary>
        private ICallsManager mCallsMan;
        [Import]
        public ICallsManager CallsMan { get { return mCallsMan; } set { mCallsMan = value; mCallsMan.registerClient(this); } }

        /// <summary>
        /// Ordinary non-thread-safe collection, so UI bindings see changes; the lock below guards
        /// only getActiveCalls and getActiveCallsCount.
        /// </summary>
        private ObservableCollection<CallDataModel> mActiCalls = new ObservableCollection<CallDataModel>();
        private ReaderWriterLock actiLock = new ReaderWriterLock();
		public ObservableCollection<CallDataModel> ActiCalls
		{
            get { return mActiCalls; }

			set
			{
				mActiCalls = value;
			}
		}
        /// <summary>
        /// Returns a separate list, so callers can enumerate it while ActiCalls changes; the
        /// entries in it are still the live models.
        /// </summary>
        public List<CallDataModel> getActiveCalls()
        {
            actiLock.AcquireReaderLock(-1);
            var out1 = ActiCalls.Select(v => v).ToList();
            actiLock.ReleaseLock();
            return out1;
        }
        public int getActiveCallsCount()
        {
            actiLock.AcquireReaderLock(-1);
            int out1 = ActiCalls.Count;
            actiLock.ReleaseLock();
            return out1;
        }
        /// <summary>
        /// Searched by findCall, ContainsCall and removeCall, but no method in this class adds to
        /// it.
        /// </summary>
        private ObservableCollection<CallDataModel> mSuspCalls = new ObservableCollection<CallDataModel>();
		public ObservableCollection<CallDataModel> SuspCalls
		{
            get { return mSuspCalls; }

			set
			{
				mSuspCalls = value;
			}
		}
		/// <summary>
		/// Holds call ids; removeCall drops the id of each active call it removes.
		/// </summary>
		private ObservableCollection<string> mRecordings = new ObservableCollection<string>();
		public ObservableCollection<string> Recordings
		{
            get { return mRecordings; }

			set
			{
				mRecordings = value;
			}
		}
        /// <summary>
        /// Through this class's methods it holds at most one call: addCall clears it when a new
        /// call is added, and removeCall refills it when no active or suspended call remains.
        /// </summary>
        private ObservableCollection<CallDataModel> mLastCalls = new ObservableCollection<CallDataModel>();
        public ObservableCollection<CallDataModel> LastCalls
        {
            get { return mLastCalls; }

            set
            {
                mLastCalls = value;
            }
        }
        /// <summary>
        /// Set by the calls view with the panel it hosts: a PanelVideoConf docked in it shows each
        /// call's video and the local preview.
        /// </summary>
        private System.Windows.Forms.Panel mPnlVideo;
        private RennoZa.CommApp.Video.PanelVideoConf mPnlOV;
        public System.Windows.Forms.Panel PnlVideo
        {
            get { return mPnlVideo; }
            // Each set creates a new PanelVideoConf, docks it to fill the given panel and makes it
            // the target of ResizeVideo, onVideoAdded and onVideoRemoved, which all need this
            // setter to have run first.
            set
            {
                mPnlVideo = value;
                mPnlOV = new RennoZa.CommApp.Video.PanelVideoConf();
                mPnlVideo.Controls.Add(mPnlOV);
                mPnlOV.Dock = System.Windows.Forms.DockStyle.Fill;
            }
        }
        public void ResizeVideo()
        {
            mPnlOV.resizeVid();
        }
        
        public CallsDataModel()
		{
		}
        /// <summary>
        /// Looks only in the active and suspended lists, so a call held only in LastCalls counts as
        /// not contained.
        /// </summary>
        public bool ContainsCall(string callID)
        {
            foreach (CallDataModel cd in mActiCalls)
                if (cd.CallID == callID)
                    return true;
            foreach (CallDataModel cd in mSuspCalls)
                if (cd.CallID == callID)
                    return true;
            return false;
        }
        /// <summary>
        /// Searches the active list first, then the suspended one, and returns null when neither
        /// holds the id.
        /// </summary>
        private CallDataModel findCall(string callId)
        {
            CallDataModel ret = null;
            foreach (CallDataModel call in mActiCalls)
                if (call.CallID == callId)
                {
                    ret = call;
                    break;
                }
            if (ret == null)
            {
                foreach (CallDataModel call in mSuspCalls)
                    if (call.CallID == callId)
                    {
                        ret = call;
                        break;
                    }
            }
            return ret;
        }

        /// <summary>
        /// Priority is active, then suspended, then the last ended call; null when all three are
        /// empty.
        /// </summary>
        public CallDataModel getFirstCall()
        {
            if (mActiCalls != null  && mActiCalls.Count > 0)
                return mActiCalls.FirstOrDefault();
            else if (mSuspCalls != null  && mSuspCalls.Count > 0)
                return mSuspCalls.FirstOrDefault();
            else if (mLastCalls != null  && mLastCalls.Count > 0)
                return mLastCalls.FirstOrDefault();
            return null;
        }
		/// <summary>
		/// An id already held is handled as an update of the existing entry. A new id gets a fresh
		/// model appended to ActiCalls and clears LastCalls, replacing the previously ended call.
		/// </summary>
		public void addCall(RennoZa.App.DataTypes.AppCallInfo call)
		{
            CallDataModel actiCus = findCall(call.call_id);

            if (actiCus == null)
            {
                actiCus = CompCont.GetExportedValue<CallDataModel>();
                ActiCalls.Add(actiCus);
                mLastCalls.Clear();
            }
            updateLocallCall(actiCus, call);
		}
        public void updateCall(RennoZa.App.DataTypes.AppCallInfo call)
        {
            CallDataModel actiCus = findCall(call.call_id);
            // Ids missing from the active and suspended lists are ignored, so an update never
            // creates a model.
            if (actiCus == null) return;
            updateLocallCall(actiCus, call);
        }
		/// <summary>
		/// Matches are collected first and removed afterwards, because removing from an
		/// ObservableCollection while enumerating it throws.
		/// </summary>
		public void removeCall(string callID)
		{
            List<CallDataModel> removeList = new List<CallDataModel>();
			foreach (CallDataModel call in mActiCalls)
			{
				if (call.CallID == callID)
				{
                    removeList.Add(call);
				}
			}
            foreach (CallDataModel call in removeList)
            {
                mActiCalls.Remove(call);
                if (mRecordings.Contains(call.CallID))
                    Recordings.Remove(call.CallID);
            }
            List<CallDataModel> suspRemList = new List<CallDataModel>();
            foreach (CallDataModel call in mSuspCalls)
            {
                if (call.CallID == callID)
                    suspRemList.Add(call);
            }
            foreach (CallDataModel call in suspRemList)
            {
                SuspCalls.Remove(call);
            }
            // The call is kept only when this removal emptied both lists and an active call was
            // actually removed. Ending the only active call leaves it as the single LastCalls
            // entry, while removing a suspended call never fills LastCalls.
            if (mActiCalls.Count == 0 && mSuspCalls.Count == 0 && removeList.Count > 0)
            {
                mLastCalls.Clear();
                mLastCalls.Add(removeList[0]);
            }
        }
        private void updateLocallCall(CallDataModel lCall, RennoZa.App.DataTypes.AppCallInfo call)
        {
            // Names starting with "950msg" take the voicemail path; every other call, including
            // one with an empty name, goes to updateData.
            if (call != null && !string.IsNullOrEmpty(call.name) && call.name.IndexOf("950msg") == 0)
            {
                lCall.updateVoicemailData(call);
            }
            else
            {
                lCall.updateData(call);
            }
        }

        #region ICallsClient
        /// <summary>
        /// Each of these handlers ignores arguments that are not AppCallInfo.
        /// </summary>
        public void onCallAdded(object cnt)
        {
            if (cnt is RennoZa.App.DataTypes.AppCallInfo)
                addCall(cnt as RennoZa.App.DataTypes.AppCallInfo);
        }
        public void onCallUpdate(object cnt)
        {
            if (cnt is RennoZa.App.DataTypes.AppCallInfo)
                updateCall(cnt as RennoZa.App.DataTypes.AppCallInfo);
        }
        public void onCallRemoved(object cnt)
        {
            if (cnt is RennoZa.App.DataTypes.AppCallInfo)
                removeCall((cnt as RennoZa.App.DataTypes.AppCallInfo).call_id);
        }
        /// <summary>
        /// Owned means present in the active or suspended list.
        /// </summary>
        public bool ownsCall(string callID)
        {
            return ContainsCall(callID);
        }
        /// <summary>
        /// Video events come on the UI thread (the RennoZa module's ViewConnectVideoShortModel). The local camera
        /// alone, shown by the profile and record views, comes without a call and is not shown here.
        /// </summary>
        public void onVideoAdded(object newVid)
        {
            RennoZa.App.DataTypes.ConnectVideoData theVid = newVid as RennoZa.App.DataTypes.ConnectVideoData;
            if (theVid.callInfo == null)
                return;
            // The remote video and the local preview are both registered under the call id, and
            // then the panel is resized to fit them.
            mPnlOV.addVid(theVid.callInfo.call_id, theVid.vidPtr, theVid.vidList);
            mPnlOV.addPrev(theVid.callInfo.call_id, theVid.prevPtr, theVid.vidList);
            mPnlOV.resizeVid();
        }
        public void onVideoRemoved(object oldVid)
        {
            // Takes both the remote video and the preview of that call off the panel.
            RennoZa.App.DataTypes.DisconnectVideoData theVid = oldVid as RennoZa.App.DataTypes.DisconnectVideoData;
            mPnlOV.removeVid(theVid.call_id, theVid.vidList);
            mPnlOV.removePrev(theVid.call_id, theVid.vidList);
        }
        #endregion
	}
}
