/*
 * Acts as the single shared chat message hub. It turns outgoing text, SMS and files into
 * ChatMessage objects, passes each one through processMessage, and fans the result out to every
 * registered IChatClient via onMessageUpdate. Messages carry inline "~[...]" markers that
 * ChatFunction parses: an ID marker names a message, CONF and READ markers acknowledge delivery
 * and display, and an ATT marker describes an attachment. processMessage answers incoming IDs with
 * a CONF, and it updates stored messages from incoming CONF and READ markers. It also starts a
 * 40x40 preview download for type "0" attachments. The transport is resolved lazily from the
 * composition container, and a file send has two steps: an upload through the web API, then
 * resSendFile sends the marker text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using RennoZa.Common.Chat;

using GarsaRo.Infrastructure;
using RennoZa.Common.Contacts;
using System.Windows;

namespace GarsaRo.Modules.Chat
{
    [Export(typeof(IChatManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ChatManager : IChatManager
    {
        /// <summary>
        /// Subscribers told of every update and removal; registerClient keeps the list free of
        /// duplicates.
        /// </summary>
        private List<IChatClient> mClients = new List<IChatClient>();

        private CompositionContainer mCompCont;
        private PelneDex mRennoZa;
        private ApplicationData mAppData;
        private IWebApi mWebApi;

        [Import]
        public CompositionContainer CompCont
        {
            get { return mCompCont; }
            set { mCompCont = value; }
        }

        /// <summary>
        /// This property has no Import attribute; each sending path fills mRennoZa from CompCont
        /// while it is still null.
        /// </summary>
        public PelneDex RennoZa
        {
            get { return mRennoZa; }
            set { mRennoZa = value; }
        }

        [Import]
        public ApplicationData AppData
        {
            get { return mAppData; }
            set { mAppData = value; }
        }

        [Import]
        public IWebApi WebApi
        {
            get { return mWebApi; }
            set { mWebApi = value; }
        }

        /// <summary>
        /// If the text's first marker names an attachment type, copies its resource id and builds
        /// AttType as "type:ext", e.g. type "0" and ext "png" give "0:png". Otherwise the message
        /// is left untouched.
        /// </summary>
        public void setMessageAtributes(ref ChatMessage cm)
        {
            ChatFunction lCf = ChatFunction.getFunction(cm.MessageText);
            if (!String.IsNullOrEmpty(lCf.attType))
            {
                cm.AttID = lCf.attRID;
                cm.AttType = lCf.attType + ":" + lCf.attExt;
            }
        }

        /// <summary>
        /// An empty id sends nothing. The READ marker goes straight to the transport as a chat
        /// message to Address, without processMessage, so local clients are not notified.
        /// </summary>
        public void sendRead(string Address, string MessID)
        {
            if (String.IsNullOrEmpty(MessID))
            {
                return;
            }
            ChatMessage lCm = new ChatMessage();
            lCm.Incoming = false;
            lCm.Address = Address;
            lCm.AddressInt = false;
            lCm.MessageText = "~[READ:" + MessID + "]";
            lCm.MessID = MessID;
            if (mRennoZa == null)
            {
                mRennoZa = mCompCont.GetExportedValue<PelneDex>();
            }
            mRennoZa.SendMessage(lCm);

            Console.WriteLine("sent READ: "+MessID);
        }

        /// <summary>
        /// Every message, incoming or outgoing, goes through here. The first marker is stripped and
        /// the rest is parsed again, so "~[ID:a1b2c3]~[ATT ...]" yields an outer ID marker and an
        /// inner ATT marker. The branches below act on that pair in order. Outgoing CONF and READ
        /// stop early; everything else ends in notifyMessageUpdate.
        /// </summary>
        public void processMessage(ChatMessage newMessage)
        {
            if (mRennoZa == null)
            {
                mRennoZa = mCompCont.GetExportedValue<PelneDex>();
            }

            // The steps below work on a new ChatMessage built from the argument, not on the
            // argument itself.
            ChatMessage msg = new ChatMessage(newMessage);
            string thPath = "";
            ChatFunction firstMarker = ChatFunction.getFunction(msg.MessageText);
            ChatFunction innerMarker = null;
            if (firstMarker.function != EChatFunction.ecfNONE)
            {
                if (firstMarker.Rest.Length > 1)
                {
                    // sendMessage puts an extra "~" before user text that starts with "~". When
                    // the rest begins with "~~", one tilde is removed so the inner parse sees the
                    // text as typed, e.g. "~~hi" becomes "~hi".
                    if ((firstMarker.Rest.Substring(0, 1) == "~") && (firstMarker.Rest.Substring(1, 1) == "~"))
                    {
                        firstMarker.Rest = firstMarker.Rest.Substring(1);
                    }
                }

                msg.MessageText = firstMarker.Rest;
                innerMarker = ChatFunction.getFunction(msg.MessageText);
            }
            if (innerMarker != null)
            {
                if (innerMarker.function != EChatFunction.ecfNONE)
                {
                    // An inner UNS marker replaces the whole text with a fixed notice. Any other
                    // inner marker is stripped, along with one leading "~", leaving only the text
                    // to display.
                    if (innerMarker.function == EChatFunction.ecfUNS)
                    {
                        msg.MessageText = "Unsupported content";
                    }
                    else
                    {
                        if (innerMarker.Rest.Length > 0)
                        {
                            if (innerMarker.Rest.Substring(0, 1) == "~")
                            {
                                innerMarker.Rest = innerMarker.Rest.Substring(1);
                            }
                        }

                        msg.MessageText = innerMarker.Rest;
                    }
                }
            }
            // An outgoing CONF is dropped without notifying clients.
            if ((firstMarker.function == EChatFunction.ecfCONF) && (!msg.Incoming))
            {
                return;
            }
            // An outgoing READ only marks the message with this MessID as Displayed in the local
            // database and notifies no one.
            if ((firstMarker.function == EChatFunction.ecfREAD) && (!msg.Incoming))
            {
                SQLite3Chat.getInstance().changeStatusForMessID(msg.MessID, "Displayed");
                return;
            }
            if (firstMarker.function == EChatFunction.ecfID || (innerMarker != null && innerMarker.function == EChatFunction.ecfID))
            {
                // For an outgoing message with an ID, MessID comes from the first marker's code,
                // and the attachment fields come from whichever marker is ATT.
                if (!msg.Incoming)
                {
                    msg.MessID = firstMarker.Code;
                    if(firstMarker.function == EChatFunction.ecfATT || (innerMarker != null && innerMarker.function == EChatFunction.ecfATT))
                    {
                        ChatFunction attMarker = firstMarker.function == EChatFunction.ecfATT ? firstMarker : innerMarker;
                        msg.AttID = attMarker.attRID;
                        msg.AttType = attMarker.attType + ":" + attMarker.attExt;
                    }
                }
            }
            if (firstMarker.function == EChatFunction.ecfID || (innerMarker != null && innerMarker.function == EChatFunction.ecfID))
            {
                // Each incoming message carrying an ID is acknowledged at once with a
                // "~[CONF:code]" chat message to the sender's address.
                if (msg.Incoming)
                {
                    msg.MessID = firstMarker.Code;
                    ChatMessage lCm = new ChatMessage();
                    lCm.Incoming = false;
                    lCm.Address = msg.Address;
                    lCm.AddressInt = false;
                    
                    lCm.MessageText = "~[CONF:" + firstMarker.Code +"]";
                    mRennoZa.SendMessage(lCm);
                }
            }
            // SendConf asks for one more CONF, keyed by MessID instead of by the marker code.
            if (msg.SendConf)
            {
                ChatMessage lCm = new ChatMessage();
                lCm.Incoming = false;
                lCm.Address = msg.Address;
                lCm.AddressInt = false;

                lCm.MessageText = "~[CONF:" + msg.MessID + "]";
                mRennoZa.SendMessage(lCm);
            }
            if (firstMarker.function == EChatFunction.ecfATT || (innerMarker != null && innerMarker.function == EChatFunction.ecfATT))
            {
                ChatFunction attMarker = firstMarker.function == EChatFunction.ecfATT ? firstMarker : innerMarker;
                msg.AttID = attMarker.attRID;
                // The extension is normalised to start with a dot and is cut at its first space,
                // e.g. "jpg x" becomes ".jpg x" and then ".jpg". Only type "0" attachments get a
                // thumbnail path, a random six-character .jpg name under AppPathThumb.
                if (attMarker.attExt.IndexOf(".") != 0)
                {
                    attMarker.attExt = "." + attMarker.attExt;
                }
                if (attMarker.attExt.IndexOf(' ') > 0)
                {
                    attMarker.attExt = attMarker.attExt.Substring(0, attMarker.attExt.IndexOf(' '));
                }
                msg.AttType = attMarker.attType + ":" + attMarker.attExt;
                if (attMarker.attType == "0")
                {
                    thPath = System.IO.Path.Combine(mAppData.AppPathThumb, Guid.NewGuid().ToString("N").Substring(3, 6) + ".jpg");
                }
            }

            // An incoming CONF swaps msg for the stored message it confirms, keeping the incoming
            // Contact, unless that message is already Displayed, so a late CONF cannot move it
            // back to Confirmed. If no stored message matches the code, the CONF message itself
            // reaches clients.
            if (firstMarker.function == EChatFunction.ecfCONF && msg.Incoming)
            {
                ChatMessage storedMessage = SQLite3Chat.getInstance().getMessageForConfirmation(firstMarker.Code);
                if (storedMessage != null && storedMessage.Status != "Displayed")
                {
                    storedMessage.Contact = msg.Contact;
                    msg = storedMessage;
                    msg.Status = "Confirmed";
                }
            }

            // An incoming READ sets Displayed on the stored message whatever its current status
            // is.
            if (firstMarker.function == EChatFunction.ecfREAD && msg.Incoming)
            {
                ChatMessage storedMessage = SQLite3Chat.getInstance().getMessageForConfirmation(firstMarker.Code);
                if (storedMessage != null)
                {
                    storedMessage.Contact = msg.Contact;
                    msg = storedMessage;
                    msg.Status = "Displayed";
                }
            }

            // Clients are notified before the preview download starts; resDownloadPreview notifies
            // them again once PathThumb is set.
            notifyMessageUpdate(msg);
            if(!String.IsNullOrEmpty(thPath))
            {
                downloadPreview(msg.Id, msg.AttID, thPath, msg, 40, 40);
            }
        }

        /// <summary>
        /// Runs when a preview download returns; any code other than 200 is ignored. The message
        /// comes from the "mess" request attribute or, failing that, from the database by the
        /// "messid" attribute, and if neither yields one nothing happens. ResData is stored as the
        /// thumbnail path.
        /// </summary>
        void resDownloadPreview(WebApiResWrapper<string> result)
        {
            if (result.ResCode != 200)
            {
                return;
            }
            ChatMessage lCm = null;
            if (result.ReqAtt.ContainsKey("mess"))
            {
                lCm = (ChatMessage)result.ReqAtt["mess"];
            }
            if (lCm == null)
            {
                string lMessId = (string)result.ReqAtt["messid"];
                lCm = SQLite3Chat.getInstance().getMessageWithID(lMessId);
            }
            if (lCm == null) return;
            lCm.PathThumb = result.ResData;
            
            notifyMessageUpdate(lCm);
        }

        /// <summary>
        /// Uses the same lookup as resDownloadPreview. On success it stores ResData as the full
        /// file path and sets the status to Downloaded.
        /// </summary>
        void resDownloadAtt(WebApiResWrapper<string> result)
        {
            if (result.ResCode != 200)
            {
                return;
            }
            ChatMessage lCm = null;
            if (result.ReqAtt.ContainsKey("mess"))
            {
                lCm = (ChatMessage)result.ReqAtt["mess"];
            }
            if (lCm == null)
            {
                string lMessId = (string)result.ReqAtt["messid"];
                lCm = SQLite3Chat.getInstance().getMessageWithID(lMessId);
            }
            if (lCm == null) return;

            lCm.PathFull = result.ResData;
            lCm.Status = "Downloaded";
            notifyMessageUpdate(lCm);
        }

        private void downloadPreview(string messID, string attID, string fileName, ChatMessage chm, int width, int height)
        {
            mWebApi.WebApiDownloadFile(resDownloadPreview, messID, attID, fileName, chm, width, height);
        }

        /// <summary>
        /// AttType holds "type:ext", and its first two characters are dropped, so "1:mp3" gives
        /// "mp3" and then ".mp3". A value of two characters or fewer aborts the download, as does
        /// an unknown message id.
        /// </summary>
        public void downloadAttachment(string messID)
        {
            ChatMessage lCm = SQLite3Chat.getInstance().getMessageWithID(messID);
            if (lCm == null)
            {
                return;
            }
            string lExt = lCm.AttType;
            if (lExt.Length > 2) lExt = lExt.Substring(2); else return;

            if (lExt.IndexOf(".") != 0)
            {
                lExt = "." + lExt;
            }
            // ToString("N") gives 32 hex digits; the six starting at index 3 form the file name,
            // e.g. "a1b2c3.mp3" under AppPathAtt.
            string fName = System.IO.Path.Combine(mAppData.AppPathAtt, Guid.NewGuid().ToString("N").Substring(3, 6) + lExt);
            lCm.Status = "Downloading";
            // Clients see Downloading before the request is issued; resDownloadAtt later moves the
            // status to Downloaded.
            notifyMessageUpdate(lCm);
            mWebApi.WebApiDownloadFile(resDownloadAtt, messID, lCm.AttID, fName, lCm, 0, 0);
        }

        private void resSetMessageAsRead(WebApiResWrapper<SetAsReadData> result)
        {
        }

        private void downloadAtt(string messID, string attID, string fileName, ChatMessage chm)
        {
            mWebApi.WebApiDownloadFile(resDownloadAtt, messID, attID, fileName, chm, 0, 0);
        }


        /// Notify subscribers conversations changes
        private void notifyMessageUpdate(ChatMessage newMessage)
        {
            foreach (IChatClient client in mClients)
            {
                client.onMessageUpdate(newMessage);
            }
        }

        private void notifyMessageDelete(string messageID)
        {
            foreach (IChatClient client in mClients)
            {
                client.onMessageRemoved(messageID);
            }
        }

        public void InitializeManager()
        {
            
        }


        /// <summary>
        /// Registering the same client twice has no effect.
        /// </summary>
        public void registerClient(IChatClient client)
        {
            if (!mClients.Contains(client))
            {
                mClients.Add(client);
            }
        }


        /// <summary>
        /// Unregistering a client that is not registered has no effect.
        /// </summary>
        public void unregisterClient(IChatClient client)
        {
            if (mClients.Contains(client))
            {
                mClients.Remove(client);
            }
        }


        /// <summary>
        /// New messages go straight into processMessage, which decides what clients see.
        /// </summary>
        public void messageNew(ChatMessage newMessage)
        {
            Console.WriteLine("ChatManager, messageAdd called");
            processMessage(newMessage);
        }


        public void messageUpdate(object newMessage)
        {
            Console.WriteLine("ChatManager, messageUpdate called");
        }


        public void messageRemove(string messageID)
        {
            Console.WriteLine("ChatManager, messageRemove called");
        }


        /// <summary>
        /// Builds an outgoing message with a fresh six-character id. Example: id "a1b2c3" with text
        /// "hi" gives "~[ID:a1b2c3]hi", and text "~x" gives "~[ID:a1b2c3]~~x", the doubled tilde
        /// that processMessage undoes. The message is marked Pending and run through
        /// processMessage, so clients show it, before it is handed to the transport.
        /// </summary>
        public void sendMessage(string address, string mess, RennoZa.Common.Contacts.Contact cont = null)
        {
            if (mRennoZa == null)
            {
                mRennoZa = mCompCont.GetExportedValue<PelneDex>();
            }

            ChatMessage lCm = new ChatMessage();
            lCm.Incoming = false;
            lCm.Address = address;
            lCm.AddressInt = false;
            string msgId = Guid.NewGuid().ToString("N").Substring(3, 6);
            string pre = "~[ID:" + msgId + "]";
            string suf;
            if (mess.Length > 0 && mess.IndexOf("~") == 0)
            {
                suf = "~" + mess;
            }
            else
            {
                suf = mess;
            }
            pre += suf;
            lCm.MessID = msgId;
            lCm.MessageText = pre;
            if (cont != null)
            {
                lCm.Contact = cont;
                lCm.ContactID = cont.Id;
                lCm.DisplayName = cont.DisplayName;
            }
            else
            {
                lCm.ContactID = "";
                lCm.DisplayName = "";
            }
            
            lCm.Status = "Pending";
            processMessage(lCm);
            mRennoZa.SendMessage(lCm);
        }


        /// <summary>
        /// For SMS, no ID marker is added, AddressInt is true and the transport's SendSMS is used.
        /// The message is processed and shown as Pending first.
        /// </summary>
        public void sendSMS(string address, string mess, RennoZa.Common.Contacts.Contact cont = null)
        {
            if (mRennoZa == null)
            {
                mRennoZa = mCompCont.GetExportedValue<PelneDex>();
            }

            ChatMessage lCm = new ChatMessage();
            lCm.Incoming = false;
            lCm.Address = address;
            lCm.AddressInt = true;
            lCm.MessageText = mess;
            if (cont != null)
            {
                lCm.Contact = cont;
                lCm.ContactID = cont.Id;
                lCm.DisplayName = cont.DisplayName;
            }
            else
            {
                lCm.ContactID = "";
                lCm.DisplayName = "";
            }
            lCm.Status = "Pending";
            processMessage(lCm);
            mRennoZa.SendSMS(lCm);
        }

        /// <summary>
        /// Second step of sendFile, run when the upload returns. On 200, the returned id becomes
        /// AttID, and the text becomes an ID marker plus an ATT marker, e.g. "~[ID:a1b2c3]~[ATT
        /// RID:'&lt;AttID&gt;' type:'0' ext:'png']" for photo.png. That text is then sent as a chat
        /// message; any other response code is only logged.
        /// </summary>
        private void resSendFile(WebApiResWrapper<string> res)
        {
            if (mRennoZa == null)
            {
                mRennoZa = mCompCont.GetExportedValue<PelneDex>();
            }
            if (res.ResCode == 200)
            {
                string fName = (string)res.ReqAtt["FileName"];
                fName = System.IO.Path.GetFileName(fName);
                string address = (string)res.ReqAtt["Address"];
                string attType = (string)res.ReqAtt["AttType"];
                ChatMessage mess = (ChatMessage)res.ReqAtt["Message"];
                mess.AttID = res.ResData;

                Console.WriteLine("File send success. ID:" + mess.AttID+", fn:"+fName+", ad:"+address);
                string messId;
                string ext;
                string markerText;
                // The marker carries the message's own id.
                messId = mess.MessID;
                ext = System.IO.Path.GetExtension(fName);
                // GetExtension returns ".png"; the dot is stripped because the marker carries the
                // bare extension.
                if ((ext.Length > 0) && (ext[0] == '.'))
                {
                    ext = ext.Substring(1);
                }
                markerText = "~[ID:" + messId + "]~[ATT RID:'" + mess.AttID + "' type:'" + attType + "' ext:'" + ext + "']";
                mess.MessageText = markerText;
                mRennoZa.SendMessage(mess);
            }
            else
            {
                Console.WriteLine("File send error:" + res.ResCode);
            }
        }

        /// <summary>
        /// First step of a file send. The message gets its id, Pending status, PathFull and an
        /// AttType of "type:.ext" with the dot kept, then the upload starts and processMessage
        /// shows the message. Its text is not set here; resSendFile fills it once the upload
        /// returns.
        /// </summary>
        public void sendFile(string address, string file, RennoZa.Common.Contacts.Contact cont = null)
        {
            ChatMessage lCm = new ChatMessage();
            lCm.DisplayName = "";
            lCm.ContactID = "";
            lCm.MessID = Guid.NewGuid().ToString("N").Substring(3, 6);
            lCm.Incoming = false;
            lCm.Address = address;
            lCm.AddressInt = false;
            lCm.Status = "Pending";
            lCm.PathFull = file;

            int attType = mWebApi.GetFileType(file);
            lCm.AttType = attType + ":" + System.IO.Path.GetExtension(file);
            // Type 0 gets a local thumbnail whose longer side is 40 pixels, keeping the aspect
            // ratio with integer division: 400x200 gives 40x20, 100x300 gives 13x40, and a square
            // gives 40x40.
            if (attType == 0)
            {
                using (System.Drawing.Bitmap img = new System.Drawing.Bitmap(file))
                {
                    int width;
                    int height;
                    Int32 iWidth = img.Width;
                    Int32 iHeight = img.Height;
                    if (iWidth > iHeight)
                    {
                        width = 40;
                        height = width * iHeight / iWidth;
                    }
                    else
                    {
                        height = 40;
                        width = height * iWidth / iHeight;
                    }
                    using (System.Drawing.Bitmap bmp2 = new System.Drawing.Bitmap(img, new System.Drawing.Size(width, height)))
                    {
                        string fName = System.IO.Path.Combine(mAppData.AppPathThumb, Guid.NewGuid().ToString("N").Substring(3, 6) + ".jpg");
                        bmp2.Save(fName);
                        lCm.PathThumb = fName;
                    }
                }
            }
            mWebApi.WebApiSendFile(resSendFile, address, file, lCm);
            processMessage(lCm);
        }
    }
}
