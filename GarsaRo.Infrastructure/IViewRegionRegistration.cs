/*
 * Holds the string names shared by the modules for UI regions and views, plus a small interface
 * for views that name their region. RegionNames lists the places in the shell where content goes,
 * some in plain and Shadow pairs, and ViewNames lists the keys for each view: login, contacts,
 * recents, recording, dialpad, calls, chat, settings and user profile. All members are C#
 * constants, so their values are copied into every assembly that reads them at compile time; after
 * changing a value, rebuild every project that uses it, or old and new names will no longer match.
 */
namespace GarsaRo.Infrastructure
{
    /// <summary>
    /// Region keys; several come in pairs with a Shadow or SmallShadow variant, such as
    /// RegionCurrentView, RegionCurrentViewShadow and RegionCurrentViewSmallShadow, so each name is
    /// a separate region.
    /// </summary>
    public static class RegionNames
    {
        public const string RegionLoginFormBaseView = "RegionLoginFormBaseView";
        public const string RegionLoginFormBaseViewShadow = "RegionLoginFormBaseViewShadow";
        public const string RegionProfileBaseViewShadow = "RegionProfileBaseViewShadow";
        public const string RegionFormCaption = "RegionFormCaption";
        public const string RegionUserInfo = "RegionUserInfo";
        public const string RegionInformation = "RegionInformation";
        public const string RegionMainMenu = "RegionMainMenu";
        public const string RegionBaseView = "RegionBaseView";
        public const string RegionCurrentView = "RegionCurrentView";
        public const string RegionCurrentViewShadow = "RegionCurrentViewShadow";
        public const string RegionCurrentViewSmallShadow = "RegionCurrentViewSmallShadow";
        public const string RegionCallFormCaption = "RegionCallFormCaption";
        /// <summary>
        /// The string value is RegionCallInformation, which is not the same as the constant's name;
        /// compare or log by the value.
        /// </summary>
        public const string RegionCallIInformation = "RegionCallInformation";
        public const string RegionCallBaseView = "RegionCallBaseView";
    }

    /// <summary>
    /// Values do not always follow the constant names: ViewUserInfoBasic holds ViewUserInfo,
    /// ViewAlertInternet holds ViewalertInternet and EmotsViewBasic has no View prefix. Refer to
    /// views through these constants rather than retyping the strings, since a single differing
    /// letter gives a different key.
    /// </summary>
    public static class ViewNames
    {
        public const string ViewEmpty = "EmptyView";
        public const string ViewFormCaptionBasic = "FormCaptionViewBasic";
        public const string ViewMainMenuBasic = "MainMenuViewBasic";
        public const string ViewUserInfoBasic = "ViewUserInfo";
        public const string ViewAlertInternet = "ViewalertInternet";
        public const string ViewContactList = "ContactsListViewBasic";
        public const string ViewContactDetails = "ContactDetailsViewBasic";
        public const string ViewContactEdit = "ContactEditViewBasic";
        public const string ViewContactSearch = "ContactsSearchViewBasic";
        public const string ViewContactSearchDetails = "ContactSearchDetailsViewBasic";
        public const string ViewRecentList = "RecentsListViewBasic";
        public const string ViewRecentDetails = "RecentDetailsViewBasic";
        public const string ViewRecentRecordVideo = "RecordVideoViewBasic";
        public const string ViewRecentRecordAudio = "RecordAudioViewBasic";
        public const string ViewRecentRecordImage = "RecordImageViewBasic";
        public const string ViewVideo = "VideoViewBasic";
        public const string ViewDialpadMain = "DialpadViewBasic";
        public const string ViewDialpadCall = "DialpadViewCall";
        public const string ViewPopupsCallPopup = "PopupsViewCallPopup";
        public const string ViewSettingsMain = "SettingsViewBasic";
        public const string ViewCallsMain = "CallsViewBasic";
        public const string ViewCallControlsMain = "ControlsViewBasic";
        public const string ViewReturnToCall = "ReturnToCallViewBasic";
        public const string ViewChatControlsMain = "ChatControlsViewBasic";
        /// <summary>
        /// The login views, unlike most here, have constant names that begin with Login rather than
        /// View.
        /// </summary>
        public const string LoginViewLogin = "LoginLoginViewBasic";
        public const string LoginViewCreate = "LoginCreateViewBasic";
        public const string LoginViewCreateByPhone = "LoginCreateByPhoneViewBasic";
        public const string LoginViewConfirmByPhone = "LoginConfirmByPhoneViewBasic";
        public const string LoginViewProgress = "LoginProgressViewBasic";
        public const string EmotsViewBasic = "EmotsViewBasic";
        public const string ViewUserProfile = "UserProfileViewBasic";
        public const string ViewUserProfileEdit = "UserProfileEditViewBasic";
        public const string ViewUserPassword = "UserProfilePasswordViewBasic";
        public const string ViewUserProgress = "UserProgressViewBasic";
    }


   /// <summary>
   /// Lets a view state the region it belongs in as a read-only string, for example one of the
   /// RegionNames values.
   /// </summary>
   public interface IViewRegionRegistration
   {
      string RegionName { get; }
   }
}
