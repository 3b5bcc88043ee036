/*
 * Declares reset coordination between a manager and registered clients. The manager offers a plain
 * request that returns a bool and a threaded request that takes an Action<bool> to report when it
 * is done, and clients report their own outcome with TakeReport.
 */
using System;

namespace GarsaRo.Infrastructure
{
    public interface IResetClient
    {
        bool RequestReset();
        void RequestResetThreaded(bool aReportFinish);
    }

    public interface IResetManager
    {
        bool RequestReset();
        bool RequestResetThreaded(Action<bool> aReportFinish);
        void RegisterResetClient(IResetClient aClient);
        void UnregisterResetClient(IResetClient aClient);
        void TakeReport(IResetClient aClient, bool aSuccess);
    }
}
