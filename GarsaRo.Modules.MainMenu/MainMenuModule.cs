/*
 * Prism module that MEF exports and that receives the region manager through its constructor;
 * Initialize is empty, so loading the module registers no views and no regions.
 */
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.MefExtensions.Modularity;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using GarsaRo.Modules.MainMenu.Interfaces;

namespace GarsaRo.Modules.MainMenu
{
  [ModuleExport(typeof(MainMenuModule))]
  public class MainMenuModule : IModule
  {
    readonly IRegionManager regionManager;

    [ImportingConstructor]
    public MainMenuModule(IRegionManager manager)
    {
      regionManager = manager;
    }

    public void Initialize()
    {
    }
  }
}
