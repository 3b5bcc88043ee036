/*
 * Prism module that MEF discovers through its export; composition passes the region manager to the
 * constructor, which keeps it, and Initialize is empty, so loading the module registers no views
 * or regions.
 */
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.MefExtensions.Modularity;
using GarsaRo.Infrastructure;
using Microsoft.Practices.Prism.Regions;
using System.ComponentModel.Composition.Hosting;


namespace GarsaRo.Modules.Users
{
    [ModuleExportAttribute(typeof(UserModule))]
    public class UserModule : IModule
    {
        IRegionManager regionManager;

        [ImportingConstructor]
        public UserModule(IRegionManager manager)
        {
            regionManager = manager;
        }

	//Not used
        public void Initialize()
        {
        }
    }
}
