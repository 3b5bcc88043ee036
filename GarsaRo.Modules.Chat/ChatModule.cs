using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.MefExtensions.Modularity;
using GarsaRo.Modules.Chat.Views;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Chat
{
    //create this line to insert the module into the VP environment
    [ModuleExport(typeof(ChatModule))] 
    public class ChatModule : IModule  //must extend IModules
    {
        private IRegionManager regionManager;

        /// <summary>
        /// MEF calls this constructor and passes in the Prism region manager.
        /// </summary>
        [ImportingConstructor]
        public ChatModule(IRegionManager manager)
        {
            regionManager = manager;
        }

        /// <summary>
        /// Prism calls this after loading the module; it adds nothing here.
        /// </summary>
        public void Initialize()
        {
        }
    }
}
