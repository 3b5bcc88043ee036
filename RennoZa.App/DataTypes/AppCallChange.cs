/*
 * Works out which UI and media actions a call needs by comparing the previous snapshot of the call
 * with the current one. Each AppCallInfo owns one instance bound to itself, and getActions sets
 * boolean action flags from differences in its currState, the offerer flag and the remote video
 * count. Flags are mostly only ever set to true here, so the caller has to run ClearActions
 * between updates to avoid acting again on old results. CopyTo carries the flags into another call
 * snapshot's instance.
 */
using RennoZa.App.Enums;

namespace RennoZa.App.DataTypes
{
    public class AppCallChange
    {
        /// <summary>
        /// The call this instance belongs to. If it is null, which is what the parameterless
        /// constructor leaves, getActions does nothing and returns false.
        /// </summary>
        private AppCallInfo conn;

        public bool answerRinging;
        public bool showPad;
        public bool hidePad;

        public bool connectAudio;
        public bool disconnectAudio;

        public bool connectVideo;
        public bool askCanVideo;
        public bool disconnectVideo;
        public bool incomingVideoRequest;

        public bool startRecording;
        public bool stopRecording;

        public bool merge;
        public bool split;
        public bool doLocalHold;
        public bool doLocalUnhold;
        public bool doRemoteHold;
        public bool doRemoteUnhold;
        public bool addToConference;
        public bool reject;

        public bool holdOthersIfRequired;

        public AppCallChange()
        {
        }

        public AppCallChange(AppCallInfo newConn)
        {
            this.conn = newConn;
        }

        /// <summary>
        /// prevConn is the earlier snapshot of the same call and must not be null. Returns false,
        /// with no flags changed, when there is no call or when the offerer changed on a call whose
        /// local and remote info compare equal. Otherwise it returns true.
        /// </summary>
        public bool getActions(ref AppCallInfo prevConn)
        {
            if (conn == null)
            {
                return false;
            }

            // string.Compare here is culture-sensitive; a result of 0 means the two strings count
            // as equal.
            if ((prevConn.rem_offerer != conn.rem_offerer) && (string.Compare(conn.local_info, conn.remote_info) == 0))
            {
                return false;
            }

            // HasOffererChanged is written on every pass, true only if the offerer flipped while
            // neither side holds the call.
            if ((prevConn.rem_offerer != conn.rem_offerer) && (conn.currState.IsLocalHold == false) && (conn.currState.IsRemoteHold == false))
            {
                conn.currState.HasOffererChanged = true;
            }
            else
            {
                conn.currState.HasOffererChanged = false;
            }

            // A new call always opens the pad; only incoming new calls also ask for ringing to be
            // answered.
            if ((conn.currState.IsNew == true))
            {
                if (conn.currState.IsIncoming == true)
                {
                    answerRinging = true;
                    // Called each time a new incoming call is seen, before any other flag is set.
                    AppCenter.Instance.KillScreenServerIfActive();
                }
                showPad = true;
            }


            // Hold transitions are detected only if the previous snapshot was already confirmed,
            // so hold changes seen before confirmation raise no action.
            if (prevConn.currState.IsConfirmed == true)
            {
                if ((prevConn.currState.IsLocalHold == false) && (conn.currState.IsLocalHold == true))
                {
                    doLocalHold = true;
                }
                if ((prevConn.currState.IsLocalHold == true) && (conn.currState.IsLocalHold == false))
                {
                    doLocalUnhold = true;
                }
                if ((prevConn.currState.IsRemoteHold == false) && (conn.currState.IsRemoteHold == true))
                {
                    doRemoteHold = true;
                }
                // An ended call also counts as remote unhold, so the remote-hold state is released
                // when the call ends.
                if (((prevConn.currState.IsRemoteHold == true) && (conn.currState.IsRemoteHold == false)) || (conn.currState.IsEnded == true))
                {
                    doRemoteUnhold = true;
                }
            }

            // Unlike most flags this one is recalculated every pass: true only while the call is
            // connecting.
            if (conn.currState.IsConnecting == true)
            {
                holdOthersIfRequired = true;
            }
            else
            {
                holdOthersIfRequired = false;
            }

            // Audio is connected only after a media update with both audio directions present, and
            // only if no hold was detected in this same pass; a hold found above suppresses it.
            if ((conn.reqMediaState == true) && (conn.currState.HasRemoteAudio == true) && (conn.currState.HasLocalAudio == true))
            {
                if ((doLocalHold == false) && (doRemoteHold == false))
                {
                    connectAudio = true;
                }
            }

            // Video is connected when the remote side has active video, video is not running yet
            // and it is allowed, under the same hold rule as audio.
            if ((conn.reqMediaState == true) && (conn.currState.HasRemoteVideoActive == true) && (conn.currState.IsActiveVideo == false) && (conn.currState.IsVideoAllowed == true))
            {
                if ((doLocalHold == false) && (doRemoteHold == false))
                {
                    connectVideo = true;
                }
            }

            if ((conn.reqMediaState == true) && (conn.currState.HasRemoteVideo == true) && (conn.currState.IsVideoAllowed == false))
            {
                if ((doLocalHold == false) && (doRemoteHold == false))
                {
                    // Asks for permission only on a fresh appearance of remote video: the remote
                    // count rising from 0 to above 0, or remote active video turning on. It also
                    // clears a connectVideo left over from an earlier pass.
                    if (((conn.rem_vid_cnt > 0) && (prevConn.rem_vid_cnt == 0))
                        || ((prevConn.currState.HasRemoteVideoActive == false) && (conn.currState.HasRemoteVideoActive == true)))
                    {
                        askCanVideo = true;
                        connectVideo = false;
                    }
                }
            }

            // Running video is stopped once it is no longer allowed or the remote side stops
            // sending it.
            if ((conn.currState.IsConfirmed == true) && (conn.currState.IsActiveVideo == true))
            {
                if ((conn.currState.IsVideoAllowed == false) || (conn.currState.HasRemoteVideoActive == false))
                {
                    disconnectVideo = true;
                }
            }

            // A new local or remote hold on a confirmed call tears down both audio and video.
            if ((conn.currState.IsConfirmed == true))
            {
                if ((doLocalHold == true) || (doRemoteHold == true))
                {
                    disconnectAudio = true;
                    disconnectVideo = true;
                }
            }

            // On end only the media that are actually active are disconnected; hidePad is set on
            // its own just below.
            if ((conn.currState.IsEnded == true))
            {
                if (conn.currState.IsActiveAudio == true)
                {
                    disconnectAudio = true;
                }
                if (conn.currState.IsActiveVideo == true)
                {
                    disconnectVideo = true;
                }

            }

            if ((conn.currState.IsEnded == true))
            {
                hidePad = true;
            }

            // addToConference comes from the engine info in AppCallInfo.copyAppCallInfo; it is
            // dropped once the call is already in a conference so it is not added twice.
            if (conn.currState.IsInConference == true)
            {
                addToConference = false;
            }

            return true;
        }

        /// <summary>
        /// Copies the action flags into newACC. addToConference and reject are not copied, and the
        /// call reference stays with each instance.
        /// </summary>
        public void CopyTo(ref AppCallChange newACC)
        {
            newACC.answerRinging = this.answerRinging;
            newACC.showPad = this.showPad;
            newACC.hidePad = this.hidePad;

            newACC.connectAudio = this.connectAudio;
            newACC.disconnectAudio = this.disconnectAudio;

            newACC.connectVideo = this.connectVideo;
            newACC.disconnectVideo = this.disconnectVideo;
            newACC.incomingVideoRequest = this.incomingVideoRequest;

            newACC.startRecording = this.startRecording;
            newACC.stopRecording = this.stopRecording;

            newACC.merge = this.merge;
            newACC.split = this.split;

            newACC.doLocalHold = this.doLocalHold;
            newACC.doLocalUnhold = this.doLocalUnhold;
            newACC.doRemoteHold = this.doRemoteHold;
            newACC.doRemoteUnhold = this.doRemoteUnhold;

            newACC.holdOthersIfRequired = this.holdOthersIfRequired;
            newACC.askCanVideo = this.askCanVideo;
        }

        /// <summary>
        /// Resets the flags that getActions sets, apart from askCanVideo, addToConference and
        /// reject, which keep their values.
        /// </summary>
        public void ClearActions()
        {
            answerRinging = false;
            showPad = false;
            hidePad = false;

            connectAudio = false;
            disconnectAudio = false;

            connectVideo = false;
            disconnectVideo = false;
            startRecording = false;
            incomingVideoRequest = false;
            stopRecording = false;

            merge = false;
            split = false;

            doLocalHold = false;
            doLocalUnhold = false;
            doRemoteHold = false;
            doRemoteUnhold = false;

            holdOthersIfRequired = false;
        }
    }
}
