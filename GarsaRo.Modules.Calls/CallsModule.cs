/*
 * Prism module entry point, found through MEF's ModuleExport, that receives the region manager
 * through its importing constructor and does nothing on Initialize.
 */
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.MefExtensions.Modularity;
using Microsoft.Practices.Prism.Regions;
using System.ComponentModel.Composition;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Calls
{
	[ModuleExport(typeof(CallsModule))]
	public class CallsModule : IModule
	{
        private IRegionManager regionManager;

        [ImportingConstructor]
        public CallsModule(IRegionManager manager)
		{
            regionManager = manager;
        }

        public void Initialize()
        {
        }
	}
}
