/*
 * Prism module exported through MEF: the constructor keeps the injected region manager, and
 * Initialize, which Prism calls when it loads the module, does nothing.
 */
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.MefExtensions.Modularity;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Chat
{
    [ModuleExport(typeof(UtilsModule))]
    public class UtilsModule : IModule
    {        
        IRegionManager regionManager;

        [ImportingConstructor]
        public UtilsModule(IRegionManager manager)
        {
            this.regionManager = manager;
        }

        public void Initialize()
        {        
        }
    }
}
