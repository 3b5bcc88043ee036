/*
 * Holds one entry of the recent list as public fields, filled by one of three constructors: from a
 * call history item, from a chat message, or from a plain info string. Each constructor sets
 * ItemType and the Incomming direction flag itself, the history one through decodeTypeFromCall.
 * Fields that don't apply to an item's kind keep their defaults.
 */
using System;
using System.ComponentModel.Composition;

using RennoZa.Common.Chat;
using RennoZa.Common.Contacts;
using RennoZa.Common.DataTypes;
using RennoZa.Common.History;
using RennoZa.Common.Recent;
using RennoZa.Common.Recent.DataTypes;

using Microsoft.Practices.Prism.MefExtensions.Modularity;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.ViewModel;


namespace GarsaRo.Modules.Recents
{
    /// <summary>
    /// MEF exports the class as non-shared, so every import gets its own instance.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared), Export]
    public class RecentItem
    {
        public EnumRecentType ItemType;
        public DateTime DateAdded;
        public String Address;
        /// <summary>
        /// Address and this flag together identify an address, and RecentListDataModel matches
        /// items to its sub-items on both.
        /// </summary>
        public Boolean AddressInt;

        public String DisplayName;
        public String ID;
        public String Message;
        public String MessID;
        public String MessStatus;
        public String PathThumb;
        public String PathFull;
        public int AttType;
        public string AttID;
        public CallTypeE CallType;
        public TimeSpan Duration;

        public string RecordingFileName;
        public bool RecordingIsVideo;

        public String Info;
        public bool Incomming;
        public string EntryId;
        public bool Synchronized;
        #region constructors-----------------------------------------------------
        public RecentItem()
        {
        }

        /// <summary>
        /// Sorts a call type into voicemail, incoming call or outgoing call; any value not listed,
        /// as well as Setup, Error and Busy, falls through to an outgoing call. For example, Missed
        /// yields ItemType Call with Incomming true.
        /// </summary>
        public void decodeTypeFromCall(CallTypeE cte)
        {
            switch (cte)
            {
                case CallTypeE.VoiceMailButNONB:
                case CallTypeE.VoiceMailButNOSN:
                case CallTypeE.VoiceMailNew:
                    ItemType = EnumRecentType.VoiceMail;
                    Incomming = true;
                    break;
                case CallTypeE.Missed:
                case CallTypeE.Incoming:
                    ItemType = EnumRecentType.Call;
                    Incomming = true;
                    break;
                case CallTypeE.Setup:
                case CallTypeE.Outgoing:
                case CallTypeE.Error:
                case CallTypeE.Busy:
                default:
                    ItemType = EnumRecentType.Call;
                    Incomming = false;
                    break;
            }
        }

        

        public RecentItem(HistoryDataItem hdi)
        {
            DisplayName = hdi.DisplayName;
            // The date and the duration are rebuilt from their ticks; a DateTime made this way has
            // Kind Unspecified.
            DateAdded = new DateTime(((ItemCommon)hdi).DateAdded.Ticks);
            Address = hdi.Address;
            AddressInt = hdi.AddressInt;
            CallType = hdi.CallType;
            Duration = new TimeSpan(hdi.Duration.Ticks);

            RecordingFileName = hdi.RecFilename;
            RecordingIsVideo = hdi.RecIsVideo;
            // Runs after CallType is copied and derives ItemType and Incomming from the same call
            // type; Message and MessID stay null for calls.
            decodeTypeFromCall(hdi.CallType);

            ID = ((ItemCommon)hdi).Id;
        }

        public RecentItem(ChatMessage cm)
        {
            DisplayName = cm.DisplayName;
            DateAdded = new DateTime(((ItemCommon)cm).DateAdded.Ticks);
            Address = cm.Address;
            AddressInt = cm.AddressInt;
            Message = cm.MessageText;
            MessStatus = cm.Status;
            ItemType = EnumRecentType.Message;
            Incomming = cm.Incoming;
            ID = ((ItemCommon)cm).Id;
            MessID = cm.MessID;
        }

        public RecentItem(String inf)
        {
            // Text entries carry their content in Info; the contact fields get the minimum date,
            // empty strings and false rather than being left null.
            DateAdded = DateTime.MinValue;
            DisplayName = "";
            Address = "";
            AddressInt = false;
            ItemType = EnumRecentType.Text;
            Info = inf;
            ID = "";
            Incomming = false;
        }
        #endregion
    }
}
