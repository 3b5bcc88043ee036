/*
 * Declares the handler signatures for ClassPhone's events: registration and call state, chat
 * messages and results, video windows, voicemail, balance, contacts, notifications, DTMF and
 * playback ends. Every delegate here returns void except DcallExistsDelegate, whose bool answer
 * goes back to the raiser.
 */
using System;
using System.Collections.Generic;

namespace SipEngine
{
   // Events ClassPhone raises towards the application (the fields at the end of ClassPhone.cs).
   public delegate void DRegStateDelegate(PjsuaAccInfo newPjsuaAccInfo);
   /// <summary>
   /// Handlers get a PjsuaCallInfo, the managed type that PjsuaCallInfo.updatePjsuaCallInfo fills
   /// from the engine's pjsua_call_info.
   /// </summary>
   public delegate void DCallStateDelegate(PjsuaCallInfo newPjsuaCallInfo);
   public delegate void DonRxStateDelegate(string msgBuf);
   public delegate bool DcallExistsDelegate(string callID);
   public delegate void DConnectVideoDelegate(string call_id, IntPtr vidHandle, IntPtr prevHandle, List<IntPtr> vidList);
   public delegate void DLocalCameraPreviewConfigChangedDelegate(IntPtr prevHandle);
   public delegate void DLocalCameraPreviewInActiveCallChangedDelegate(IntPtr prevHandle);
   public delegate void DStopVideoDelegate(string call_id, List<IntPtr> vidList);
   public delegate void DChatMessegeFinished(string msgId, int token, string result);
   /// <summary>
   /// Names the sender by a from string and carries a time text.
   /// </summary>
   public delegate void DNewChatMessage(string id, string from, string body, string to, string time);
   /// <summary>
   /// Carries an integer call id instead of a sender, and no time.
   /// </summary>
   public delegate void DNewChatMessage2(string id, int callId, string body, string to);
   public delegate void DNewVoicemail(string id, string ani, string name, string type, string start, string duration);
   public delegate void DNewAccoountBalance(string balance);
   public delegate void DNewContactEvent(string contactEventData);
   public delegate void DChatConfigChanged();
   public delegate void DAlertNotification();
   public delegate void DCloseApplication();
   public delegate void DmwiDelegate(string ctype, string body);
   public delegate void DAlertDeviceListChangedDelegate(string list);
   /// <summary>
   /// Here call_id is an int, while the video delegates take it as a string.
   /// </summary>
   public delegate void DOnDTMFCallbackDelegate(int call_id, int dtmf);
   public delegate void DAppInstanceID(int appInstanceId);
   public delegate void DTypingState(string from, bool isTyping);
   public delegate void DWavPlayEnded(int player_id);
   public delegate void DAviAnswerEnded(bool local);
}
