/*
 * Backs a profile edit form. EditData holds the editable fields and Countries lists the choices.
 * The save command turns EditData into a CTpresonalData, hands it to the user manager and
 * navigates back to UserProfileViewBasic. Incoming data flows the other way: the IUserClient
 * callbacks marshal onto the main window's dispatcher and copy values into EditData.
 * RegisterToManagers must run before those callbacks can reach this instance, and RequestData asks
 * the manager for avatar, profile and status.
 */
using System;
using System.Linq;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Commands;
using System.Windows;
using GarsaRo.Infrastructure;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Commands;
using System.ComponentModel.Composition.Hosting;
using System.Collections.ObjectModel;
using Microsoft.Practices.Prism.Regions;
using System.Windows.Input;
using GarsaRo.Infrastructure;
using RennoZa.Common.DataTypes;

namespace GarsaRo.Modules.User
{	
	/// <summary>
	/// One shared instance per MEF container, so every importer of this view model sees and edits
	/// the same state.
	/// </summary>
	[PartCreationPolicy( CreationPolicy.Shared )]
	[Export]
	public class UserProfileEditViewModel : NotificationObject, IUserClient
	{		
		private IUserManager mUserMan;
		[Import]
		public IUserManager UserMan {
			get { return mUserMan; }
			set { mUserMan = value; }
		}
		
		/// <summary>
		/// MEF fills this private field after construction; EditData exposes it to bindings and to
		/// the methods below.
		/// </summary>
		[Import]
		private UserProfileDataModel mEditData; 
		public UserProfileDataModel EditData{
			get { return mEditData; }
			set { mEditData = value; }
		}
		
		private CompositionContainer mContainer;
		
		private WindowsModel mWindModel;
		[Import]
		public WindowsModel WindModel {
			get { return mWindModel; }
			set {
				mWindModel = value;
			}
		}
		
		private PelneDex mRennoZa;
		private ApplicationData mApplicationData ;
		[Import]
		public ApplicationData ApplicationData {
			get { return mApplicationData; }
			set {
				mApplicationData = value;
			}
		}
		
		private IRegionManager mRegMan;
		public IRegionManager RegMan {
			get { return mRegMan; }
			set { 
				mRegMan = value; 
			}
		}
		
		
		/// <summary>
		/// The setter also fills Countries from the countries manager, in the order getIsos
		/// returns. Each assignment appends, because nothing clears the collection first.
		/// </summary>
		private ICountriesManager mCountMan; 
		[Import]
		public ICountriesManager CountMan {
			get { return mCountMan; }
			set {
				mCountMan = value;
						
				List<string> coun = mCountMan.getIsos ();
				foreach (string iso in coun){
					var flag = mCountMan.getFlagIso(iso);
					var name = mCountMan.getNameIso(iso);
					var cc = mCountMan.getCCIso(iso);
					
					var country = new CountryData();
					country.Name = name;
					country.Flag = flag;
					country.Cc = cc;
					country.Iso = iso;
					Countries.Add(country);
				}
			}
		}
		
		
		/// <summary>
		/// Created by the field initializer, so the collection exists before MEF assigns CountMan
		/// and starts adding to it.
		/// </summary>
		private ObservableCollection<CountryData> mCountries = new ObservableCollection<CountryData>();
		public ObservableCollection<CountryData> Countries{
			get{ return mCountries; }
			set { mCountries = value; }
		}
		/// <summary>
		/// Setting this raises change notification and then copies the chosen country into
		/// EditData. A null value fails, since setProfileEditCountry dereferences it.
		/// </summary>
		private CountryData mProfileEditSelCountry;
		public CountryData ProfileEditSelCountry{
				get{ return mProfileEditSelCountry; }
				set { 
					mProfileEditSelCountry = value; 
					RaisePropertyChanged (()=>this.ProfileEditSelCountry); 
					setProfileEditCountry(mProfileEditSelCountry);
				}
		}
	
		public void setProfileEditCountry(CountryData cc){
			EditData.CountryIso = cc.Iso;
			EditData.CountryCode = cc.Cc;
			EditData.CountryName = cc.Name;
			EditData.Flag = cc.Flag;
		}

		public ICommand ClickEditAvatarCommand { get; private set; }
		private void ClickEditAvatarExecute(object obj){			
			Console.WriteLine (" UserProfileViewModel ClickEditAvatarExecute");
		}
		
		public ICommand ClickEditProfileCancelCommand { get; private set; }
		private void ClickEditProfileCancelExecute(object obj){
			mRegMan.RequestNavigate("RegionBaseView",new Uri("UserProfileViewBasic", UriKind.Relative));
		}
		
		public ICommand ClickEditProfileSaveCommand { get; private set; }
		/// <summary>
		/// Every null or empty text field is sent as the literal string "NULL". For example, an
		/// empty City gives ci = "NULL", while "Lyon" is passed as is.
		/// </summary>
		private void ClickEditProfileSaveExecute(object obj){
			CTpresonalData personalData = new CTpresonalData ();
			
			if (string.IsNullOrEmpty (EditData.FirstName)) {
				personalData.fn="NULL";
			} else {
				personalData.fn = EditData.FirstName;
			}
			
			if (string.IsNullOrEmpty (EditData.LastName)) {
				personalData.ln="NULL";
			} else {
				personalData.ln = EditData.LastName;
			}
			
			if (string.IsNullOrEmpty (EditData.CountryIso)) {
				personalData.co="NULL";
			} else {
				personalData.co = EditData.CountryIso;
			}
			
			if (string.IsNullOrEmpty (EditData.CountryCode)) {
				personalData.cc="NULL";
			} else {
				personalData.cc = EditData.CountryCode;
			}
						
			if (string.IsNullOrEmpty (EditData.City)) {
				personalData.ci="NULL";
			} else {
				personalData.ci = EditData.City;
			}
			
			if (string.IsNullOrEmpty (EditData.Email)) {
				personalData.em="NULL";
			} else {
				personalData.em = EditData.Email;
			}
			
			
			// Birthday is nullable, and a null value makes this comparison false. So missing dates
			// and dates before 1 January 1900 are both sent as "NULL", while 1985-03-07 becomes
			// "1985-03-07".
			if (EditData.Birthday >= new DateTime (1900, 01, 01)) {
				personalData.bd = EditData.Birthday.Value.ToString ("yyyy-MM-dd");
			} else {
				personalData.bd = "NULL";
			}

			// Index 1 maps to "m", 2 to "f" and anything else to "NULL", the reverse of the
			// mapping in UserProfileUpdate.
			switch (EditData.GenderIndex) {
				case 1:{
					personalData.sx = "m";
					break;
				}
				case 2:{
					personalData.sx = "f";
					break;
				}
				default:{
					personalData.sx = "NULL";
					break;
				}
			}			
			// Navigation back happens right after the request is handed over, without waiting for
			// any reply.
			mUserMan.setUserProfile(personalData);						
			mRegMan.RequestNavigate("RegionBaseView",new Uri("UserProfileViewBasic", UriKind.Relative));
		}
		
		/// <summary>
		/// MEF calls this constructor. Property and field imports such as UserMan, EditData and
		/// CountMan are set only after it returns, so it touches none of them.
		/// </summary>
		[ImportingConstructor]
		public UserProfileEditViewModel (IRegionManager regionManager, CompositionContainer container, IContactsManager contMan, IPresenceManager presMan, PelneDex rennoZa)
		{
			mRegMan = regionManager;			
			mRennoZa = rennoZa;
			mContainer = container;			
			ClickEditProfileCancelCommand = new DelegateCommand<object> ( ClickEditProfileCancelExecute);
			ClickEditProfileSaveCommand = new DelegateCommand<object> ( ClickEditProfileSaveExecute);											
		}

		/// <summary>
		/// Registers this instance with the user manager so it can call the on* methods;
		/// UnregisterFromManagers removes it again.
		/// </summary>
		public void RegisterToManagers(){							
			mUserMan.registerUserClient (this);											
		}
		public void UnregisterFromManagers(){
			mUserMan.unregisterUserClient (this);											
		}
		
		public void RequestData(){
			mUserMan.RequestUserAvatar (this);
			mUserMan.RequestUserProfile (this);
			mUserMan.RequestUserStatus (this);
		}	
		
		public class CountryData : NotificationObject
		{			
			private string mName;
			public string Name{
			        get{ return mName; }
			        set { 
						mName = value; 
						RaisePropertyChanged (() => this.Name); 
					}
			}

			private ImageSource mFlag;
			public ImageSource Flag{
				get{ return mFlag; }
				set { 
						mFlag = value;
						RaisePropertyChanged (()=>this.Flag); 
					}
			}

			private string mIso;
			public string Iso{
				get{ return mIso; }
				set { 
						mIso = value;
						RaisePropertyChanged (()=>this.Iso); 
					}
			}
			
			private string mCc;
			public string Cc{
				get{ return mCc; }
				set { 
						mCc = value;
						RaisePropertyChanged (()=>this.Cc); 
					}
			}

		}

		/// <summary>
		/// Copies a received profile into EditData. The country is matched by ISO code, and the
		/// first hit is selected through ProfileEditSelCountry, which also fills code, name and
		/// flag. With no match, only CountryIso changes.
		/// </summary>
		public void UserProfileUpdate (CTpresonalData hdi){
			EditData.FirstName = hdi.fn;
			EditData.LastName = hdi.ln;
			EditData.Email = hdi.em;
			EditData.CountryIso = hdi.co;
			CountryData cod=null;
			if (!string.IsNullOrEmpty(EditData.CountryIso )){
				List<CountryData> cods = Countries.Where(co=>co.Iso == EditData.CountryIso ).ToList();
				if (cods != null && cods.Count >0){
					cod =cods[0];
				}
			}
			if (cod!=null){					
				ProfileEditSelCountry = cod;
			}
			EditData.City = hdi.ci;
			// "NULL" mirrors the placeholder written on save. Other text is parsed by
			// Convert.ToDateTime with the current culture, which throws FormatException if the
			// text cannot be read.
			if (string.IsNullOrEmpty(hdi.bd) || hdi.bd == "NULL") {
				EditData.Birthday = null;
			} else {
				EditData.Birthday = Convert.ToDateTime(hdi.bd);
			}
			if (string.IsNullOrEmpty(hdi.sx)){
				EditData.GenderIndex = 0;
			}
			// "f" gives index 2 and "m" gives index 1; null, empty or any other value ends at
			// index 0.
			if (hdi.sx == "f") {
				EditData.GenderIndex = 2;
				return;
			}
			if (hdi.sx == "m") {
				EditData.GenderIndex = 1;
				return;
			}
			EditData.GenderIndex = 0;
		}

		private void AvatarUpdate (BitmapSource avatar){
			EditData.Avatar = avatar;
		}

		private void StatusUpdate(string status){
			EditData.CommentLine = status;
		}

		/// <summary>
		/// Invoke runs the update synchronously on the main window's dispatcher thread, so bound
		/// properties change there while the calling thread waits.
		/// </summary>
		public void onUserProfileUpdate (CTpresonalData hdi){
			mWindModel.MainWindow.Dispatcher.Invoke ((Action)(()=>{																																
																	UserProfileUpdate(hdi);
					}));
		}
		
		public void onUserDefUpdate (UserDef hdi){
			
		}

		public void onAvatarUpdate (BitmapSource avatar){
			mWindModel.MainWindow.Dispatcher.Invoke ((Action)(()=>{																																
																	AvatarUpdate(avatar);
					}));
		}

		public void onStatusUpdate (string status){
			mWindModel.MainWindow.Dispatcher.Invoke ((Action)(()=>{																																
																	StatusUpdate(status);
					}));
		}

		/// <summary>
		/// This view shows no password results, so the callback does nothing.
		/// </summary>
		public void onPasswordChanged (int resCode){
		}					
	}
}
