/*
 * Chat contract for taking in, updating and removing messages, sending messages, SMS and files to
 * an address, downloading attachments and sending read notices, with clients registering for
 * message callbacks.
 */
using System.Linq;
using RennoZa.Common.Chat;
using RennoZa.Common.Contacts;

namespace GarsaRo.Infrastructure
{
    public interface IChatManager
    {
        void InitializeManager();
        void registerClient(IChatClient client);
        void unregisterClient(IChatClient client);
        void messageNew(ChatMessage newMessage);
        void messageUpdate(object newMessage);
        void messageRemove(string messageID);
        /// <summary>
        /// cont defaults to null, so an address and text are enough to call the send methods.
        /// </summary>
        void sendMessage(string address, string mess, Contact cont = null);
        void sendSMS(string address, string mess, Contact cont = null);
        void sendFile(string address, string file, Contact cont = null);
        void downloadAttachment(string messID);

        void processMessage(ChatMessage newMessage); // used from HISTORY
		/// <summary>
		/// Taking the message by ref lets an implementation replace the caller's ChatMessage
		/// variable, not only change its fields.
		/// </summary>
		void setMessageAtributes(ref ChatMessage ms); // this one also used from HISTORY manager
		void sendRead(string Address, string MessID);
    }
}
