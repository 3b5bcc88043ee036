/*
 * Holds one row of a recents detail list (call, voicemail, message, attachment, info or date
 * marker) as a bindable view model; MEF creates a new instance for each import. UpdateRecentData
 * copies a RecentItem into the properties and, depending on ItemType, fills only the fields and
 * commands that row's template needs. Several setters derive other properties: Date formats
 * DateText, CallType picks CallIcon, Duration builds CallInfo from the current CallType, and
 * Incomming drives Outgoing. The play command starts a voicemail call and sends a web API request;
 * the response handler finds the item again through a request-ID map and tells the recents manager
 * to mark the voicemail old.
 */
using System;using System.Collections.Generic;using System.ComponentModel.Composition;using System.ComponentModel.Composition.Hosting;using System.Diagnostics;using System.IO;using System.Threading.Tasks;using System.Windows.Input;using System.Windows.Media;using System.Windows.Media.Imaging;     using Microsoft.Practices.Prism.ViewModel;using Microsoft.Practices.Prism.Commands;using RennoZa.Common.Recent.DataTypes;using GarsaRo.Infrastructure;using RennoZa.Common.History;
    namespace GarsaRo.Modules.Recents
    {
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class RecentDetailsItemViewData : NotificationObject
        {
        /// <summary>
        /// Kept so that resSetAsRead can resolve an IRecentsManager lazily when RecMan was never
        /// assigned.
        /// </summary>
        private CompositionContainer mCompositionContainer;

        [ImportingConstructor]
        public RecentDetailsItemViewData(CompositionContainer com)
            {
            mCompositionContainer = com;
            }
        /// <summary>
        /// Can be called more than once on the same instance: the null checks create each command
        /// only once, and fields the current branch does not touch keep their earlier values.
        /// </summary>
        public void UpdateRecentData(RecentItem source)
            {
                // Assigning Date also formats DateText through its setter.
                Date = source.DateAdded;
                ItemType = source.ItemType;

                // The Incomming setter also raises the change notification for Outgoing.
                Incomming = source.Incomming;

                ItemID = source.ID;
            RecordingFileName = source.RecordingFileName;
            EntryId = source.EntryId;
            if (RemoveCommand == null)
                {
                RemoveCommand = new DelegateCommand<object>(RemoveExecute);
                }

            // set view for data type
            switch (mItemType)
                {
                    // A call row gets the play command, but the play button is shown only when the
                    // call has a recording file name.
                    case EnumRecentType.Call:
                    {
                    if (ClickPlayCommand == null)
                        {
                        ClickPlayCommand = new DelegateCommand<object>(ClickPlayExecute);
                        }

                    if (!string.IsNullOrEmpty(source.RecordingFileName))
                        {
                        PlayVisible = true;
                        }

                    // CallType must be set before Duration, because the Duration setter reads
                    // CallType to build CallInfo.
                    CallType = source.CallType;
                        Duration = source.Duration;
                        // The setter compares ticks, so rebuilding the value from the same ticks
                        // leaves Date and DateText unchanged and raises no notification.
                        Date = new System.DateTime(source.DateAdded.Ticks);
                    break;
                    }

                    case EnumRecentType.Voicemail:
                        {
                        if (ClickPlayCommand == null)
                            {
                            ClickPlayCommand = new DelegateCommand<object>(ClickPlayExecute);
                            }
                            // A voicemail always shows play; ClickPlayExecute plays it by calling
                            // the voicemail rather than opening a file.
                            PlayVisible = true;
                            CallType = source.CallType;
                            Duration = source.Duration;
                            Date = new System.DateTime(source.DateAdded.Ticks);
                        break;
                        }

                case EnumRecentType.Message:
                    {
                    // Each status string maps to one flag. For example, "Sent" makes MessageSent
                    // true and the other three flags false; an unrecognised status leaves all four
                    // false.
                    MessageId = source.MessID;
                    MessageText = source.Message;
                    MessageSent = source.MessStatus == "Sent";
                    MessagePending = source.MessStatus == "Pending";
                    MessageConfirmed = source.MessStatus == "Confirmed";
                    MessageRead = source.MessStatus == "Displayed";

                    break;
                }

                case EnumRecentType.Attachment:
                    {
                        if (AttClickCommand == null)
                        {
                            AttClickCommand = new DelegateCommand<object>(AttClickExecute);
                        }

                        MessageId = source.MessID;
                        MessageSent = source.MessStatus == "Sent";
                        AttDownloaded = source.MessStatus == "Downloaded";
                        // Both "Pending" and "Downloading" count as pending. For "Downloading",
                        // MessagePending is true and AttDownloaded is false.
                        MessagePending = source.MessStatus == "Pending" || source.MessStatus == "Downloading";
                        MessageConfirmed = source.MessStatus == "Confirmed";
                        MessageRead = source.MessStatus == "Displayed";

                        // An empty path tells AttClickExecute to request a download instead of
                        // opening the file.
                        attPath = source.PathFull;
                        Console.WriteLine("attPath:" + attPath);

                        // Type 0 uses the thumbnail file when PathThumb is given and the built-in
                        // photo image otherwise. Types 1 and 2 always get fixed icons, and any
                        // other value clears the previous image.
                        switch (source.AttType)
                        {
                            case 0: // photo
                                if (!string.IsNullOrEmpty(source.PathThumb))
                                {
                                    Attachment = WpfBitmapConverter.ToWpfBitmap(source.PathThumb);
                                }
                                else
                                {
                                    Attachment = WpfBitmapConverter.ToWpfBitmap(Modules.Recents.Properties.Resources.messages_details_attachment_photo);
                                }
                                break;

                            case 1: // video
                                Attachment = WpfBitmapConverter.ToWpfBitmap(Modules.Recents.Properties.Resources.messages_details_attachment_video);
                                break;

                            case 2: // audio
                                Attachment = WpfBitmapConverter.ToWpfBitmap(Modules.Recents.Properties.Resources.messages_details_attachment_audio);
                                break;

                            default:
                                Attachment = null;
                                break;
                        }


                    break;
                }

                case EnumRecentType.RecentInfo:
                    {
                        Info = source.Info;
                        break;
                    }
                // No extra data is set; only the shared fields assigned before the switch apply.
                case EnumRecentType.DateChange:
                    {
                        break;
                    }

                }
            }

        /// <summary>
        /// These three imports are filled by MEF after construction. ClickPlayExecute uses RennoZa
        /// and WebApi, and AttClickExecute uses ChatMan.
        /// </summary>
        [Import]
        public PelneDex RennoZa
            {
            get { return mRennoZa; }
            set { mRennoZa = value; }
            }

        [Import]
        public IChatManager ChatMan
            {
            get { return mChatMan; }
            set { mChatMan = value; }
            }

        [Import]
        public IWebApi WebApi
            {
            get { return mWebApi; }
            set { mWebApi = value; }
            }

        private PelneDex mRennoZa;
        private IChatManager mChatMan;
        private IWebApi mWebApi;
        /// <summary>
        /// This property is not imported. If nothing assigns it, resSetAsRead fetches it from the
        /// container the first time it is needed.
        /// </summary>
        public IRecentsManager RecMan
            {
            get { return mRecMan; }
            set { mRecMan = value; }
            }

        private IRecentsManager mRecMan;

        /// <summary>
        /// Set by the owning list; RemoveExecute hands this instance to it. If it is null, the
        /// remove command does nothing.
        /// </summary>
        public Action<RecentDetailsItemViewData> RemoveItem
            {
            get { return mRemoveItem; }
            set { mRemoveItem = value; }
            }

        private string mMessageId="";

        private Action<RecentDetailsItemViewData> mRemoveItem;

        private string mDisplayName="";

        private string attPath = "";

        // used for ui
        public ICommand AttClickCommand { get; private set; }

        /// <summary>
        /// With no local path, it asks the chat manager to download the attachment by item ID.
        /// Otherwise it opens the file through the shell, so the application associated with its
        /// type handles it.
        /// </summary>
        private void AttClickExecute(object obj)
        {
            if (string.IsNullOrEmpty(attPath))
            {
                mChatMan.downloadAttachment(mItemID);
            }
            else
            {
                // UseShellExecute must be true for a document path to open in its associated
                // application instead of being run as an executable.
                var start = new ProcessStartInfo(attPath)
                {
                    UseShellExecute = true
                };
                Process.Start(start);
            }
            Console.WriteLine("------Att clicked");
        }

        public ICommand RemoveCommand { get; private set; }

        private void RemoveExecute(object obj)
            {
                if (mRemoveItem != null)
                    {
                    mRemoveItem(this);
                    }
            }

        #region PROPERTIES
        /// <summary>
        /// Unlike most setters here, this one raises no change notification.
        /// </summary>
        private string mItemID;
        public string ItemID
            {
            get { return mItemID; }
            set
                {
                mItemID = value;
                }

            }

        private string mEntryId;
        public string EntryId
            {
            get { return mEntryId; }
            set
                {
                mEntryId = value;
                RaisePropertyChanged(() => EntryId);
                }

            }
        private string mDateText;
        public string DateText
            {
            get { return mDateText; }
            set
                {
                mDateText = value;
                RaisePropertyChanged(() => DateText);
                }

            }
        private DateTime mDate;
        public DateTime Date
            {
            get { return mDate; }
            set
                {
                // The comparison uses Ticks only, so a value that differs only in Kind is treated
                // as unchanged.
                if(mDate.Ticks!= value.Ticks)
                    {
                    mDate = value;
                    RaisePropertyChanged(() => Date);

                    // update datetext
                        DateText = Date.ToString("HH:mm");
                    }
                }
            }
        private EnumRecentType mItemType;
        public EnumRecentType ItemType
            {
            get { return mItemType; }
            set
                {
                mItemType = value;
                RaisePropertyChanged(() => ItemType);
                }

            }
        private CallTypeE mCallType;
        public CallTypeE CallType
            {
            get { return mCallType; }
            set
                {
                // The icon image is loaded only when the call type actually changes.
                if(mCallType!= value)
                    {
                    mCallType = value;
                    RaisePropertyChanged(() => CallType);

                    switch(mCallType)
                        {
                            case CallTypeE.Outgoing: CallIcon = WpfBitmapConverter.ToWpfBitmap(Modules.Recents.Properties.Resources.recents_details_outgoing_call_big); break;
                            case CallTypeE.Missed: CallIcon = WpfBitmapConverter.ToWpfBitmap(Modules.Recents.Properties.Resources.recents_details_missed_call_big); break;
                            case CallTypeE.Incomming: CallIcon = WpfBitmapConverter.ToWpfBitmap(Modules.Recents.Properties.Resources.recents_details_incoming_call_big); break;
                            case CallTypeE.Failed: CallIcon = WpfBitmapConverter.ToWpfBitmap(Modules.Recents.Properties.Resources.recents_details_failed_call_big); break;
                            // Declined incoming calls share the new-voicemail icon. Values not
                            // listed below clear the icon.
                            case CallTypeE.IncomingDeclined: CallIcon = WpfBitmapConverter.ToWpfBitmap(Modules.Recents.Properties.Resources.recents_details_voicemail_new_big); break;
                            case CallTypeE.VoicemailNew: CallIcon = WpfBitmapConverter.ToWpfBitmap(Modules.Recents.Properties.Resources.recents_details_voicemail_new_big); break;
                            case CallTypeE.VoicemailOld: CallIcon = WpfBitmapConverter.ToWpfBitmap(Modules.Recents.Properties.Resources.recents_details_voicemail_old_big); break;
                            default: CallIcon = null;break;
                        }
                    }
                }
            }
        private ImageSource mCallIcon;
        public ImageSource CallIcon
            {
            get { return mCallIcon; }
            set
                {
                mCallIcon = value;
                RaisePropertyChanged(() => CallIcon);
                }

            }
        private string mCallInfo;
        public string CallInfo
            {
            get { return mCallInfo; }
            set
                {
                mCallInfo = value;
                RaisePropertyChanged(() => CallInfo);
                }

            }
        private bool mPlayVisible;

        public bool PlayVisible
            {
            get { return mPlayVisible; }
            set
                {
                mPlayVisible = value;
                RaisePropertyChanged(() => PlayVisible);
                }

            }
        private string mRecordingFileName;
        public string RecordingFileName
            {
            get { return mRecordingFileName; }
            set
                {
                mRecordingFileName = value;
                RaisePropertyChanged(() => RecordingFileName);
                }

            }
        public ICommand ClickPlayCommand { get; private set; }

        /// <summary>
        /// For a voicemail, it dials the voicemail by item ID and, when EntryId parses as an
        /// integer, asks the web API to mark that entry read. For other types, it opens the
        /// recording file if one exists on disk, and otherwise does nothing.
        /// </summary>
        private void ClickPlayExecute(object obj)
        {
            if (ItemType == EnumRecentType.Voicemail)
            {
                mRennoZa.MakeCallVoicemail(mItemID);

                int newID;
                if (Int32.TryParse(mEntryId, out newID))
                {
                    // The request ID is stored against the item ID so that resSetAsRead can tell
                    // which item the response belongs to. Dictionary.Add throws if the same
                    // request ID is ever added twice.
                    var reqID = mWebApi.WebApiSetAsRead(resSetAsRead, new int[] {newID});
                    dicSetAsRead.Add(reqID, mItemID);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(RecordingFileName))
                {
                    if (File.Exists(RecordingFileName))
                    {                        
                        Process.Start(RecordingFileName);
                    }
                }
            }
        }

        private Dictionary<int, string> dicSetAsRead = new Dictionary<int, string>();
        /// <summary>
        /// Responses whose request ID is not in the map are ignored. The value passed to
        /// setVoicemailAsOld is the stored ItemID, not EntryId.
        /// </summary>
        private void resSetAsRead(WebApiResWrapper<string> result)
        {
            if (dicSetAsRead.ContainsKey(result.ReqID))
            {
                var entryID = dicSetAsRead[result.ReqID];
                if (mRecMan == null)
                {
                    mRecMan = mCompositionContainer.GetExportedValue<IRecentsManager>();
                }
                mRecMan.setVoicemailAsOld(entryID);
            }
        }

        private TimeSpan mDuration;
        public TimeSpan Duration
            {
            get { return mDuration; }
            set
                {
                // CallInfo is the call type text, followed by mm:ss only when the duration is
                // positive. For example, 95 s gives "<text> 01:35" and zero gives just "<text>".
                // Hours are dropped, so 1 h 2 min 5 s shows as "02:05".
                mDuration = new TimeSpan(value.Ticks);
                RaisePropertyChanged(() => Duration);

                // update
                var cInfo=CallTypeConverter.GetString(CallType);

                if(mDuration.Ticks>0)
                    {
                    cInfo+= " " + mDuration.ToString(@"mm\:ss");
                    }

                CallInfo = cInfo;
                }
            }
        private string mMessageText;
        public string MessageText
            {
            get { return mMessageText; }
            set
                {
                mMessageText = value;
                RaisePropertyChanged(() => MessageText);
                }

            }
        public string MessageId
            {
            get { return mMessageId; }
            set
                {
                mMessageId = value;
                RaisePropertyChanged(() => MessageId);
                }
            }
        private bool mMessagePending;
        public bool MessagePending
            {
            get { return mMessagePending; }
            set
                {
                mMessagePending = value;
                RaisePropertyChanged(() => MessagePending);
                }

            }
        private bool mAttDownloaded;
        public bool AttDownloaded
        {
            get { return mAttDownloaded; }
            set
            {
                mAttDownloaded = value;
                RaisePropertyChanged(() => AttDownloaded);
            }

        }
        private bool mMessageSent;
        public bool MessageSent
            {
            get { return mMessageSent; }
            set
                {
                mMessageSent = value;
                RaisePropertyChanged(() => MessageSent);
                }

            }
        private bool mMessageConfirmed;
        public bool MessageConfirmed
            {
            get { return mMessageConfirmed; }
            set
                {
                mMessageConfirmed = value;
                RaisePropertyChanged(() => MessageConfirmed);
                }

            }
        private bool mMessageRead;
        public bool MessageRead
            {
            get { return mMessageRead; }
            set
                {
                mMessageRead = value;
                RaisePropertyChanged(() => MessageRead);
                }

            }
        private BitmapSource mAttachment;
        public BitmapSource Attachment
            {
            get { return mAttachment; }
            set
                {
                mAttachment = value;
                RaisePropertyChanged(() => Attachment);
                }

            }
        private string mInfo;
        public string Info
            {
            get { return mInfo; }
            set
                {
                mInfo = value;
                RaisePropertyChanged(() => Info);
                }

            }
        public string DisplayName
            {
            get { return mDisplayName; }
            set
                {
                mDisplayName = value;
                RaisePropertyChanged(() => DisplayName);
                }

            }
        private bool mIncomming;
        public bool Incomming
            {
            get { return mIncomming; }
            set
                {
                mIncomming = value;
                // Outgoing's setter ignores the value it is given and only raises the
                // notification, because its getter already derives the result from mIncomming.
                Outgoing = !value;	
                RaisePropertyChanged(() => Incomming);
                }
            }

        /// <summary>
        /// A derived property with no backing field; it always returns the opposite of Incomming.
        /// </summary>
        public bool Outgoing
            {
            get 
                {
                return !mIncomming;
                }
            set
                {
                RaisePropertyChanged(() => Outgoing);
                }

            }

        #endregion
        }
    }
