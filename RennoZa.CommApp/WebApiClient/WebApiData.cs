/*
 * Declares plain data holders with public fields and no logic of their own. ATcheck is the only
 * one that adds behaviour: an ordering. Several classes come in pairs, a full shape and a shorter
 * one.
 */
using System;
using System.Collections.Generic;
using RennoZa.Common.Logger;

namespace RennoZa.CommApp.WebApiClient
{
    public class HData
    {
        public string mv;
        public string cv;
        public string rn;
    }

    /// <summary>
    /// Full contact item. Its first four fields match CTitemShort, which lacks the login and
    /// personal fields.
    /// </summary>
    public class CTitem
    {
        public int type;
        public string label;
        public string value;
        public string countryCode;
        public string login;
        public string firstName;
        public string lastName;
        public string country;
        public string city;
        public string email;
    }

    public class CTitemShort
    {
        public int type;
        public string label;
        public string value;
        public string countryCode;
    }

    public class CTcontact
    {
        public int id;
        public string firstName;
        public string lastName;
        public int favorite;
        public List<CTitem> items;
    }

    public class CTcontactAdd
    {
        public string lastName;
        public string firstName;
        public int favorite;
        public List<CTitemShort> items;
    }

    /// <summary>
    /// Same fields as CTcontactAdd, plus the id of the contact being changed.
    /// </summary>
    public class CTcontactChange
    {
        public int id;
        public string lastName;
        public string firstName;
        public int favorite;
        public List<CTitemShort> items;
    }

    public class CTcontactDelete
    {
        public int id;
    }

    public class ATcheck : IComparable
    {
        public int l;
        public string ts;
        public string fe;

        /// <summary>
        /// Orders by l ascending, and then by ts using String.Compare, which is culture-aware and
        /// puts null before any text. Example: l=1,ts="b" against l=2,ts="a" gives -1. An argument
        /// that is not an ATcheck fails the cast and gives 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            ATcheck value;
            try
            {
                value = (ATcheck)obj;
            }
            catch
            {
                return 1;
            }
            if (l == value.l)
            {
                return String.Compare(ts, value.ts);
            }
            else
            {
                return (l > value.l) ? 1 : -1;
            }
        }
    }

    public class CTsearch
    {
        public int l;
        public string fn;
        public string ln;
        public string em;
        public string pn;
        public string cc;
        public string un;
        public string os;
        public string co;
        public string ci;
        public string fe;
        public string ts;
    }

    public class CTauthorize
    {
        public string l;
        public string p;
    }

    public class CTpresonalData
    {
        /// <summary>
        /// Every field starts as "", so an unset field is empty rather than null.
        /// </summary>
        public string fn = "";
        public string ln = "";
        public string un = "";
        public string em = "";
        public string co = "";
        public string ci = "";
        public string sx = "";
        public string tz = "";
        public string bd = "";
        public string sp = "";
        public string pn = "";
        public string cc = "";
    }

    public class CRoneValue
    {
        public string d;
        public double r;
    }

    public class CRnumber
    {
        /// <summary>
        /// Holds one CRoneValue for cr and one for sr, while CRcountry holds a list of each.
        /// </summary>
        public CRoneValue cr;
        public CRoneValue sr;
    }

    public class CRcountry
    {
        public List<CRoneValue> cr;
        public List<CRoneValue> sr;
    }

    public class BOneServer
    {
        public string prefix;
        public string dns;
    }

    public class BServers
    {
        public List<BOneServer> servers;
    }

    public class VMdata
    {
        public int vm;
        public string em;
    }

    public class CBalance
    {
        public string bt;
        public double bv;
        public string bc;
    }

}
