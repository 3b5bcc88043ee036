/*
 * A plain holder of public fields for a group of history entries. The call type starts as not
 * specified and the strings start empty.
 */
using RennoZa.Common.Contacts;
using RennoZa.Common.DataTypes;
using System;

namespace RennoZa.Common.History
{
    public class HistoryDataItemGroup
    {
        #region Members

        public DateTime DateAdded;
        public CallTypeE CallType = CallTypeE.CtNotSpecified;
        public string ID = "";
        public string DisplayName = "";
        public string ContactID = "";

        #endregion

    }
}
