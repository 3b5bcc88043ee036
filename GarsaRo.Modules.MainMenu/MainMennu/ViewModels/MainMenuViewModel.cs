/*
 * Main menu view model, created by MEF, that switches the "RegionBaseView" Prism region between
 * screens. Each menu command asks the region manager to navigate to a named view, in some cases
 * clearing the base view first or choosing a contact list category. It then sets MainMenuSel,
 * whose setter disables the button of the active entry and enables the rest. Services arrive
 * through property imports, and the ResetMan and RecMan setters register this instance as a
 * client. As a client it receives new-recents counts, shown as a badge, and reset requests that
 * return the menu to ContactsAll.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using Microsoft.Practices.Prism.ViewModel;

using GarsaRo.Modules.MainMenu.Interfaces;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.MainMennu.ViewModels
{
  /// <summary>
  /// NonShared makes MEF build a separate instance for each import of IMainMenuViewModel instead of
  /// sharing one.
  /// </summary>
  [Export(typeof(IMainMenuViewModel))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  public class MainMenuViewModel : NotificationObject, IMainMenuViewModel, IRecentsClient, IResetClient
  {

    private CompositionContainer mCompositionContainer;
    
    [ImportingConstructor]
    public MainMenuViewModel(CompositionContainer container)
    {
      mCompositionContainer = container;
      // The commands are built here, but their handlers use imported fields that MEF sets only
      // after the constructor returns, so a command needs composition to be finished before it
      // runs.
      MainContactsButtonCommand = new DelegateCommand<object>(MainContactsButtonExecute);
      ShowContactsAllViewCommand = new DelegateCommand<object>(ShowContactsAllViewExecute);
      ShowContactsAppViewCommand = new DelegateCommand<object>(ShowContactsAppViewExecute);
      ShowContactsFavViewCommand = new DelegateCommand<object>(ShowContactsFavViewExecute);
      ShowRecentsCommand = new DelegateCommand<object>(ShowRecentsExecute);
      ShowDialpadCommand = new DelegateCommand<object>(ShowDialpadExecute);
      ShowMyprofileCommand = new DelegateCommand<object>(ShowMyprofileExecute);
      ShowSettingsCommand = new DelegateCommand<object>(ShowSettingsExecute);
      ShowHelpCommand = new DelegateCommand<object>(ShowHelpExecute);
    }

    // injection

    #region injection
    private IRegionManager mRegionManager;
    [Import]
    public IRegionManager RegionManager
    {
      get { return mRegionManager; }
      set { mRegionManager = value; }
    }

    private IResetManager mResetMan;
    [Import]
    
    public IResetManager ResetMan
    {
      get { return mResetMan; }
      // Registration happens on every assignment, so each re-import registers this instance again;
      // assigning null throws when RegisterResetClient is called on it.
      set { 
        mResetMan = value;
        mResetMan.RegisterResetClient(this);
      }
    }

    private IContactListService mContactListService;
    [Import]
    public IContactListService ContactListService
    {
      get { return mContactListService; }
      set { mContactListService = value; }
    }

    private IRecentListService mRecentListService;
    [Import]
    public IRecentListService RecentListService
    {
      get { return mRecentListService; }
      set { mRecentListService = value; }
    }

    private WindowsModel mWindModel;
    [Import]
    public WindowsModel WindModel
    {
      get { return mWindModel; }
      set { mWindModel = value; }
    }

    #endregion injection

    // impl. view model


    EMainMenuSelection mMainMenuSel;
    public EMainMenuSelection MainMenuSel
    {
      get
      {
        return mMainMenuSel;
      }
      set
      {
        // Selecting the current entry again changes nothing: no flags are recomputed and no
        // notifications are raised. The setter never raises PropertyChanged for MainMenuSel
        // itself.
        if (mMainMenuSel == value) { return; }
        mMainMenuSel = value;


        // Each flag is false only for the active entry. The main Contacts button is also disabled
        // while any of the three contact lists is shown. Example: ContactsApp gives
        // ContactsEnabled false, ContactsAppEnabled false, and ContactsAllEnabled and every other
        // flag true.
        ContactsEnabled = value == EMainMenuSelection.ContactsAll || value == EMainMenuSelection.ContactsApp || value == EMainMenuSelection.ContactsFav ? false : true;
        ContactsAllEnabled = value == EMainMenuSelection.ContactsAll ? false : true;
        ContactsAppEnabled = value == EMainMenuSelection.ContactsApp ? false : true;
        ContactsFavEnabled = value == EMainMenuSelection.ContactsFav ? false : true;
        RecentsEnabled = value == EMainMenuSelection.Recents ? false : true;
        DialpadEnabled = value == EMainMenuSelection.Dialpad ? false : true;
        MyprofileEnabled = value == EMainMenuSelection.Myprofile ? false : true;
        SettingsEnabled = value == EMainMenuSelection.Settings ? false : true;
        HelpEnabled = value == EMainMenuSelection.Help ? false : true;
      }
    }

    #region bindables

    bool mNewRecentsVis;
    public bool NewRecentsVis
    {
      get { return mNewRecentsVis; }
      set
      {
        mNewRecentsVis = value;
        // Raises PropertyChanged on every assignment, even when the value has not changed.
        base.RaisePropertyChanged(() => NewRecentsVis);
      }
    }

    /// <summary>
    /// Starts as the text "0", the same value RequestReset restores.
    /// </summary>
    string mNewRecentsCount = "0";
    public string NewRecentsCount
    {
      get
      {
        return mNewRecentsCount;
      }
      set
      {
        mNewRecentsCount = value;
        base.RaisePropertyChanged(() => NewRecentsCount);
      }
    }

    /// <summary>
    /// Starts false, like mContactsAllEnabled, so the initial flags match the state a ContactsAll
    /// selection produces.
    /// </summary>
    bool mContactsEnabled = false;

    public bool ContactsEnabled
    {
      get { return mContactsEnabled; }
      set
      {
        // Only this flag skips notification when its value is unchanged; the other flags notify on
        // every set.
        if (mContactsEnabled == value)
        {
          return;
        }
        mContactsEnabled = value;
        base.RaisePropertyChanged(() => ContactsEnabled);
      }
    }

    bool mContactsAllEnabled;
    public bool ContactsAllEnabled
    {
      get { return mContactsAllEnabled; }
      set
      {
        mContactsAllEnabled = value;
        base.RaisePropertyChanged(() => ContactsAllEnabled);
      }
    }

    bool mContactsAppEnabled = true;
    public bool ContactsAppEnabled
    {
      get { return mContactsAppEnabled; }
      set
      {
        mContactsAppEnabled = value;
        base.RaisePropertyChanged(() => ContactsAppEnabled);
      }
    }

    bool mContactsFavEnabled = true;
    public bool ContactsFavEnabled
    {
      get { return mContactsFavEnabled; }
      set
      {
        mContactsFavEnabled = value;
        base.RaisePropertyChanged(() => ContactsFavEnabled);
      }
    }

    bool mRecentsEnabled = true;

    public bool RecentsEnabled
    {
      get { return mRecentsEnabled; }
      set
      {
        mRecentsEnabled = value;
        base.RaisePropertyChanged(() => RecentsEnabled);
      }
    }

    bool mDialpadEnabled = true;

    public bool DialpadEnabled
    {
      get { return mDialpadEnabled; }
      set
      {
        mDialpadEnabled = value;
        base.RaisePropertyChanged(() => DialpadEnabled);
      }
    }

    bool mMyprofileEnabled = true;

    public bool MyprofileEnabled
    {
      get { return mMyprofileEnabled; }
      set
      {
        mMyprofileEnabled = value;
        base.RaisePropertyChanged(() => MyprofileEnabled);
      }
    }

    bool mSettingsEnabled = true;

    public bool SettingsEnabled
    {
      get { return mSettingsEnabled; }
      set
      {
        mSettingsEnabled = value;
        base.RaisePropertyChanged(() => SettingsEnabled);
      }
    }

    bool mHelpEnabled = true;

    public bool HelpEnabled
    {
      get { return mHelpEnabled; }
      set
      {
        mHelpEnabled = value;
        base.RaisePropertyChanged(() => HelpEnabled);
      }
    }

    #endregion bindables

    #region commands

    public ICommand MainContactsButtonCommand { get; private set; }
    private void MainContactsButtonExecute(object obj)
    {
      // Clearing runs before navigation here and in the Recents and Dialpad handlers; the contact
      // sub-list handlers navigate without clearing.
      mWindModel.ClearBaseView();

      mRegionManager.RequestNavigate("RegionBaseView", new Uri("ContactsListViewBasic", UriKind.Relative), MenuChanged);

      // All four contact commands show the same ContactsListViewBasic view and differ only in the
      // category sent to the contact list service and in the menu selection.
      mContactListService.SelectCategory(EContactListCategory.ALL);
      MainMenuSel = EMainMenuSelection.ContactsAll;
    }

    public ICommand ShowContactsAllViewCommand { get; private set; }
    private void ShowContactsAllViewExecute(object obj)
    {
      // RequestNavigate is given the URI and a callback; the category and the selection are set
      // after the request is made.
      mRegionManager.RequestNavigate("RegionBaseView", new Uri("ContactsListViewBasic", UriKind.Relative), MenuChanged);
      mContactListService.SelectCategory(EContactListCategory.ALL);
      MainMenuSel = EMainMenuSelection.ContactsAll;
    }

    public ICommand ShowContactsAppViewCommand { get; private set; }
    private void ShowContactsAppViewExecute(object obj)
    {
      mRegionManager.RequestNavigate("RegionBaseView", new Uri("ContactsListViewBasic", UriKind.Relative), MenuChanged);
      mContactListService.SelectCategory(EContactListCategory.ClientContacts);
      MainMenuSel = EMainMenuSelection.ContactsApp;
    }
    private void MenuChanged(NavigationResult data)
    {
    }

    public ICommand ShowContactsFavViewCommand { get; private set; }
    private void ShowContactsFavViewExecute(object obj)
    {
      // Same view as the other contact commands, requested without the MenuChanged callback.
      mRegionManager.RequestNavigate("RegionBaseView", new Uri("ContactsListViewBasic", UriKind.Relative));
      mContactListService.SelectCategory(EContactListCategory.Favorites);
      MainMenuSel = EMainMenuSelection.ContactsFav;
    }

    public ICommand ShowRecentsCommand { get; private set; }

    private void ShowRecentsExecute(object obj)
    {
      mWindModel.ClearBaseView();
      // Recents and Dialpad clear the base view, navigate, then update the selection, in that
      // order.
      mRegionManager.RequestNavigate("RegionBaseView", new Uri("RecentsListViewBasic", UriKind.Relative));
      MainMenuSel = EMainMenuSelection.Recents;
    }

    public ICommand ShowDialpadCommand { get; private set; }

    private void ShowDialpadExecute(object obj)
    {
      mWindModel.ClearBaseView();
      mRegionManager.RequestNavigate("RegionBaseView", new Uri("DialpadViewBasic", UriKind.Relative));
      MainMenuSel = EMainMenuSelection.Dialpad;
    }
    public ICommand ShowMyprofileCommand { get; private set; }

    private void ShowMyprofileExecute(object obj)
    {
      // Only the profile and settings handlers check the region manager before navigating; the
      // other handlers call it directly.
      if (mRegionManager == null)
      {
        throw new ArgumentNullException("mRegionManager not assigned");
      }
      
      mRegionManager.RequestNavigate("RegionBaseView", new Uri("UserProfileViewBasic", UriKind.Relative));

      MainMenuSel = EMainMenuSelection.Myprofile;
    }

    public ICommand ShowSettingsCommand { get; private set; }

    private void ShowSettingsExecute(object obj)
    {
      if (mRegionManager == null)
      {
        throw new ArgumentNullException("mRegionManager not assigned");
      }
      mRegionManager.RequestNavigate("RegionBaseView", new Uri("SettingsViewBasic", UriKind.Relative));
      MainMenuSel = EMainMenuSelection.Settings;
    }

    public ICommand ShowHelpCommand { get; private set; }

    private void ShowHelpExecute(object obj)
    {
      // Help changes only the selection. The region keeps its current view, while the Help button
      // becomes disabled and the previous entry's button enabled.
      MainMenuSel = EMainMenuSelection.Help;
    }







    #endregion commands




    #region IRecentsClient

    private IRecentsManager mRecMan;

    [Import]
    public IRecentsManager RecMan
    {
      get { return mRecMan; }
      set
      {
        mRecMan = value;
        // Like ResetMan, registration happens in the setter, so this instance starts receiving
        // recents callbacks as soon as MEF assigns the manager.
        mRecMan.registerClient(this);
      }
    }

    public void onRecentsReady(object cntList)
    {

    }

    public void onRecentReady(object cnt, bool allData = false)
    {

    }

    public Boolean onRecentUpdate(object cnt)
    {
      return false;
    }

    public void onNewRecentsCount(Dictionary<String, int> li)
    {
      // A null dictionary leaves the badge's visibility and count unchanged.
      if (li == null) return;

      // The badge counts dictionary entries, not the sum of their values. Example: {"a":3, "b":1}
      // shows "2" and makes the badge visible; an empty dictionary hides it and shows "0".
      int c = li.Count;
      
      NewRecentsVis = c > 0;
      NewRecentsCount = c.ToString();
    }

    public void onRecentWholeRemoved(String contactId)
    {
    }

    public void onRecentItemRemoved(String contactId)
    {
    }

    #endregion





    #region IResetClient

    /// <summary>
    /// Clears the badge and selects ContactsAll, and always reports success. If ContactsAll is
    /// already selected, the setter returns early and the enable flags are left as they are.
    /// </summary>
    public Boolean RequestReset()
    {
      NewRecentsVis   = false;
      NewRecentsCount = "0";
      MainMenuSel     = EMainMenuSelection.ContactsAll;


      return true;
    }

    public void RequestResetThreaded(Boolean aReportFinish)
    {
      // The reset runs on a new thread that is started and never joined, so this method returns at
      // once. The property changes and their PropertyChanged events are raised on that thread, not
      // on the UI thread.
      System.Threading.Thread thr = new System.Threading.Thread(()=>
      {
        Boolean res= RequestReset();
        if (aReportFinish)
        {
          System.Console.WriteLine("SA1032");
          // The reset manager receives the result only when aReportFinish is true, after
          // RequestReset has finished on the worker thread.
          mResetMan.TakeReport(this as IResetClient, res);
        }
      }); 
      thr.Start();
    }

    #endregion

  }
}
