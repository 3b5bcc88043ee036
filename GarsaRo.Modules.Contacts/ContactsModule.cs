/*
 * Registers the contacts module with Prism through MEF. Composition supplies the region manager to
 * the constructor, and Initialize does nothing, so the module itself sets up no views.
 */
using System.Windows.Controls;

using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Regions;
using System.ComponentModel.Composition;
using GarsaRo.Infrastructure;
using Microsoft.Practices.Prism.Modularity;
using System.ComponentModel.Composition.Hosting;

namespace GarsaRo.Modules.Contacts {
    [Microsoft.Practices.Prism.MefExtensions.Modularity.ModuleExport(typeof(ContactsModule))]
    public class ContactsModule : IModule
    {
        IRegionManager regionManager;

        [ImportingConstructor]
        public ContactsModule(IRegionManager manager) 
        {
            regionManager = manager;
        }

        public void Initialize()
        {
        }

    }
}
