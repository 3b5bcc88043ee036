/*
 * Callbacks a chat client receives when a message is updated or removed by ID.
 */
using RennoZa.Common.Chat;

namespace GarsaRo.Infrastructure
{
    public interface IChatClient
    {
        void onMessageUpdate(ChatMessage cm);
        void onMessageRemoved(string messageID);
    }
}
