using System;
using System.Text;

namespace RennoZa.App.DataTypes
{
    /// <summary>
    /// Splits an account URI like "name" &lt;sip:user@host&gt; into display name, user, domain and
    /// the user@host part.
    /// </summary>
    public class AccUri
    {
        //Constructor
        public AccUri(String newAccUri) 
		{
            fullName = newAccUri;
            decode();
        }
		
        //Methods
        #region given acc_uri (e.g. "name" <sip:user@host>), parses out seperate parts

        protected void decode() {
            // Search for dispName (quoted sections of URI)
            String tmpUri = fullName;

            // The display name is taken from the first double-quoted section.
            int quote = tmpUri.IndexOf('"');
            int endQuote = 0;

            if (-1 < quote)
            {
                endQuote = tmpUri.IndexOf('"', quote + 1);
                // Quoted text shorter than two characters counts as no display name; an unclosed
                // quote gives -1 and skips this branch.
                if ((endQuote - quote) > 2)
                {
                    // Found a dispName
                    dispName = tmpUri.Substring(quote + 1, endQuote - quote - 1);
                }
                else
                {
                    // Found no dispName, just copy it all
                    dispName = "";
                }

                // Dropping the quoted part keeps a ':' inside the display name from being read as
                // the scheme separator.
                tmpUri = tmpUri.Substring(endQuote + 1);
            }
            else
            {
                // No dispName, keep the entire uri section
                dispName = "";
            }

            
            // Search for ccu address
            int startCcu = tmpUri.IndexOf(':');

            // See if we have a ccu... actually, other protocols could be valid 
            if(-1 < startCcu)
            {
                // Check to see if this is the end of the sip uri
                int endCcu = tmpUri.IndexOf('>');
                if(0 < endCcu)
                    tmpUri = tmpUri.Substring(startCcu + 1, endCcu - startCcu - 1);
                // Just cut off at the beginning
                else
                    tmpUri = tmpUri.Substring(startCcu + 1);

            }
            // No ccu was found
            else
                tmpUri = "";

            // Without a colon everything is empty, even if '@' was present.
            longName = tmpUri;

            // See if server name portion exists
            int indexName = tmpUri.IndexOf('@');
            // '@' must have text on both sides; otherwise name and domain are both empty.
            if (0 < indexName && indexName < tmpUri.Length - 1)
            {
                name = tmpUri.Substring(0, indexName);
                domain = tmpUri.Substring(indexName + 1);
            }
            else
            {
                name = "";
                domain = "";
            }
        }

        //Encoder
        protected void code()
        {
     	}

        /// <summary>
        /// Copies out the parsed parts; each is empty rather than null whenever parsing found
        /// nothing.
        /// </summary>
        public void getFields(ref String _dispName, ref String _name, ref String _domain, ref String _longName) {
            _dispName = dispName;
            _name = name;
            _domain = domain;
            _longName = longName;
        }
        #endregion

        //Members
        public String fullName;
        public String name;
        public String domain;
        public String longName;
        public String dispName;
    }
}
