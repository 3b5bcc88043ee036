/*
 * Reads and updates a combined recents feed drawn from two SQLite tables, callHistory and
 * chathistory, through the SQLite3Base query helpers. Most queries union both tables into one
 * column layout, with NULL filling the columns one side lacks. getItemAt turns each resulting row
 * into a RecentItem, choosing a call or chat shape by whether callType is set. Address-based
 * methods build an OR chain of parameterized address/addressInt pairs and apply it to both tables.
 * A shared instance comes from getInstance, which also fetches the history and chat stores that
 * the update and lookup methods forward to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RennoZa.Common.SQLite3;
using RennoZa.Common;
using RennoZa.App;
using RennoZa.Common.Recent.DataTypes;
using RennoZa.Common.Recent;
using RennoZa.Common.History;
using RennoZa.Common.Chat;

namespace GarsaRo.Modules.Recents
{
    internal class SQLite3Recent : SQLite3Base
    {
        /// <summary>
        /// Set only inside getInstance, so getInstance must have run before updateHistory,
        /// setVoicemailCallType, updateChat or getChatMessageByMessID is used.
        /// </summary>
        private static SQLite3History mHistoryDB;
        private static SQLite3Chat mChatDB;

        private SQLite3Recent()
        {
        }

        /// <summary>
        /// Points the new object at the given database file; unlike getInstance, it does not fetch
        /// the shared history and chat stores.
        /// </summary>
        public SQLite3Recent(string newFileName)
            : this()
        {
            setFile(newFileName);
        }

        #region static methods
        protected static SQLite3Recent instance;

        /// <summary>
        /// Lazily creates the shared instance on first call, using the private constructor so no
        /// file is set here. In the same step it caches the history and chat singletons.
        /// </summary>
        public static SQLite3Recent getInstance()
        {
            if (instance == null)
            {
                instance = new SQLite3Recent();
                mHistoryDB = SQLite3History.getInstance();
                mChatDB = SQLite3Chat.getInstance();
            }
            return instance;
        }
        #endregion

        public void updateHistory(HistoryDataItem newHdi)
        {
            mHistoryDB.updateHistoryItem(newHdi, true);
        }
        public void setVoicemailCallType(string entryId, CallTypeE callType)
        {
            mHistoryDB.changeVoicemailCallType(entryId, callType);
        }
        public void updateChat(ChatMessage newCm)
        {
            mChatDB.updateChatItem(newCm);
        }

        /// <summary>
        /// Builds one query over both tables. whereStatement is inserted before each half of the
        /// union, so it must be empty or start with where and end with a space, because it is
        /// joined straight onto union and order by. Columns line up by position: NULL fills the
        /// message and attachment columns for calls and the call columns for chats. ORDER BY and
        /// LIMIT apply to the combined result, so a limit of 20 returns the 20 newest rows across
        /// calls and chats together.
        /// </summary>
        protected string getSelectString(string whereStatement, int? limit = null)
        {
            string result = "SELECT id as id, EntryId as EntryId, dateAdded as dateAdded, displayName as displayName, address as address, addressInt as addressInt, NULL as incoming, callType as callType, duration as duration, rec_filename as rec_filename, rec_is_video as rec_is_video, NULL as message, NULL as messid, NULL as status, NULL as pathThumb,NULL as pathFull, NULL as attType, NULL as attID from callHistory "
                + whereStatement
                + "union "
                + "select id, cast(EntryId as TEXT), dateAdded, displayName, address, addressInt, incoming, NULL, NULL, NULL, NULL, cast(messageText as TEXT), messid, status, pathThumb, pathFull, attType, attID from chathistory "
                + whereStatement + "order by dateAdded desc ";
            if (limit.HasValue)
            {
                result += "LIMIT " + limit;
            }
            result += ";";
            return result;
        }
        /// <summary>
        /// Counts unread entries per address. Calls with details='New' and chats with status='New'
        /// are merged, then grouped so each address/addressInt pair yields one row with its total.
        /// getRecentsNewList reads these columns by position.
        /// </summary>
        protected string getSelectStringNew()
        {
            string first = "SELECT id as id,address as address, addressInt as addressInt from callHistory where details='New' "
                + "union "
                + "select id, address, addressInt from chathistory where status='New'";
            string second = "SELECT address, addressInt, count(id) from (" + first + ") group by address, addressInt;";
            return second;
        }

        /// <summary>
        /// Runs the query with or without parameters and converts each row through getItemAt,
        /// dropping rows it returns null for. A null table yields an empty list rather than null.
        /// </summary>
        public List<RecentItem> getRecentTableBase(string command, Dictionary<string, string> pars = null)
        {
            List<RecentItem> result = new List<RecentItem>();
            DataTable table;
            if (pars == null) {
                table = executeDataQuery(command);
            }
            else {
                table = executeDataQuery(command, pars);
            }
            if (table == null)
                return result;
            int rowCount = table.Rows.Count;
            for (int i = 0; i < rowCount; i++)
            {
                RecentItem item = getItemAt(table, i);
                if (item != null)
                    result.Add(item);
            }
            return result;
        }
        public List<RecentItem> getRecentTableFromCertainDate(List<string> addressList, List<bool> isIntList, DateTime date, int? limit = null)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            string where = "";
            // Empty or null addresses are removed from the caller's own lists in place. The loop
            // walks backwards so a removal does not shift indexes still to be visited, and
            // isIntList must line up index by index with addressList.
            if (addressList != null)
            {
                for (int i = addressList.Count - 1; i >= 0; i --)
                {
                    if (string.IsNullOrEmpty(addressList[i]))
                    {
                        addressList.RemoveAt(i);
                        isIntList.RemoveAt(i);
                    }
                }
                // Each remaining pair gets numbered parameters; two addresses give (address =
                // @addr0 and addressInt = @isint0) or (address = @addr1 and addressInt = @isint1).
                // isInt values are bound as bool.ToString() text, True or False.
                if (addressList.Count > 0)
                {
                    where = "where (";
                    where += "(address = @addr0 and addressInt = @isint0)";
                    param.Add("@addr0", addressList[0]);
                    param.Add("@isint0", isIntList[0].ToString());
                    for (int i = 1; i < addressList.Count; i++)
                    {
                        where += " or (address = @addr" + i + " and addressInt = @isint" + i + ")";
                        param.Add("@addr" + i, addressList[i]);
                        param.Add("@isint" + i, isIntList[i].ToString());
                    }
                    where += ") ";
                    // The date bound is added only inside this branch, so a null or fully empty
                    // address list produces no WHERE clause and no date filter.
                    param.Add("@dateadded", convertDateTimeToSort(date));
                    where += "and (dateAdded  < @dateadded) ";
                }
            }
            string command = getSelectString(where, limit);
            List<RecentItem> result = getRecentTableBase(command, param);
            // getSelectString sorts newest first, so LIMIT keeps the latest rows before the date;
            // reversing returns them oldest first.
            result.Reverse();
            return result;
        }
        /// <summary>
        /// Deletes the matching rows from both tables, stripping empty addresses from the caller's
        /// lists in place first.
        /// </summary>
        public void removeRecentTable(List<string> addressList, List<bool> isIntList)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            string where = "";
            if (addressList != null)
            {
                for (int i = addressList.Count - 1; i >= 0; i--)
                {
                    if (string.IsNullOrEmpty(addressList[i]))
                    {
                        addressList.RemoveAt(i);
                        isIntList.RemoveAt(i);
                    }
                }
                if (addressList.Count > 0)
                {
                    where = "where (";
                    where += "(address = @addr0 and addressInt = @isint0)";
                    param.Add("@addr0", addressList[0]);
                    param.Add("@isint0", isIntList[0].ToString());
                    for (int i = 1; i < addressList.Count; i++)
                    {
                        where += " or (address = @addr" + i + " and addressInt = @isint" + i + ")";
                        param.Add("@addr" + i, addressList[i]);
                        param.Add("@isint" + i, isIntList[i].ToString());
                    }
                    where += ") ";
                }
            }
            // With no usable address the WHERE clause stays empty, and both DELETE statements
            // clear their whole table. The same parameter set serves both tables, whose address
            // columns share names.
            string command = "DELETE FROM CallHistory " + where;
            executeCommand(command, param);
            command = "DELETE FROM ChatHistory " + where;
            executeCommand(command, param);
        }
        /// <summary>
        /// Deletes by id from both tables, so a matching id in each table removes both rows.
        /// </summary>
        public void removeRecentItem(string itemID)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            string where = "WHERE ID = @id";
            param.Add("@id", itemID);
            string command = "DELETE FROM CallHistory " + where;
            executeCommand(command, param);
            command = "DELETE FROM ChatHistory " + where;
            executeCommand(command, param);
        }
        /// <summary>
        /// Marks unread entries read: calls have details cleared, and chats move from status New to
        /// Read. A null or empty IDs list leaves only the New condition, so every unread entry in
        /// both tables is marked.
        /// </summary>
        public void setCertainRecentSeen(List<string> IDs)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            string where = "";
            if (IDs != null && IDs.Count > 0)
            {
                where += " and (";
                where += "(ID = @ID0)";
                param.Add("@ID0", IDs[0]);
                for (int i = 1; i < IDs.Count; i++)
                {
                    where += " or (ID = @ID" + i + ")";
                    param.Add("@ID" + i, IDs[i]);
                }
                where += ")";
            }
            string command = "UPDATE CallHistory SET details = '' where (details = 'New'" + where + ");";
            executeCommand(command, param);
            command = "UPDATE ChatHistory SET status = 'Read' where (status = 'New'" + where + ");";
            executeCommand(command, param);
        }
        /// <summary>
        /// Works like setCertainRecentSeen but is scoped by address pairs. Empty addresses are
        /// stripped from the caller's lists in place, and with none left every unread entry is
        /// marked.
        /// </summary>
        public void setRecentsSeen(List<string> addressList, List<bool> isIntList)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            string where = "";
            if (addressList != null)
            {
                for (int i = addressList.Count - 1; i >= 0; i--)
                {
                    if (string.IsNullOrEmpty(addressList[i]))
                    {
                        addressList.RemoveAt(i);
                        isIntList.RemoveAt(i);
                    }
                }
                if (addressList.Count > 0)
                {
                    where += " and (";
                    where += "(address = @addr0 and addressInt = @isint0)";
                    param.Add("@addr0", addressList[0]);
                    param.Add("@isint0", isIntList[0].ToString());
                    for (int i = 1; i < addressList.Count; i++)
                    {
                        where += " or (address = @addr" + i + " and addressInt = @isint" + i + ")";
                        param.Add("@addr" + i, addressList[i]);
                        param.Add("@isint" + i, isIntList[i].ToString());
                    }
                    where += ")";
                }
            }
            string command = "UPDATE CallHistory SET details = '' where (details = 'New'" + where + ")";
            executeCommand(command, param);
            command = "UPDATE ChatHistory SET status = 'Read' where (status = 'New'" + where + ")";
            executeCommand(command, param);
        }
        /// <summary>
        /// Counts unread calls and unread chats separately with the same address filter and sums
        /// them; 2 New calls and 3 New chats for the given pairs return 5. An empty filter counts
        /// unread entries across all addresses.
        /// </summary>
        public int getRecentsNew(List<string> addressList, List<bool> isIntList)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            string where = "";
            if (addressList != null)
            {
                for (int i = addressList.Count - 1; i >= 0; i--)
                {
                    if (string.IsNullOrEmpty(addressList[i]))
                    {
                        addressList.RemoveAt(i);
                        isIntList.RemoveAt(i);
                    }
                }
                if (addressList.Count > 0)
                {
                    where += " and (";
                    where += "(address = @addr0 and addressInt = @isint0)";
                    param.Add("@addr0", addressList[0]);
                    param.Add("@isint0", isIntList[0].ToString());
                    for (int i = 1; i < addressList.Count; i++)
                    {
                        where += " or (address = @addr" + i + " and addressInt = @isint" + i + ")";
                        param.Add("@addr" + i, addressList[i]);
                        param.Add("@isint" + i, isIntList[i].ToString());
                    }
                    where += ")";
                }
            }
            string command = "SELECT count(id) FROM CallHistory where (details = 'New'" + where + ")";
            int result = 0;
            DataTable table = executeDataQuery(command, param);
            // The count is read as text from the first cell and converted; a null or empty table
            // adds nothing.
            if (table != null && table.Rows.Count > 0)
            {
                string resString = table.Rows[0][0].ToString();

                result += Convert.ToInt32(resString);
            }
            command = "SELECT count(ID) FROM ChatHistory  where (status = 'New'" + where + ")";
            table = executeDataQuery(command, param);
            if (table != null && table.Rows.Count > 0)
            {
                string resString = table.Rows[0][0].ToString();
                result += Convert.ToInt32(resString);
            }
            return result;
        }
        /// <summary>
        /// Each key joins the address with an i suffix for internal addresses, so address 1001 with
        /// addressInt True becomes 1001i, mapped to its unread total.
        /// </summary>
        public Dictionary<string, int> getRecentsNewList()
        {
            string command = getSelectStringNew();
            int rowCount = 0;
            DataTable table = executeDataQuery(command);
            rowCount = table.Rows.Count;
            Dictionary<string, int> result = new Dictionary<string, int>();
            for (int i = 0; i < rowCount; i++)
            {
                string address = table.Rows[i][0].ToString();
                // addressInt is stored as text that Convert.ToBoolean must parse, such as True or
                // False.
                bool isInt = Convert.ToBoolean(table.Rows[i][1].ToString());
                int count = Convert.ToInt32(table.Rows[i][2].ToString());
                result.Add(address + (isInt ? "i" : ""), count);
            }
            return result;
        }
        /// <summary>
        /// The id filter applies to both halves of the union, so the list can hold a call and a
        /// chat that share the id.
        /// </summary>
        public List<RecentItem> getItemById(string id)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            string where = "where id = @id ";
            param.Add("@id", id);
            string command = getSelectString(where, null);

            return getRecentTableBase(command, param);
        }
        public ChatMessage getChatMessageByMessID(string messID)
        {
            return mChatDB.getMessageForConfirmation(messID);
        }
        public List<RecentItem> getItemsByEntryIds(List<string> entryIds)
        {
            if (entryIds == null || entryIds.Count == 0)
                return null;
            Dictionary<string, string> param = new Dictionary<string, string>();
            string where = "where ";
            where += "EntryId = @EntryId0 ";
            param.Add("@EntryId0", entryIds[0]);
            for (int i = 1; i < entryIds.Count; i++)
            {
                where += ("or EntryId = @EntryId" + i.ToString() + " ");
                param.Add("@EntryId" + i.ToString(), entryIds[i]);
            }
            string command = getSelectString(where, null);

            return getRecentTableBase(command, param);
        }
        /// <summary>
        /// sortDate is compared with dateAdded, so it should use the sortable form that
        /// convertDateTimeToSort produces. The bound is inclusive and applies to both tables.
        /// </summary>
        public List<RecentItem> getItemsByDate(string sortDate, int? limit = null)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            string where = "where dateAdded <= @dateAdded ";
            param.Add("@dateAdded", sortDate);
            string command = getSelectString(where, limit);

            return getRecentTableBase(command, param);
        }
        public List<RecentItem> getNotSynchronizedItemsByDate(string sortDate, int? limit = null)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            string where = "where dateAdded <= @dateAdded ";
            where += "and EntryId = @entId ";
            param.Add("@dateAdded", sortDate);
            param.Add("@entId", string.Empty);
            string command = getSelectString(where, limit);

            return getRecentTableBase(command, param);
        }
        /// <summary>
        /// When no stored value exists, DateTime.MinValue is written back in sortable form and
        /// returned, so later calls read the stored value.
        /// </summary>
        public DateTime getDateSyncedTo()
        {
            DateTime result = DateTime.MinValue;
            string resStr = SQLite3UserAppData.getInstance().getAppDataField("DateSyncedTo");
            if (string.IsNullOrEmpty(resStr))
            {
                SQLite3UserAppData.getInstance().UpdateAppDataField("DateSyncedTo", convertDateTimeToSort(result));
                return result;
            }
            result = decodeToDateTime(resStr);
            return result;
        }
        /// <summary>
        /// Unlike getDateSyncedTo, a missing value defaults to the current local time, which is
        /// stored and returned.
        /// </summary>
        public DateTime getDateSyncedFrom()
        {
            DateTime result = System.DateTime.Now;
            string resStr = SQLite3UserAppData.getInstance().getAppDataField("DateSyncedFrom");
            if (string.IsNullOrEmpty(resStr))
            {
                SQLite3UserAppData.getInstance().UpdateAppDataField("DateSyncedFrom", convertDateTimeToSort(result));
                return result;
            }
            result = decodeToDateTime(resStr);
            return result;
        }
        /// <summary>
        /// Works in two stages. The shared columns are read first, and any failure there returns
        /// null so the row is dropped. The type-specific columns follow in a separate try whose
        /// failures are swallowed, so a partly filled item is still returned.
        /// </summary>
        private RecentItem getItemAt(DataTable currTable, int ind)
        {
            RecentItem item = new RecentItem();
            try
            {
                item.ID = currTable.Rows[ind][currTable.Columns["id"]].ToString();
                item.DateAdded = decodeToDateTime(currTable.Rows[ind][currTable.Columns["dateAdded"]].ToString());
                item.DisplayName = currTable.Rows[ind][currTable.Columns["displayName"]].ToString();
                item.Address = currTable.Rows[ind][currTable.Columns["address"]].ToString();
                item.AddressInt = Convert.ToBoolean(currTable.Rows[ind][currTable.Columns["addressInt"]].ToString());
                item.EntryId = currTable.Rows[ind][currTable.Columns["EntryId"]].ToString();
            }
            catch
            {
                return null;
            }
            string attTypeStr;
            try
            {
                // A non-empty callType marks a row from callHistory, since the chat half of the
                // union puts NULL there; otherwise the chat columns are read.
                if (!string.IsNullOrEmpty(currTable.Rows[ind][currTable.Columns["callType"]].ToString()))
                {
                    item.CallType = (CallTypeE)Enum.Parse(typeof(CallTypeE), currTable.Rows[ind][currTable.Columns["callType"]].ToString());
                    item.decodeTypeFromCall(item.CallType);
                    item.Duration = TimeSpanFromString(currTable.Rows[ind][currTable.Columns["duration"]].ToString());
                    item.RecordingFileName = currTable.Rows[ind][currTable.Columns["rec_filename"]].ToString();
                    item.RecordingIsVideo = Convert.ToBoolean(currTable.Rows[ind][currTable.Columns["rec_is_video"]].ToString());
                }
                else
                {
                    item.Message = currTable.Rows[ind][currTable.Columns["message"]].ToString();
                    item.MessID = currTable.Rows[ind][currTable.Columns["messid"]].ToString();
                    item.MessStatus = currTable.Rows[ind][currTable.Columns["status"]].ToString();
                    item.PathFull = currTable.Rows[ind][currTable.Columns["pathFull"]].ToString();
                    item.PathThumb = currTable.Rows[ind][currTable.Columns["pathThumb"]].ToString();
                    item.Incomming = Convert.ToBoolean(currTable.Rows[ind][currTable.Columns["incoming"]].ToString());
                    item.AttID = currTable.Rows[ind][currTable.Columns["attID"]].ToString();
                    attTypeStr = currTable.Rows[ind][currTable.Columns["attType"]].ToString();
                    // Only the first character of attType is parsed. A value starting with 2 gives
                    // AttType 2 and an IMAGE item, while a non-digit first character or an empty
                    // value gives -1 and a MESSAGG item.
                    if (!string.IsNullOrEmpty(attTypeStr) && attTypeStr.Length > 0)
                    {
                        attTypeStr = attTypeStr.Substring(0, 1);
                        try
                        {
                            item.AttType = Convert.ToInt32(attTypeStr);
                            item.ItemType = EnumRecentType.IMAGE;
                        }
                        catch
                        {
                            item.AttType = -1;
                            item.ItemType = EnumRecentType.MESSAGG;
                        }
                    }
                    else
                    {
                        item.AttType = -1;
                        item.ItemType = EnumRecentType.MESSAGG;
                    }
                    
                }
            }
            catch
            {
            }
            return item;
        }
        /// <summary>
        /// Returns one row per address. The inner union merges both tables, and GROUP BY address
        /// with max(dateAdded) keeps, by SQLite's bare-column rule, the other columns from the row
        /// with the latest date. Grouping ignores addressInt, so one address with different
        /// addressInt values collapses into one thread.
        /// </summary>
        public List<RecentItem> getThreadsTableRecent()
        {
            string command = "SELECT id, EntryId, max(dateAdded) as dateAdded, displayName, address, addressInt, incoming, callType, duration, message, messid, status, pathThumb, pathFull, attType, attID from ("
                + "select id as id, EntryId as EntryId, dateAdded as dateAdded, displayName as displayName, address as address, addressInt as addressInt, NULL as incoming, callType as callType, duration as duration, NULL as message, NULL as messid, NULL as status, NULL as pathThumb,NULL as pathFull, NULL as attType, NULL as attID from callHistory "
                + "union "
                + "select id, EntryId, dateAdded, displayName, address, addressInt, incoming, NULL, NULL, messageText, messid, status, pathThumb, pathFull, attType, attID from chathistory"
                + ") group by address;";
            return getRecentTableBase(command);
        }
    }
}
