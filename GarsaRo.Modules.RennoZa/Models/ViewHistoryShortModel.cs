/*
 * Hands each history item reported by the engine straight to the history manager. Unlike the call,
 * chat and video models, it does not go through the UI dispatcher, so historyUpdate runs on
 * whatever thread calls UpdateHistory.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Microsoft.Practices.Prism.MefExtensions.Modularity;
using GarsaRo.Infrastructure;
using RennoZa.Common.Enumerations;
using RennoZa.Common.Interfaces;
using RennoZa.App.Interfaces;
using GarsaRo.Infrastructure.Helper;
using RennoZa.Common.SIPClient;
using GarsaRo.Infrastructure.Models;
using RennoZa.Common.Traces;
using RennoZa.Common.History;


namespace GarsaRo.Modules.RennoZa.Models
{
    [Export(typeof(IViewHistoryShort))]
    internal class ViewHistoryShortModel : IViewHistoryShort
    {
        private IHistoryManager mHistMan;
        [Import] public IHistoryManager HistMan { get { return mHistMan; } set { mHistMan = value; } }

        public void UpdateHistory(HistoryDataItem newHDI)
        {
            mHistMan.historyUpdate(newHDI);
        }

    }


}
