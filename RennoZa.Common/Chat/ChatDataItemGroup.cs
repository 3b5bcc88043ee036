/*
 * Plain data holder: five public fields with no behaviour, the text ones starting as empty
 * strings.
 */
using System;
namespace RennoZa.Common.Chat
{
    public class ChatDataItemGroup
    {
       
        #region basic
        public String ID = "";
        public DateTime DateAdded;
        public String DisplayName = "";
        public String ContactID = "";
        public String Status = "";
        #endregion
        

    }
}
