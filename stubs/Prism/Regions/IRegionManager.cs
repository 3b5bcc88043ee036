// Stands in for the Prism 4 library (Microsoft.Practices.Prism), which no package registry serves.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Microsoft.Practices.Prism.Regions
{
    public interface IRegionManager
    {
        IRegionCollection Regions { get; }

        /// <summary>A new, empty region manager that creates views from the same container.</summary>
        IRegionManager CreateRegionManager();

        void RequestNavigate(string regionName, Uri source);

        void RequestNavigate(string regionName, Uri source, Action<NavigationResult> navigationCallback);
    }

    public interface IRegionCollection
    {
        /// <summary>The region of that name; KeyNotFoundException when there is none.</summary>
        IRegion this[string regionName] { get; }
    }

    public interface IRegion
    {
        /// <summary>Every view in the region, read afresh on each enumeration.</summary>
        IViewsCollection Views { get; }

        void Remove(object view);
    }

    public interface IViewsCollection : IEnumerable<object>, INotifyCollectionChanged
    {
    }
}
