/*
 * Wraps one message string in a public field.
 */
namespace RennoZa.Common.DataTypes
{
    public class WebApiMessage
    {
        public string mess;

        public WebApiMessage(string newMessage)
        {
            mess = newMessage;
        }
    }
}
