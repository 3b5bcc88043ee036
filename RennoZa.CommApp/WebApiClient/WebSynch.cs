using System.Collections.Generic;
using System.Threading;

namespace RennoZa.CommApp.WebApiClient
{
    /// <summary>
    /// Runs requests either one thread per request, or serially on one shared worker. The queue and
    /// flags are static, so all instances share them.
    /// </summary>
    public class WebSynch
    {
        protected static Queue<IWebRequest> queueI = new Queue<IWebRequest>();
        protected static bool threadStopFlag = false;
        protected static bool mainIsExecuting = false;
        private static readonly object queueLock = new object();

        public WebSynch()
        {
        }

        /// <summary>
        /// Starts a separate thread for each request, so these requests may run concurrently and in
        /// any order.
        /// </summary>
        public void addRequest(IWebRequest newWebData)
        {
            ThreadStart start = delegate
            {
                newWebData.processRequest();
            };
            Thread t = new Thread(start);
            t.Name = "THREAD_WEB_REQUEST_NORMAL:" + newWebData.ToString();
            t.Start();
        }

        /// <summary>
        /// Requests run one at a time in FIFO order on the shared worker. Access to Queue&lt;T&gt;
        /// and the running flag is guarded by a shared lock.
        /// </summary>
        public void addRequestThreaded(IWebRequest newWebData)
        {
            lock (queueLock)
            {
                queueI.Enqueue(newWebData);
            }
            executeMain();
        }

        public void executeMain()
        {
            // Only one worker thread should drain the queue. The check and the set run under the lock.
            lock (queueLock)
            {
                if (mainIsExecuting) return;
                mainIsExecuting = true;
            }
            Thread t = new Thread(mainThread);
            t.Name = "THREAD_WEB_REQUEST_THREADED";
            t.Start();
        }

        public void requestThreadStop()
        {
            // The stop flag is never reset, so once it is set, later calls to executeMain start
            // workers that exit immediately.
            threadStopFlag = true;
        }

        public void mainThread()
        {
            // The worker exits when the queue empties. An item enqueued just after that is still
            // picked up, because executeMain then starts a new worker.
            while (true)
            {
                IWebRequest newWebData;
                lock (queueLock)
                {
                    if (threadStopFlag || queueI.Count == 0)
                    {
                        mainIsExecuting = false;
                        break;
                    }
                    newWebData = queueI.Dequeue();
                }
                newWebData.processRequest();
            }
        }

    }










}
