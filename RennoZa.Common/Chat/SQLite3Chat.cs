/*
 * Stores and reads chat messages in one SQLite table through the SQLite3Base helpers. One shared
 * instance comes from getInstance, and the table exists only after initializeTables has run. A
 * message is written whole with insert or replace keyed on id, and is read back as a single row,
 * by id or by message id, into a new ChatMessage, with dates and booleans converted on the way.
 * Status changes go by message id alone.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RennoZa.Common.SQLite3;

namespace RennoZa.Common.Chat
{
    /// <summary>
    /// Chat messages of the signed-in user in UserData.db, table chathistory. Dates are stored as
    /// yyyyMMddHHmmss and booleans as "True"/"False"; status "New" marks an unseen message.
    /// </summary>
    public class SQLite3Chat : SQLite3Base
    {
        /// <summary>
        /// Shared by the write and the read so names and order match; the insert's value list
        /// follows the same order.
        /// </summary>
        private const string chatColumns = "id, EntryId, dateAdded, dateEdited, displayName, address, addressInt, incoming, "
            + "localContact, contactID, messageText, messid, status, pathThumb, pathFull, attType, attID, synchronized";

        /// <summary>
        /// Private, so getInstance is the only way to get one.
        /// </summary>
        private SQLite3Chat()
        {
        }

        #region static methods
        protected static SQLite3Chat instance;

        /// <summary>
        /// Created on the first call, then the same object for every later caller.
        /// </summary>
        public static SQLite3Chat getInstance()
        {
            if (instance == null)
            {
                instance = new SQLite3Chat();
            }
            return instance;
        }
        #endregion

        public void initializeTables()
        {
            // Creates the table only when it is absent, so a second call keeps the rows; id as
            // primary key is what insert or replace matches on.
            executeCommand("create table if not exists chathistory (id TEXT PRIMARY KEY, EntryId TEXT, dateAdded TEXT, "
                + "dateEdited TEXT, displayName TEXT, address TEXT, addressInt TEXT, incoming TEXT, localContact TEXT, "
                + "contactID TEXT, messageText TEXT, messid TEXT, status TEXT, pathThumb TEXT, pathFull TEXT, attType TEXT, "
                + "attID TEXT, synchronized TEXT);");
        }

        /// <summary>
        /// The message with this local id, or null.
        /// </summary>
        public ChatMessage getMessageWithID(string id)
        {
            return readMessage("id", id);
        }

        /// <summary>
        /// The message carrying this message id (the code a confirmation or read receipt
        /// names), or null.
        /// </summary>
        public ChatMessage getMessageForConfirmation(string messID)
        {
            return readMessage("messid", messID);
        }

        public void changeStatusForMessID(string messID, string status)
        {
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("@messid", messID);
            pars.Add("@status", status);
            // Changes every row with this messid, and nothing when none matches; the status text
            // is stored as given.
            executeCommand("update chathistory set status = @status where messid = @messid;", pars);
        }

        /// <summary>
        /// Writes the message under its id, adding it when new.
        /// </summary>
        public void updateChatItem(ChatMessage cm)
        {
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("@id", cm.Id);
            pars.Add("@EntryId", cm.EntryId);
            // Dates become sortable text in the yyyyMMddHHmmss form, so text order is time order.
            pars.Add("@dateAdded", convertDateTimeToSort(cm.DateAdded));
            pars.Add("@dateEdited", convertDateTimeToSort(cm.DateEdited));
            pars.Add("@displayName", cm.DisplayName);
            pars.Add("@address", cm.Address);
            // Booleans are stored as ToString text, "True" or "False", which readMessage compares
            // against true.ToString(); Incoming and Synchronized work the same way.
            pars.Add("@addressInt", cm.AddressInt.ToString());
            pars.Add("@incoming", cm.Incoming.ToString());
            pars.Add("@localContact", cm.LocalContact);
            pars.Add("@contactID", cm.ContactID);
            pars.Add("@messageText", cm.MessageText);
            pars.Add("@messid", cm.MessID);
            pars.Add("@status", cm.Status);
            pars.Add("@pathThumb", cm.PathThumb);
            pars.Add("@pathFull", cm.PathFull);
            pars.Add("@attType", cm.AttType);
            pars.Add("@attID", cm.AttID);
            pars.Add("@synchronized", cm.Synchronized.ToString());
            // A row with the same id is replaced, so saving id "a1" twice leaves one row holding
            // the newer values.
            executeCommand("insert or replace into chathistory (" + chatColumns + ") values (@id, @EntryId, @dateAdded, "
                + "@dateEdited, @displayName, @address, @addressInt, @incoming, @localContact, @contactID, @messageText, @messid, "
                + "@status, @pathThumb, @pathFull, @attType, @attID, @synchronized);", pars);
        }

        private ChatMessage readMessage(string column, string value)
        {
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("@value", value);
            // column is joined into the SQL text and only value is a parameter, so callers pass
            // the fixed names "id" or "messid".
            DataTable dt = executeDataQuery("select " + chatColumns + " from chathistory where " + column + " = @value;", pars);
            // No result or no row gives null; messid is not unique, so when several rows match,
            // the first one returned is used.
            if (dt == null || dt.Rows.Count == 0)
                return null;
            DataRow row = dt.Rows[0];
            ChatMessage cm = new ChatMessage();
            cm.Id = row["id"].ToString();
            cm.EntryId = row["EntryId"].ToString();
            // The stored date text is turned back into a DateTime by the base helper.
            cm.DateAdded = decodeToDateTime(row["dateAdded"].ToString());
            cm.DateEdited = decodeToDateTime(row["dateEdited"].ToString());
            cm.DisplayName = row["displayName"].ToString();
            cm.Address = row["address"].ToString();
            // Any other stored text, empty included, reads as false.
            cm.AddressInt = row["addressInt"].ToString() == true.ToString();
            cm.Incoming = row["incoming"].ToString() == true.ToString();
            cm.LocalContact = row["localContact"].ToString();
            cm.ContactID = row["contactID"].ToString();
            cm.MessageText = row["messageText"].ToString();
            cm.MessID = row["messid"].ToString();
            cm.Status = row["status"].ToString();
            cm.PathThumb = row["pathThumb"].ToString();
            cm.PathFull = row["pathFull"].ToString();
            cm.AttType = row["attType"].ToString();
            cm.AttID = row["attID"].ToString();
            cm.Synchronized = row["synchronized"].ToString() == true.ToString();
            return cm;
        }
    }
}
