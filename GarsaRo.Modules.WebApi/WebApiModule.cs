/*
 * Registers the module with Prism through MEF; construction stores the injected region manager and
 * Initialize does nothing.
 */
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.MefExtensions.Modularity;
using System.ComponentModel.Composition;
using System.Windows;
using Microsoft.Practices.Prism.ViewModel;
using GarsaRo.Infrastructure;
using GarsaRo.Modules.WebApi; 

namespace GarsaRo.Modules.WebApi
{
    [ModuleExport(typeof(WebApiModule))]
    public class WebApiModule : IModule
    {
        IRegionManager regionManager;

        [ImportingConstructor]
        public WebApiModule(IRegionManager manager) 
        {
            this.regionManager = manager;
        }

        /// <summary>
        /// Called by Prism when the module loads; the body is empty.
        /// </summary>
        public void Initialize()
        {
        }
    }
}
