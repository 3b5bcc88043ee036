/*
 * Holds a fixed table of countries, each with a name, two-letter ISO code, dialling code and WPF
 * flag image, and answers lookups in both directions. The constructor fills the table through
 * Initialize and only then picks the machine's region, because working out the current dialling
 * code reads the ISO index. Every country goes into CountriesList and CountriesIso, but
 * CountriesNo keeps only the first country added for each dialling code, so table order decides
 * which ISO code a shared dialling code maps to. Number lookups strip one international prefix and
 * then try the leading 1, 2, 3 and 4 digits against CountriesNo, shortest first. Unknown ISO codes
 * fall back to the "none" entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using GarsaRo.Infrastructure;
using GarsaRo.Modules.Utils;

namespace GarsaRo.Modules.Utils
{
    [Export(typeof(ICountriesManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CountriesManager : ICountriesManager
    {

        /// <summary>
        /// Two-letter region code of the current location; the constructor and the CurrISO setter
        /// always write it together with currCC, so the two stay in step.
        /// </summary>
        private string currISO;
        /// <summary>
        /// Setting CurrISO also recomputes CurrCC, e.g. "RO" gives "40"; a code not in the table,
        /// such as "XX", leaves CurrCC as the empty number of the none entry.
        /// </summary>
        public string CurrISO
        {
            get { return currISO; }
            set
            {
                currISO = value;
                currCC = this.getCCIso(currISO);
             }
        }

        private string currCC;
        /// <summary>
        /// Read-only; it changes only by setting CurrISO.
        /// </summary>
        public string CurrCC
        {
            get { return currCC; }
        }

        /// <summary>
        /// All countries in the order Initialize adds them; getIsos copies the acronyms from here.
        /// </summary>
        public List<OneCountry> CountriesList = new List<OneCountry>();
        /// <summary>
        /// Keyed by the upper-case code exactly as entered; the default comparer is case-sensitive,
        /// so "ro" is not found.
        /// </summary>
        public Dictionary<string, OneCountry> CountriesIso = new Dictionary<string, OneCountry>();
        /// <summary>
        /// Keyed by dialling code and holding the first country added for each code, so "1" maps to
        /// Canada and "44" to Isle of Man.
        /// </summary>
        public Dictionary<string, OneCountry> CountriesNo = new Dictionary<string, OneCountry>();
        /// <summary>
        /// Fallback for unknown ISO codes: name "Unknown", empty acronym and number, and the
        /// flag_none image; as a field initializer it is ready before the constructor body runs.
        /// </summary>
        OneCountry none = new OneCountry("Unknown", "", "", WpfBitmapConverter.ToWpfBitmap(AppFlags.flag_none));

        [ImportingConstructor]
        public CountriesManager()
        {
            // Must run before the region lookup below, since getCCIso reads CountriesIso and would
            // otherwise return the empty fallback number.
            Initialize();
            String macISO = RegionAndLanguageHelper.GetMachineCurrentISO2();
            // The helper's machine setting is preferred; only a null or empty result falls back to
            // the current .NET region.
            if (String.IsNullOrEmpty(macISO))
            {
                RegionInfo ri = RegionInfo.CurrentRegion;
                // TwoLetterISORegionName gives a code such as "RO"; the fields are set directly,
                // which gives the same result as going through CurrISO.
                currISO = ri.TwoLetterISORegionName;
                currCC = this.getCCIso(currISO);
            }
            else
            {
                currISO = macISO;
                currCC = this.getCCIso(macISO);
            }
        }

        /// <summary>
        /// Returns the stored flag for a known ISO code and the flag_none image otherwise; a null
        /// code makes ContainsKey throw ArgumentNullException, as in the other ISO lookups.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource getFlagIso(string iso)
        {
            if (CountriesIso.ContainsKey(iso))
            {
                return CountriesIso[iso].Flag;
            }
            return none.Flag;
        }

        /// <summary>
        /// Dialling code without a plus sign, e.g. "RO" gives "40"; an unknown code gives "".
        /// </summary>
        public string getCCIso(string iso)
        {
            if (CountriesIso.ContainsKey(iso))
            {
                return CountriesIso[iso].Number;
            }
            return none.Number;
        }

        /// <summary>
        /// Removes the country code from a number in international form and returns the national
        /// part. One leading "00", "+" or "011" is removed, then prefixes of 1 to 4 digits are
        /// tried against CountriesNo, shortest first, and the first match is cut off. Example:
        /// "+40721" becomes "40721"; "4" is not a key but "40" is, so "721" is returned. Spaces are
        /// not removed here, unlike in getIsoNo.
        /// </summary>
        public string getNoCCNumber(string num)
        {
            if (String.IsNullOrEmpty(num))
            {
                return "";
            }

            // The three checks are exclusive, so at most one international prefix is removed, and
            // "00" is tried first.
            if (num.IndexOf("00") == 0)
            {
                num = num.Substring(2);
            }
            else if (num.IndexOf("+") == 0)
            {
                num = num.Substring(1);
            }
            else if (num.IndexOf("011") == 0)
            {
                num = num.Substring(3);
            }

            // A bare prefix such as "+" or "00" leaves nothing, so the result is "".
            if (String.IsNullOrEmpty(num) || num.Length < 1)
                return "";

            // The only single-digit keys are "1" and "7", so any number starting with 1 or 7 is
            // cut after one digit and four-digit codes such as "1684" are never reached.
            String cc = num.Substring(0, 1);
            if (this.CountriesNo.ContainsKey(cc))
                return num.Substring(1);

            // A remainder too short for the next prefix length returns "" rather than the digits,
            // e.g. "+9" gives "" because "9" is not a code.
            if (num.Length < 2)
                return "";

            cc = num.Substring(0, 2);
            if (this.CountriesNo.ContainsKey(cc))
                return num.Substring(2);

            if (num.Length < 3)
                return "";

            cc = num.Substring(0, 3);
            if (this.CountriesNo.ContainsKey(cc))
                return num.Substring(3);

            if (num.Length < 4)
                return "";

            cc = num.Substring(0, 4);
            if (this.CountriesNo.ContainsKey(cc))
                return num.Substring(4);
            // No code of up to four digits matched, so the number comes back with only its
            // international prefix removed, e.g. "00999123" gives "999123".
            return num;
        }

        /// <summary>
        /// Adds a leading "+" for known codes, e.g. "DE" gives "+49"; unknown codes give "" with no
        /// plus.
        /// </summary>
        public string getCCFormattedIso(string iso)
        {
            if (CountriesIso.ContainsKey(iso))
            {
                return "+" + CountriesIso[iso].Number;
            }
            return none.Number;
        }

        /// <summary>
        /// Country name for a known ISO code, or "Unknown" otherwise.
        /// </summary>
        public string getNameIso(string iso)
        {
            if (CountriesIso.ContainsKey(iso))
            {
                return CountriesIso[iso].Name;
            }
            return none.Name;
        }

        /// <summary>
        /// Finds the ISO code for a phone number with the same prefix walk as getNoCCNumber, but it
        /// first removes every space and returns "" instead of the digits when nothing matches.
        /// Example: "0040 721" becomes "0040721", then "40721"; "4" misses and "40" hits Romania,
        /// so the result is "RO".
        /// </summary>
        public string getIsoNo(string num)
        {
            if (String.IsNullOrEmpty(num))
            {
                return "";
            }
            // Only spaces are removed; other separators such as '-' stay in the string and take
            // part in the prefix comparison.
            num = num.Replace(" ", "");
            // A string made only of spaces is empty at this point.
            if (String.IsNullOrEmpty(num))
            {
                return "";
            }

            if (num.IndexOf("00") == 0)
            {
                num = num.Substring(2);
            }
            else if (num.IndexOf("+") == 0)
            {
                num = num.Substring(1);
            }
            else if (num.IndexOf("011") == 0)
            {
                num = num.Substring(3);
            }

            if (String.IsNullOrEmpty(num) || num.Length<1)
                return "";

            String cc = num.Substring(0, 1);
            // Numbers starting with 1 or 7 resolve here to Canada or Kazakhstan, the first
            // countries stored under those keys.
            if (this.CountriesNo.ContainsKey(cc))
                return this.CountriesNo[cc].Acronim;

            // A remainder that is too short returns "", and so does an unmatched four-digit
            // prefix, so "" always means no country was found.
            if (num.Length < 2)
                return "";

            cc = num.Substring(0, 2);
            if (this.CountriesNo.ContainsKey(cc))
                return this.CountriesNo[cc].Acronim;

            if (num.Length < 3)
                return "";

            cc = num.Substring(0, 3);
            if (this.CountriesNo.ContainsKey(cc))
                return this.CountriesNo[cc].Acronim;

            if (num.Length < 4)
                return "";

            cc = num.Substring(0, 4);
            if (this.CountriesNo.ContainsKey(cc))
                return this.CountriesNo[cc].Acronim;

            return "";
        }

        /// <summary>
        /// Builds a new list of acronyms in table order, so callers can change it without touching
        /// the table.
        /// </summary>
        public List<string> getIsos()
        {
            List<string> isos = new List<string>();
            foreach (OneCountry one in CountriesList)
            {
                isos.Add(one.Acronim);
            }
            return isos;
        }

        /// <summary>
        /// Returns the OneCountry typed as object, or null for an unknown code, unlike the other
        /// ISO lookups, which fall back to the none entry.
        /// </summary>
        public object getCountryIso(string iso)
        {
            if (this.CountriesIso.ContainsKey(iso))
            {
                return this.CountriesIso[iso];
            }
            return null;
        }

        /// <summary>
        /// Converts the GDI bitmap to a WPF BitmapSource once, at load. Every country goes into the
        /// list and the ISO index, and Dictionary.Add throws if an ISO code repeats; the number
        /// index keeps only the first country with a given code.
        /// </summary>
        private void addCountry(string name, string iso, string numb, System.Drawing.Bitmap flag)
        {
            OneCountry one = new OneCountry(name, iso, numb, WpfBitmapConverter.ToWpfBitmap(flag));
            this.CountriesList.Add(one);
            this.CountriesIso.Add(one.Acronim, one);
            if (!this.CountriesNo.ContainsKey(one.Number))
            {
                this.CountriesNo.Add(one.Number, one);
            }
        }

        /// <summary>
        /// Order matters: for shared dialling codes the earliest entry owns the CountriesNo key,
        /// and the order also sets the order of CountriesList and of getIsos.
        /// </summary>
        private void Initialize()
        {
            addCountry("Afghanistan", "AF", "93", AppFlags.flag_af);
            addCountry("Albania", "AL", "355", AppFlags.flag_al);
            addCountry("Algeria", "DZ", "213", AppFlags.flag_dz);
            // Four-digit codes starting with 1 are stored, but the prefix walk matches "1" first
            // and never reaches them.
            addCountry("American Samoa", "AS", "1684", AppFlags.flag_as);
            addCountry("Andorra", "AD", "376", AppFlags.flag_ad);
            addCountry("Angola", "AO", "244", AppFlags.flag_ao);
            addCountry("Anguilla", "AI", "1264", AppFlags.flag_ai);
            // Antarctica takes the key "672"; Norfolk Island, added later with the same code, is
            // only in the list and the ISO index.
            addCountry("Antarctica", "AQ", "672", AppFlags.flag_aq);
            addCountry("Antigua and Barbuda", "AG", "1268", AppFlags.flag_ag);
            addCountry("Argentina", "AR", "54", AppFlags.flag_ar);
            addCountry("Armenia", "AM", "374", AppFlags.flag_am);
            addCountry("Aruba", "AW", "297", AppFlags.flag_aw);
            addCountry("Australia", "AU", "61", AppFlags.flag_au);
            addCountry("Austria", "AT", "43", AppFlags.flag_at);
            addCountry("Azerbaijan", "AZ", "994", AppFlags.flag_az);
            addCountry("Bahamas", "BS", "1242", AppFlags.flag_bs);
            addCountry("Bahrain", "BH", "973", AppFlags.flag_bh);
            addCountry("Bangladesh", "BD", "880", AppFlags.flag_bd);
            addCountry("Barbados", "BB", "1246", AppFlags.flag_bb);
            addCountry("Belarus", "BY", "375", AppFlags.flag_by);
            addCountry("Belgium", "BE", "32", AppFlags.flag_be);
            addCountry("Belize", "BZ", "501", AppFlags.flag_bz);
            addCountry("Benin", "BJ", "229", AppFlags.flag_bj);
            addCountry("Bermuda", "BM", "1441", AppFlags.flag_bm);
            addCountry("Bhutan", "BT", "975", AppFlags.flag_bt);
            addCountry("Bolivia", "BO", "591", AppFlags.flag_bo);
            addCountry("Bosnia and Herzegovina", "BA", "387", AppFlags.flag_ba);
            addCountry("Botswana", "BW", "267", AppFlags.flag_bw);
            addCountry("Brazil", "BR", "55", AppFlags.flag_br);
            addCountry("British Virgin Islands", "VG", "1284", AppFlags.flag_vg);
            addCountry("Brunei", "BN", "673", AppFlags.flag_bn);
            addCountry("Bulgaria", "BG", "359", AppFlags.flag_bg);
            addCountry("Burkina Faso", "BF", "226", AppFlags.flag_bf);
            addCountry("Burma (Myanmar)", "MM", "95", AppFlags.flag_mm);
            addCountry("Burundi", "BI", "257", AppFlags.flag_bi);
            addCountry("Cambodia", "KH", "855", AppFlags.flag_kh);
            addCountry("Cameroon", "CM", "237", AppFlags.flag_cm);
            // Canada is the first entry with "1", so CountriesNo["1"] is Canada; Puerto Rico and
            // United States, added later, cannot be found from a number.
            addCountry("Canada", "CA", "1", AppFlags.flag_ca);
            addCountry("Cape Verde", "CV", "238", AppFlags.flag_cv);
            addCountry("Cayman Islands", "KY", "1345", AppFlags.flag_ky);
            addCountry("Central African Republic", "CF", "236", AppFlags.flag_cf);
            addCountry("Chad", "TD", "235", AppFlags.flag_td);
            addCountry("Chile", "CL", "56", AppFlags.flag_cl);
            addCountry("China", "CN", "86", AppFlags.flag_cn);
            // Christmas Island and Cocos Islands share "61" with Australia, which was added
            // earlier and keeps the key.
            addCountry("Christmas Island", "CX", "61", AppFlags.flag_cx);
            addCountry("Cocos (Keeling) Islands", "CC", "61", AppFlags.flag_cc);
            addCountry("Colombia", "CO", "57", AppFlags.flag_co);
            addCountry("Comoros", "KM", "269", AppFlags.flag_km);
            addCountry("Cook Islands", "CK", "682", AppFlags.flag_ck);
            addCountry("Costa Rica", "CR", "506", AppFlags.flag_cr);
            addCountry("Croatia", "HR", "385", AppFlags.flag_hr);
            addCountry("Cuba", "CU", "53", AppFlags.flag_cu);
            addCountry("Cyprus", "CY", "357", AppFlags.flag_cy);
            addCountry("Czech Republic", "CZ", "420", AppFlags.flag_cz);
            addCountry("Democratic Rep. of the Congo", "CD", "243", AppFlags.flag_cd);
            addCountry("Denmark", "DK", "45", AppFlags.flag_dk);
            addCountry("Djibouti", "DJ", "253", AppFlags.flag_dj);
            addCountry("Dominica", "DM", "1767", AppFlags.flag_dm);
            addCountry("Dominican Republic", "DO", "1809", AppFlags.flag_do);
            addCountry("Ecuador", "EC", "593", AppFlags.flag_ec);
            addCountry("Egypt", "EG", "20", AppFlags.flag_eg);
            addCountry("El Salvador", "SV", "503", AppFlags.flag_sv);
            addCountry("Equatorial Guinea", "GQ", "240", AppFlags.flag_gq);
            addCountry("Eritrea", "ER", "291", AppFlags.flag_er);
            addCountry("Estonia", "EE", "372", AppFlags.flag_ee);
            addCountry("Ethiopia", "ET", "251", AppFlags.flag_et);
            addCountry("Falkland Islands", "FK", "500", AppFlags.flag_fk);
            addCountry("Faroe Islands", "FO", "298", AppFlags.flag_fo);
            addCountry("Fiji", "FJ", "679", AppFlags.flag_fj);
            addCountry("Finland", "FI", "358", AppFlags.flag_fi);
            addCountry("France", "FR", "33", AppFlags.flag_fr);
            addCountry("French Polynesia", "PF", "689", AppFlags.flag_pf);
            addCountry("Gabon", "GA", "241", AppFlags.flag_ga);
            addCountry("Gambia", "GM", "220", AppFlags.flag_gm);
            addCountry("Georgia", "GE", "995", AppFlags.flag_ge);
            addCountry("Germany", "DE", "49", AppFlags.flag_de);
            addCountry("Ghana", "GH", "233", AppFlags.flag_gh);
            addCountry("Gibraltar", "GI", "350", AppFlags.flag_gi);
            addCountry("Greece", "GR", "30", AppFlags.flag_gr);
            addCountry("Greenland", "GL", "299", AppFlags.flag_gl);
            addCountry("Grenada", "GD", "1473", AppFlags.flag_gd);
            addCountry("Guam", "GU", "1671", AppFlags.flag_gu);
            addCountry("Guatemala", "GT", "502", AppFlags.flag_gt);
            addCountry("Guinea", "GN", "224", AppFlags.flag_gn);
            addCountry("Guinea-Bissau", "GW", "245", AppFlags.flag_gw);
            addCountry("Guyana", "GY", "592", AppFlags.flag_gy);
            addCountry("Haiti", "HT", "509", AppFlags.flag_ht);
            addCountry("Honduras", "HN", "504", AppFlags.flag_hn);
            addCountry("Hong Kong", "HK", "852", AppFlags.flag_hk);
            addCountry("Hungary", "HU", "36", AppFlags.flag_hu);
            addCountry("Iceland", "IS", "354", AppFlags.flag_is);
            addCountry("India", "IN", "91", AppFlags.flag_in);
            addCountry("Indonesia", "ID", "62", AppFlags.flag_id);
            addCountry("Iran", "IR", "98", AppFlags.flag_ir);
            addCountry("Iraq", "IQ", "964", AppFlags.flag_iq);
            addCountry("Ireland", "IE", "353", AppFlags.flag_ie);
            // Isle of Man comes before United Kingdom, so "44" maps to "IM".
            addCountry("Isle of Man", "IM", "44", AppFlags.flag_im);
            addCountry("Israel", "IL", "972", AppFlags.flag_il);
            // Italy owns "39"; Vatican City, added later, shares it.
            addCountry("Italy", "IT", "39", AppFlags.flag_it);
            addCountry("Ivory Coast", "CI", "225", AppFlags.flag_ci);
            addCountry("Jamaica", "JM", "1876", AppFlags.flag_jm);
            addCountry("Japan", "JP", "81", AppFlags.flag_jp);
            addCountry("Jordan", "JO", "962", AppFlags.flag_jo);
            // Kazakhstan is added before Russia and so owns "7".
            addCountry("Kazakhstan", "KZ", "7", AppFlags.flag_kz);
            addCountry("Kenya", "KE", "254", AppFlags.flag_ke);
            addCountry("Kiribati", "KI", "686", AppFlags.flag_ki);
            addCountry("Kuwait", "KW", "965", AppFlags.flag_kw);
            addCountry("Kyrgyzstan", "KG", "996", AppFlags.flag_kg);
            addCountry("Laos", "LA", "856", AppFlags.flag_la);
            addCountry("Latvia", "LV", "371", AppFlags.flag_lv);
            addCountry("Lebanon", "LB", "961", AppFlags.flag_lb);
            addCountry("Lesotho", "LS", "266", AppFlags.flag_ls);
            addCountry("Liberia", "LR", "231", AppFlags.flag_lr);
            addCountry("Libya", "LY", "218", AppFlags.flag_ly);
            addCountry("Liechtenstein", "LI", "423", AppFlags.flag_li);
            addCountry("Lithuania", "LT", "370", AppFlags.flag_lt);
            addCountry("Luxembourg", "LU", "352", AppFlags.flag_lu);
            addCountry("Macau", "MO", "853", AppFlags.flag_mo);
            addCountry("Macedonia", "MK", "389", AppFlags.flag_mk);
            addCountry("Madagascar", "MG", "261", AppFlags.flag_mg);
            addCountry("Malawi", "MW", "265", AppFlags.flag_mw);
            addCountry("Malaysia", "MY", "60", AppFlags.flag_my);
            addCountry("Maldives", "MV", "960", AppFlags.flag_mv);
            addCountry("Mali", "ML", "223", AppFlags.flag_ml);
            addCountry("Malta", "MT", "356", AppFlags.flag_mt);
            addCountry("Marshall Islands", "MH", "692", AppFlags.flag_mh);
            addCountry("Mauritania", "MR", "222", AppFlags.flag_mr);
            addCountry("Mauritius", "MU", "230", AppFlags.flag_mu);
            addCountry("Mayotte", "YT", "262", AppFlags.flag_yt);
            addCountry("Mexico", "MX", "52", AppFlags.flag_mx);
            addCountry("Micronesia", "FM", "691", AppFlags.flag_fm);
            addCountry("Moldova", "MD", "373", AppFlags.flag_md);
            addCountry("Monaco", "MC", "377", AppFlags.flag_mc);
            addCountry("Mongolia", "MN", "976", AppFlags.flag_mn);
            addCountry("Montenegro", "ME", "382", AppFlags.flag_me);
            addCountry("Montserrat", "MS", "1664", AppFlags.flag_ms);
            addCountry("Morocco", "MA", "212", AppFlags.flag_ma);
            addCountry("Mozambique", "MZ", "258", AppFlags.flag_mz);
            addCountry("Namibia", "NA", "264", AppFlags.flag_na);
            addCountry("Nauru", "NR", "674", AppFlags.flag_nr);
            addCountry("Nepal", "NP", "977", AppFlags.flag_np);
            addCountry("Netherlands", "NL", "31", AppFlags.flag_nl);
            addCountry("Netherlands Antilles", "AN", "599", AppFlags.flag_an);
            addCountry("New Caledonia", "NC", "687", AppFlags.flag_nc);
            addCountry("New Zealand", "NZ", "64", AppFlags.flag_nz);
            addCountry("Nicaragua", "NI", "505", AppFlags.flag_ni);
            addCountry("Niger", "NE", "227", AppFlags.flag_ne);
            addCountry("Nigeria", "NG", "234", AppFlags.flag_ng);
            addCountry("Niue", "NU", "683", AppFlags.flag_nu);
            addCountry("Norfolk Island", "NF", "672", AppFlags.flag_nf);
            addCountry("North Korea", "KP", "850", AppFlags.flag_kp);
            addCountry("Northern Mariana Islands", "MP", "1670", AppFlags.flag_mp);
            addCountry("Norway", "NO", "47", AppFlags.flag_no);
            addCountry("Oman", "OM", "968", AppFlags.flag_om);
            addCountry("Pakistan", "PK", "92", AppFlags.flag_pk);
            addCountry("Palau", "PW", "680", AppFlags.flag_pw);
            addCountry("Panama", "PA", "507", AppFlags.flag_pa);
            addCountry("Papua New Guinea", "PG", "675", AppFlags.flag_pg);
            addCountry("Paraguay", "PY", "595", AppFlags.flag_py);
            addCountry("Peru", "PE", "51", AppFlags.flag_pe);
            addCountry("Philippines", "PH", "63", AppFlags.flag_ph);
            addCountry("Pitcairn Islands", "PN", "870", AppFlags.flag_pn);
            addCountry("Poland", "PL", "48", AppFlags.flag_pl);
            addCountry("Portugal", "PT", "351", AppFlags.flag_pt);
            addCountry("Puerto Rico", "PR", "1", AppFlags.flag_pr);
            addCountry("Qatar", "QA", "974", AppFlags.flag_qa);
            addCountry("Republic of the Congo", "CG", "242", AppFlags.flag_cg);
            addCountry("Romania", "RO", "40", AppFlags.flag_ro);
            addCountry("Russia", "RU", "7", AppFlags.flag_ru);
            addCountry("Rwanda", "RW", "250", AppFlags.flag_rw);
            addCountry("Samoa", "WS", "685", AppFlags.flag_ws);
            addCountry("San Marino", "SM", "378", AppFlags.flag_sm);
            addCountry("Sao Tome and Principe", "ST", "239", AppFlags.flag_st);
            addCountry("Saudi Arabia", "SA", "966", AppFlags.flag_sa);
            addCountry("Senegal", "SN", "221", AppFlags.flag_sn);
            addCountry("Serbia", "RS", "381", AppFlags.flag_rs);
            addCountry("Seychelles", "SC", "248", AppFlags.flag_sc);
            addCountry("Sierra Leone", "SL", "232", AppFlags.flag_sl);
            addCountry("Singapore", "SG", "65", AppFlags.flag_sg);
            addCountry("Slovakia", "SK", "421", AppFlags.flag_sk);
            addCountry("Slovenia", "SI", "386", AppFlags.flag_si);
            addCountry("Solomon Islands", "SB", "677", AppFlags.flag_sb);
            addCountry("Somalia", "SO", "252", AppFlags.flag_so);
            addCountry("South Africa", "ZA", "27", AppFlags.flag_za);
            addCountry("South Korea", "KR", "82", AppFlags.flag_kr);
            addCountry("Spain", "ES", "34", AppFlags.flag_es);
            addCountry("Sri Lanka", "LK", "94", AppFlags.flag_lk);
            addCountry("St Barthelemy", "BL", "590", AppFlags.flag_bl);
            addCountry("St Helena", "SH", "290", AppFlags.flag_sh);
            addCountry("St Kitts and Nevis", "KN", "1869", AppFlags.flag_kn);
            addCountry("St Lucia", "LC", "1758", AppFlags.flag_lc);
            addCountry("St Martin", "MF", "1599", AppFlags.flag_mf);
            addCountry("St Pierre and Miquelon", "PM", "508", AppFlags.flag_pm);
            addCountry("St Vincent and the Grenadines", "VC", "1784", AppFlags.flag_vc);
            addCountry("State of Palestine", "PS", "970", AppFlags.flag_ps);
            addCountry("Sudan", "SD", "249", AppFlags.flag_sd);
            addCountry("Suriname", "SR", "597", AppFlags.flag_sr);
            addCountry("Swaziland", "SZ", "268", AppFlags.flag_sz);
            addCountry("Sweden", "SE", "46", AppFlags.flag_se);
            addCountry("Switzerland", "CH", "41", AppFlags.flag_ch);
            addCountry("Syria", "SY", "963", AppFlags.flag_sy);
            addCountry("Taiwan", "TW", "886", AppFlags.flag_tw);
            addCountry("Tajikistan", "TJ", "992", AppFlags.flag_tj);
            addCountry("Tanzania", "TZ", "255", AppFlags.flag_tz);
            addCountry("Thailand", "TH", "66", AppFlags.flag_th);
            addCountry("Timor-Leste", "TL", "670", AppFlags.flag_tl);
            addCountry("Togo", "TG", "228", AppFlags.flag_tg);
            addCountry("Tokelau", "TK", "690", AppFlags.flag_tk);
            addCountry("Tonga", "TO", "676", AppFlags.flag_to);
            addCountry("Trinidad and Tobago", "TT", "1868", AppFlags.flag_tt);
            addCountry("Tunisia", "TN", "216", AppFlags.flag_tn);
            addCountry("Turkey", "TR", "90", AppFlags.flag_tr);
            addCountry("Turkmenistan", "TM", "993", AppFlags.flag_tm);
            addCountry("Turks and Caicos Islands", "TC", "1649", AppFlags.flag_tc);
            addCountry("Tuvalu", "TV", "688", AppFlags.flag_tv);
            addCountry("Uganda", "UG", "256", AppFlags.flag_ug);
            addCountry("Ukraine", "UA", "380", AppFlags.flag_ua);
            addCountry("United Arab Emirates", "AE", "971", AppFlags.flag_ae);
            addCountry("United Kingdom", "GB", "44", AppFlags.flag_gb);
            // "1" already belongs to Canada, so getIsoNo("+1...") returns "CA", not "US".
            addCountry("United States", "US", "1", AppFlags.flag_us);
            addCountry("Uruguay", "UY", "598", AppFlags.flag_uy);
            addCountry("US Virgin Islands", "VI", "1340", AppFlags.flag_vi);
            addCountry("Uzbekistan", "UZ", "998", AppFlags.flag_uz);
            addCountry("Vanuatu", "VU", "678", AppFlags.flag_vu);
            addCountry("Vatican City", "VA", "39", AppFlags.flag_va);
            addCountry("Venezuela", "VE", "58", AppFlags.flag_ve);
            addCountry("Vietnam", "VN", "84", AppFlags.flag_vn);
            addCountry("Wallis and Futuna", "WF", "681", AppFlags.flag_wf);
            addCountry("Yemen", "YE", "967", AppFlags.flag_ye);
            addCountry("Zambia", "ZM", "260", AppFlags.flag_zm);
            addCountry("Zimbabwe", "ZW", "263", AppFlags.flag_zw);
        }

    }


    /// <summary>
    /// Plain data record for one table entry, with public fields and no change notification;
    /// OneCountryObservable can copy these fields into an object that notifies.
    /// </summary>
    public class OneCountry
    {
        public string Name;
        public string Acronim;
        public string Number;
        public System.Windows.Media.Imaging.BitmapSource Flag;

        /// <summary>
        /// Leaves every field null.
        /// </summary>
        public OneCountry()
        { }

        /// <summary>
        /// Leaves Flag null.
        /// </summary>
        public OneCountry(string Name, string Acronim, string Number)
        {
            this.Name = Name;
            this.Acronim = Acronim;
            this.Number = Number;
        }

        /// <summary>
        /// Internal, so only code in this assembly can create entries with a flag.
        /// </summary>
        internal OneCountry(string Name, string Acronim, string Number, System.Windows.Media.Imaging.BitmapSource Flag)
        {
            this.Name = Name;
            this.Acronim = Acronim;
            this.Number = Number;
            this.Flag = Flag;
        }
    }
}
