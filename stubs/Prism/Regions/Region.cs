// Stands in for the Prism 4 library (Microsoft.Practices.Prism), which no package registry serves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// A region hosted by one ContentControl: it keeps every view navigated to it and shows the
    /// active one as the control's Content.
    /// </summary>
    internal class Region : IRegion
    {
        private readonly List<object> mViews = new List<object>();
        private readonly IRegionManager mManager;
        private object mActiveView;

        public Region(string name, ContentControl host, IRegionManager manager)
        {
            Name = name;
            Host = host;
            mManager = manager;
            Views = new ViewsCollection(mViews);
        }

        public string Name { get; private set; }

        public ContentControl Host { get; private set; }

        public IViewsCollection Views { get; private set; }

        public void Remove(object view)
        {
            if (mViews.Remove(view))
                ((ViewsCollection)Views).Raise(NotifyCollectionChangedAction.Remove, view);
            if (ReferenceEquals(view, mActiveView))
            {
                mActiveView = null;
                Host.Content = null;
            }
        }

        /// <summary>
        /// Leaves the active view, reuses a view whose type name is the Uri path and that accepts
        /// the navigation, or creates one from the container by that contract name, shows it and
        /// tells it (and its DataContext) it was navigated to.
        /// </summary>
        public NavigationResult Navigate(Uri source, CompositionContainer container)
        {
            try
            {
                NavigationContext context = new NavigationContext(source);
                string viewName = source.OriginalString.Split('?')[0].TrimStart('/');

                // Views that implement IConfirmNavigationRequest are never asked before they are
                // left here, unlike Prism 4, where an active view can hold or cancel the
                // navigation before OnNavigatedFrom runs.
                if (mActiveView != null)
                    Notify(mActiveView, aware => aware.OnNavigatedFrom(context));

                // Only the short type name is compared with the Uri path here, while Prism 4 also
                // reuses a view whose full type name matches.
                object view = mViews.FirstOrDefault(v => v.GetType().Name == viewName && IsNavigationTarget(v, context));
                if (view == null)
                {
                    view = container.GetExports(typeof(object), null, viewName).Single().Value;
                    Add(view);
                }

                mActiveView = view;
                Host.Content = view;
                Notify(view, aware => aware.OnNavigatedTo(context));
                return new NavigationResult(null);
            }
            catch (Exception ex)
            {
                return new NavigationResult(ex);
            }
        }

        private void Add(object view)
        {
            mViews.Add(view);
            ((ViewsCollection)Views).Raise(NotifyCollectionChangedAction.Add, view);
            DependencyObject element = view as DependencyObject;
            if (element != null && RegionManager.GetRegionManager(element) == null)
                RegionManager.SetRegionManager(element, mManager);
        }

        private static bool IsNavigationTarget(object view, NavigationContext context)
        {
            bool result = true;
            Notify(view, aware => result = result && aware.IsNavigationTarget(context));
            return result;
        }

        /// <summary>Calls the view, then its DataContext, when they are INavigationAware.</summary>
        private static void Notify(object view, Action<INavigationAware> action)
        {
            INavigationAware aware = view as INavigationAware;
            if (aware != null)
                action(aware);
            FrameworkElement element = view as FrameworkElement;
            if (element != null)
            {
                INavigationAware dataContext = element.DataContext as INavigationAware;
                if (dataContext != null)
                    action(dataContext);
            }
        }

        private class ViewsCollection : IViewsCollection
        {
            private readonly List<object> mViews;

            public ViewsCollection(List<object> views)
            {
                mViews = views;
            }

            public event NotifyCollectionChangedEventHandler CollectionChanged;

            public void Raise(NotifyCollectionChangedAction action, object view)
            {
                NotifyCollectionChangedEventHandler handler = CollectionChanged;
                if (handler != null)
                    handler(this, new NotifyCollectionChangedEventArgs(action, view));
            }

            public IEnumerator<object> GetEnumerator()
            {
                return mViews.ToList().GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
