/*
 * Holds one SIP account's registration and identity data for the application layer. The data comes
 * from the engine's PjsuaAccInfo through copyPjsuaAccInfo, which also splits the account URI into
 * name, domain and display parts. CopyTo clones the data into another instance, making new
 * ServerDef copies for the server lists. Read-only access goes through the explicit IAppAccInfo
 * members. The class also acts as a case-insensitive string comparer.
 */
using System.Collections.Generic;

using SipEngine;

using RennoZa.App.Enums;

using RennoZa.Common;
using RennoZa.Common.DataTypes;
using RennoZa.Common.Enumerations;
using RennoZa.Common.Contacts;

namespace RennoZa.App.DataTypes
{
    /// <summary>
    /// Fields are public and written directly by the copy methods; the explicit interface only
    /// exposes a read-only subset of them.
    /// </summary>
    public class AppAccInfo : IAppAccInfo, IEqualityComparer<string>
    {
        protected int id;
        protected bool is_default;
        public string acc_uri;
        public bool has_registration;
        public int expires;
        /// <summary>
        /// Stays unauthorized until copyPjsuaAccInfo brings in a translated engine status.
        /// </summary>
        public pjsip_status_code status = pjsip_status_code.PJSIP_SC_UNAUTHORIZED;
        public int reg_last_err;
        public string status_text;

        /// <summary>
        /// Does this account online to a SIP platform
        /// </summary>
        public bool online_status;

        /// <summary>
        /// The error text if <see cref="online_status"/> is false
        /// </summary>
        public string online_status_text;

        public bool loginChanged = false;

        public string name;
        public string domain;
        public int domainPort;
        public string longName;
        public string dispName;

        public bool doRegistration;
        public string userID;

        public string rfc5626_instance_id;
        public EnumTransportType transport;
        public bool use_ice;


        

        /// <summary>
        /// The lists are created once and never replaced; CopyTo clears and refills the target's
        /// own lists, so references to these lists held elsewhere stay valid.
        /// </summary>
        public List<ServerDef> stuns = new List<ServerDef>();
        public List<ServerDef> turns = new List<ServerDef>();
        public List<ServerDef> dests = new List<ServerDef>();

        public string authorization;
        public object custom1;
        public object custom2;

        public string data;
        public int data_type;

        public string realm;
        public string scheme;
        public string username;

        public string countryIso;
        public string AppUser;
        public string AppPassword;
        public bool AppPasswordRem;

        public AppAccInfo()
        { }

        /// <summary>
        /// Returns the index of the first destination whose Family is a prefix of newAddr, found by
        /// IndexOf returning 0, or -1 if none is. Example: if dests[0].Family is not a prefix and
        /// dests[1].Family is "abc", then "abcdef" gives 1. A null newAddr throws.
        /// </summary>
        public int getDestInd(string newAddr)
        {
            for (int i = 0; i < dests.Count; i++)
            {
                if (newAddr.IndexOf(dests[i].Family) == 0)
                {
                    return i;
                }
            }
            return -1;

        }

        /// <summary>
        /// Fills only the engine-sourced fields plus the parsed URI parts; the app-side fields
        /// (AppUser, password, server lists, transport and so on) in newAAI keep whatever they
        /// held.
        /// </summary>
        public static void copyPjsuaAccInfo(PjsuaAccInfo oldPAI, ref AppAccInfo newAAI)
        {
            newAAI.id = oldPAI.id;
            newAAI.is_default = oldPAI.is_default;
            newAAI.acc_uri = oldPAI.acc_uri;
            newAAI.has_registration = oldPAI.has_registration;
            newAAI.expires = oldPAI.expires;
            // The engine's status value is mapped through the translator rather than cast, because
            // the two enum types are distinct.
            newAAI.status = pjsip_status_code_translator.translate(oldPAI.status);
            newAAI.reg_last_err = oldPAI.reg_last_err;
            newAAI.status_text = oldPAI.status_text;

            newAAI.online_status = oldPAI.online_status;
            newAAI.online_status_text = oldPAI.online_status_text;

            // Parsing acc_uri supplies the name, domain, longName and dispName fields.
            AccUri au = new AccUri(newAAI.acc_uri);

            newAAI.name = au.name;
            newAAI.domain = au.domain;
            newAAI.longName = au.longName;
            newAAI.dispName = au.dispName;
        }

        /// <summary>
        /// Copies identity, status and app login fields and deep-copies the three server lists.
        /// Fields such as loginChanged, domainPort, userID, transport, use_ice, authorization,
        /// realm and the custom objects are not copied, so the target keeps its own values.
        /// </summary>
        public void CopyTo(ref AppAccInfo newAAI)
        {
            newAAI.id = id;
            newAAI.is_default = is_default;
            newAAI.acc_uri = acc_uri;
            newAAI.has_registration = has_registration;
            newAAI.expires = expires;
            newAAI.status = status;
            newAAI.reg_last_err = reg_last_err;
            newAAI.status_text = status_text;

            newAAI.online_status = online_status;
            newAAI.online_status_text = online_status_text;

            newAAI.name = name;
            newAAI.domain = domain;
            newAAI.longName = longName;
            newAAI.dispName = dispName;

            newAAI.AppUser = AppUser;
            newAAI.countryIso = countryIso;
            newAAI.AppPassword = AppPassword;
            newAAI.AppPasswordRem = AppPasswordRem;
            newAAI.doRegistration = doRegistration;


            // Each entry is rebuilt with the ServerDef copy constructor so the two accounts do not
            // share list items.
            newAAI.stuns.Clear();
            for (int i = 0; i < stuns.Count; i++)
            {
                newAAI.stuns.Add(new ServerDef(stuns[i]));
            }

            newAAI.turns.Clear();
            for (int i = 0; i < turns.Count; i++)
            {
                newAAI.turns.Add(new ServerDef(turns[i]));
            }

            newAAI.dests.Clear();
            for (int i = 0; i < dests.Count; i++)
            {
                newAAI.dests.Add(new ServerDef(dests[i]));
            }
        }

        #region IAccount Members

        /// <summary>
        /// Explicit implementations, so these getters are reachable only through an IAppAccInfo
        /// reference.
        /// </summary>
        int IAppAccInfo.Id
        {
            get { return id; }
        }

        bool IAppAccInfo.IsDefault
        {
            get { return is_default; }
        }

        string IAppAccInfo.AccUri
        {
            get { return acc_uri; }
        }

        bool IAppAccInfo.HasRegistration
        {
            get { return has_registration; }
        }

        int IAppAccInfo.Expires
        {
            get { return expires; }
        }

        pjsip_status_code IAppAccInfo.Status
        {
            get { return status; }
        }

        int IAppAccInfo.RegLastErr
        {
            get { return reg_last_err; }
        }

        string IAppAccInfo.StatusText
        {
            get { return status_text; }
        }

        bool IAppAccInfo.OnlineStatus
        {
            get { return online_status; }
        }

        string IAppAccInfo.OnlineStatusText
        {
            get { return online_status_text; }
        }

        bool IAppAccInfo.LoginChanged
        {
            get { return loginChanged; }
        }

        string IAppAccInfo.Name
        {
            get { return name; }
        }

        string IAppAccInfo.Domain
        {
            get { return domain; }
        }

        string IAppAccInfo.LongName
        {
            get { return longName; }
        }

        string IAppAccInfo.DispName
        {
            get { return dispName; }
        }

       
        #endregion


        /// <summary>
        /// Compares case-insensitively via ToUpperInvariant, so "Alice" equals "ALICE". Any null
        /// argument, including both null, returns false.
        /// </summary>
        public bool Equals(string x, string y)
        {

            if (x != null && y != null && x.ToUpperInvariant() == y.ToUpperInvariant())
                return true;
            else
                return false;
        }


        /// <summary>
        /// Hashes the upper-cased string so that strings Equals treats as equal also hash alike;
        /// null hashes to 0.
        /// </summary>
        public int GetHashCode(string obj)
        {
            return obj == null ? 0 : obj.ToUpperInvariant().GetHashCode();
        }
    }
}
