/*
 * Holds the display state of one call for the UI: status flags, address, display name and avatar,
 * filled from a call info object by updateData or, for voicemail, by updateVoicemailData.
 * Instances are non-shared MEF parts, so each call gets its own. On import, the ContMan and
 * PresMan setters register the instance as a client of the contacts and presence managers, and
 * Dispose unregisters it from both. For a new call, updateData finds a contact, from the call
 * itself or through the contact finder, and then asks the presence manager for its status to pick
 * the avatar. Only some properties raise PropertyChanged; the rest change without notifying
 * bindings.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Calls
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CallDataModel : NotificationObject, IContactsClient, IPresenceClient, IDisposable
    {
        private IContactsManager mContMan;
        /// <summary>
        /// Each set registers this instance with the contacts manager; Dispose later calls
        /// unregisterClient on the stored manager, so this import must have happened first.
        /// </summary>
        [Import]
        public IContactsManager ContMan { get { return mContMan; } set 
        { mContMan = value; mContMan.registerClient(this);} }

        private RennoZa.Common.Interfaces.IContactFinder mContFinder;
        [Import]
        public RennoZa.Common.Interfaces.IContactFinder ContFinder { get { return mContFinder; } set { mContFinder = value; } }

        private WindowsModel mWindModel;
        [Import]
        public WindowsModel WindModel { get { return mWindModel; } set { mWindModel = value; } }

        private IPresenceManager mPresMan;
        /// <summary>
        /// Each set registers this instance with the presence manager; updateData reads presence
        /// through it when a new call has a contact, so it must be imported before then.
        /// </summary>
        [Import]
        public IPresenceManager PresMan { get { return mPresMan; } set 
        { mPresMan = value; mPresMan.registerClient(this); } }

		private string mCallID;
        public string CallID { get { return mCallID; } set { mCallID = value; } }

        private RennoZa.Common.Contacts.Contact mCallContact;
        public RennoZa.Common.Contacts.Contact CallContact { get { return mCallContact; } set { mCallContact = value; } }

		private bool mIsSpecial;
        /// <summary>
        /// Set to true only by updateVoicemailData; updateData never resets it, so a model stays
        /// special once voicemail data has been written.
        /// </summary>
        public bool IsSpecial
		{
            get { return mIsSpecial; }
			set
			{
				mIsSpecial = value;
				RaisePropertyChanged(() => IsSpecial);
			}
		}
		private bool mIsOutgoing;
        public bool IsOutgoing { get { return mIsOutgoing; } set { mIsOutgoing = value; } }

        private bool mIsNew;
        public bool IsNew { get { return mIsNew; } set { mIsNew = value; } }

        private bool mIsRinging;
        public bool IsRinging { get { return mIsRinging; } set { mIsRinging = value; } }

        private bool mIsConfirmed;
        public bool IsConfirmed { get { return mIsConfirmed; } set { mIsConfirmed = value; } }

        private bool mIsLocalHold;
        public bool IsLocalHold { get { return mIsLocalHold; } set { mIsLocalHold = value; } }

        private bool mIsRemoteHold;
        public bool IsRemoteHold { get { return mIsRemoteHold; } set { mIsRemoteHold = value; } }

        private bool mHasAudio;
        public bool HasAudio { get { return mHasAudio; } set { mHasAudio = value; } }

        private bool mHasVideo;
        public bool HasVideo { get { return mHasVideo; } set { mHasVideo = value; } }

        private bool mHasActiveVideo;
        public bool HasActiveVideo { get { return mHasActiveVideo; } set { mHasActiveVideo = value; } }

        private string mAddress;
        public string Address { get { return mAddress; } set { mAddress = value; } }

        /// <summary>
        /// Set by updateData when the call name begins with "int"; updateVoicemailData always
        /// clears it.
        /// </summary>
        private bool mIsInt;
        public bool IsInt { get { return mIsInt; } set { mIsInt = value; } }

        private string mDisplayName;
        public string DisplayName
        {
            get { return mDisplayName; }
            set
            {
                mDisplayName = value;
                RaisePropertyChanged(() => DisplayName);
            }
        }

        private System.Windows.Media.ImageSource mAvatar;
        public System.Windows.Media.ImageSource Avatar
        {
            get { return mAvatar; }
            // Setting the image also sets HasAvatar, which in turn sets HasAvatarNot, so the three
            // stay consistent: a null image gives HasAvatar false and HasAvatarNot true.
            set
            {
                mAvatar = value;
                RaisePropertyChanged(() => Avatar);
                HasAvatar = (mAvatar == null ? false : true);
            }
        }

        private System.Windows.Media.Geometry mAvatarVec;
        public System.Windows.Media.Geometry AvatarVec
        {
            get { return mAvatarVec; }
            set
            {
                mAvatarVec = value;
                RaisePropertyChanged(() => AvatarVec);
            }
        }

        private bool mHasAvatar;
        public bool HasAvatar
        {
            get { return mHasAvatar; }
            set
            {
                mHasAvatar = value;
                RaisePropertyChanged(() => HasAvatar);
                // Keeps HasAvatarNot the negation of HasAvatar on every set, with both raising
                // PropertyChanged.
                HasAvatarNot = !value;
            }
        }

        private bool mHasAvatarNot;
        public bool HasAvatarNot
        {
            get { return mHasAvatarNot; }
            set
            {
                mHasAvatarNot = value;
                RaisePropertyChanged(() => HasAvatarNot);
            }
        }

        private System.Windows.Media.ImageSource mPresenceStatus;
        
        public System.Windows.Media.ImageSource PresenceStatus { get { return mPresenceStatus; } set { mPresenceStatus = value; } }

        /// <summary>
        /// Writes fixed voicemail values. It returns at once when this model already carries the
        /// same call id, so the values are written only the first time a given call arrives; an
        /// empty CallID never triggers the early return. The address is the raw call name and the
        /// vector avatar comes from the GeometryAvatarVoicemail application resource, which needs
        /// WindModel to be imported.
        /// </summary>
        public void updateVoicemailData(RennoZa.App.DataTypes.AppCallInfo call)
        {
            if (!string.IsNullOrEmpty(CallID) && string.Compare(CallID, call.call_id) == 0)
                return;

            IsSpecial = true;
            CallID = call.call_id;
            IsConfirmed = true;
            HasAudio = true;
            HasVideo = true;
            IsNew = false;
            DisplayName = "Voicemail";
            IsInt = false;
            Address = call.name;
            HasAvatar = false;
            AvatarVec = (System.Windows.Media.Geometry)(mWindModel.Application.FindResource("GeometryAvatarVoicemail"));
        }

		/// <summary>
		/// Copies the call state into the flags on every call, but finds the contact, display name
		/// and avatar only while the call is marked new, so later updates keep what was set then.
		/// HasAudio needs both remote and local audio, while HasVideo reflects only remote video.
		/// </summary>
		public void updateData(RennoZa.App.DataTypes.AppCallInfo call)
		{
            CallID = call.call_id;
            IsNew = call.IsNew;
            IsRinging = call.currState.IsRinging;
            IsOutgoing = !call.currState.IsIncoming;
            IsConfirmed = call.currState.IsConfirmed;
            IsLocalHold = call.currState.IsLocalHold;
            IsRemoteHold = call.currState.IsRemoteHold;
            HasAudio = (call.currState.HasRemoteAudio && call.currState.HasLocalAudio);
            HasVideo = call.currState.HasRemoteVideo;
            HasActiveVideo = call.currState.IsActiveVideo;
            Address = call.name;
            // A name that begins with "int" sets IsInt, and the prefix is cut off only if
            // something follows it: "int204" becomes "204", while a bare "int" stays as it is.
            IsInt = (Address.IndexOf("int") == 0);
            if (IsInt && Address.Length > 3)
                Address = Address.Substring(3);
            if(IsNew)
            {
                // The contact carried by the call comes first. The finder is asked only when it is
                // missing, by int number or by SIP address depending on IsInt, and is passed the
                // call's display name.
                CallContact = (RennoZa.Common.Contacts.Contact)(call.contact);
                if (mCallContact == null)
                {
                    if(IsInt)
                        CallContact = (RennoZa.Common.Contacts.Contact)(mContFinder.getContactByInt(Address, true, call.dispName));
                    else
                        CallContact = (RennoZa.Common.Contacts.Contact)(mContFinder.getContactBySip(Address, true, call.dispName));
                }
                // With no contact from either source, the caller's display name is used and the
                // presence lookup is skipped, leaving the avatar properties untouched.
                if (mCallContact == null)
                {
                    DisplayName = call.dispName;
                    return;
                }
                DisplayName = mCallContact.DisplayName;
                // Presence is fetched on demand for the contact id; a result that is null or not a
                // ContactStatus leaves the avatar as it was.
                object cs = mPresMan.getPresenceForIdOnFly(mCallContact.Id);
                if (cs != null && cs is RennoZa.Common.Contacts.ContactStatus)
                {
                    RennoZa.Common.Contacts.ContactStatus csts = (RennoZa.Common.Contacts.ContactStatus)(cs as RennoZa.Common.Contacts.ContactStatus);
                    
                    // A status image is converted to a WPF bitmap. Without one, the bitmap is
                    // cleared, which turns HasAvatarNot true, and the generic GeometryAvatar
                    // vector is shown instead.
                    if (csts.AvatarImage != null)
                        Avatar = WpfBitmapConverter.ToWpfBitmap(csts.AvatarImage);
                    else
                    {
                        Console.WriteLine("AVATAR NOT ASSIGNED!");
                        Avatar = null;
                        AvatarVec = (System.Windows.Media.Geometry)(mWindModel.Application.FindResource("GeometryAvatar"));
                    }
                }
                else
                {
                    Console.WriteLine("cs: null");
                }
            }
        }
        /// <summary>
        /// These contact and presence callbacks fill the client interfaces but do nothing; this
        /// model reads contact and presence data only inside updateData.
        /// </summary>
        public void onContactsReady(object cntList)
        {
        }
        public void onContactReady(object cnt)
        {
        }

        public void onContactUpdate(object cnt)
        {
        }

        public void onContactRemove(string contactID)
        {
        }

        /// <summary>
        /// Unregisters from both managers; neither field is checked for null, so both imports must
        /// have been satisfied.
        /// </summary>
        public void Dispose()
        {
            mContMan.unregisterClient(this);
            mPresMan.unregisterClient(this);
        }

        public void onStatusUpdate(object status)
        {
        }
    }
}
