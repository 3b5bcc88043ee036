using System.Windows;
using Microsoft.Practices.Prism.MefExtensions.Modularity;
using GarsaRo.Infrastructure;
using RennoZa.Common.Enumerations;
using RennoZa.Common.Interfaces;
using RennoZa.App.Interfaces;
using System.ComponentModel.Composition;
using GarsaRo.Infrastructure.Helper;
using RennoZa.Common.SIPClient;
using GarsaRo.Infrastructure.Models;
using RennoZa.Common.Traces;


namespace GarsaRo.Modules.RennoZa.Models
{
    /// <summary>
    /// Exported so the shell obtains it through composition. CallsMan and WindModel stay null until
    /// MEF fills the imports.
    /// </summary>
    [Export(typeof(IViewConnectVideoShort))]
    internal class ViewConnectVideoShortModel : IViewConnectVideoShort
    {
        #region Properties

        private ICallsManager mCallsMan;
        [Import] public ICallsManager CallsMan { get { return mCallsMan; } set { mCallsMan = value; } }

        private WindowsModel mWindModel;
        [Import] public WindowsModel WindModel { get { return mWindModel; } set { mWindModel = value; } }

        #endregion

        #region IViewConnectVideoShort

        /// <summary>
        /// Always ePanelSelector, whatever the imported managers hold.
        /// </summary>
        public EnumVidInterfaceType InterfaceType { get { return EnumVidInterfaceType.ePanelSelector; } }

        #endregion        
    }
}
