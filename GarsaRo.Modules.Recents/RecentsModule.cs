/*
 * Prism module exported to MEF through ModuleExport, so the module catalog can discover it and
 * build it with the region manager passed into its constructor.
 */
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.MefExtensions.Modularity;
using RennoZa.Common.SQLite3;
using RennoZa.Common.History;
using RennoZa.Common.Chat;


namespace GarsaRo.Modules.Recents
{
    [ModuleExport(typeof(RecentsModule))]
    public class RecentsModule : IModule
    {
        #region Private Members

        private readonly IRegionManager regionManager;

        #endregion Private Members

        #region Constructors

        [ImportingConstructor]
        public RecentsModule(IRegionManager manager)
        {
            this.regionManager = manager;
        }

        #endregion Constructors

        #region Implementation of IModule

        /// <summary>
        /// Empty, so loading the module registers no views and leaves the stored region manager
        /// unused.
        /// </summary>
        public void Initialize()
        {
        }

        #endregion Implementation of IModule
    }
}
