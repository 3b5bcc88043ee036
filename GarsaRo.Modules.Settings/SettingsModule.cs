/*
 * Registers the settings module with Prism through MEF and keeps the imported region manager;
 * Initialize does nothing, so this module registers no views.
 */
using Microsoft.Practices.Prism.MefExtensions.Modularity;
using Microsoft.Practices.Prism.Modularity;
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Regions;

namespace GarsaRo.Modules.Settings
{
    [ModuleExport(typeof(SettingsModule))]
    public class SettingsModule : IModule
    {
        IRegionManager regionManager;

        [ImportingConstructor]
        public SettingsModule(IRegionManager manager)
        {
            regionManager = manager;
        }

        public void Initialize()
        {
        }
    }
}
