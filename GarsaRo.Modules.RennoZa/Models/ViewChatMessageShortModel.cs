using System;
using System.ComponentModel.Composition;
using System.Windows;
using Microsoft.Practices.Prism.MefExtensions.Modularity;
using GarsaRo.Infrastructure;
using RennoZa.Common.Enumerations;
using RennoZa.Common.Interfaces;
using RennoZa.Common.Chat;
using RennoZa.App.Interfaces;
using GarsaRo.Infrastructure.Helper;
using RennoZa.Common.Traces;
using GarsaRo.Infrastructure.Models;


namespace GarsaRo.Modules.RennoZa.Models
{
    /// <summary>
    /// Has no logic of its own. The chat manager and window model are set by MEF property imports
    /// after construction.
    /// </summary>
    [Export(typeof(IViewChatMessageShort))]
    internal class ViewChatMessageShortModel : IViewChatMessageShort
    {
        #region Properties

        private IChatManager mChatMan;
        [Import] public IChatManager ChatMan { get { return mChatMan; } set { mChatMan = value; } }
 
        private WindowsModel mWindModel;
        [Import] public WindowsModel WindModel { get { return mWindModel; } set { mWindModel = value; } }
        #endregion

        #region IViewChatMessageShort

        /// <summary>
        /// Sent and received messages come from the engine's threads and go to the chat manager on
        /// the UI thread, whose clients update bound views.
        /// </summary>
        public void NewChatMessage(ChatMessage newCMI)
        {
            mWindModel.Application.Dispatcher.Invoke(new Action(() => mChatMan.messageNew(newCMI)));
        }

        #endregion
    }
}
