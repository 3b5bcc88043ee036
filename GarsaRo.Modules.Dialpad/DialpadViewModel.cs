/*
 * Backs a dialpad view: key commands edit a dialled address at the caret, or send DTMF tones to
 * active calls while in call view. Every time the address is set, it is split into an
 * international prefix, a country code, a national leading zero and the remaining number. The
 * country code is then matched to a country entry, and picking a country from the list rewrites
 * the address's country code in turn. The country list and the reset address are built when the
 * countries manager is injected. Balance and plan callbacks are marshalled onto the main window's
 * dispatcher to update the shown balance and plan minutes.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.ViewModel;
using System.Windows.Threading;
using System.Collections.Generic;
using GarsaRo.Infrastructure;
using RennoZa.App.DataTypes;
using Microsoft.Practices.Prism;
using System.Collections.ObjectModel;
using RennoZa.Common.Interfaces;
using System.Windows.Media;
using System.Linq;
using RennoZa.Common.Contacts;

namespace GarsaRo.Modules.Dialpad
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DialpadViewModel : NotificationObject, IBalanceClient, ICallsClient, INavigationAware
    {		
		#region Privates
		
		/// <summary>
		/// Caret position in the address text. It may exceed the address length; ProcessButton
		/// clamps it first, so 10 on "+44" becomes 3.
		/// </summary>
		private int mSelectionStart = 10;
		private int mSelectionLength = 0;

		private DialpadModel dialpadData = null;

		private IRegionManager mRegManager;

		private IBalanceManager mBalanceMan = null;
		[Import]
		private ICallsManager mCallsMan = null;
		/// <summary>
		/// When true, keypad presses go to calls as DTMF instead of editing the address. Only the
		/// public IsCallView setter changes it.
		/// </summary>
		private bool mIsCallView = false;

		private WindowsModel mWindModel = null;
		private PelneDex mRennoZa = null;
		private IContactFinder mContFind = null;


        /// <summary>
        /// Parts written by DecomposeCurrentAddress: international prefix flag and text ("+" or
        /// "00"), country code flag and digits, a national leading-zero flag, and the remaining
        /// number.
        /// </summary>
        private bool mIntHas = false;
		private string mIntString = null;
		private bool mCCHas = false;
		private string mCCSString = null;
		private bool mNatHas = false;
		private string mFlowPhone = null;


		private ICountriesManager mCountMan = null;
		private string mCountryIso = null;
		private CountryViewModel mSelCountry = null;
		private string mCurrentAddress = null;
		/// <summary>
		/// Address restored by the Clear command; it becomes "+" plus the current country's code
		/// when the countries manager is injected.
		/// </summary>
		private string AddressReset = "";
		private bool mCountryListVisible = false;
		private string mCountryAcc = "";
		private ObservableCollection<CountryViewModel> mCountries = new ObservableCollection<CountryViewModel>();

		/// <summary>
		/// True while the CurrentAddress setter picks the country from the address, so the
		/// SelCountry setter does not rebuild the address in the same pass.
		/// </summary>
		private bool mSelectCountryManualCall = false;

		/// <summary>
		/// Time of the last "+" input; a "0" arriving within 200 ms after it is dropped.
		/// </summary>
		private DateTime lastPlusTime;

		private bool mActionEnabled = false;

		private bool mHasBalance = false;
		private bool mHasPlan = false;
		#endregion
		#region Constructors

        /// <summary>
        /// Only the commands are bound here; the services come later through MEF property and field
        /// imports, so none of them may be used in the constructor.
        /// </summary>
        public DialpadViewModel()
        {
			Click1Command = new DelegateCommand<object>(Click1Execute);
			Click2Command = new DelegateCommand<object>(Click2Execute);
			Click3Command = new DelegateCommand<object>(Click3Execute);
			Click4Command = new DelegateCommand<object>(Click4Execute);
			Click5Command = new DelegateCommand<object>(Click5Execute);
			Click6Command = new DelegateCommand<object>(Click6Execute);
			Click7Command = new DelegateCommand<object>(Click7Execute);
			Click8Command = new DelegateCommand<object>(Click8Execute);
			Click9Command = new DelegateCommand<object>(Click9Execute);
			Click0Command = new DelegateCommand<object>(Click0Execute);
			ClickACommand = new DelegateCommand<object>(ClickAExecute);
			ClickHCommand = new DelegateCommand<object>(ClickHExecute);
			ClickCallCommand = new DelegateCommand<object>(ClickCallExecute);
			ClickMessCommand = new DelegateCommand<object>(ClickMessExecute);
			ClickClearCommand = new DelegateCommand<object>(ClickClearExecute);
			ClickAddCommand = new DelegateCommand<object>(ClickAddExecute);

        }

        #endregion		
        #region Properties

        [Import]
        public DialpadModel DialpadData
        {
			get { return dialpadData; }
			set { dialpadData = value; }
		}

        [Import]
        public IRegionManager RegManager
        {
			get { return mRegManager; }
			set { mRegManager = value; }
        }

        [Import]
        public IBalanceManager BalanceMan
        {
			get
			{
				return mBalanceMan;
			}
			set
			{
				mBalanceMan = value;
            }
        }

        public void UnregisterFromBalanceManager()
        {
			mBalanceMan.unregisterBalanceClient(this);
		}

        /// <summary>
        /// The balance requested here arrives through onBalanceUpdate.
        /// </summary>
        public void RegisterToBalanceManager()
        {
			mBalanceMan.registerBalanceClient(this);
			mBalanceMan.getBalance(this);
        }

        /// <summary>
        /// No Import on this property; MEF fills the private mCallsMan field directly.
        /// </summary>
        public ICallsManager CallsMan
        {
			get
			{
				return mCallsMan;
			}
			set
			{
				mCallsMan = value;
            }
        }

        public bool IsCallView
        {
			get
			{
				return mIsCallView;
			}
			set
			{
				mIsCallView = value;
            }
        }


        [Import]
        public WindowsModel WindModel
        {
			get
			{
				return mWindModel;
			}
			set
			{
				mWindModel = value;
            }
        }

        [Import]
        public PelneDex RennoZa
        {
			get
			{
				return mRennoZa;
			}
			set
			{
				mRennoZa = value;
			}
		}

        [Import]
        public IContactFinder ContFind
        {
			get
			{
				return mContFind;
			}
			set
			{
				mContFind = value;
			}
		}


        public bool IntHas
        {
			get
			{
				return mIntHas;
			}
			set
			{
				mIntHas = value;
                // Each part setter logs the new value together with the whole address under the
                // shared "A200" tag.
                Console.WriteLine("A200:" + this.CurrentAddress + ":IntHas:" + mIntHas);
			}
		}

		public string IntString
		{
			get
			{
				return mIntString;
			}
			set
			{
				mIntString = value;
                Console.WriteLine("A200:" + this.CurrentAddress + ":IntString:" + mIntString);
			}
		}

        public bool CCHas
        {
			get
			{
				return mCCHas;
			}
			set
			{
				mCCHas = value;
                Console.WriteLine("A200:" + this.CurrentAddress + ":CCHas:" + mCCHas);
			}
		}

		public string CCSString
		{
			get
			{
				return mCCSString;
			}
			set
			{
				mCCSString = value;
                Console.WriteLine("A200:" + this.CurrentAddress + ":CCSString:" + mCCSString);
			}
		}

        public bool NatHas
        {
			get
			{
				return mNatHas;
			}
			set
			{
				mNatHas = value;
                Console.WriteLine("A200:" + this.CurrentAddress + ":NatHas:" + mNatHas);
			}
		}

		public string FlowPhone
		{
			get
			{
				return mFlowPhone;
			}
			set
			{
				mFlowPhone = value;
                Console.WriteLine("A200:" + this.CurrentAddress + ":FlowPhone:" + mFlowPhone);
			}
		}


		/// <summary>
		/// Fills the part properties from un. "+" or "00" marks an international number, whose
		/// leading country code is cut off. Otherwise a single leading "0" is stripped as the
		/// national prefix. Example: if "+441234" starts with a recognised code "44", CCSString is
		/// "44" and FlowPhone "1234"; "01234" gives NatHas true and FlowPhone "1234".
		/// </summary>
		private void DecomposeCurrentAddress(string un)
		{
			// Trim runs before any null check, so un must not be null; the next line only covers
			// an empty result.
			String s = un.Trim();

			if (String.IsNullOrEmpty(s)) s = "";


			//1. Remove Int (+, 00) if exists
			if (s.IndexOf("+") == 0)
			{
				s = s.Substring(1);
				IntHas = true;
				IntString = "+";
			}
			else if (s.IndexOf("00") == 0)
			{
				s = s.Substring(2);
				IntHas = true;
				IntString = "00";
			}
			else
			{
				IntHas = false;
				IntString = "";
			}

			if (IntHas)
			{
				//2.1 Remove Country Code if exists
				NatHas = false;
				if (String.IsNullOrEmpty(s))
				{
					CCHas = false;
					CCSString = "";
				}
				else
				{
					int ccl = -1;

					// getIsoNo gets the whole rest of the number and must recognise its leading
					// code; only that country's code length is used for the cut.
					String ciso = mCountMan.getIsoNo(s);

					if (!String.IsNullOrEmpty(ciso))
					{
						ccl = mCountMan.getCCIso(ciso).Length;
					}

					if (ccl < 0)
					{
						CCHas = false;
						CCSString = "";
					}
					else
					{
						CCHas = true;
						CCSString = s.Substring(0, ccl);

						s = s.Substring(ccl);
					}
				}

			}
			else
			{
				CCHas = false;
				CCSString = "";

				//2.2 Remove nat if exists
				if (s.IndexOf("0") == 0)
				{
					NatHas = true;
					s = s.Substring(1);
				}
				else
				{
					NatHas = false;
				}

			}

			// FlowPhone is never left null here, which CheckActionEnabled relies on when reading
			// FlowPhone.Length.
			if (String.IsNullOrEmpty(s))
			{
				FlowPhone = "";
			}
			else
			{
				FlowPhone = s;
			}


		}

		public int SelectionStart
		{
			get
			{
				return mSelectionStart;
			}
			set
			{
				mSelectionStart = value;
				RaisePropertyChanged(() => SelectionStart);
			}
		}
		public int SelectionLength
		{
			get
			{
				return mSelectionLength;
			}
			set
			{
				mSelectionLength = value;
				RaisePropertyChanged(() => SelectionLength);
			}
		}

		/// <summary>
		/// Replaces the selected range with the key text and puts the caret after it. Example:
		/// "+4412" with start 3 and length 0 gives "+44" + "7" + "12", and the caret moves to 4.
		/// Setting CurrentAddress reruns decomposition and country matching.
		/// </summary>
		private void ProcessButton(String s)
        {
			if (!mIsCallView)
			{
				String a = CurrentAddress ?? "";
				mSelectionStart = Math.Min(mSelectionStart, a.Length);	//Check if not out of bounds...
				String l = a.Substring(0, mSelectionStart);
				String r = a.Substring(mSelectionStart + mSelectionLength);

				Int32 p = mSelectionStart;

				// The fields are used for the split above; the properties are set afterwards so
				// the view receives change notifications after the new text.
				CurrentAddress = l + s + r;

				SelectionStart = p + 1;
				SelectionLength = 0;

			}
			else
			{
				// A tone goes only to calls that are confirmed and on hold on neither side.
				List<String> callsIDs = mCallsMan.getCallsIDs();

				foreach (String uri in callsIDs)
				{
					AppCallInfo callInfo = mCallsMan.getCallInfo(uri) as AppCallInfo;
					if (callInfo.currState.IsConfirmed && !callInfo.currState.IsLocalHold && !callInfo.currState.IsRemoteHold) mRennoZa.SendDTMF(uri, s);
				}
			}

        }

        [Import]
        public ICountriesManager CountMan
        {
			get
			{
				return mCountMan;
			}
			// Appends one entry per ISO from the manager, labelled "name (+code)", with selection
			// wired back to SelectCountryClicked.
			set
			{
				mCountMan = value;

				List<String> isos = mCountMan.getIsos();
				foreach (String iso in isos)
				{
					ImageSource flag = mCountMan.getFlagIso(iso);
					String name = mCountMan.getNameIso(iso);
					String cc = mCountMan.getCCIso(iso);

					CountryViewModel ctry = new CountryViewModel();
					ctry.Name = name + " (+" + cc + ")";
					ctry.Flag = flag;
					ctry.Iso = iso;
					ctry.SelectClicked = new Action<CountryViewModel>(this.SelectCountryClicked);
					Countries.Add(ctry);
				}

				String currISO = mCountMan.CurrISO;

                List<CountryViewModel> currentCountries = Countries.Where((CountryViewModel vv) => (vv.Iso == currISO)).ToList();
				// If the current country has a code, the address is reset to "+code", and that
				// selects the country through decomposition. Otherwise the entry is selected
				// directly.
				if (currentCountries.Count > 0)
				{
					String cCode = mCountMan.getCCIso(currentCountries[0].Iso);

					if (!String.IsNullOrEmpty(cCode))
					{
						AddressReset = "+" + cCode;
						CurrentAddress = AddressReset;
					}
					else SelectCountryClicked(currentCountries[0]);
				}

			}
		}

		public bool CountryListVisible
		{
			get
			{
				return mCountryListVisible;
			}
			set
			{
				mCountryListVisible = value;

				// Hiding the list clears the accumulated CountryAcc text.
				if (!value)
				{
					mCountryAcc = "";
				}

				RaisePropertyChanged(() => CountryListVisible);
			}
		}

		public String CountryAcc
		{
			get
			{
				return mCountryAcc;
			}
			set
			{
				mCountryAcc = value;
			}
		}

		/// <summary>
		/// A null country clears the selection. The list is then hidden and the caret moved to the
		/// end of the address.
		/// </summary>
		private void SelectCountryClicked(CountryViewModel country)
		{
			CountryIso = (country == null) ? "" : country.Iso;

			CountryListVisible = false;

			SelectionStart = String.IsNullOrEmpty(CurrentAddress) ? 0 : CurrentAddress.Length;
			SelectionLength = 0;

		}

		public ObservableCollection<CountryViewModel> Countries
		{
			get { return mCountries; }
			set { mCountries = value; }
		}

		public string CountryIso
		{
			get
			{
				return mCountryIso;
			}
			set
			{
				// If an ISO has no entry in Countries, SelCountry becomes null while mCountryIso
				// keeps the given ISO, because the SelCountry setter only copies a non-empty ISO
				// back.
				mCountryIso = value;
				if (String.IsNullOrEmpty(mCountryIso))
				{
					SelCountry = null;
				}
				else
				{
					CountryViewModel cVM = Countries.Where((CountryViewModel e) => (e.Iso == mCountryIso)).FirstOrDefault();
					SelCountry = cVM;
				}
            }
        }

        public CountryViewModel SelCountry
        {
			get
			{
				return mSelCountry;
			}
			set
			{
				mSelCountry = value;

				RaisePropertyChanged(() => SelCountry);

				String lIso = (SelCountry == null) ? "" : SelCountry.Iso;
				if (!String.IsNullOrEmpty(lIso))
				{
					mCountryIso = lIso;
				}

				// A user pick on an international address rebuilds it as prefix + new code +
				// remaining number. Example: "+441234" with a country coded "49" becomes
				// "+491234". The nested CurrentAddress setter sets the flag, so it does not
				// rebuild again.
				if (!mSelectCountryManualCall && IntHas)
                {
					List<CountryViewModel> cVM = Countries.Where((CountryViewModel vv) => (vv.Iso == lIso)).ToList();
					// With no matching entry, the code is dropped, giving prefix + remaining
					// number.
					if (cVM.Count > 0) lIso = mCountMan.getCCIso(cVM[0].Iso); else lIso = "";

					CurrentAddress = IntString + lIso + mFlowPhone;
                }

				CheckActionEnabled();
			}
		}


		public string CurrentAddress
        {
			get
			{
				return mCurrentAddress;
			}
			set
			{
                mCurrentAddress = value;

                // Decomposition must come first, so CCHas and CCSString describe the new text
                // before the country is matched.
                DecomposeCurrentAddress(mCurrentAddress);

                mSelectCountryManualCall = true;
                {
                    if (CCHas)
                    {
                        // The code digits alone are mapped back to an ISO to find the country
                        // entry.
                        String lIso = mCountMan.getIsoNo(mCCSString);

                        List<CountryViewModel> cVM = Countries.Where((CountryViewModel vv) => (vv.Iso == lIso)).ToList();

                        if (cVM.Count > 0) CountryIso = cVM[0].Iso; else CountryIso = "";
                    }
                    else
                    {
                        // An international address without a recognised code clears the selection.
                        // A national address keeps the current one, so it is dialled with the
                        // previously chosen country.
                        if (IntHas) CountryIso = "";
                    }
                }

                mSelectCountryManualCall = false;
                RaisePropertyChanged(() => CurrentAddress);

                CheckActionEnabled();
            }
        }

		#region Command Properties


		public ICommand Click1Command { get; private set; }
		public ICommand Click2Command { get; private set; }
		public ICommand Click3Command { get; private set; }
		public ICommand Click4Command { get; private set; }
		public ICommand Click5Command { get; private set; }
		public ICommand Click6Command { get; private set; }
		public ICommand Click7Command { get; private set; }
		public ICommand Click8Command { get; private set; }
		public ICommand Click9Command { get; private set; }
		public ICommand Click0Command { get; private set; }
		public ICommand ClickACommand { get; private set; }
		public ICommand ClickHCommand { get; private set; }
		public ICommand ClickCallCommand { get; private set; }
		public ICommand ClickMessCommand { get; private set; }
		public ICommand ClickClearCommand { get; private set; }
		public ICommand ClickAddCommand { get; private set; }

		#endregion


		private void Click1Execute(object obj)
		{
			ProcessButton("1");
		}
		private void Click2Execute(object obj)
		{
			ProcessButton("2");
		}
		private void Click3Execute(object obj)
		{
			ProcessButton("3");
		}
		private void Click4Execute(object obj)
		{
			ProcessButton("4");
		}
		private void Click5Execute(object obj)
		{
			ProcessButton("5");
		}
		private void Click6Execute(object obj)
		{
			ProcessButton("6");
		}
		private void Click7Execute(object obj)
		{
			ProcessButton("7");
		}
		private void Click8Execute(object obj)
		{
			ProcessButton("8");
		}
		private void Click9Execute(object obj)
		{
			ProcessButton("9");
		}
		private void Click0Execute(object obj)
		{
			// A "0" within 200 ms of ClickPlusCommand is ignored, so the "+" input is not followed
			// by a zero.
			if ((DateTime.Now - lastPlusTime).TotalMilliseconds > 200) ProcessButton("0");
		}
		/// <summary>
		/// Called from outside the command set; it records the time used by Click0Execute.
		/// </summary>
		internal void ClickPlusCommand()
		{
			lastPlusTime = DateTime.Now;
			ProcessButton("+");
		}
		private void ClickAExecute(object obj)
		{
			ProcessButton("*");
		}
		private void ClickHExecute(object obj)
		{
			ProcessButton("#");
		}

        public bool ActionEnabled
        {
			get
			{
				return mActionEnabled;
			}
			set
			{
				mActionEnabled = value;
				RaisePropertyChanged(() => ActionEnabled);
			}
		}

		private void CheckActionEnabled()
		{

			Console.WriteLine("XXXXXXXXXXXXXXXXXXXXXXXXXXXX");

            // Needs a selected country, a non-empty address and more than two remaining digits.
            // With "44" recognised, "+44123" leaves FlowPhone "123" and passes; "+4412" leaves
            // "12" and fails.
            ActionEnabled = (!(String.IsNullOrEmpty(CountryIso)) && !(String.IsNullOrEmpty(CurrentAddress)) && (FlowPhone.Length > 2));
        }

		/// <summary>
		/// Dials the selected country's code plus the remaining number, so "+" / "00" and a
		/// national zero are dropped: country code "44" with "01234" gives "441234", passed on as
		/// "int441234".
		/// </summary>
		private void ClickCallExecute(object obj)
		{
			String pref = mCountMan.getCCIso(mCountryIso);
			// With no country code, the remaining number alone is used.
			if (pref == null) pref = "";

			String addr = pref + FlowPhone;


			if (String.IsNullOrEmpty(addr)) return;

			Contact cont = mContFind.getContactByInt(addr, true, addr);

			mRennoZa.MakeCallAudioOffnet("int" + addr, cont);
		}

		/// <summary>
		/// Builds the same address as ClickCallExecute and opens the contact details view with
		/// CONTACTID (empty when no contact matched), ADDRESS and ISINT in the query.
		/// </summary>
		private void ClickMessExecute(object obj)
		{
			String pref = mCountMan.getCCIso(mCountryIso);
			if (pref == null) pref = "";

			String addr = pref + FlowPhone;


			if (String.IsNullOrEmpty(addr)) return;

			Contact cont = mContFind.getContactByInt(addr, false, addr);

			UriQuery uri = new UriQuery();
			if (cont == null)
            {
				uri.Add("CONTACTID", "");
            }
            else
            {
				uri.Add("CONTACTID", cont.Id);
			}

			uri.Add("ADDRESS", addr);
			uri.Add("ISINT", true.ToString());

			mRegManager.RequestNavigate("RegionCurrentView", new Uri("ContactDetailsViewBasic" + uri.ToString(), UriKind.Relative));
		}

		private void ClickClearExecute(object obj)
		{
			// The reset address holds only the country code. The caret value of 10 is clamped to
			// the address end by the next key press.
			CurrentAddress = AddressReset;

			SelectionStart = 10;
			SelectionLength = 0;
		}

		/// <summary>
		/// Passes the raw address text, not the composed number, with an empty contact id to open
		/// the contact edit view.
		/// </summary>
		private void ClickAddExecute(object obj)
		{


			UriQuery uri = new UriQuery();
			uri.Add("CONTACTID", "");
			uri.Add("ADDRESS", CurrentAddress);
			uri.Add("ISINT", true.ToString());

			mRegManager.RequestNavigate("RegionCurrentView", new Uri("ContactEditViewBasic" + uri.ToString(), UriKind.Relative));
		}

		public bool HasBalance
        {
			get
			{
				return mHasBalance;
			}
			set
			{
				mHasBalance = value;
				RaisePropertyChanged(() => HasBalance);
			}
		}

		public bool HasPlan
        {
			get
			{
				return mHasPlan;
			}
			set
			{
				mHasPlan = value;
				RaisePropertyChanged(() => HasPlan);
			}
		}




		public void onBalanceUpdate(CBalance newBalance)
		{
			// Invoke runs the update synchronously on the main window's dispatcher. A null balance
			// leaves the shown amount as it was and clears HasBalance.
			mWindModel.MainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
			{
				if (newBalance != null) DialpadData.CurrentBalance = newBalance.bt;
				HasBalance = !(newBalance == null);
			}));
		}



		/// <summary>
		/// Call events are ignored, and ownsCall claims no call.
		/// </summary>
		public void onCallUpdate(object cnt)
		{

        }
        public void onCallAdded(object cnt)
		{

        }
        public void onCallRemoved(object cnt)
		{

        }

		public bool ownsCall(String callID)
		{
			return false;
        }

		public void onVideoAdded(object newVid)
		{
        }
		public void onVideoRemoved(object oldVid)
		{
        }

		#endregion

		#region INavigationAware Members

		/// <summary>
		/// The same view model instance is reused for every navigation to this view.
		/// </summary>
		public bool IsNavigationTarget(NavigationContext navigationContext)
		{
			return true;
		}

		public void OnNavigatedFrom(NavigationContext navigationContext)
		{
			
		}

		public void OnNavigatedTo(NavigationContext navigationContext)
		{
			// The plan list is answered through onPlansUpdate.
			mBalanceMan.getPlans(this);
		}

		#endregion


		/// <summary>
		/// Only the last plan in the list is considered. If its expiry parses and lies in the
		/// future, that plan's details are requested and arrive in onPlanUpdate. An empty or
		/// unparseable expiry requests nothing.
		/// </summary>
		public void onPlansUpdate(List<WAPlansOne> newPlans)
        {
			if ((newPlans == null) || (newPlans.Count == 0)) return;

			WAPlansOne pl = newPlans.Last<WAPlansOne>();
			if (String.IsNullOrEmpty(pl.ex))
            {
			}
			else
            {
				try
				{
					// Convert.ToDateTime parses with the current culture.
					DateTime exp = Convert.ToDateTime(pl.ex);
					if (exp > DateTime.Now)
                    {
						mBalanceMan.getPlan(this, pl.id);
                    }
				}
                catch (FormatException)
                {
					Console.WriteLine("Plan expires parsing error");
                }

			}

            
        }

		/// <summary>
		/// Reads the first entry only. ut "ss" means the amount is in seconds, anything else
		/// minutes. ft "ss" shows whole seconds, anything else whole minutes, truncated. Example:
		/// as_ 90 with ut "ss" and ft "mm" gives 1.5 minutes, shown as "1" plus the short minutes
		/// label.
		/// </summary>
		public void onPlanUpdate(WAPlanMany newPlan)
        {
			mWindModel.MainWindow.Dispatcher.Invoke((Action)(() => 
			{
				// This return leaves both the text and HasPlan as they were.
				if ((newPlan == null) || (newPlan.tp == null) || (newPlan.tp.Count == 0)) return;

				WAPlanOne pl = newPlan.tp.First<WAPlanOne>();
				if (String.IsNullOrEmpty(pl.ft) || (String.IsNullOrEmpty(pl.ut)) || (pl.as_ <= 0))
				{
					// Missing units or a non-positive amount clear the text, which also turns
					// HasPlan off below.
					DialpadData.CurrentPlanMinutes = "";
				}
				else
				{
					TimeSpan sp;

					switch (pl.ut)
					{
						case "ss":			sp = TimeSpan.FromSeconds((Double)pl.as_); break;
						default:			sp = TimeSpan.FromMinutes((Double)pl.as_); break;
					}

					String sMin = "";
					switch (pl.ft)
                    {
						case "ss":			sMin = ((Int32)(sp.TotalSeconds)).ToString() + " " + mWindModel.Application.FindResource("StringSecondsShort").ToString(); break;
						default:			sMin = ((Int32)(sp.TotalMinutes)).ToString() + " " + mWindModel.Application.FindResource("StringMinutesShort").ToString(); break;
					}

					DialpadData.CurrentPlanMinutes = sMin;
				}

				HasPlan = !(String.IsNullOrEmpty(DialpadData.CurrentPlanMinutes));
			}), new object[0]);

		}





	}
}
