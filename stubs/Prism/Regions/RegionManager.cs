// Stands in for the Prism 4 library (Microsoft.Practices.Prism), which no package registry serves.
//
// Wiring (start code): create one RegionManager, give it the application's container, then export
// both before the first part that imports them is composed:
//
//     var container = new CompositionContainer(catalog, true);
//     var regionManager = new RegionManager();
//     regionManager.Container = container;
//     container.ComposeExportedValue<CompositionContainer>(container);
//     container.ComposeExportedValue<IRegionManager>(regionManager);
//
// Views are created from Container by contract name (the view name in the Uri). Managers made by
// CreateRegionManager() read the container of the manager that made them.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Practices.Prism.Regions
{
    public class RegionManager : IRegionManager
    {
        #region Attached properties

        /// <summary>
        /// A ContentControl becomes a region once both RegionName and RegionManager are set on it
        /// (in code or bound in XAML), in either order.
        /// </summary>
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionAttachmentChanged));

        public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
            "RegionManager", typeof(IRegionManager), typeof(RegionManager), new PropertyMetadata(null, OnRegionAttachmentChanged));

        public static string GetRegionName(DependencyObject element)
        {
            return (string)element.GetValue(RegionNameProperty);
        }

        public static void SetRegionName(DependencyObject element, string value)
        {
            element.SetValue(RegionNameProperty, value);
        }

        public static IRegionManager GetRegionManager(DependencyObject element)
        {
            return (IRegionManager)element.GetValue(RegionManagerProperty);
        }

        public static void SetRegionManager(DependencyObject element, IRegionManager value)
        {
            element.SetValue(RegionManagerProperty, value);
        }

        private static void OnRegionAttachmentChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            string oldName = e.Property == RegionNameProperty ? (string)e.OldValue : GetRegionName(element);
            RegionManager oldManager = (e.Property == RegionManagerProperty ? e.OldValue : GetRegionManager(element)) as RegionManager;
            if (oldName != null && oldManager != null)
                oldManager.mRegions.Detach(oldName, element);

            string name = GetRegionName(element);
            RegionManager manager = GetRegionManager(element) as RegionManager;
            if (name != null && manager != null)
                manager.mRegions.Attach(new Region(name, (ContentControl)element, manager));
        }

        #endregion

        private readonly RegionCollection mRegions = new RegionCollection();
        private readonly RegionManager mParent;
        private CompositionContainer mContainer;

        public RegionManager()
        {
        }

        private RegionManager(RegionManager parent)
        {
            mParent = parent;
        }

        /// <summary>
        /// The container views are created from; a scoped manager falls back to its parent's.
        /// </summary>
        public CompositionContainer Container
        {
            get { return mContainer ?? (mParent != null ? mParent.Container : null); }
            set { mContainer = value; }
        }

        public IRegionCollection Regions
        {
            get { return mRegions; }
        }

        public IRegionManager CreateRegionManager()
        {
            return new RegionManager(this);
        }

        public void RequestNavigate(string regionName, Uri source)
        {
            RequestNavigate(regionName, source, result => { });
        }

        /// <summary>
        /// Navigates synchronously: the callback runs before this returns. A failure inside the
        /// region reports its exception in Error.
        /// </summary>
        public void RequestNavigate(string regionName, Uri source, Action<NavigationResult> navigationCallback)
        {
            Region region = mRegions.Find(regionName);
            if (region == null)
            {
                navigationCallback(new NavigationResult(null));
                return;
            }
            navigationCallback(region.Navigate(source, Container));
        }

        private class RegionCollection : IRegionCollection
        {
            private readonly Dictionary<string, Region> mByName = new Dictionary<string, Region>();

            public IRegion this[string regionName]
            {
                get
                {
                    lock (mByName)
                        return mByName[regionName];
                }
            }

            public Region Find(string regionName)
            {
                Region region;
                lock (mByName)
                    mByName.TryGetValue(regionName, out region);
                return region;
            }

            public void Attach(Region region)
            {
                lock (mByName)
                    mByName[region.Name] = region;
            }

            public void Detach(string regionName, DependencyObject host)
            {
                Region region;
                lock (mByName)
                {
                    if (mByName.TryGetValue(regionName, out region) && region.Host == host)
                        mByName.Remove(regionName);
                }
            }
        }
    }
}
