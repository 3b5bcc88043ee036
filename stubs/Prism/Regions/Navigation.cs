// Stands in for the Prism 4 library (Microsoft.Practices.Prism), which no package registry serves.
using System;

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// Implemented by views and by their DataContext; the region calls both.
    /// </summary>
    public interface INavigationAware
    {
        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedTo(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public class NavigationContext
    {
        /// <summary>Parses the query part of the Uri ("View?k=v&amp;k2=v2") into Parameters.</summary>
        public NavigationContext(Uri uri)
        {
            Parameters = new UriQuery();
            string text = uri.OriginalString;
            int start = text.IndexOf('?');
            if (start < 0)
                return;
            foreach (string pair in text.Substring(start + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                if (eq < 0)
                    Parameters.Add(Uri.UnescapeDataString(pair), string.Empty);
                else
                    Parameters.Add(Uri.UnescapeDataString(pair.Substring(0, eq)), Uri.UnescapeDataString(pair.Substring(eq + 1)));
            }
        }

        public UriQuery Parameters { get; private set; }
    }

    /// <summary>
    /// Error holds the exception that made the navigation fail (null on success and when the
    /// region does not exist).
    /// </summary>
    public class NavigationResult
    {
        internal NavigationResult(Exception error)
        {
            Error = error;
        }

        public Exception Error { get; private set; }
    }
}
