using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using GarsaRo.Infrastructure;

namespace GarsaRo
{
    /// <summary>
    /// The start. The resources of App.xaml are loaded before OnStartup, so the Shell can read
    /// FormBorderOneWidth in its field initialisers. One thread-safe container holds the parts of
    /// this exe and of the GarsaRo assemblies beside it (other threads ask it for parts later).
    /// The Shell is made first: as the first window of this thread it becomes MainWindow, and it
    /// stays hidden until the first successful registration shows it. PelneDex is asked for before
    /// the Shell, so AppCenter exists before the managers the Shell's views import read it. The
    /// sign-in window is shown last; closing the main window ends the application (ShutdownMode in
    /// App.xaml), and so does closing the sign-in window while the Shell is not shown.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            AggregateCatalog catalog = new AggregateCatalog(
                new AssemblyCatalog(typeof(App).Assembly),
                new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory, "GarsaRo*.dll"));
            CompositionContainer container = new CompositionContainer(catalog, true);

            RegionManager regionManager = new RegionManager();
            regionManager.Container = container;
            container.ComposeExportedValue<CompositionContainer>(container);
            container.ComposeExportedValue<IRegionManager>(regionManager);

            container.GetExportedValue<PelneDex>();
            container.GetExportedValue<Shell>();

            foreach (IModule module in container.GetExportedValues<IModule>())
                module.Initialize();

            Window loginShell = container.GetExportedValue<Window>("LoginShell");
            container.GetExportedValue<WindowsModel>().LoginWindow = loginShell;
            loginShell.Closed += (sender, args) => { if (!MainWindow.IsVisible) Shutdown(); };
            loginShell.Show();
        }
    }
}
