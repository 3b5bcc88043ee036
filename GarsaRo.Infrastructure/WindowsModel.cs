using System;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using Microsoft.Practices.Prism.Regions;

namespace GarsaRo.Infrastructure
{
    /// <summary>
    /// The one window model every part shares: the application, the main and login windows, and
    /// the regions of the main window. Application starts as Application.Current, so constructors
    /// that run before the Shell can already read resources.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class WindowsModel
    {
        private IRegionManager mRegionManager;

        [ImportingConstructor]
        public WindowsModel(IRegionManager regionManager)
        {
            mRegionManager = regionManager;
            Application = Application.Current;
        }

        public Application Application { get; set; }
        public Window MainWindow { get; set; }
        public Window LoginWindow { get; set; }
        public ICollapsWindow MainCollapseWindow { get; set; }
        public string ApplicationName { get; set; }
        public string ApplicationVersion { get; set; }

        public void ClearBaseView()
        {
            ClearRegion("RegionBaseView");
        }

        public void ClearCurrentView()
        {
            ClearRegion("RegionCurrentView");
        }

        public void ClearShadowView()
        {
            ClearRegion("RegionCurrentViewShadow");
        }

        public void ClearSmallShadowView()
        {
            ClearRegion("RegionCurrentViewSmallShadow");
        }

        /// <summary>
        /// Removes every view of the named region, one at a time until it is empty.
        /// </summary>
        private void ClearRegion(string regionName)
        {
            IRegion region = mRegionManager.Regions[regionName];
            while (region.Views.Count() > 0)
            {
                region.Remove(region.Views.FirstOrDefault());
            }
        }

        /// <summary>
        /// A view that enters the current-view region opens the right panel of the main window.
        /// Called by the Shell once its regions are attached.
        /// </summary>
        public void ConnectRegionListeners()
        {
            mRegionManager.Regions["RegionCurrentView"].Views.CollectionChanged += CurrentViewChanged;
        }

        private void CurrentViewChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
                MainCollapseWindow.ShowRightPanel();
        }
    }
}
