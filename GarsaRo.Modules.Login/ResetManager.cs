/*
 * Keeps one shared list of reset clients and runs a reset across them, either synchronously or on
 * a background thread. RequestReset asks each client in turn and returns true only if every client
 * succeeds. RequestResetThreaded copies the clients, starts a thread that calls each client's
 * threaded reset, and returns at once. Clients then report through TakeReport, which drops them
 * from the pending list, folds in their result, and calls the finish callback once the list is
 * empty. While a reset is running, a flag rejects any new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Login
{
    [System.ComponentModel.Composition.Export(typeof(IResetManager))]
    [System.ComponentModel.Composition.Export]
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    public class ResetManager : IResetManager
    {
        private bool mResetInProgress;
        private List<IResetClient> mThrList;
        private Action<bool> mThrReport;
        private bool mThrSuccess;

        private List<IResetClient> clients = new List<IResetClient>();
        /// <summary>
        /// Guards the registered-client list. Resets hold the reader lock only long enough to copy
        /// the list.
        /// </summary>
        private ReaderWriterLock aClientsLock = new ReaderWriterLock();

        /// <summary>
        /// Held by the dispatch loop and by TakeReport while they use the pending list, so a report
        /// from another thread waits until dispatch has finished.
        /// </summary>
        private Mutex mThrMutex = new Mutex();

        [System.ComponentModel.Composition.ImportingConstructor]
        public ResetManager()
        {
        }

        public bool RequestReset()
        {
            // Returns false without asking any client when a reset is already running.
            if (mResetInProgress)
            {
                return false;
            }
                
            mResetInProgress = true;

            aClientsLock.AcquireReaderLock(-1);
            List<IResetClient> tempList = clients.ToList();
            aClientsLock.ReleaseReaderLock();
            
            bool aSuccess = true;
            // Every client is asked even after one fails, because &= does not short-circuit.
            // Results of true, false and true give false.
            foreach (IResetClient aClient in tempList)
            {
                aSuccess &= aClient.RequestReset();
            }

            mResetInProgress = false;

            return aSuccess;
        }

        public bool RequestResetThreaded(Action<bool> aReportFinish)
        {
            Console.WriteLine("SA1011");
            if (mResetInProgress)
            {
                return false;
            }
            Console.WriteLine("SA1013");
            mResetInProgress = true;
            aClientsLock.AcquireReaderLock(-1);
            Console.WriteLine("SA1014");
            // The pending list is a copy, so clients registered after this point are not asked in
            // this run.
            mThrList = clients.ToList();
            aClientsLock.ReleaseReaderLock();
            Console.WriteLine("SA1015");

            mThrSuccess = true;
            mThrReport = aReportFinish;

            Thread aThr = new System.Threading.Thread(() =>
            {
                Console.WriteLine("SA1021");
                // With no clients to ask, no report will arrive, so the run finishes here.
                if (mThrList.Count == 0)
                {
                    mResetInProgress = false;
                    if (mThrReport != null)
                    {
                        mThrReport(mThrSuccess);
                    }
                    return;
                }
                mThrMutex.WaitOne();
                Console.WriteLine("SA1022");
                foreach (IResetClient aClient in mThrList)
                {
                    Console.WriteLine("SA1023:" + aClient.ToString());
                    // Always passes true. Results come back later through TakeReport rather than
                    // from this call.
                    aClient.RequestResetThreaded(true);
                    Console.WriteLine("SA1024:" + aClient.ToString());
                }
                Console.WriteLine("SA1025");
                mThrMutex.ReleaseMutex();
                Console.WriteLine("SA1026");
            });
            aThr.Start();
            Console.WriteLine("SA1016");

            return true;
        }

        public void RegisterResetClient(IResetClient aClient)
        {
            aClientsLock.AcquireWriterLock(-1);
            if (!clients.Contains(aClient))
            {
                clients.Add(aClient);
            }
            aClientsLock.ReleaseWriterLock();
        }

        public void UnregisterResetClient(IResetClient aClient)
        {
            aClientsLock.AcquireWriterLock(-1);
            if (clients.Contains(aClient))
            {
                clients.Remove(aClient);
            }
            aClientsLock.ReleaseWriterLock();
        }

        public void TakeReport(IResetClient aClient, bool aSuccess)
        {
            mThrMutex.WaitOne();
            // Reports from clients not in the pending list, including repeat reports, are ignored
            // and leave the combined result unchanged.
            if (mThrList.Contains(aClient))
            {
                mThrList.Remove(aClient);
                mThrSuccess &= aSuccess;
            }
            mThrMutex.ReleaseMutex();
            // After the last pending client reports, the flag clears and the callback gets the
            // combined result, so reports of true then false pass false.
            if (mThrList.Count == 0 && mThrReport != null)
            {
                mResetInProgress = false;
                mThrReport(mThrSuccess);
            }
        }
    }
}
