// Stands in for the Prism 4 library (Microsoft.Practices.Prism), which no package registry serves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Microsoft.Practices.Prism
{
    /// <summary>
    /// Navigation parameters: name/value pairs written as "?k=v&amp;k2=v2" (escaped) after a view name.
    /// </summary>
    public class UriQuery : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly List<KeyValuePair<string, string>> mEntries = new List<KeyValuePair<string, string>>();

        public void Add(string name, string value)
        {
            mEntries.Add(new KeyValuePair<string, string>(name, value));
        }

        /// <summary>The value of the first entry with this name, or null.</summary>
        public string this[string key]
        {
            get
            {
                foreach (KeyValuePair<string, string> entry in mEntries)
                {
                    if (entry.Key == key)
                        return entry.Value;
                }
                return null;
            }
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return mEntries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>"" when empty, else "?k=v&amp;k2=v2"; a null value is written as empty.</summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            foreach (KeyValuePair<string, string> entry in mEntries)
            {
                builder.Append(builder.Length == 0 ? "?" : "&");
                builder.Append(Uri.EscapeDataString(entry.Key));
                builder.Append("=");
                builder.Append(Uri.EscapeDataString(entry.Value ?? string.Empty));
            }
            return builder.ToString();
        }
    }
}
