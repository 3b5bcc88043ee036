using System.Windows.Forms;
using RennoZa.Common.Chat;

namespace RennoZa.App.Interfaces
{
    public interface IViewChatMessage
    {
        Control TheChatForm { get; }
        void NewChatMessage(ChatMessage newCMI);
        void ConfigChanged();
    }

    /// <summary>
    /// Chat listener called directly on the engine's thread, for sent and received messages.
    /// </summary>
    public interface IViewChatMessageShort
    {
        void NewChatMessage(ChatMessage newCMI);
    }
}
