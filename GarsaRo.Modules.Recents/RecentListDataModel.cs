/*
 * View model for one row of the recent list, which groups the recent events of a single contact.
 * updateContact keeps ContactItems, one sub-item per IM login or phone number, in step with the
 * contact's profiles. updateItem passes each RecentItem to the matching sub-items and, when the
 * item is newer, to the row's event icon, time and text. updatePresence drives the row's presence
 * image and the IM sub-items, and the address that updateItem adopted last decides which statuses
 * reach the row. updateItem may read both WindModel and ContMan, so both must be imported before
 * it runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using Microsoft.Practices.Prism.MefExtensions.Modularity;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.ViewModel;

using GarsaRo.Infrastructure;

using System.Collections.ObjectModel;
using RennoZa.Common.History;
using RennoZa.Common.Contacts;
using GarsaRo.Infrastructure.VoiceEngine;
using RennoZa.Common.Enumerations;


namespace GarsaRo.Modules.Recents
{
    [PartCreationPolicy(CreationPolicy.NonShared), Export]
    public class RecentListDataModel : NotificationObject
    {
        private String mContactID;
        private String mDisplayName;
        /// <summary>
        /// The instance is never replaced, only added to and removed from, so a view bound to
        /// ContactItems sees each change through the collection's own notifications.
        /// </summary>
        private ObservableCollection<RecentListItemDataModel> mContactItems = new ObservableCollection<RecentListItemDataModel>();
        private WindowsModel mWindModel;


        private ImageSource mPresenceStatus;
        private String mCurrentAddress;
        private Boolean mCurrentAddressInt;
        private ImageSource mEventIcon;
        private Geometry mEventGeom;
        private String mEventString;
        private DateTime mEventTime;
        private String mContentText;
        private bool mNewRecentsVis = false;
        private IContactsManager mContMan;

        private String mNewRecentsCount = "0";

        /// <summary>
        /// Last status applied to the row image; updatePresence skips a status equal to it, and
        /// updateItem resets it to Unknown when it clears the image.
        /// </summary>
        EnumContactState lastPresenceStatus = EnumContactState.Unknown;

        #region constructors---------------------------------------------------

        public RecentListDataModel()
        {

        }
        #endregion

        /// <summary>
        /// Reconciles ContactItems with the profiles without rebuilding it. For example, with items
        /// IM "a" and phone "999" and profiles IM "a" and phone "123", item "a" is kept, "999" is
        /// removed, and a phone item for "123" is added.
        /// </summary>
        public void updateContact(Contact cont)
        {
            ContactID = cont.Id;
            DisplayName = cont.DisplayName;

            // Working copy of the current sub-items; each match removes one, so whatever remains
            // at the end has no profile.
            ObservableCollection<RecentListItemDataModel> lastContactProfiles = new ObservableCollection<RecentListItemDataModel>();
            foreach(RecentListItemDataModel item in mContactItems)
            {
                lastContactProfiles.Add(item);
            }

            List<ContactItemProfile> contItemProfs = new List<ContactItemProfile>();
            for(int i=0; i<cont.Profiles.Count(); i++)
            {
                contItemProfs.Add(cont.Profiles.itemAt(i));
            }

            // Walks the profiles from the end so that removing a matched profile doesn't shift the
            // entries still to visit. Each match consumes one sub-item, so if two profiles share
            // an address only the first one visited reuses it and the other gets a new item.
            for (int i = contItemProfs.Count - 1; i >= 0; i--)
            {
                ContactItemProfile cip = contItemProfs[i];
                switch (cip.Type)
                {
                    case ProfileTypes.SIPURI/*IM*/:
                        {
                            for (int j = lastContactProfiles.Count - 1; j >= 0; j--)
                            {

                                // IM profiles compare Login against non-phone sub-items; phone
                                // profiles compare Value against phone sub-items.
                                if (lastContactProfiles[j].IsInt == false && lastContactProfiles[j].Address == cip.Login)
                                {
                                    contItemProfs.Remove(cip);
                                    lastContactProfiles.Remove(lastContactProfiles[j]);
                                    break;

                                }
                            }
                        }
                        break;
                    case ProfileTypes.PHONEURI/*Phone*/:
                        {
                            for (int j = lastContactProfiles.Count - 1; j >= 0; j--)
                            {
                                if (lastContactProfiles[j].IsInt == true && lastContactProfiles[j].Address == cip.Value)
                                {
                                    contItemProfs.Remove(cip);
                                    lastContactProfiles.Remove(lastContactProfiles[j]);
                                    break;
                                }

                            }
                        }
                        break;
                    // A combined profile is looked up once per side, and each side that finds its
                    // sub-item consumes it.
                    case 3/*phone and im*/:
                        {
                            bool im = false;
                            bool ph = false;
                            for (int j = lastContactProfiles.Count - 1; j >= 0; j--)
                            {
                                if (lastContactProfiles[j].IsInt == false && lastContactProfiles[j].Address == cip.Login)
                                {
                                    im = true;
                                    lastContactProfiles.Remove(lastContactProfiles[j]);
                                    break;
                                }

                            }
                            for (int j = lastContactProfiles.Count - 1; j >= 0; j--)
                            {
                                if (lastContactProfiles[j].IsInt == true && lastContactProfiles[j].Address == cip.Value)
                                {
                                    ph = true;
                                    lastContactProfiles.Remove(lastContactProfiles[j]);
                                    break;
                                }

                            }
                            // If neither side matched, Type stays 3 and both items are created.
                            if (ph == true && im == true)
                            {
                                // Both sides already have sub-items, so nothing is created for
                                // this profile.
                                contItemProfs.Remove(cip);
                            }
                            else if (!im && ph)
                            {
                                // Only the phone side matched, so the type is set to IM alone.
                                cip.Type = ProfileTypes.SIPURI;
                            }
                            else if (im)
                            {
                                // Only the IM side matched here, since the both-matched case is
                                // handled above, so the type is set to phone alone.
                                cip.Type = ProfileTypes.PHONEURI;
                            }
                            break;
                        }
                }

            }

            // Unmatched sub-items belong to addresses the contact no longer has.
            foreach (RecentListItemDataModel item in lastContactProfiles)
            {
                mContactItems.Remove(item);
            }

            // Each remaining profile, including any type the switch didn't handle, gets one
            // sub-item per bit it carries: the IM bit uses Login with IsInt false, and the phone
            // bit uses Value with IsInt true.
            foreach (ContactItemProfile cip in contItemProfs)
            {
                if ((cip.Type & ProfileTypes.SIPURI/*IM*/) > 0)
                {
                    RecentListItemDataModel li = new RecentListItemDataModel();
                    li.updateItem(cip.DisplayName, cip.ContactID, cip.Login, false);
                    mContactItems.Add(li);
                }
                if ((cip.Type & ProfileTypes.PHONEURI/*Phone*/) > 0)
                {
                    RecentListItemDataModel li = new RecentListItemDataModel();
                    li.updateItem(cip.DisplayName, cip.ContactID, cip.Value, true);
                    mContactItems.Add(li);
                }

            }
        }

        /// <summary>
        /// Changes the row image only when the row shows a non-phone address equal to
        /// status.ContactID and the status differs from the last one applied. Online and PushOnly
        /// get their own images, and every other state shows offline. IM sub-items with that
        /// address are updated on every call, without this check.
        /// </summary>
        public void updatePresence(ContactStatus status)
        {
            if (!CurrentAddressInt)
            {
                //check last address   
                if (status.ContactID == mCurrentAddress && status.Status != lastPresenceStatus)
                {
                    switch (status.Status)
                    {
                        case EnumContactState.Online:
                            PresenceStatus = Properties.Resources.presence_online.ToWpfBitmap();
                            break;
                        case EnumContactState.PushOnly:
                            PresenceStatus = Properties.Resources.presence_push.ToWpfBitmap();
                            break;
                        case EnumContactState.Offline:
                            PresenceStatus = Properties.Resources.presence_offline.ToWpfBitmap();
                            break;
                        default:
                            PresenceStatus = Properties.Resources.presence_offline.ToWpfBitmap();
                            break;
                    }
                    lastPresenceStatus = status.Status;
                }
            }
            //update all non int types
            foreach (RecentListItemDataModel li in mContactItems)
            {
                if (li.Address == status.ContactID && li.IsInt == false)
                    li.updatePresence(status);
            }
        }

        /// <summary>
        /// True when the name is still the placeholder or the item is newer than the shown event.
        /// For example, with EventTime 10:00, an item at 10:05 gives true, and one at 09:50 gives
        /// false unless the name is unknown.
        /// </summary>
        public bool needUpdate(RecentItem item)
        {
            bool needUpdate = false;
            if (DisplayName == "unknown" || string.IsNullOrEmpty(DisplayName))
            {
                needUpdate = true;
            }
            if (EventTime < new DateTime(item.DateAdded.Ticks))
            {
                needUpdate = true;
            }
            return needUpdate;
        }

        /// <summary>
        /// Replaces the row's event only when the item is newer or forceEarlier is set. With
        /// EventTime 12:00 and an item at 11:00, the event stays at 12:00 unless forceEarlier is
        /// true, in which case it moves back to 11:00.
        /// </summary>
        public void updateItem(RecentItem item, bool forceEarlier)
        {
            if (DisplayName == "unknown" || string.IsNullOrEmpty(DisplayName))
            {
                if (!item.AddressInt)
                {
                    // Names are looked up only for non-phone addresses; if several returned
                    // contacts are flagged Unknown, the last one's name is kept.
                    List<Contact> contptr = mContMan.requestContactsForAddressOnFly(item.Address, item.AddressInt);
                    if (contptr != null && contptr.Count > 0)
                    {
                        foreach (Contact co in contptr)
                        {
                            if (co.Unknown == true)
                            {
                                DisplayName = co.DisplayName;
                            }
                        }
                    }
                }
            }
            // Both the address and the IsInt kind must agree, so the same text as IM and as phone
            // reaches different sub-items.
            foreach (RecentListItemDataModel li in mContactItems)
            {
                if (li.IsInt == item.AddressInt && li.Address == item.Address)
                {
                    li.updateValues(item);
                }
            }

            //all added by contact, see method updateContact

            if (item.DateAdded > mEventTime || forceEarlier)
            {
                EventTime = new DateTime(item.DateAdded.Ticks);
                // TryFindResource returns null when no such resource exists, which leaves
                // EventGeom null.
                EventGeom = (Geometry)mWindModel.Application.TryFindResource("GeometryGlobalAdd");
                // Items of type Text match no case, so for them only the time and the geometry
                // change.
                switch (item.ItemType)
                {
                    case RennoZa.Common.Recent.DataTypes.EnumRecentType.Call:
                    case RennoZa.Common.Recent.DataTypes.EnumRecentType.VoiceMail:

                        // Call types without a case here, such as Setup or Error, leave EventIcon
                        // as the previous event set it.
                        switch (item.CallType)
                        {
                            case CallTypeE.Outgoing:
                                EventIcon = Properties.Resources.recents_details_outgoing_call.ToWpfBitmap();
                                break;
                            case CallTypeE.Missed:
                                EventIcon = Properties.Resources.recents_details_missed_call.ToWpfBitmap();
                                break;
                            case CallTypeE.Busy:
                                EventIcon = Properties.Resources.recents_details_failed_call.ToWpfBitmap();
                                break;
                            case CallTypeE.Incoming:
                                EventIcon = Properties.Resources.recents_details_incoming_call.ToWpfBitmap();
                                break;
                            case CallTypeE.VoiceMailNew:
                                EventIcon = Properties.Resources.recents_details_voicemail_new.ToWpfBitmap();
                                break;
                            case CallTypeE.VoiceMailButNONB:
                            case CallTypeE.VoiceMailButNOSN:
                                EventIcon = Properties.Resources.recents_details_voicemail_old.ToWpfBitmap();
                                break;

                        }
                        // Gives, for example, "<Call>Missed" for a missed call.
                        ContentText = "<Call>" + item.CallType.ToString();
                   break;
                    case RennoZa.Common.Recent.DataTypes.EnumRecentType.Message:
                        if (mCurrentAddressInt)
                            EventIcon = Properties.Resources.item_paid_sms.ToWpfBitmap();
                        else
                            EventIcon = Properties.Resources.item_free_sms.ToWpfBitmap();
                        ContentText =  "<Message>" + item.Message;
                        break;
                }

                // Writing the fields directly raises no change notification for CurrentAddress or
                // CurrentAddressInt. Switching to a phone address clears the image, because
                // updatePresence shows row presence only for non-phone addresses.
                if (item.AddressInt != mCurrentAddressInt || item.Address != mCurrentAddress)
                {
                    mCurrentAddress = item.Address;
                    mCurrentAddressInt = item.AddressInt;
                    //reset status and start displaying actual one
                    if (mCurrentAddressInt)
                    {
                        PresenceStatus = null; //nullified, other will be displayed
                        lastPresenceStatus = EnumContactState.Unknown;
                    }
                }
            }
        }

        #region observable field properties-------------------------------------
       

        public ObservableCollection<RecentListItemDataModel> ContactItems
        {
            get { return mContactItems; }
        }

        public String ContactID
        {
            get { return mContactID; }
            set { mContactID = value; RaisePropertyChanged(() => ContactID); }
        }

        public String DisplayName
        {

            // Null or empty names read back as "unknown", which is why needUpdate and updateItem
            // test for that word.
            get { if (!string.IsNullOrEmpty(mDisplayName))
                       return mDisplayName;
                   else
                       return "unknown";
                }
            set { mDisplayName = value; RaisePropertyChanged(() => DisplayName); }
        }

        /// <summary>
        /// Supplied by MEF; updateItem reads the application from it to look up the event geometry.
        /// </summary>
        [Import]
        public WindowsModel WindModel
        {
            get { return mWindModel;}
            set { mWindModel = value;}
        }
        
        public ImageSource PresenceStatus
        {
            get { return mPresenceStatus; }
            set { mPresenceStatus = value; RaisePropertyChanged(() => PresenceStatus); }
        }


        public String CurrentAddress
        {
            get { return mCurrentAddress; }
            set { mCurrentAddress = value; RaisePropertyChanged(() => CurrentAddress); }
        }
        public Boolean CurrentAddressInt
        {
            get { return mCurrentAddressInt; }
            set { mCurrentAddressInt = value; RaisePropertyChanged(() => CurrentAddressInt); }
        }


        public ImageSource EventIcon
        {
            get { return mEventIcon; }
            set { mEventIcon = value; RaisePropertyChanged(() => EventIcon); }
        }

        public Geometry EventGeom
        {
            get { return mEventGeom; }
            set { mEventGeom = value; RaisePropertyChanged(() => EventGeom); }
        }

        public String EventString
        {
            get { return mEventString; }
            set { mEventString = value; RaisePropertyChanged(() => EventString); }
        }
        public DateTime EventTime
        {
            get { return mEventTime; }
            // The "HH" format is a 24-hour clock, so 14:05 shows as "14:05". The raw
            // time itself raises no notification, only EventString does.
            set { mEventTime = value; EventString = mEventTime.ToString("HH:mm"); }
        }

        public String ContentText
        {
            get { return mContentText; }
            set
            {
                mContentText = value;
                RaisePropertyChanged(() => ContentText);
            }
        }

        public String NewRecentsCount
        {
            get { return mNewRecentsCount; }
            set { mNewRecentsCount = value; RaisePropertyChanged(() => NewRecentsCount); }
        }

        public Boolean NewRecentsVis
        {
            get { return mNewRecentsVis; }
            set { mNewRecentsVis = value; RaisePropertyChanged(() => NewRecentsVis); }
        }
        /// <summary>
        /// Supplied by MEF; updateItem queries it for a name while the row still reads "unknown".
        /// </summary>
        [Import]
        public IContactsManager ContMan
        {
            get
            {
                return mContMan;
            }

            set
            {
                mContMan = value;
            }
        }
        #endregion
    }
}
