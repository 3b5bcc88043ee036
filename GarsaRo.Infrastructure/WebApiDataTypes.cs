/*
 * Public-field data classes with terse field names, most of them holding values only.
 * WebApiResWrapper carries any one of them as a typed payload beside a request ID, a result code
 * and an attribute map. The only behaviour lies in a few places: ATcheck and WAPlansOne define a
 * sort order through CompareTo, CTsearch converts a CTsearchInt by turning its integer l into
 * text, and BServers' copy constructor builds fresh BOneServer objects so the copy shares no
 * server entries with its source.
 */
using System;
using System.Collections.Generic;

namespace GarsaRo.Infrastructure
{
    /// <summary>
    /// Generic envelope pairing a payload of type U with a request ID and a result code; ResData
    /// starts as default(U), which is null for reference payloads and zero for numeric ones.
    /// </summary>
    public class WebApiResWrapper<U>
    {
        public int ReqID;
        public int ResCode;
        public U ResData = default(U);
        /// <summary>
        /// Created along with the wrapper, so ReqAtt is an empty dictionary rather than null until
        /// it is replaced.
        /// </summary>
        public Dictionary<string, object> ReqAtt = new Dictionary<string, object>();
    };

    public class SetAsReadData
    {
        public List<int> id;
    };

    public class HistoryFullData
    {
        public int RecSize;
        public List<HistoryData> Data;
    }

    public class HistoryDelete
    {
        public List<int> id;
    }

    public class HistoryData
    {
        public int id;
        /// <summary>
        /// The @ prefix lets the C# keyword new serve as a field name.
        /// </summary>
        public int @new;
        public string rs;
        public string dn;
        public string s;
        public string sn;
        public string sb;
        public string sdt;
        public string mid;
        public string ms;
        public string mb;
        public int cd;
    }

    public class HData
    {
        public string mv;
        public string cv;
        public string rn;
    }

    public class CTitem
    {
        public int type;
        public string label;
        public string value;

        //returned from server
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

    /// <summary>
    /// Sorts by the integer l first and then by the string ts.
    /// </summary>
    public class ATcheck : IComparable
    {
    	public int l;
    	public string ts;
    	public string fe;
    	public int CompareTo(Object obj)
    	{
        	ATcheck added;
        	// A cast to ATcheck that throws InvalidCastException lands in the catch, so an object
        	// of another type compares as 1 instead of aborting the sort.
        	try
        	{
            	added = (ATcheck) obj;
        	}catch{
            	return 1;
        	}
			int res;
			// Equal l values fall through to String.Compare on ts, which is culture-sensitive and
			// ranks null below any string; for example l=2,ts="a" against l=2,ts="b" gives a
			// negative result.
			if(l == added.l)
			{
				res = String.Compare(ts, added.ts);
			}else{
				// Different l values give exactly 1 or -1, so l=5 against l=3 yields 1 and the
				// result is never 0 on this branch.
				res = (l > added.l) ? 1 : -1;
			}

            return res;
    	}
    };

    public class CTsearchBase
    {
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
    };

    public class CTsearchInt : CTsearchBase
    {
    	public int l;
    };

    /// <summary>
    /// Search data whose l is text, unlike the int l of CTsearchInt.
    /// </summary>
    public class CTsearch : CTsearchBase
    {
    	public string l;
    	public CTsearch()
    	{    		
    	}
    	
    	/// <summary>
    	/// Copies every field of a CTsearchInt and turns l into its decimal text, so l=42 becomes
    	/// "42".
    	/// </summary>
    	public CTsearch(CTsearchInt source)
    	{
    		l = source.l.ToString();
    		fn = source.fn;
    		ln = source.ln;
    		em = source.em;
    		pn = source.pn;
    		cc = source.cc;
    		un = source.un;
    		os = source.os;
    		co = source.co;
    		ci = source.ci;
    		fe = source.fe;
    		ts = source.ts;
    	}
    };

    public class CTauthorize
    {
		public string l;
		public string p;
    };

    /// <summary>
    /// Each field starts as an empty string, so a new instance has no null members.
    /// </summary>
    public class CTpresonalData
    {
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
		public CRoneValue cr;
		public CRoneValue sr;
    };

    public class CRcountry
    {
		public List<CRoneValue> cr;
		public List<CRoneValue> sr;
    };

    public class BOneServer
    {
    	public string prefix;
    	public string dns;
    	public BOneServer()
    	{    		
    	}
    	
    	/// <summary>
    	/// Copies the two string references into a new object; strings cannot be changed in place,
    	/// so later reassigning a field on either object leaves the other untouched.
    	/// </summary>
    	public BOneServer(BOneServer source)
    	{
    		prefix = source.prefix;
		    dns = source.dns;
    	}
    }

    public class BServers
    {
    	public List<BOneServer> servers;

    	public BServers()
    	{
    	}
    	
    	/// <summary>
    	/// Always gives this instance a new list, left empty when source or source.servers is null,
    	/// then adds a new BOneServer per entry so the copy shares no server objects with its
    	/// source.
    	/// </summary>
    	public BServers(BServers source)
    	{
    		servers = new List<BOneServer>();
    		if (source==null)
    			return;
    		if (source.servers==null)
    			return;
    		foreach (BOneServer one in source.servers)
    		{
    			servers.Add(new BOneServer(one));
    		}
    	}
    }

 	public class VMdata
    {
 		public int vm;
 		public string em;
    }

    public class CBalance // from server
   	{
   		public string bt;
   		public double bv;
   		public string bc;
   	}

    /// <summary>
    /// Plans sort by their ex string through string.CompareTo, which is culture-sensitive.
    /// </summary>
    public class WAPlansOne : IComparable
    {
        public int id;
        public string ds;
        public string n;
        public int pn;
        public double pc;
        public double sc;
        public bool a;
        public bool av;
 		
 		public string ex;
 
        public int CompareTo(Object obj)
        {
            // Any object that is not a WAPlansOne compares as equal, giving 0 instead of throwing.
            if (obj is WAPlansOne)
            {
                return this.ex.CompareTo(((WAPlansOne)obj).ex);
            }
            return 0;
        }
    }

 	/// <summary>
 	/// Amounts here use decimal, while WAPlansOne and CBalance hold theirs as double.
 	/// </summary>
 	public class WAPlanOne
   	{
 		public int id;
 		public decimal v;
 		public string n;
 		public decimal as_;
 		public string ut;
 		public string ft;
   	}

 	public class WAPlanMany
   	{
 		public int id;
 		public List<WAPlanOne> tp;
   	}

}
