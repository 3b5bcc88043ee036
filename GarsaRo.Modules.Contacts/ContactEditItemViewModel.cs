/*
 * Edits one phone entry of a contact. A raw number set through NumberOff is split into an
 * international prefix, a country code, a national zero and the remaining digits. A country is
 * then picked from a list built from the imported countries manager. Number and country are
 * coupled both ways: setting NumberOff selects the country from the code found in it, and picking
 * a country from the list rebuilds an international NumberOff with that country's code. Both paths
 * end by writing the country code plus the remaining digits into the item's AddrOff, and
 * mSelectCountryManualCall stops the two setters from re-entering each other without end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Media;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.ViewModel;
using System.Windows.Input; 
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Contacts
{
    //!	\unit ContactsModule
    /*!
    * \brief ViewModel for one contact.
    * This class represents one item of
    * the contacts listbox shown in the uper half of the
    * contact edit window.
    *
    */
    [Export, PartCreationPolicy(CreationPolicy.NonShared)] // makes an instance for each export
    public class ContactEditItemViewModel : NotificationObject
    {
        private ContactItemDataModel mItemData;
        private ContactEditViewModel mContactData;
        private Boolean mIntHas;
        private String mIntString;
        private Boolean mCCHas;
        private String mCCSString;
        private Boolean mNatHas;
        /// <summary>
        /// Digits left after the international prefix, country code or national zero are removed;
        /// they follow the country code in AddrOff.
        /// </summary>
        private String mFlowPhone;
        private ICountriesManager mCountMan;
        private Boolean mCountryListVisible;
        private String mCountryIso;
        /// <summary>
        /// Cleared whenever the country list is hidden.
        /// </summary>
        private String mCountryAcc = "";
        /// <summary>
        /// True while the NumberOff setter selects a country, so that SelCountry does not rebuild
        /// NumberOff from inside it.
        /// </summary>
        private Boolean mSelectCountryManualCall;
        private CountryViewModel mSelCountry;
        private String mNumberOff;
        private String mDisplaySip;
        private Boolean mDisplayOffVis;
        private Boolean mDisplaySipVis;
        /// <summary>
        /// Filled by the CountMan setter; CountryIso and SelCountry look entries up in it by Iso.
        /// </summary>
        private ObservableCollection<CountryViewModel> mCountries = new ObservableCollection<CountryViewModel>();
        private WindowsModel mWindModel;
	    private IRegionManager mRegionManager;
        private bool mCanRemove;

        public ContactEditItemViewModel()
        {
            // The command parameter is ignored; removal always targets this item.
            RemoveClickCommand = new DelegateCommand<Object>(RemoveClickExecute);
        }
        
        [Import]
        public ContactItemDataModel ItemData
        {
            get { return mItemData; }
            set { mItemData = value; }
        }

        public ContactEditViewModel ContactData
        {
            get { return mContactData; }
            set { mContactData = value; }
        }
        
        public Boolean IntHas
        {
            get { return mIntHas; }
            set
            {
                mIntHas = value;
                // Each of these setters writes a trace line tagged with NumberOff; during
                // decomposition mNumberOff already holds the new value.
                System.Console.WriteLine("A200:" + NumberOff + ":IntHas:" + mIntHas);
            }
        }
        public String IntString
        {
            get { return mIntString; }
            set
            {
                mIntString = value;
                System.Console.WriteLine("A200:" + NumberOff + ":IntString:" + mIntString);
            }
        }       
        public Boolean CCHas
        {
            get { return mCCHas; }
            set
            {
                mCCHas = value;
                System.Console.WriteLine("A200:" + NumberOff + ":CCHas:" + mCCHas);
            }
        }        
        public String CCSString
        {
            get { return mCCSString; }
            set
            {
                mCCSString = value;
                System.Console.WriteLine("A200:" + NumberOff + ":CCSString:" + mCCSString);
            }
        }
        public Boolean NatHas
        {
            get { return mNatHas; }
            set
            {
                mNatHas = value;
                System.Console.WriteLine("A200:" + NumberOff + ":NatHas:" + mNatHas);
            }
        }       
        public String FlowPhone
        {
            get { return mFlowPhone; }
            set
            {
                mFlowPhone = value;
                System.Console.WriteLine("A200:" + NumberOff + ":FlowPhone:" + mFlowPhone);
            }
        }

        /// <summary>
        /// Splits un into IntHas/IntString, CCHas/CCSString, NatHas and FlowPhone. Example:
        /// "+4930123" gives IntString "+" and, if the country found for "4930123" has code "49",
        /// CCSString "49" and FlowPhone "30123"; "030123" gives NatHas true and FlowPhone "30123".
        /// NatHas is only written on the non-international path.
        /// </summary>
        private void DecomposeCurrentAddress(String un)
        {
            // get cleaned up number
            String ln = un.Trim();
            if (String.IsNullOrEmpty(ln))
                ln = "";
            
            // eval intl prefix
            if (ln.IndexOf("+") == 0)
            {
                ln = ln.Substring(1);
                IntHas = true;
                IntString = "+";
            }
            else if (ln.IndexOf("00") == 0)
            {
                ln = ln.Substring(2);
                IntHas = true;
                IntString = "00";
            }
            else
            {
                IntHas = false;
                IntString = "";
            }

            // eval CC suffix
            if (IntHas) // only in that case
            {
                if (String.IsNullOrEmpty(ln))
                {
                    CCHas = false;
                    CCSString = "";
                }
                else
                {
                    Int32 tCCItemLen = -1;
                    // getIsoNo receives the whole remaining number; the length of the code of the
                    // country it returns decides how many leading digits form the country code.
                    String tIso = mCountMan.getIsoNo(ln);
                    if (!String.IsNullOrEmpty(tIso))
                    {
                        // getCCIso returns a string, so Count() is its character count, e.g. 2 for
                        // "49".
                        tCCItemLen = mCountMan.getCCIso(tIso).Count();
                    }
                    // With no country found, no digits are taken as a code and all of them go to
                    // FlowPhone.
                    if (tCCItemLen < 0)
                    {
                        CCHas = false;
                        CCSString = "";
                    }
                    else
                    {
                        CCHas = true;
                        CCSString = ln.Substring(0, tCCItemLen);
                        ln = ln.Substring(tCCItemLen);
                    }
                }
            }
            else
            {
                CCHas = false;
                CCSString = "";
                
                // national has leading zero
                if (ln.IndexOf("0") == 0)
                {
                    // National format: one leading zero is dropped so FlowPhone holds the same
                    // digits as it would after a country code.
                    NatHas = true;
                    ln = ln.Substring(1);
                }
                else
                {
                    NatHas = false;
                }
            }
                        
            // Rest is Flow item
            if (String.IsNullOrEmpty(ln))
                FlowPhone = "";
            else
                FlowPhone = ln;   
        }

        [Import]
        public ICountriesManager CountMan
        {
            get { return mCountMan; }
            set
            {
                mCountMan = value;

                // Builds one entry per ISO, labelled as name plus " (+code)", whose click goes to
                // SelectCountryClicked; entries are appended to Countries.
                List<String> tIsos = mCountMan.getIsos();
                foreach (String lIso in tIsos)
                {
                    ImageSource lFlag = mCountMan.getFlagIso(lIso);
                    String lName = mCountMan.getNameIso(lIso);
                    String lCCode = mCountMan.getCCIso(lIso);

                    CountryViewModel tNM = new CountryViewModel()
                    {
                        Name = lName + " (+" + lCCode + ")",
                        Flag = lFlag,
                        Iso = lIso,
                        SelectClicked = SelectCountryClicked
                    };
                    
                    Countries.Add(tNM);
                }
                
                // Preselects the manager's current country; this goes through SelCountry, which
                // writes mItemData.AddrOff, so ItemData must already be set.
                String cIso = mCountMan.CurrISO;
                {
                    List<CountryViewModel> tLCList = Countries.Where(vv => vv.Iso == cIso).ToList();
                    if (tLCList.Count > 0)
                        SelectCountryClicked(tLCList[0]);
                }
            }
        }

        public Boolean CountryListVisible
        {
            get { return mCountryListVisible; }
            set
            {
                mCountryListVisible = value;
                if (value == false)
                    mCountryAcc = "";
                RaisePropertyChanged(() => CountryListVisible);
            }
        }
        public String CountryAcc
        {
            get { return mCountryAcc; }
            set { mCountryAcc = value; }
        }
        
        /// <summary>
        /// Callback of every country entry: sets the chosen ISO, or none for null, and then hides
        /// the list.
        /// </summary>
        private void SelectCountryClicked(CountryViewModel country)
        {
            if (country == null)
                CountryIso = "";
            else
                CountryIso = country.Iso;
            CountryListVisible = false;
        }

        public ObservableCollection<CountryViewModel> Countries
        {
            get { return mCountries; }
            set { mCountries = value; }
        }
        public String CountryIso
        {
            get { return mCountryIso; }
            set
            {
                mCountryIso = value;
                
                // no iso = empty selection
                if (String.IsNullOrEmpty(mCountryIso))
                {
                    SelCountry = null;
                    return;
                }

                // update selection, needs to be also set in xaml
                // because of for backside connected listselect widgets
                CountryViewModel tNSel = Countries.Where(c => c.Iso == mCountryIso).FirstOrDefault();
                SelCountry = tNSel;
            }
        }
        public CountryViewModel SelCountry
        {
            get { return mSelCountry; }
            set
            {
                mSelCountry = value;
                RaisePropertyChanged(() => SelCountry);

                // BackWardUpdateContacyyIso
                // setting the CountryIso variable from within here seems somewhat required
                // because of selection can also be done outside of this class within
                // the listview widget
                String lIso = SelCountry == null ? "" : SelCountry.Iso;
                // A null selection keeps the previous mCountryIso instead of clearing it.
                if (!String.IsNullOrEmpty(lIso))
                {
                    mCountryIso = lIso;
                }

                // prepare number
                if (!mSelectCountryManualCall && IntHas)
                {
                    // Only for a selection made outside the NumberOff setter while the number is
                    // international, the number is rebuilt with the chosen country's code.
                    List<CountryViewModel> tLCList = Countries.Where(vv => vv.Iso == lIso).ToList();
                    if (tLCList.Count > 0)
                    {
                        lIso = mCountMan.getCCIso(tLCList[0].Iso);
                    }
                    else
                    {
                        lIso = "";
                    }
                    // E.g. IntString "+", code "33" and FlowPhone "612" give "+33612"; this
                    // assignment runs decomposition and country lookup again with the flag set, so
                    // this block is skipped inside.
                    NumberOff = IntString + lIso + mFlowPhone;
                }

                // save number
                String tISO = "";
                if (SelCountry != null)
                    tISO = mCountMan.getCCIso(SelCountry.Iso);
                // Saved without prefix or national zero: country code plus remaining digits, or
                // only the digits when no country is selected.
                mItemData.AddrOff = tISO + mFlowPhone;
            }
        }
        public String NumberOff
        {
            get { return mNumberOff; }
            set
            {
                mNumberOff = value;

                // Decomposition must come first because the country lookup below reads CCHas,
                // IntHas and mCCSString.
                DecomposeCurrentAddress(mNumberOff);
                
                //
                // Now handle country
                //
                mSelectCountryManualCall = true;
                // A found code selects its country, an international number without a usable code
                // clears it, and a national number keeps the current country, whose code then goes
                // into AddrOff: "030123" with code "49" selected saves "4930123".
                if (CCHas)
                {
                    String lIso = mCountMan.getIsoNo(mCCSString);
                    List<CountryViewModel> tLCList = Countries.Where(vv => vv.Iso == lIso).ToList();
                    if (tLCList.Count > 0)
                        CountryIso = tLCList[0].Iso;
                    else
                        CountryIso = "";
                }
                else if (IntHas)
                {
                    CountryIso = "";
                }

                //
                // Update visuals
                //
                DisplayOffVis = !String.IsNullOrEmpty(mNumberOff) || DisplaySipVis == false;
                // Reset so that a later selection from the list may rebuild the number again.
                mSelectCountryManualCall = false;
                
                //
                // Apply onto model
                //
                RaisePropertyChanged(() => NumberOff);
                String tISO = "";
                if (SelCountry != null)
                    tISO = mCountMan.getCCIso(SelCountry.Iso);
                mItemData.AddrOff = tISO + mFlowPhone; // save full number
            }
        }
        public String DisplaySip
        {
            get { return mDisplaySip; }
            set
            {
                mDisplaySip = value;
                // DisplaySipVis follows the text so that NumberOff's visibility rule sees the
                // current value.
                DisplaySipVis = !String.IsNullOrEmpty(mDisplaySip);
                RaisePropertyChanged(() => DisplaySip);
            }
        }
        public Boolean DisplayOffVis
        {
            get { return mDisplayOffVis; }
            set
            {
                mDisplayOffVis = value;
                RaisePropertyChanged(() => DisplayOffVis);
            }
        }
        public Boolean DisplaySipVis
        {
            get { return mDisplaySipVis; }
            set
            {
                mDisplaySipVis = value;
                RaisePropertyChanged(() => DisplaySipVis);
            }
        }
        /// <summary>
        /// Reloads the row from newData, keeping the current data when newData is null, and from
        /// the parent contact; the row can only be removed while the contact has more than one
        /// item.
        /// </summary>
        public void updateItem(ContactItemDataModel newData, ContactEditViewModel refContact)
        {
            if (newData != null && mItemData != newData)
                mItemData = newData;
            mContactData = refContact;
            CanRemove = mContactData.ContactItems.Count > 1;
            if (mItemData.HasOff)
            {
                // AddrOff is stored without prefix, so "+" restores the international form; an
                // empty AddrOff gives "+", which clears the country.
                NumberOff = "+" + mItemData.AddrOff;
                DisplaySip = "";
            }
            else
            {
                // DisplaySip is set before NumberOff so DisplayOffVis uses the new DisplaySipVis:
                // a non-empty SIP name hides the empty number row.
                DisplaySip = mItemData.DisplayName;
                NumberOff = "";
            }
        }

        [Import]
        public WindowsModel WindModel
        {
            get { return mWindModel; }
            set { mWindModel = value; }
        }

        [Import]
        public IRegionManager RegionManager
        {
            get { return mRegionManager; }
            set { mRegionManager = value; }
        }

        public bool CanRemove
        {
            get { return mCanRemove; }
            set 
            { 
                mCanRemove = value;
                RaisePropertyChanged(() => CanRemove);
            }
        }

        public ICommand RemoveClickCommand { get; private set; }
        private void RemoveClickExecute(object obj)
        {
            // ContactData comes from updateItem and must be set before the command runs.
            ContactData.RemoveItem(this);
        }
            
    }
}
