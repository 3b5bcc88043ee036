// Stand-in for the pjsip 2.x engine (pjsua-lib, pjmedia, pjlib): the C functions SipEngine calls,
// kept in one managed class. There is no network, sound or video. What a server or a remote party
// would answer comes from here: a registration succeeds (200 OK) after a registrar round trip; a
// call placed is answered (180, 200, ACK) with one audio stream; re-INVITEs (hold, unhold, a video
// offer) are accepted, audio only; a transfer's REFER is accepted and the call then ends; requests
// sent outside a call (MESSAGE, INFO) and PUBLISH/SUBSCRIBE get 200 OK. Nothing ever comes in
// unasked (MESSAGE, NOTIFY, DTMF): those are raised through ClassPhone's fields; an incoming call
// is brought by ClassPhone.IncomingCall (pjsua_call_incoming).
// Sound ports are conference bridge slots only: a WAV player lasts as long as its data while it is
// connected to a sink, a recorder writes silence for as long as a source is connected to it.
// Callbacks run one after another on the engine's worker thread.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace SipEngine
{
    internal static unsafe class NativeMethods
    {
        public const int PJ_SUCCESS = 0;
        public const int PJ_EINVAL = 70004;
        public const int PJ_ENOTFOUND = 70006;
        public const int PJ_ETOOMANY = 70010;
        public const int PJ_EINVALIDOP = 70013;
        public const int PJSUA_INVALID_ID = -1;
        public const int PJSUA_MAX_ACC = 8;
        public const int PJSUA_MAX_CALLS = 20;
        public const int PJMEDIA_MAX_SDP_MEDIA = 16;
        public const int CLOCK_RATE = 16000;   // bridge clock; recordings are 16 kHz mono 16-bit
        private const int REGISTRAR_ROUND_TRIP_MS = 100;

        private class Job { public long due; public long seq; public Action run; }
        private class Acc { public string uri, reg_uri, status_text; public int expires, status; public bool registered, online; }
        private class Call
        {
            public int id, acc_id, role, last_status, conf_slot = -1;
            public string local_info, remote_info, call_id, last_status_text;
            public pjsip_inv_state state;
            public pjsua_call_media_status media_status;
            public pjmedia_dir media_dir;
            public bool video, ended;
            public object user_data;
        }
        private class Port { public float rx_level = 1, tx_level = 1; }
        private class Player
        {
            public int id, slot, rate;
            public long length_ms, pos_ms, started = -1;
            public Job eof;
            public void* eof_data;
            public pjmedia_wav_player_eof_cb2 eof_cb2;
        }
        private class Recorder { public int id, slot; public string file; public long recorded_ms, started = -1; }

        private static readonly object lck = new object();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static readonly List<Job> jobs = new List<Job>();
        private static long jobSeq;
        private static Thread worker;
        private static bool created;
        private static pjsua_callback cb;
        private static pjsip_module_on_tx_request txRequestCb;
        private static pjsip_evsub_on_rx_notify rxNotifyCb;
        private static Acc[] accs = new Acc[PJSUA_MAX_ACC];
        private static int defaultAcc = PJSUA_INVALID_ID;
        private static Call[] calls = new Call[PJSUA_MAX_CALLS];
        private static Dictionary<int, Port> ports = new Dictionary<int, Port>();
        private static HashSet<long> links = new HashSet<long>();
        private static Dictionary<int, Player> players = new Dictionary<int, Player>();
        private static Dictionary<int, Recorder> recorders = new Dictionary<int, Recorder>();
        private static Dictionary<IntPtr, Job> timers = new Dictionary<IntPtr, Job>();
        private static List<pjsua_codec_info> codecs = new List<pjsua_codec_info>();
        private static List<pjsua_codec_info> vidCodecs = new List<pjsua_codec_info>();
        private static readonly string[] audDevs = { "Default sound device" };
        private static readonly string[] vidDevs = { "Default camera" };
        private static int captureDev = -1, playbackDev = -2, previewDev = PJSUA_INVALID_ID;

        #region pjlib: memory, log, threads, timers

        public static void* malloc(uint size)
        {
            return Marshal.AllocHGlobal((int)size).ToPointer();
        }

        public static void free(void* ptr)
        {
            Marshal.FreeHGlobal((IntPtr)ptr);
        }

        /// <summary>
        /// The level is ignored in this stub, unlike pjlib, where it sets the highest level of log
        /// message that is still written.
        /// </summary>
        public static void pj_log_set_level(int level)
        {
        }

        /// <summary>
        /// Nothing is registered in this stub, which always returns success, whereas pjlib records
        /// the calling thread so that a thread it did not create may call into the library.
        /// </summary>
        public static int pj_thread_register()
        {
            return PJ_SUCCESS;
        }

        /// <summary>
        /// The callback is stored but never called in this stub, unlike pjsip, where a registered
        /// module's on_tx_request sees each outgoing request before it is sent.
        /// </summary>
        public static int pjsip_endpt_register_module(pjsip_module_on_tx_request on_tx_request)
        {
            txRequestCb = on_tx_request;
            return PJ_SUCCESS;
        }

        /** Calls back after delay_ms on the worker thread; entry->id is 1 while scheduled. */
        public static int pjsip_endpt_schedule_timer(pj_timer_entry* entry, int delay_ms, pj_timer_heap_callback callback)
        {
            IntPtr key = (IntPtr)entry;
            lock (lck)
            {
                if (!created || entry->id != 0)
                {
                    return PJ_EINVALIDOP;
                }
                entry->id = 1;
                timers[key] = Post(delay_ms, () =>
                {
                    lock (lck)
                    {
                        if (!timers.Remove(key))
                        {
                            return;
                        }
                    }
                    callback(null, (pj_timer_entry*)key);
                });
            }
            return PJ_SUCCESS;
        }

        public static int pjsip_endpt_cancel_timer(pj_timer_entry* entry)
        {
            lock (lck)
            {
                Job job;
                if (timers.TryGetValue((IntPtr)entry, out job))
                {
                    timers.Remove((IntPtr)entry);
                    jobs.Remove(job);
                }
                entry->id = 0;
            }
            return PJ_SUCCESS;
        }

        #endregion

        #region pjsua: life cycle

        /** Creates the engine; an engine still alive from an earlier create is destroyed first. */
        public static int pjsua_create()
        {
            lock (lck)
            {
                DestroyLocked();
                created = true;
                codecs.Add(new pjsua_codec_info { codec_id = "PCMU/8000/1", priority = 128 });
                codecs.Add(new pjsua_codec_info { codec_id = "T140/1000/1", priority = 0 });
                codecs.Add(new pjsua_codec_info { codec_id = "red/1000/1", priority = 0 });
                vidCodecs.Add(new pjsua_codec_info { codec_id = "H264/97", priority = 128 });
            }
            return PJ_SUCCESS;
        }

        /// <summary>
        /// log_level is ignored in this stub, while pjsua_init applies the logging settings it is
        /// given.
        /// </summary>
        public static int pjsua_init(pjsua_callback callbacks, int log_level)
        {
            lock (lck)
            {
                if (!created)
                {
                    return PJ_EINVALIDOP;
                }
                cb = callbacks;
            }
            return PJ_SUCCESS;
        }

        /** Starts the worker thread and opens the sound device as bridge slot 0. */
        public static int pjsua_start()
        {
            lock (lck)
            {
                if (!created)
                {
                    return PJ_EINVALIDOP;
                }
                if (!ports.ContainsKey(0))
                {
                    AddPort();
                }
                worker = new Thread(WorkerLoop);
                worker.Name = "pjsua worker";
                worker.IsBackground = true;
                worker.Start();
            }
            return PJ_SUCCESS;
        }

        /** Drops pending work and everything created; recordings are closed. No callback follows. */
        public static int pjsua_destroy()
        {
            lock (lck)
            {
                DestroyLocked();
            }
            return PJ_SUCCESS;
        }

        private static void DestroyLocked()
        {
            foreach (Recorder r in new List<Recorder>(recorders.Values))
            {
                pjsua_recorder_destroy(r.id);
            }
            created = false;
            worker = null;
            jobs.Clear();
            Monitor.PulseAll(lck);
            cb = null;
            txRequestCb = null;
            rxNotifyCb = null;
            accs = new Acc[PJSUA_MAX_ACC];
            defaultAcc = PJSUA_INVALID_ID;
            calls = new Call[PJSUA_MAX_CALLS];
            ports.Clear();
            links.Clear();
            players.Clear();
            timers.Clear();
            codecs.Clear();
            vidCodecs.Clear();
            previewDev = PJSUA_INVALID_ID;
        }

        private static Job Post(int delay_ms, Action run)
        {
            lock (lck)
            {
                Job job = new Job();
                job.due = clock.ElapsedMilliseconds + delay_ms;
                job.seq = jobSeq++;
                job.run = run;
                jobs.Add(job);
                Monitor.PulseAll(lck);
                return job;
            }
        }

        /** Runs due jobs in time order (then in posting order), outside the lock. */
        private static void WorkerLoop()
        {
            while (true)
            {
                Job next = null;
                lock (lck)
                {
                    while (next == null)
                    {
                        if (worker != Thread.CurrentThread)
                        {
                            return;
                        }
                        foreach (Job job in jobs)
                        {
                            if (next == null || job.due < next.due || (job.due == next.due && job.seq < next.seq))
                            {
                                next = job;
                            }
                        }
                        if (next == null)
                        {
                            Monitor.Wait(lck);
                            continue;
                        }
                        long wait = next.due - clock.ElapsedMilliseconds;
                        if (wait > 0)
                        {
                            next = null;
                            Monitor.Wait(lck, (int)wait);
                            continue;
                        }
                        jobs.Remove(next);
                    }
                }
                next.run();
            }
        }

        private static string NewCallId()
        {
            return Guid.NewGuid().ToString("N");
        }

        #endregion

        #region pjsua: accounts and presence

        /// <summary>
        /// Only these two fields are set and the rest stays zero in this stub, while pjsua fills
        /// the whole config with its defaults, a registration timeout among them.
        /// </summary>
        public static void pjsua_acc_config_default(pjsua_acc_config* cfg)
        {
            *cfg = new pjsua_acc_config();
            cfg->ice_max_host_cands = -1;
            cfg->ice_always_update = 1;
        }

        /** Adds an account; with registration the registrar answers 200 OK (on_reg_state). */
        public static int pjsua_acc_add(pjsua_acc_config* cfg, string id, string reg_uri, bool register, int expires, out int acc_id)
        {
            acc_id = PJSUA_INVALID_ID;
            lock (lck)
            {
                if (!created || String.IsNullOrEmpty(id))
                {
                    return PJ_EINVAL;
                }
                int i = Array.IndexOf(accs, null);
                if (i < 0)
                {
                    return PJ_ETOOMANY;
                }
                Acc acc = new Acc();
                acc.uri = id;
                acc.reg_uri = reg_uri;
                acc.expires = (expires > 0) ? expires : 300;
                accs[i] = acc;
                if (defaultAcc == PJSUA_INVALID_ID)
                {
                    defaultAcc = i;
                }
                acc_id = i;
                if (register && !String.IsNullOrEmpty(reg_uri))
                {
                    Register(i, acc, true);
                }
            }
            return PJ_SUCCESS;
        }

        private static void Register(int acc_id, Acc acc, bool renew)
        {
            Post(REGISTRAR_ROUND_TRIP_MS, () =>
            {
                pjsua_callback c;
                lock (lck)
                {
                    if (accs[acc_id] != acc)
                    {
                        return;
                    }
                    acc.status = (int)pjsip_status_code.PJSIP_SC_OK;
                    acc.status_text = "OK";
                    acc.registered = renew;
                    c = cb;
                }
                if (c != null && c.on_reg_state != null)
                {
                    c.on_reg_state(acc_id);
                }
            });
        }

        private static Acc GetAcc(int acc_id)
        {
            return (created && acc_id >= 0 && acc_id < accs.Length) ? accs[acc_id] : null;
        }

        public static int pjsua_acc_del(int acc_id)
        {
            lock (lck)
            {
                if (GetAcc(acc_id) == null)
                {
                    return PJ_EINVAL;
                }
                accs[acc_id] = null;
                if (defaultAcc == acc_id)
                {
                    defaultAcc = PJSUA_INVALID_ID;
                }
            }
            return PJ_SUCCESS;
        }

        public static int pjsua_acc_set_registration(int acc_id, int renew)
        {
            lock (lck)
            {
                Acc acc = GetAcc(acc_id);
                if (acc == null)
                {
                    return PJ_EINVAL;
                }
                if (String.IsNullOrEmpty(acc.reg_uri))
                {
                    return PJ_EINVALIDOP;
                }
                Register(acc_id, acc, renew != 0);
            }
            return PJ_SUCCESS;
        }

        public static int pjsua_acc_set_online_status(int acc_id, int is_online)
        {
            return pjsua_acc_set_online_status2(acc_id, is_online, null);
        }

        /** Sets the presence status; a PUBLISH carrying the note is accepted by the server. */
        public static int pjsua_acc_set_online_status2(int acc_id, int is_online, string note)
        {
            lock (lck)
            {
                Acc acc = GetAcc(acc_id);
                if (acc == null)
                {
                    return PJ_EINVAL;
                }
                acc.online = (is_online != 0);
            }
            return PJ_SUCCESS;
        }

        public static int pjsua_acc_set_default(int acc_id)
        {
            lock (lck)
            {
                if (GetAcc(acc_id) == null)
                {
                    return PJ_EINVAL;
                }
                defaultAcc = acc_id;
            }
            return PJ_SUCCESS;
        }

        public static int pjsua_acc_get_info(int acc_id, out pjsua_acc_info info)
        {
            info = new pjsua_acc_info();
            lock (lck)
            {
                Acc acc = GetAcc(acc_id);
                if (acc == null)
                {
                    return PJ_EINVAL;
                }
                info.id = acc_id;
                info.is_default = (acc_id == defaultAcc) ? 1 : 0;
                info.acc_uri = acc.uri;
                info.has_registration = String.IsNullOrEmpty(acc.reg_uri) ? 0 : 1;
                info.expires = acc.registered ? acc.expires : -1;
                info.status = (pjsip_status_code)acc.status;
                info.status_text = acc.status_text;
                info.online_status = acc.online ? 1 : 0;
                info.online_status_text = acc.online ? "Online" : "Offline";
            }
            return PJ_SUCCESS;
        }

        /** SUBSCRIBE to a presence list; the server accepts it. Its NOTIFYs would come from the network. */
        public static int pjsua_pres_subscribe(int acc_id, string uri, pjsip_evsub_on_rx_notify on_rx_notify)
        {
            lock (lck)
            {
                if (GetAcc(acc_id) == null || String.IsNullOrEmpty(uri))
                {
                    return PJ_EINVAL;
                }
                rxNotifyCb = on_rx_notify;
            }
            return PJ_SUCCESS;
        }

        /** Sends a request outside a call (MESSAGE, INFO); its 200 OK comes through on_request_status. */
        public static int pjsua_acc_send_request(int acc_id, string dest_uri, string method, string body, int token, out string request_call_id)
        {
            request_call_id = null;
            lock (lck)
            {
                if (GetAcc(acc_id) == null || String.IsNullOrEmpty(dest_uri))
                {
                    return PJ_EINVAL;
                }
                string cid = NewCallId();
                request_call_id = cid;
                Post(0, () =>
                {
                    pjsua_callback c = cb;
                    if (c != null && c.on_request_status != null)
                    {
                        c.on_request_status(acc_id, dest_uri, method, token, pjsip_status_code.PJSIP_SC_OK, "OK", cid);
                    }
                });
            }
            return PJ_SUCCESS;
        }

        #endregion

        #region pjsua: calls

        private static Call GetCall(int call_id)
        {
            return (created && call_id >= 0 && call_id < calls.Length) ? calls[call_id] : null;
        }

        private static bool IsConfirmed(Call c)
        {
            return c != null && !c.ended && c.state == pjsip_inv_state.PJSIP_INV_STATE_CONFIRMED;
        }

        /** Places a call; the remote party rings (180), answers (200) and the media comes up. */
        public static int pjsua_call_make_call(int acc_id, string dst_uri, bool video, object user_data, out int call_id)
        {
            call_id = PJSUA_INVALID_ID;
            lock (lck)
            {
                Acc acc = GetAcc(acc_id);
                if (acc == null || String.IsNullOrEmpty(dst_uri))
                {
                    return PJ_EINVAL;
                }
                int i = Array.IndexOf(calls, null);
                if (i < 0)
                {
                    return PJ_ETOOMANY;
                }
                Call c = new Call();
                c.id = i;
                c.acc_id = acc_id;
                c.role = 0;
                c.local_info = acc.uri;
                c.remote_info = dst_uri;
                c.call_id = NewCallId();
                c.video = video;
                c.user_data = user_data;
                calls[i] = c;
                call_id = i;
                Step(c, pjsip_inv_state.PJSIP_INV_STATE_CALLING, 0, null);
                Step(c, pjsip_inv_state.PJSIP_INV_STATE_EARLY, 180, "Ringing");
                Answered(c);
            }
            return PJ_SUCCESS;
        }

        /** An INVITE from the network: a call to the account arrives and waits here (INCOMING). */
        public static int pjsua_call_incoming(int acc_id, string from_uri, bool video, object user_data, out int call_id)
        {
            call_id = PJSUA_INVALID_ID;
            lock (lck)
            {
                Acc acc = GetAcc(acc_id);
                int i = Array.IndexOf(calls, null);
                if (acc == null || String.IsNullOrEmpty(from_uri) || i < 0)
                {
                    return (i < 0) ? PJ_ETOOMANY : PJ_EINVAL;
                }
                Call c = new Call();
                c.id = i;
                c.acc_id = acc_id;
                c.role = 1;
                c.local_info = acc.uri;
                c.remote_info = from_uri;
                c.call_id = NewCallId();
                c.video = video;
                c.user_data = user_data;
                calls[i] = c;
                call_id = i;
                Step(c, pjsip_inv_state.PJSIP_INV_STATE_INCOMING, 0, null);
            }
            return PJ_SUCCESS;
        }

        private static void Answered(Call c)
        {
            Step(c, pjsip_inv_state.PJSIP_INV_STATE_CONNECTING, 200, "OK");
            Step(c, pjsip_inv_state.PJSIP_INV_STATE_CONFIRMED, 200, "OK");
            MediaEvent(c, pjsua_call_media_status.PJSUA_CALL_MEDIA_ACTIVE, pjmedia_dir.PJMEDIA_DIR_ENCODING_DECODING);
        }

        /** Queues a state change of a live call and its on_call_state; the SDP answer comes with CONNECTING. */
        private static void Step(Call c, pjsip_inv_state state, int code, string text)
        {
            Post(0, () =>
            {
                pjsua_callback cbs;
                lock (lck)
                {
                    if (c.ended || calls[c.id] != c)
                    {
                        return;
                    }
                    c.state = state;
                    if (code != 0)
                    {
                        c.last_status = code;
                        c.last_status_text = text;
                    }
                    if (state == pjsip_inv_state.PJSIP_INV_STATE_CONNECTING)
                    {
                        c.media_status = pjsua_call_media_status.PJSUA_CALL_MEDIA_ACTIVE;
                        c.media_dir = pjmedia_dir.PJMEDIA_DIR_ENCODING_DECODING;
                        c.conf_slot = AddPort();
                    }
                    cbs = cb;
                }
                if (cbs != null && cbs.on_call_state != null)
                {
                    cbs.on_call_state(c.id, null);
                }
            });
        }

        private static void MediaEvent(Call c, pjsua_call_media_status status, pjmedia_dir dir)
        {
            Post(0, () =>
            {
                pjsua_callback cbs;
                lock (lck)
                {
                    if (c.ended || calls[c.id] != c)
                    {
                        return;
                    }
                    c.media_status = status;
                    c.media_dir = dir;
                    cbs = cb;
                }
                if (cbs != null && cbs.on_call_media_state != null)
                {
                    cbs.on_call_media_state(c.id);
                }
            });
        }

        /** Ends the call: DISCONNECTED with the given status, then the call id is free again. */
        private static void Disconnect(Call c, int code, string text)
        {
            c.ended = true;
            Post(0, () =>
            {
                pjsua_callback cbs;
                lock (lck)
                {
                    if (calls[c.id] != c)
                    {
                        return;
                    }
                    c.state = pjsip_inv_state.PJSIP_INV_STATE_DISCONNECTED;
                    c.last_status = code;
                    c.last_status_text = text;
                    c.media_status = pjsua_call_media_status.PJSUA_CALL_MEDIA_NONE;
                    c.media_dir = pjmedia_dir.PJMEDIA_DIR_NONE;
                    RemovePort(c.conf_slot);
                    c.conf_slot = PJSUA_INVALID_ID;
                    cbs = cb;
                }
                if (cbs != null && cbs.on_call_state != null)
                {
                    cbs.on_call_state(c.id, null);
                }
                lock (lck)
                {
                    if (calls[c.id] == c)
                    {
                        calls[c.id] = null;
                    }
                }
            });
        }

        /** Answers a call received here: 1xx rings, 2xx connects, 3xx-6xx rejects. */
        public static int pjsua_call_answer(int call_id, int code, bool video)
        {
            lock (lck)
            {
                Call c = GetCall(call_id);
                if (c == null)
                {
                    return PJ_EINVAL;
                }
                if (c.ended || c.role != 1 || c.state >= pjsip_inv_state.PJSIP_INV_STATE_CONNECTING)
                {
                    return PJ_EINVALIDOP;
                }
                if (code < 200)
                {
                    Step(c, pjsip_inv_state.PJSIP_INV_STATE_EARLY, code, "Ringing");
                }
                else if (code < 300)
                {
                    c.video = video;
                    Answered(c);
                }
                else
                {
                    Disconnect(c, code, (code == 302) ? "Moved Temporarily" : "Decline");
                }
            }
            return PJ_SUCCESS;
        }

        /** Hangs up; code 0 picks 200 (answered), 487 (placed, unanswered) or 603 (received). */
        public static int pjsua_call_hangup(int call_id, int code)
        {
            lock (lck)
            {
                Call c = GetCall(call_id);
                if (c == null)
                {
                    return PJ_EINVAL;
                }
                if (c.ended)
                {
                    return PJ_SUCCESS;
                }
                if (code == 0)
                {
                    code = (c.state >= pjsip_inv_state.PJSIP_INV_STATE_CONNECTING) ? 200 : ((c.role == 0) ? 487 : 603);
                }
                Disconnect(c, code, (code == 200) ? "Normal call clearing" : ((code == 487) ? "Request Terminated" : "Decline"));
            }
            return PJ_SUCCESS;
        }

        /** Puts the call on hold (sendonly); the re-INVITE is accepted. */
        public static int pjsua_call_set_hold(int call_id)
        {
            lock (lck)
            {
                Call c = GetCall(call_id);
                if (c == null)
                {
                    return PJ_EINVAL;
                }
                if (!IsConfirmed(c))
                {
                    return PJ_EINVALIDOP;
                }
                MediaEvent(c, pjsua_call_media_status.PJSUA_CALL_MEDIA_LOCAL_HOLD, pjmedia_dir.PJMEDIA_DIR_ENCODING);
            }
            return PJ_SUCCESS;
        }

        /** Re-INVITE: with unhold the media goes back to sendrecv, else it stays as it is. */
        public static int pjsua_call_reinvite(int call_id, int unhold)
        {
            lock (lck)
            {
                Call c = GetCall(call_id);
                if (c == null)
                {
                    return PJ_EINVAL;
                }
                if (!IsConfirmed(c))
                {
                    return PJ_EINVALIDOP;
                }
                if (unhold != 0)
                {
                    MediaEvent(c, pjsua_call_media_status.PJSUA_CALL_MEDIA_ACTIVE, pjmedia_dir.PJMEDIA_DIR_ENCODING_DECODING);
                }
                else
                {
                    MediaEvent(c, c.media_status, c.media_dir);
                }
            }
            return PJ_SUCCESS;
        }

        /** Offers video in a re-INVITE; the remote party answers with audio only. */
        public static int pjsua_call_set_vid_strm(int call_id)
        {
            return pjsua_call_reinvite(call_id, 0);
        }

        /** The window of the call's incoming video; no call here ever has a video stream. */
        public static int pjsua_call_get_vid_win(int call_id)
        {
            return PJSUA_INVALID_ID;
        }

        /// <summary>
        /// No digits are sent in this stub, which only checks the call's state; pjsua sends the
        /// digits on the call's audio stream as RFC 2833 events.
        /// </summary>
        public static int pjsua_call_dial_dtmf(int call_id, string digits)
        {
            lock (lck)
            {
                Call c = GetCall(call_id);
                if (c == null || String.IsNullOrEmpty(digits))
                {
                    return PJ_EINVAL;
                }
                return (IsConfirmed(c) && c.media_status == pjsua_call_media_status.PJSUA_CALL_MEDIA_ACTIVE) ? PJ_SUCCESS : PJ_EINVALIDOP;
            }
        }

        /** Sends a request inside the call (INFO, MESSAGE); the remote party answers 200 OK. */
        public static int pjsua_call_send_request(int call_id, string method, string body)
        {
            lock (lck)
            {
                Call c = GetCall(call_id);
                if (c == null || String.IsNullOrEmpty(method))
                {
                    return PJ_EINVAL;
                }
                return IsConfirmed(c) ? PJ_SUCCESS : PJ_EINVALIDOP;
            }
        }

        /** Transfers the call (REFER); the transfer succeeds and the call ends. */
        public static int pjsua_call_xfer(int call_id, string dest)
        {
            lock (lck)
            {
                Call c = GetCall(call_id);
                if (c == null || String.IsNullOrEmpty(dest))
                {
                    return PJ_EINVAL;
                }
                if (!IsConfirmed(c))
                {
                    return PJ_EINVALIDOP;
                }
                Disconnect(c, 200, "Call transferred");
            }
            return PJ_SUCCESS;
        }

        /** Attended transfer: both calls end once the remote party has replaced them. */
        public static int pjsua_call_xfer_replaces(int call_id, int dest_call_id, uint options, int msg_data)
        {
            lock (lck)
            {
                Call c = GetCall(call_id);
                Call d = GetCall(dest_call_id);
                if (c == null || d == null || c == d)
                {
                    return PJ_EINVAL;
                }
                if (!IsConfirmed(c) || !IsConfirmed(d))
                {
                    return PJ_EINVALIDOP;
                }
                Disconnect(c, 200, "Call transferred");
                Disconnect(d, 200, "Call transferred");
            }
            return PJ_SUCCESS;
        }

        public static int pjsua_call_get_info(int call_id, out pjsua_call_info info)
        {
            info = new pjsua_call_info();
            info.media = new pjsua_call_media_info[PJMEDIA_MAX_SDP_MEDIA];
            lock (lck)
            {
                Call c = GetCall(call_id);
                if (c == null)
                {
                    return PJ_EINVAL;
                }
                bool hasMedia = (c.media_status != pjsua_call_media_status.PJSUA_CALL_MEDIA_NONE);
                info.id = c.id;
                info.role = c.role;
                info.acc_id = c.acc_id;
                info.local_info = c.local_info;
                info.local_contact = c.local_info;
                info.remote_info = c.remote_info;
                info.remote_contact = c.remote_info;
                info.call_id = c.call_id;
                info.setting.aud_cnt = 1;
                info.setting.vid_cnt = c.video ? 1u : 0u;
                info.state = c.state;
                info.state_text = (c.state == pjsip_inv_state.PJSIP_INV_STATE_DISCONNECTED) ? "DISCONNCTD" : c.state.ToString().Substring(16);
                info.last_status = (pjsip_status_code)c.last_status;
                info.last_status_text = c.last_status_text;
                info.media_status = c.media_status;
                info.media_dir = c.media_dir;
                info.conf_slot = c.conf_slot;
                if (hasMedia)
                {
                    info.media_cnt = 1;
                    info.media[0].index = 0;
                    info.media[0].type = pjmedia_type.PJMEDIA_TYPE_AUDIO;
                    info.media[0].dir = c.media_dir;
                    info.media[0].status = c.media_status;
                    info.media[0].conf_slot = c.conf_slot;
                    info.media[0].win_in = PJSUA_INVALID_ID;
                    info.media[0].cap_dev = PJSUA_INVALID_ID;
                }
                info.rem_offerer = c.role;
                info.rem_aud_cnt = hasMedia ? 1u : 0u;
                info.rem_vid_cnt = 0;
            }
            return PJ_SUCCESS;
        }

        public static object pjsua_call_get_user_data(int call_id)
        {
            lock (lck)
            {
                Call c = GetCall(call_id);
                return (c == null) ? null : c.user_data;
            }
        }

        public static int pjsua_call_get_conf_port(int call_id)
        {
            lock (lck)
            {
                Call c = GetCall(call_id);
                return (c == null) ? PJSUA_INVALID_ID : c.conf_slot;
            }
        }

        public static int[] pjsua_enum_calls()
        {
            lock (lck)
            {
                List<int> ids = new List<int>();
                for (int i = 0; i < calls.Length; i++)
                {
                    if (calls[i] != null && !calls[i].ended)
                    {
                        ids.Add(i);
                    }
                }
                return ids.ToArray();
            }
        }

        /** The codec the call's stream of that type runs with: the first one offered (highest priority). */
        public static string pjsua_call_get_stream_codec(int call_id, pjmedia_type type)
        {
            lock (lck)
            {
                Call c = GetCall(call_id);
                if (c == null || c.media_status == pjsua_call_media_status.PJSUA_CALL_MEDIA_NONE || type != pjmedia_type.PJMEDIA_TYPE_AUDIO)
                {
                    return "";
                }
                pjsua_codec_info best = new pjsua_codec_info();
                foreach (pjsua_codec_info ci in codecs)
                {
                    if (ci.priority > best.priority && !IsTextCodec(ci.codec_id))
                    {
                        best = ci;
                    }
                }
                return (best.codec_id == null) ? "" : best.codec_id;
            }
        }

        public static bool IsTextCodec(string codec_id)
        {
            return codec_id.StartsWith("T140", StringComparison.OrdinalIgnoreCase) || codec_id.StartsWith("red/", StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region pjsua: conference bridge, players, recorders

        private static int AddPort()
        {
            int slot = 0;
            while (ports.ContainsKey(slot))
            {
                slot++;
            }
            ports[slot] = new Port();
            return slot;
        }

        private static void RemovePort(int slot)
        {
            if (slot < 0 || !ports.Remove(slot))
            {
                return;
            }
            links.RemoveWhere(l => (int)(l >> 32) == slot || (int)l == slot);
            LinksChanged();
        }

        private static long Link(int source, int sink)
        {
            return ((long)source << 32) | (uint)sink;
        }

        private static bool HasLink(int slot, bool asSource)
        {
            foreach (long l in links)
            {
                if ((asSource ? (int)(l >> 32) : (int)l) == slot)
                {
                    return true;
                }
            }
            return false;
        }

        public static int pjsua_conf_connect(int source, int sink)
        {
            lock (lck)
            {
                if (!ports.ContainsKey(source) || !ports.ContainsKey(sink))
                {
                    return PJ_EINVAL;
                }
                links.Add(Link(source, sink));
                LinksChanged();
            }
            return PJ_SUCCESS;
        }

        public static int pjsua_conf_disconnect(int source, int sink)
        {
            lock (lck)
            {
                if (!links.Remove(Link(source, sink)))
                {
                    return PJ_ENOTFOUND;
                }
                LinksChanged();
            }
            return PJ_SUCCESS;
        }

        /** Level of the signal the bridge takes from the slot (1 = unchanged, 0 = muted). */
        public static int pjsua_conf_adjust_rx_level(int slot, float level)
        {
            return AdjustPort(slot, port => port.rx_level = level);
        }

        /** Level of the signal the bridge gives to the slot. */
        public static int pjsua_conf_adjust_tx_level(int slot, float level)
        {
            return AdjustPort(slot, port => port.tx_level = level);
        }

        private static int AdjustPort(int slot, Action<Port> adjust)
        {
            lock (lck)
            {
                Port port;
                if (!ports.TryGetValue(slot, out port))
                {
                    return PJ_EINVAL;
                }
                adjust(port);
            }
            return PJ_SUCCESS;
        }

        /** Adds a tone generator (ring, ringback) to the bridge; it sounds while connected. */
        public static int pjsua_conf_add_tonegen()
        {
            lock (lck)
            {
                return created ? AddPort() : PJSUA_INVALID_ID;
            }
        }

        /** A player runs while its slot feeds a sink, a recorder while a source feeds its slot. */
        private static void LinksChanged()
        {
            long now = clock.ElapsedMilliseconds;
            foreach (Player p in players.Values)
            {
                bool playing = HasLink(p.slot, true);
                if (playing && p.started < 0)
                {
                    p.started = now;
                    Player player = p;
                    p.eof = Post((int)Math.Max(0, p.length_ms - p.pos_ms), () => PlayerEof(player));
                }
                else if (!playing && p.started >= 0)
                {
                    p.pos_ms += now - p.started;
                    p.started = -1;
                    jobs.Remove(p.eof);
                }
            }
            foreach (Recorder r in recorders.Values)
            {
                bool recording = HasLink(r.slot, false);
                if (recording && r.started < 0)
                {
                    r.started = now;
                }
                else if (!recording && r.started >= 0)
                {
                    r.recorded_ms += now - r.started;
                    r.started = -1;
                }
            }
        }

        /** End of file: the callback runs, then a player still connected plays again from the start. */
        private static void PlayerEof(Player p)
        {
            lock (lck)
            {
                Player current;
                if (!players.TryGetValue(p.id, out current) || current != p)
                {
                    return;
                }
                p.pos_ms = 0;
                p.started = -1;
            }
            if (p.eof_cb2 != null)
            {
                p.eof_cb2(null, p.eof_data);
            }
            lock (lck)
            {
                Player current;
                if (players.TryGetValue(p.id, out current) && current == p)
                {
                    LinksChanged();
                }
            }
        }

        /** Opens a PCM WAV file; its length comes from the data chunk and the byte rate. */
        public static int pjsua_player_create(string filename, uint options, out int player_id)
        {
            player_id = PJSUA_INVALID_ID;
            if (String.IsNullOrEmpty(filename) || !File.Exists(filename))
            {
                return PJ_ENOTFOUND;
            }
            int rate = 0, byteRate = 0;
            long dataLen = -1;
            using (BinaryReader br = new BinaryReader(File.OpenRead(filename)))
            {
                long fileLen = br.BaseStream.Length;
                if (fileLen < 12 || Encoding.ASCII.GetString(br.ReadBytes(4)) != "RIFF")
                {
                    return PJ_EINVAL;
                }
                br.ReadInt32();
                if (Encoding.ASCII.GetString(br.ReadBytes(4)) != "WAVE")
                {
                    return PJ_EINVAL;
                }
                while (dataLen < 0 && br.BaseStream.Position + 8 <= fileLen)
                {
                    string id = Encoding.ASCII.GetString(br.ReadBytes(4));
                    long size = br.ReadUInt32();
                    long next = br.BaseStream.Position + size + (size & 1);
                    if (id == "fmt " && size >= 16)
                    {
                        br.ReadInt16();
                        br.ReadInt16();
                        rate = br.ReadInt32();
                        byteRate = br.ReadInt32();
                    }
                    else if (id == "data")
                    {
                        dataLen = Math.Min(size, fileLen - br.BaseStream.Position);
                    }
                    br.BaseStream.Position = Math.Min(next, fileLen);
                }
            }
            if (dataLen < 0 || byteRate <= 0 || rate <= 0)
            {
                return PJ_EINVAL;
            }
            lock (lck)
            {
                if (!created)
                {
                    return PJ_EINVALIDOP;
                }
                Player p = new Player();
                p.id = 0;
                while (players.ContainsKey(p.id))
                {
                    p.id++;
                }
                p.slot = AddPort();
                p.rate = rate;
                p.length_ms = dataLen * 1000 / byteRate;
                players[p.id] = p;
                player_id = p.id;
            }
            return PJ_SUCCESS;
        }

        public static int pjsua_player_set_eof_cb2(int player_id, void* user_data, pjmedia_wav_player_eof_cb2 callback)
        {
            lock (lck)
            {
                Player p;
                if (!players.TryGetValue(player_id, out p))
                {
                    return PJ_EINVAL;
                }
                p.eof_data = user_data;
                p.eof_cb2 = callback;
            }
            return PJ_SUCCESS;
        }

        public static int pjsua_player_get_conf_port(int player_id)
        {
            lock (lck)
            {
                Player p;
                return players.TryGetValue(player_id, out p) ? p.slot : PJSUA_INVALID_ID;
            }
        }

        /** Moves the play position to the given sample. */
        public static int pjsua_player_set_pos(int player_id, uint samples)
        {
            lock (lck)
            {
                Player p;
                if (!players.TryGetValue(player_id, out p))
                {
                    return PJ_EINVAL;
                }
                p.pos_ms = Math.Min(p.length_ms, samples * 1000L / p.rate);
                if (p.started >= 0)
                {
                    p.started = -1;
                    jobs.Remove(p.eof);
                    LinksChanged();
                }
            }
            return PJ_SUCCESS;
        }

        public static int pjsua_player_destroy(int player_id)
        {
            lock (lck)
            {
                Player p;
                if (!players.TryGetValue(player_id, out p))
                {
                    return PJ_EINVAL;
                }
                players.Remove(player_id);
                jobs.Remove(p.eof);
                RemovePort(p.slot);
            }
            return PJ_SUCCESS;
        }

        /** Creates a WAV file (16 kHz mono 16-bit) that fills with silence while a source feeds it. */
        public static int pjsua_recorder_create(string filename, out int recorder_id)
        {
            recorder_id = PJSUA_INVALID_ID;
            lock (lck)
            {
                if (!created || String.IsNullOrEmpty(filename))
                {
                    return PJ_EINVAL;
                }
                try
                {
                    WriteWav(filename, 0, false);
                }
                catch (IOException)
                {
                    return PJ_ENOTFOUND;
                }
                catch (UnauthorizedAccessException)
                {
                    return PJ_ENOTFOUND;
                }
                Recorder r = new Recorder();
                r.id = 0;
                while (recorders.ContainsKey(r.id))
                {
                    r.id++;
                }
                r.slot = AddPort();
                r.file = filename;
                recorders[r.id] = r;
                recorder_id = r.id;
            }
            return PJ_SUCCESS;
        }

        public static int pjsua_recorder_get_conf_port(int recorder_id)
        {
            lock (lck)
            {
                Recorder r;
                return recorders.TryGetValue(recorder_id, out r) ? r.slot : PJSUA_INVALID_ID;
            }
        }

        /** Closes the recording: the silence recorded so far is written and the header completed. */
        public static int pjsua_recorder_destroy(int recorder_id)
        {
            lock (lck)
            {
                Recorder r;
                if (!recorders.TryGetValue(recorder_id, out r))
                {
                    return PJ_EINVAL;
                }
                recorders.Remove(recorder_id);
                RemovePort(r.slot);
                if (r.started >= 0)
                {
                    r.recorded_ms += clock.ElapsedMilliseconds - r.started;
                }
                WriteWav(r.file, r.recorded_ms * CLOCK_RATE / 1000 * 2, true);
            }
            return PJ_SUCCESS;
        }

        private static void WriteWav(string filename, long dataLen, bool append)
        {
            using (FileStream fs = new FileStream(filename, append ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.Write))
            using (BinaryWriter bw = new BinaryWriter(fs))
            {
                bw.Write(Encoding.ASCII.GetBytes("RIFF"));
                bw.Write((uint)(36 + dataLen));
                bw.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                bw.Write(16);
                bw.Write((short)1);
                bw.Write((short)1);
                bw.Write(CLOCK_RATE);
                bw.Write(CLOCK_RATE * 2);
                bw.Write((short)2);
                bw.Write((short)16);
                bw.Write(Encoding.ASCII.GetBytes("data"));
                bw.Write((uint)dataLen);
                fs.SetLength(44 + dataLen);
            }
        }

        #endregion

        #region pjsua: devices and codecs

        public static string[] pjsua_enum_aud_devs()
        {
            return (string[])audDevs.Clone();
        }

        public static string[] pjsua_vid_enum_devs()
        {
            return (string[])vidDevs.Clone();
        }

        /** Selects the sound devices: an index of the list, -1 default capture, -2 default playback. */
        public static int pjsua_set_snd_dev(int capture_dev, int playback_dev)
        {
            if (capture_dev < -2 || capture_dev >= audDevs.Length || playback_dev < -2 || playback_dev >= audDevs.Length)
            {
                return PJ_EINVAL;
            }
            lock (lck)
            {
                captureDev = capture_dev;
                playbackDev = playback_dev;
            }
            return PJ_SUCCESS;
        }

        /// <summary>
        /// The device id is only stored in this stub, with no capture and no window, while pjsua
        /// starts the camera and renders its preview.
        /// </summary>
        public static int pjsua_vid_preview_start(int dev_id)
        {
            if (dev_id < -1 || dev_id >= vidDevs.Length)
            {
                return PJ_EINVAL;
            }
            lock (lck)
            {
                previewDev = dev_id;
            }
            return PJ_SUCCESS;
        }

        /** The preview window of a capture device; nothing renders here, so there is none. */
        public static int pjsua_vid_preview_get_win(int dev_id)
        {
            return PJSUA_INVALID_ID;
        }

        public static int pjsua_vid_preview_stop(int dev_id)
        {
            lock (lck)
            {
                if (previewDev != dev_id)
                {
                    return PJ_ENOTFOUND;
                }
                previewDev = PJSUA_INVALID_ID;
            }
            return PJ_SUCCESS;
        }

        public static pjsua_codec_info[] pjsua_enum_codecs()
        {
            lock (lck)
            {
                return codecs.ToArray();
            }
        }

        public static pjsua_codec_info[] pjsua_vid_enum_codecs()
        {
            lock (lck)
            {
                return vidCodecs.ToArray();
            }
        }

        /** Sets the priority of every codec whose id starts with codec_id (0 disables it). */
        public static int pjsua_codec_set_priority(string codec_id, int priority)
        {
            return SetPriority(codecs, codec_id, priority);
        }

        public static int pjsua_vid_codec_set_priority(string codec_id, int priority)
        {
            return SetPriority(vidCodecs, codec_id, priority);
        }

        private static int SetPriority(List<pjsua_codec_info> list, string codec_id, int priority)
        {
            if (String.IsNullOrEmpty(codec_id) || priority < 0 || priority > 255)
            {
                return PJ_EINVAL;
            }
            int found = 0;
            lock (lck)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].codec_id.StartsWith(codec_id, StringComparison.OrdinalIgnoreCase))
                    {
                        pjsua_codec_info ci = list[i];
                        ci.priority = priority;
                        list[i] = ci;
                        found++;
                    }
                }
            }
            return (found > 0) ? PJ_SUCCESS : PJ_ENOTFOUND;
        }

        public static int pjsua_codec_get_priority(string codec_id)
        {
            lock (lck)
            {
                foreach (pjsua_codec_info ci in codecs)
                {
                    if (ci.codec_id.StartsWith(codec_id, StringComparison.OrdinalIgnoreCase))
                    {
                        return ci.priority;
                    }
                }
            }
            return 0;
        }

        #endregion
    }
}
