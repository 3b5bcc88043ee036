/*
 * Passes each raw presence line, unparsed, to the presence manager's updatePresence on the calling
 * thread. The import sits on a private property, so MEF sets it through a non-public member and no
 * outside code can read or replace the manager.
 */
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.MefExtensions.Modularity;
using GarsaRo.Infrastructure;
using RennoZa.Common.Interfaces;
using RennoZa.App.Interfaces;
using RennoZa.Common.Presence;

namespace GarsaRo.Modules.RennoZa.Models
{
    [Export(typeof(IViewPresenceShort))]
    
    public class ViewPresenceShortModel : IViewPresenceShort
    {
        private IPresenceManager mPresenceMan;
        [Import] 
        private IPresenceManager PresenceMan { get { return mPresenceMan; } set { mPresenceMan = value; } }

        public void GetOnNewPresenceLine(string presenceLine)
        {
            mPresenceMan.updatePresence(presenceLine);
        }

    }
}
