using System.Collections.Generic;
using System.Threading;

namespace GarsaRo.Modules.WebApi
{
    /// <summary>
    /// Main class to process all WebApiCalls via factory pattern
    /// Command design pattern:  client creates request objects, adds them to queue, calls method executeMain 
    /// start background thread and executes all requests subsequently
    /// </summary>
    public class WebAvatarSearchSynch
    {
        /// <summary>
        /// adds request to queue
        /// </summary>
        /// <param name="newWebData"></param>
        public void enqueueRequest(IWebRequest newWebData)
        {
            //// add request to queue, queue is processed synchronously, first in - first out principle.
            //// asynchron execution of queued calls automatically executed by executeMain-method
            this.queueI.Enqueue(newWebData);
        }

        /// <summary>
        /// starts thread ( asynchronous ) request is executed and result is passed to ui, updating via delegation.
        /// </summary>
        public void executeMain()
        {
            //// while loop is in new therad and this method is assigned to main-thread

            Thread myThread = new Thread(mainThread);
            myThread.Name = "THREAD_WEB_REQUEST_THREADED";
            myThread.Start();
        }

        /// <summary>
        /// stop thread requesting web calls
        /// </summary>
        public void requestThreadStop()
        {
            threadStopFlag = true;
        }

        /// <summary>
        /// Runs the queue in FIFO order on one thread, one request after another. The loop ends
        /// when the queue is empty, so requests enqueued after that need another executeMain.
        /// </summary>
        public void mainThread()
        {                                      
            // The stop flag is checked only between requests; a request that is already running
            // finishes first.
            while (threadStopFlag == false &&
                queueI.Count > 0)
            {
                if (queueI.Count > 0)
                {
                    IWebRequest req = queueI.Dequeue();
                    req.processRequest();
                }
            }

            ////stop thread
            if (threadStopFlag == true)
            {
                while (queueI.Count > 0)
                {
                    queueI.Dequeue();
                }
            }
        }

        //// flag to stop processing of queued requests
        protected bool threadStopFlag;
        /// <summary>
        /// queue to execute our request synchronously
        /// </summary>
        protected Queue<IWebRequest> queueI = new Queue<IWebRequest>();

    }
}
