/*
 * Declares the main call and media engine used by the UI: login and logout, subscription and
 * balancing updates, audio, offnet, video and voicemail calls, call control, messages, SMS, DTMF,
 * recording, preview and audio or video device settings. Commands return nothing. Queries take the
 * asking PelneDexModelClient and an Action<object>, so their answers come back as untyped objects
 * to that callback. Clients join and leave with addSipClient and removeSipClient.
 */
using System;
using RennoZa.Common;
using RennoZa.Common.Calls;
using RennoZa.Common.Lines;
using RennoZa.Common.Devices;
using RennoZa.Common.Configuration;
using RennoZa.Common.Contacts;
using RennoZa.Common.DataTypes;
using RennoZa.Common.Codecs;
using RennoZa.Common.Chat;

namespace GarsaRo.Infrastructure
{
   public interface PelneDex
   {
      object getUsersDataBase();
      void LoginCurrentUser();
      void LogoutCurrentUser();
      void updateBalancing(BServers balacning);
      void SendSubscribe();
      void sendVoicemailUpdate();
      /// <summary>
      /// cont is optional and defaults to null, so a call can be made from a bare address; the
      /// offnet and video variants share this shape.
      /// </summary>
      void MakeCallAudio(string address, Contact cont = null);
      void MakeCallAudioOffnet(string address, Contact cont = null);
      void MakeCallVideo(string address, Contact cont = null);
      void MakeCallVoicemail(string VmId);
      void AnswerCallAudio(string callID);
      void AnswerCallVideo(string callID);
      void CallHold(string callID);
      void CallUnhold(string callID);
      void SetCallVolLevel(string callID, int vol);
      void SetCallMicLevel(string callID, int vol);
      void PlayResource(int ind);
      void CallVideoStart(string callID);
      void CallVideoStop(string callID);
      void VoicemailDelete(string messId);
      void EndCall(string callID);
      void SendMessage(ChatMessage chm);
      void SendSMS(ChatMessage chm);
      void SendDTMF(string callID, string dtmf);
      /// <summary>
      /// Query shape used by the getters and recording starters below: the client and the callback
      /// are passed together, and the result comes back as an object.
      /// </summary>
      void getVolLevel(PelneDexModelClient cli, Action<object> callback);
      void setVolLevel(int level);
      void StartVideoPreview();
      void StopVideoPreview();
      /// <summary>
      /// Call recordings start and stop by callId; recordings outside a call start without an id
      /// and all stop through StopNoCallRecording.
      /// </summary>
      void StartCallAudioRecording(PelneDexModelClient cli, string callId, Action<object> callback);
      void StartCallVideoRecording(PelneDexModelClient cli, string callId, Action<object> callback);
      void StartNoCallAudioRecording(PelneDexModelClient cli, Action<object> callback);
      void StartNoCallVideoRecording(PelneDexModelClient cli, Action<object> callback);
      void StopNoCallRecording();
      void StopCallRecording(string callId);
      void SuccessfullLoginPostAction();
      void getSelectedAudioSourceDev(PelneDexModelClient cli, Action<object> callback);
      void getSelectedAudioSinkDev(PelneDexModelClient cli, Action<object> callback);
      void getSelectedVideoDev(PelneDexModelClient cli, Action<object> callback);
      void getAudioSourceDevs(PelneDexModelClient cli, Action<object> callback);
      void getAudioSinkDevs(PelneDexModelClient cli, Action<object> callback);
      void getVideoDevs(PelneDexModelClient cli, Action<object> callback);
      void GetAudioSourceLevel(PelneDexModelClient cli, Action<object> callback);
      void GetAudioSinkLevel(PelneDexModelClient cli, Action<object> callback);
      /// <summary>
      /// Setters take plain ints: levels for source and sink, and an id for each selected device.
      /// </summary>
      void SetAudioSourceLevel(int newLevel);
      void SetAudioSinkLevel(int newLevel);
      void SetSelectedAudioSourceDev(int id);
      void SetSelectedAudioSinkDev(int id);
      void SetSelectedVideoDev(int id);
      /// <summary>
      /// Both methods take a PelneDexModelClient, which is also the type the query methods take as
      /// their caller.
      /// </summary>
      void addSipClient(PelneDexModelClient newClient);
      void removeSipClient(PelneDexModelClient newClient);
    }

   /// <summary>
   /// Marks a caller of PelneDex's query methods; answers go back only to clients added with
   /// addSipClient.
   /// </summary>
   public interface PelneDexModelClient
   {
   }
}
