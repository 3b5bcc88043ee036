/*
 * Runs IWebRequest objects away from the calling thread in three ways: addRequest gives each
 * request its own new thread; addRequestThreaded puts it in a static queue that one worker at a
 * time drains; and the static avatar-search methods hold a single WebAvatarSearchSynch that each
 * new search replaces. The queue, the running flag and the stop flag are static, so every WebSynch
 * instance shares one queue and one worker. Avatar searches need the order Stop, Prepare, Enqueue,
 * Start.
 */
using System.Collections.Generic;
using System.Windows.Threading;
using System.Threading;
using GarsaRo.Modules.WebApi;

namespace GarsaRo.Modules.WebApi
{
    public class WebSynch
    {

        protected static bool threadStopFlag = false;
        
        protected static bool mainIsExecuting = false;

        protected static Queue<IWebRequest> queueI = new Queue<IWebRequest>();

        private static WebAvatarSearchSynch currentSearchAvatar = null;

        
        public WebSynch()
        {
            
        }

        /// <summary>
        /// No queue and no limit: each call starts its own thread, named after the request's
        /// ToString.
        /// </summary>
        public void addRequest(IWebRequest newWebData)
        {

            Thread newThread = new Thread(() => { newWebData.processRequest(); });
            newThread.Name = "THREAD_WEB_REQUEST_NORMAL:" + newWebData.ToString();
            newThread.Start();
        }

        /// <summary>
        /// Enqueues under the lock, then asks for a worker; if one is already draining, it picks
        /// this request up in turn.
        /// </summary>
        public void addRequestThreaded(IWebRequest newWebData)
        {
            lock (queueI)
            {
                queueI.Enqueue(newWebData);
            }
            executeThread();
             
        }

        public void executeThread()
        {
            // Only one worker drains the queue; the check and the set run under the queue's lock.
            lock (queueI)
            {
                if (mainIsExecuting == true)
                    return;

                mainIsExecuting = true;
            }

            Thread newThread = new Thread(mainThread);
            newThread.Name = "THREAD_WEB_REQUEST_THREADED";
            newThread.Start();
        }

        /// <summary>
        /// The flag is static and read by mainThread before each dequeue, so the worker exits after
        /// its current request and leaves the rest queued.
        /// </summary>
        public void requestThreadStop()
        {
            threadStopFlag = true;
        }

        public void mainThread()
        {
            while (true)
            {
                IWebRequest newData = null;
                lock (queueI)
                {
                    // Cleared under the lock together with the empty check, so the next
                    // addRequestThreaded starts a fresh worker.
                    if (threadStopFlag == true || queueI.Count == 0)
                    {
                        mainIsExecuting = false;
                        break;
                    }
                    newData = queueI.Dequeue();
                }
                // Runs outside the lock, so other threads can enqueue while a slow request is
                // running.
                newData.processRequest();
            }
        }

        // ****************** ASYNCRONO PRIDOBIVANJE SLIK (1 aktiven thread, ko se komunikacija s streznikom sfuzla, ustavimo trenutni thread in kreiramo nova na novih slikah)

        public static void PrepareSearchAvatar()
        {
            // Replaces the reference with a new searcher; a previous one should already be stopped
            // through StopSearchAvatar.
            currentSearchAvatar = new WebAvatarSearchSynch();
        }

        public static void EnqueueSearchAvatar(IWebRequest newData)
        {
            // Needs PrepareSearchAvatar first, because currentSearchAvatar is null after a stop or
            // before any search.
            currentSearchAvatar.enqueueRequest(newData);
        }

        public static void StartSearchAvatar()
        {
            currentSearchAvatar.executeMain();
        }

        /// <summary>
        /// Asks the running searcher to stop, then drops it, so later calls need a new
        /// PrepareSearchAvatar.
        /// </summary>
        public static void StopSearchAvatar()
        {
            if(currentSearchAvatar != null){
                currentSearchAvatar.requestThreadStop();
                currentSearchAvatar = null;
            }
        }


    }
}
