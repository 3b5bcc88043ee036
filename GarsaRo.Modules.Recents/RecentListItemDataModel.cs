/*
 * Holds one address row of a contact's recents entry. RecentListDataModel creates each row and
 * calls updateItem on it once to fix its identity. It then routes matching history items to
 * updateValues, and presence changes for IM addresses to updatePresence. updateValues sets the
 * time, icon, text and new flag. updatePresence turns a status into an icon and skips repeats of
 * the last status seen. Every property except ContactID and EventTime raises a change
 * notification, so views bound to the row repaint on each update.
 */
using System;
using System.ComponentModel.Composition;

using Microsoft.Practices.Prism.MefExtensions.Modularity;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.ViewModel;


using GarsaRo.Infrastructure;
using System.Windows.Media;
using RennoZa.Common.Contacts;
using RennoZa.Common.Enumerations;
using RennoZa.Common.History;


namespace GarsaRo.Modules.Recents
{
    /// <summary>
    /// One address of a contact, either an Int number or an IM login, with its own newest event and
    /// presence.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared), Export]
    public class RecentListItemDataModel : NotificationObject
    {
        private String mContactID;
        private String mAddress;
        private String mDisplayName;
        private Boolean mIsInt;

        /// <summary>
        /// Starts as an empty string rather than null, so a row that has never received an event
        /// shows a blank time.
        /// </summary>
        private String mEventString = "";
        private ImageSource mPresenceStatus;
        private ImageSource mEventIcon;
        private DateTime mEventTime;
        private Boolean mIsNew = false;
        private String mContentText;

        /// <summary>
        /// Starts as Unknown, so the first status other than Unknown always sets an icon. An
        /// Unknown status arriving first is skipped by the guard in updatePresence, and
        /// PresenceStatus stays null.
        /// </summary>
        EnumContactState lastPresenceStatus = EnumContactState.Unknown;

        #region constructors---------------------------------------------------
        public RecentListItemDataModel()
        {

        }

        #endregion
        /// <summary>
        /// Called by RecentListDataModel.updateContact right after construction. address is the
        /// profile's Login when isInt is false and its Value when isInt is true. Address and IsInt
        /// together are the key the parent matches history items and presence updates on.
        /// </summary>
        public void updateItem(String dispName, String contID, String address, Boolean isInt)
        {
            ContactID = contID;
            DisplayName = dispName;
            Address = address;
            IsInt = isInt;
        }

        /// <summary>
        /// EventTime only moves forward, but the icon, text and IsNew always follow the item passed
        /// in, even when it is older.
        /// </summary>
        public void updateValues(RecentItem item)
        {
            // EventTime defaults to DateTime.MinValue, so the first item always sets it. Later
            // items only replace it when strictly newer; an equal time leaves it unchanged.
            if (item.DateAdded > EventTime)
            {
                EventTime = new DateTime(item.DateAdded.Ticks);
            }
            switch (item.ItemType)
            {
                case RennoZa.Common.Recent.DataTypes.EnumRecentType.Call:
                case RennoZa.Common.Recent.DataTypes.EnumRecentType.VoiceMail:

                    // A CallType not listed below leaves EventIcon as it was, but ContentText is
                    // still rewritten with that enum name, for example "<Call>Incoming".
                    switch (item.CallType)
                        {
                            case CallTypeE.Outgoing:
                                EventIcon = GarsaRo.Modules.Recents.Properties.Resources.recents_details_outgoing_call.ToWpfBitmap();
                                break;
                            case CallTypeE.Missed:
                                EventIcon = GarsaRo.Modules.Recents.Properties.Resources.recents_details_missed_call.ToWpfBitmap();
                                break;
                            case CallTypeE.Busy:
                                EventIcon = GarsaRo.Modules.Recents.Properties.Resources.recents_details_failed_call.ToWpfBitmap();
                                break;
                            case CallTypeE.Incoming:
                                EventIcon = GarsaRo.Modules.Recents.Properties.Resources.recents_details_incoming_call.ToWpfBitmap();
                                break;
                            case CallTypeE.VoiceMailNew:
                                EventIcon = GarsaRo.Modules.Recents.Properties.Resources.recents_details_voicemail_new.ToWpfBitmap();
                                break;
                            case CallTypeE.VoiceMailButNONB:
                            case CallTypeE.VoiceMailButNOSN:
                                EventIcon = GarsaRo.Modules.Recents.Properties.Resources.recents_details_voicemail_old.ToWpfBitmap();
                                break;

                        }
                        ContentText = "<Call>" + item.CallType.ToString();
                   break;
                case RennoZa.Common.Recent.DataTypes.EnumRecentType.Message:
                        // Int addresses get the paid SMS icon; IM addresses get the free one.
                        if (mIsInt)
                            EventIcon = GarsaRo.Modules.Recents.Properties.Resources.item_paid_sms.ToWpfBitmap();
                        else
                            EventIcon = GarsaRo.Modules.Recents.Properties.Resources.item_free_sms.ToWpfBitmap();
                        ContentText =  "<Message>" + item.Message;
                        break;
            }
            // Set on every call, whatever the item's age; nothing in this class clears it again.
            IsNew = true;
        }

        public void updatePresence(ContactStatus cs)
        {
            // A repeat of the last status returns at once, so the same bitmap is not rebuilt and
            // no notification is raised.
            if (cs.Status != lastPresenceStatus)
            {
                switch (cs.Status)
                {
                    case EnumContactState.Online:
                        PresenceStatus = GarsaRo.Modules.Recents.Properties.Resources.presence_online.ToWpfBitmap();
                        break;
                    case EnumContactState.PushOnly:
                        PresenceStatus = GarsaRo.Modules.Recents.Properties.Resources.presence_push.ToWpfBitmap();
                        break;
                    case EnumContactState.Offline:
                        PresenceStatus = GarsaRo.Modules.Recents.Properties.Resources.presence_offline.ToWpfBitmap();
                        break;
                    // Any state other than the three above falls back to the offline icon. This
                    // includes Unknown once another status has been seen.
                    default:
                        PresenceStatus = GarsaRo.Modules.Recents.Properties.Resources.presence_offline.ToWpfBitmap();
                        break;
                }
                lastPresenceStatus = cs.Status;
            }
        }

        #region observable field properties-------------------------------------
        public String ContactID
        {
            get { return mContactID; }
            // Raises no change notification, unlike the other properties.
            set { mContactID = value; }
        }


        public String Address
        {
            get { return mAddress; }
            set { mAddress = value; RaisePropertyChanged(() => Address); }
        }

        public String DisplayName
        {
            get { return mDisplayName; }
            // Notifies only when the value actually changes.
            set { if (mDisplayName != value) { mDisplayName = value; RaisePropertyChanged(() => DisplayName); } }
        }

        /// <summary>
        /// Decides the SMS icon in updateValues. The parent also uses it to pick which rows receive
        /// presence updates: only rows where it is false.
        /// </summary>
        public Boolean IsInt
        {
            get { return mIsInt; }
            set { mIsInt = value; RaisePropertyChanged(() => IsInt); }
        }
        public ImageSource PresenceStatus
        {
            get { return mPresenceStatus; }
            set { mPresenceStatus = value; RaisePropertyChanged(() => PresenceStatus); }
        }


        public ImageSource EventIcon
        {
            get { return mEventIcon; }
            set { mEventIcon = value; RaisePropertyChanged(() => EventIcon); }
        }

        public String EventString
        {
            get { return mEventString; }
            set { mEventString = value; RaisePropertyChanged(() => EventString); }
        }
        /// <summary>
        /// Setting this raises no notification for EventTime itself. Views should bind to
        /// EventString, which the setter refreshes, for example 09:30 becomes "09:30".
        /// </summary>
        public DateTime EventTime
        {
            get { return mEventTime; }
            set { mEventTime = value; EventString = mEventTime.ToString("HH:mm"); }
        }

        /// <summary>
        /// Also raises a notification when set to the value it already holds, as updateValues does
        /// for each later item.
        /// </summary>
        public Boolean IsNew
        {
            get { return mIsNew; }
            set
            {
                mIsNew = value;
                RaisePropertyChanged(() => IsNew);
            }
        }

        public String ContentText
        {
            get { return mContentText; }
            set
            {
                // The value is stored as given and a change notification is raised on every set.
                mContentText = value;
                RaisePropertyChanged(() => ContentText);
            }
        }

       #endregion
    }
}
