/*
 * Registers the login module with Prism through MEF and takes the region manager by constructor
 * injection. Initialize is empty, so loading the module registers no views.
 */
using Microsoft.Practices.Prism.MefExtensions.Modularity;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using System.ComponentModel.Composition;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Login
{
    [ModuleExport(typeof(LoginModule))]
    public class LoginModule : IModule
    {
        IRegionManager regionManager;

        [ImportingConstructor]
        public LoginModule(IRegionManager manager)
        {
            regionManager = manager;
        }

        public void Initialize()
        {
        }
    }
}
