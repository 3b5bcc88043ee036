/*
 * Backs a password change form. The user types the current password into Password and the new one
 * twice, into PasswordNew and PasswordNew2. The save command checks that the two new entries
 * match, then passes the old and new passwords to the user manager. The answer arrives through
 * onPasswordChanged, which moves to the main window's dispatcher and turns the result code into
 * status text in PasswordEditInfo; each non-empty status clears itself after about three seconds
 * unless a newer one replaced it. The class also repeats the profile mirroring of the edit view
 * model: the country list, EditData updates and dispatched callbacks.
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
using System.Threading;
using System.Windows.Input;
using GarsaRo.Infrastructure;
using RennoZa.Common.DataTypes;

namespace GarsaRo.Modules.User
{	
	/// <summary>
	/// One shared instance per MEF container, so typed passwords and status text stay in place
	/// across navigations until ClearPasswords runs.
	/// </summary>
	[Export]
	[PartCreationPolicy( CreationPolicy.Shared )]
	public class UserProfilePasswordViewModel : NotificationObject, IUserClient
	{		
		private IUserManager mUserMan;
		[Import]
		public IUserManager UserMan {
			get { return mUserMan; }
			set { mUserMan = value; }
		}
		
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
		/// Fills Countries from the countries manager on every assignment, appending in getIsos
		/// order.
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
		/// Generation counter for PasswordEditInfo: each non-empty message increments it, and a
		/// message's timer clears the text only if no later message arrived. Example: message A at
		/// 0 s gets 1 and message B at 1 s gets 2. A's timer at 3 s sees 2 and leaves B; B's timer
		/// clears it at 4 s.
		/// </summary>
		private int lastPasswordInfoNo;
		private string mPasswordEditInfo;
		public string PasswordEditInfo{
			get{ return mPasswordEditInfo;}
			set{
				mPasswordEditInfo = value;
				RaisePropertyChanged( () => this.PasswordEditInfo);
				// Empty text starts no timer, so the reset below does not re-arm itself.
				if (!string.IsNullOrEmpty(mPasswordEditInfo)){
					lastPasswordInfoNo ++;
					PasswordEditInfoTimer(lastPasswordInfoNo);
				}
			}
		}
		
		/// <summary>
		/// Each call starts its own background thread, which sleeps 3000 ms. The comparison and the
		/// reset are then done on the application dispatcher, so they happen on the UI thread.
		/// </summary>
		public void PasswordEditInfoTimer(int iNo){
			Thread thr = new Thread(delegate (){
						Thread.Sleep (3000);
							mWindModel.Application.Dispatcher.Invoke ((Action)(()=>{
								if (lastPasswordInfoNo == iNo){
									PasswordEditInfo="";
								}
							}));
				                      });
			thr.Start ();
		}
		
		private string mPassword;
		public string Password{
			get{ return mPassword;}
			set{
				mPassword = value;
				RaisePropertyChanged( () => this.Password);
			}
		}
		
		private string mPasswordNew;
		public string PasswordNew{
			get{ return mPasswordNew;}
			set{
				mPasswordNew = value;
				RaisePropertyChanged( () => this.PasswordNew);
			}
		}
		
		private string mPasswordNew2;
		public string PasswordNew2{
			get{ return mPasswordNew2;}
			set{
				mPasswordNew2 = value;
				RaisePropertyChanged( () => this.PasswordNew2);
			}
		}
		
		/// <summary>
		/// Setting each field to an empty string raises change notification for every one of them.
		/// </summary>
		private void ClearPasswords(){
			Password="";
			PasswordNew="";
			PasswordNew2="";
		}
		
		public ICommand ClickEditPasswordCancelCommand { get; private set; }
		/// <summary>
		/// Clears the typed passwords before leaving, so the shared instance keeps none of them
		/// after a cancel.
		/// </summary>
		private void ClickEditPasswordCancelExecute(object obj){
			ClearPasswords();
			mRegMan.RequestNavigate("RegionBaseView",new Uri("UserProfileViewBasic", UriKind.Relative));
		}
		
		public ICommand ClickEditPasswordSaveCommand { get; private set; }
		private void ClickEditPasswordSaveExecute(object obj){
			// Plain string comparison: two null fields count as equal, so two untouched boxes pass
			// this check. A mismatch only sets the message and sends nothing.
			if (mPasswordNew != mPasswordNew2){
				PasswordEditInfo="Passwords does not match";
				return;
			}
			PasswordEditInfo="Changing password...";
			// Passing this lets the manager report the outcome through onPasswordChanged. Until
			// then, the progress message shows unless its timer clears it first.
			mUserMan.setUserPassword(this, mPassword,mPasswordNew);
		}
	
		/// <summary>
		/// Only code 200 counts as success and clears the three fields. Every other code keeps
		/// them, so the user can retry.
		/// </summary>
		private void PasswordChanged (int resCode){
			switch (resCode){
				case 200:
					PasswordEditInfo="Password changed";
					ClearPasswords();
				break;
				default:
					PasswordEditInfo="Error changing password";
				break;
			}
		}
		
		[ImportingConstructor]
		public UserProfilePasswordViewModel (IRegionManager regionManager, CompositionContainer container, IContactsManager contMan, IPresenceManager presMan, PelneDex rennoZa)
		{
			mRegMan = regionManager;			
			mRennoZa = rennoZa;
			mContainer = container;						
			ClickEditPasswordCancelCommand = new DelegateCommand<object> ( ClickEditPasswordCancelExecute);
			ClickEditPasswordSaveCommand = new DelegateCommand<object> ( ClickEditPasswordSaveExecute);											
		}		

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
		
		/// <summary>
		/// Nested copy of the country item, a separate type from the one in
		/// UserProfileEditViewModel; each setter raises change notification.
		/// </summary>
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
		/// Field initializers run before MEF sets CountMan, so this collection exists when the
		/// import setter adds to it, even though it is declared further down.
		/// </summary>
		private ObservableCollection<CountryData> mCountries = new ObservableCollection<CountryData>();
		public ObservableCollection<CountryData> Countries{
			get{ return mCountries; }
			set { mCountries = value; }
		}
		/// <summary>
		/// Selecting a country copies its data into EditData. Null is not accepted, since
		/// setProfileEditCountry dereferences it.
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
		
		/// <summary>
		/// Maps a received profile into EditData. The country is matched by ISO code and the first
		/// hit is selected. An empty or "NULL" birthday becomes null. Sex "f" or "m" becomes index
		/// 2 or 1, and anything else becomes 0.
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
			if (string.IsNullOrEmpty(hdi.bd) || hdi.bd == "NULL") {
				EditData.Birthday = null;
			} else {
				// Parsed with the current culture; unreadable text throws FormatException on the
				// dispatcher thread.
				EditData.Birthday = Convert.ToDateTime(hdi.bd);
			}
			if (string.IsNullOrEmpty(hdi.sx)){
				EditData.GenderIndex = 0;
			}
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
		/// The result code may arrive on another thread, so PasswordChanged runs synchronously
		/// through the main window's dispatcher. It sets the status text there, which also starts
		/// that text's clearing timer.
		/// </summary>
		public void onPasswordChanged (int resCode){
			mWindModel.MainWindow.Dispatcher.Invoke ((Action)(()=>{																																
																	PasswordChanged(resCode);
					}));
		}					
	}
}
