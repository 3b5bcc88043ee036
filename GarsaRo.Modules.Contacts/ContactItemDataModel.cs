/*
 * Holds the display state of one addressable line of a contact: a name, a SIP address and an
 * AddrOff address with flags saying which exist, plus avatar and presence state for binding. The
 * updateItem overloads and ClearItem fill or reset it from a phone entry or a profile entry.
 * updatePresence applies only status updates matching its own address and caches the last avatar
 * path, status and status line, so unchanged values raise no notifications.
 */
using System;
using System.Linq;
using RennoZa.Common.Contacts;
using Microsoft.Practices.Prism.ViewModel;
using System.ComponentModel.Composition;
using GarsaRo.Infrastructure;
using System.ComponentModel.Composition.Hosting;
using RennoZa.Common.Enumerations;
using System.Windows.Media;

namespace GarsaRo.Modules.Contacts
{
    /* A single item inside a contact view. Line of sipIdentities
     */

    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ContactItemDataModel : NotificationObject
    {
        // external imports from MEF framework
        private CompositionContainer mCompositionContainer;

        [Import]
        public CompositionContainer CompositionContainer
        {
            get { return mCompositionContainer; }
            set { mCompositionContainer = value; }
        }

        private PelneDex mRennoZa;

        [Import]
        public PelneDex RennoZa
        {
            get { return mRennoZa; }
            set { mRennoZa = value; }
        }

        public ContactItemDataModel()
        {

        }

        private string mAddrSip;
        public string AddrSip
        {
            get { return mAddrSip; }
            set
            {
                mAddrSip = value;
                RaisePropertyChanged(() => AddrSip);
            }
        }

        private string mAddrOff;
        public string AddrOff
        {
            get { return mAddrOff; }
            set
            {
                mAddrOff = value;
                RaisePropertyChanged(() => AddrOff);
            }
        }

        private string mDisplayName;
        public string DisplayName
        {
            get { return mDisplayName; }
            set 
            {
                // Raises only when the value differs; the other setters raise on every assignment.
                if (mDisplayName != value)
                {
                    mDisplayName = value;
                    RaisePropertyChanged(() => DisplayName);
                } 
            }
        }

        private Contact mItemContact;
        public Contact ItemContact
        {
            get { return mItemContact; }
            set { mItemContact = value; }
        }

        private bool mHasAvatar = false;
        /// <summary>
        /// Its setter keeps HasAvatarNot the opposite value, and the defaults false and true
        /// already agree.
        /// </summary>
        public bool HasAvatar
        {
            get { return mHasAvatar; }
            set
            {
                mHasAvatar = value;
                RaisePropertyChanged(() => HasAvatar);
                HasAvatarNot = !value;
            }
        }

        private bool mHasAvatarNot = true;
        public bool HasAvatarNot
        {
            get { return mHasAvatarNot; }
            set 
            { 
                mHasAvatarNot = value;
                RaisePropertyChanged(() => HasAvatarNot);
            }
        }

        private ImageSource mAvatar = null;
        public ImageSource Avatar
        {
            get { return mAvatar; }
            set
            {
                mAvatar = value;
                RaisePropertyChanged(() => Avatar);
            }
        }

        /// <summary>
        /// The three presence flags start as offline and are rewritten together by updatePresence,
        /// so exactly one of them is true after any status change.
        /// </summary>
        private bool mPresenceStatusOffline = true;
        public bool PresenceStatusOffline
        {
            get
            {
                return mPresenceStatusOffline;
            }
            set
            {
                mPresenceStatusOffline = value;
                RaisePropertyChanged(() => PresenceStatusOffline);
            }
        }

        private bool mPresenceStatusPush;
        public bool PresenceStatusPush
        {
            get
            {
                return mPresenceStatusPush;
            }
            set
            {
                mPresenceStatusPush = value;
                RaisePropertyChanged(() => PresenceStatusPush);
            }
        }

        private bool mPresenceStatusOnline;
        public bool PresenceStatusOnline
        {
            get
            {
                return mPresenceStatusOnline;
            }
            set
            {
                mPresenceStatusOnline = value;
                RaisePropertyChanged(() => PresenceStatusOnline);
            }
        }

        private string mPresenceLine = "";
        public string PresenceLine
        {
            get { return mPresenceLine; }
            set 
            {
                mPresenceLine = value;
                RaisePropertyChanged(() => PresenceLine);

            }
        }

        /// <summary>
        /// SmsCost and CallCost start empty and are not set by any method of this class.
        /// </summary>
        private string mSmsCost = "";
        public string SmsCost
        {
            get { return mSmsCost; }
            set 
            {
                mSmsCost = value;
                RaisePropertyChanged(() => SmsCost);
            }
        }

        private string mCallCost = "";

        public string CallCost
        {
            get { return mCallCost; }
            set 
            {
                mCallCost = value;
                RaisePropertyChanged(() => CallCost);
            }
        }

        private bool mHasOff = false;

        public bool HasOff
        {
            get { return mHasOff; }
            set
            {
                mHasOff = value;
                RaisePropertyChanged(() => HasOff);
            }
        }

        private bool mHasSip = false;

        public bool HasSip
        {
            get { return mHasSip; }
            set
            {
                mHasSip = value;
                RaisePropertyChanged(() => HasSip);
            }
        }

        /// <summary>
        /// Resets name, addresses and owning contact only; HasSip, HasOff, avatar and presence keep
        /// their values, whereas ClearItem also clears both flags.
        /// </summary>
        public void updateItem()
        {
            DisplayName = "";
            AddrSip = "";
            AddrOff = "";
            ItemContact = null;
        }

        /// <summary>
        /// A phone entry is AddrOff-only: Number "4912" gives DisplayName "+4912", AddrOff "4912"
        /// and HasSip false.
        /// </summary>
        public void updateItem(ContactItemPhone ciph, Contact cont)
        {
            DisplayName = "+" + ciph.Number;
            AddrOff = ciph.Number;
            AddrSip = "";
            HasOff = true;
            HasSip = false;
            ItemContact = cont;
        }

        /// <summary>
        /// Flags come from bit tests on the profile type, so one profile can have both SIP and
        /// phone addresses. SIP also needs a non-empty Login, which becomes AddrSip; the phone
        /// address is taken from Value.
        /// </summary>
        public void updateItem(ContactItemProfile cipr, Contact cont)
        {
            DisplayName = cipr.DisplayName;
            ItemContact = cont;
            if ((cipr.Type & ProfileTypes.SIPURI) > 0)
            {
                if (!String.IsNullOrEmpty(cipr.Login))
                {
                    HasSip = true;
                    AddrSip = cipr.Login;
                }
                else
                {
                    HasSip = false;
                    AddrSip = "";
                }
            }
            else
            {
                HasSip = false;
                AddrSip = "";
            }
            if ((cipr.Type & ProfileTypes.PHONEURI) > 0)
            {
                HasOff = true;
                AddrOff = cipr.Value;
            }
            else
            {
                HasOff = false;
                AddrOff = "";
            }
        }

        public void ClearItem()
        {
            DisplayName = "";
            ItemContact = null;
            HasSip = false;
            HasOff = false;
            AddrSip = "";
            AddrOff = "";
        }

        /// <summary>
        /// Caches the last applied values. The start values match the defaults of Avatar, the
        /// presence flags and PresenceLine, so a first offline status with no avatar and an empty
        /// line changes nothing.
        /// </summary>
        string lastAvatarPath = "";
        private EnumContactState mLastPresenceStatus = EnumContactState.Offline;
        string lastPresenceLine = "";

        public void updatePresence(ContactStatus cs)
        {
            // The status ID must equal AddrSip when the item has SIP, otherwise "__empty"; &&
            // binds tighter than ||, giving two alternatives.
            if (HasSip && cs.ContactID == AddrSip ||
                !HasSip && cs.ContactID == "__empty")
            {
                // An empty path clears a previously shown avatar once; repeated empty paths do
                // nothing.
                if (String.IsNullOrEmpty(cs.AvatarPath))
                {
                    if (lastAvatarPath != "")
                    {
                        lastAvatarPath = "";
                        Avatar = null;
                        HasAvatar = false;
                    }
                }
                else
                {
                    if (cs.AvatarPath != lastAvatarPath)
                    {
                        // A supplied image object is preferred; otherwise the bitmap is loaded
                        // from the file at AvatarPath. The path is cached only after conversion,
                        // so a load that throws keeps the old path and is tried again on the next
                        // differing status.
                        if (cs.AvatarImage != null)
                        {
                            this.Avatar = GarsaRo.Infrastructure.WpfBitmapConverter.ToWpfBitmap((System.Drawing.Image)cs.AvatarImage);
                            lastAvatarPath = cs.AvatarPath;
                            HasAvatar = true;
                        }
                        else if (!String.IsNullOrEmpty(cs.AvatarPath))
                        {
                            this.Avatar = GarsaRo.Infrastructure.WpfBitmapConverter.ToWpfBitmap(new System.Drawing.Bitmap(cs.AvatarPath));
                            lastAvatarPath = cs.AvatarPath;
                            HasAvatar = true;
                        }
                        else
                        {
                            Avatar = null;
                            lastAvatarPath = "";
                            HasAvatar = false;
                        }
                    }
                }
                // Example: Push sets PresenceStatusPush true and the other two false; any state
                // other than Online or Push counts as offline.
                if (cs.Status != mLastPresenceStatus)
                {
                    this.PresenceStatusOnline = (cs.Status == EnumContactState.Online);
                    this.PresenceStatusPush = (cs.Status == EnumContactState.Push);
                    this.PresenceStatusOffline = !(cs.Status == EnumContactState.Online || cs.Status == EnumContactState.Push);
                    this.mLastPresenceStatus = cs.Status;
                }
                // Compared with the cached line so that an unchanged status line raises no
                // notification.
                if (cs.StatusLine != lastPresenceLine)
                {
                    this.PresenceLine = cs.StatusLine;
                    this.lastPresenceLine = cs.StatusLine;
                }
            }
        }
    }
}
