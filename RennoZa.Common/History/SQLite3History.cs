/*
 * Stores call and voicemail entries in callHistory and reads them back as HistoryDataItem objects
 * through one shared instance. Reading takes two steps: a *_update method such as
 * oneCallTable_update runs a query and keeps its DataTable in tables under a table type, then
 * getHistoryItemAtInd builds items from rows of that kept table. Writes go through
 * updateHistoryItem, which checks the id first to choose between update and insert, while
 * changeVoicemailCallType changes only the call type. initializeTables must run before the other
 * calls, and DropData and ImportData copy the table to or from another file through a second
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RennoZa.Common.SQLite3;

namespace RennoZa.Common.History
{
    /// <summary>
    /// Calls and voicemails of the signed-in user in UserData.db, table callHistory. Dates are
    /// stored as yyyyMMddHHmmss, durations as ticks, booleans as "True"/"False" and the call type
    /// as its number; details "New" marks an unseen entry.
    /// </summary>
    public class SQLite3History : SQLite3Base
    {
        /// <summary>
        /// Column list shared by the selects and by the insert in updateHistoryItem;
        /// getHistoryItemAtInd reads these columns by name.
        /// </summary>
        private const string historyColumns = "id, EntryId, dateAdded, dateEdited, displayName, address, domain, addressInt, "
            + "callType, duration, details, contactID, rec_filename, rec_duration, rec_is_video, custom1, synchronized";

        /// <summary>
        /// Tables loaded by the *_update methods, read by getHistoryItemAtInd.
        /// </summary>
        private Dictionary<EHistoryTableType, DataTable> tables = new Dictionary<EHistoryTableType, DataTable>();

        private SQLite3History()
        {
        }

        #region static methods
        protected static SQLite3History instance;

        public static SQLite3History getInstance()
        {
            if (instance == null)
            {
                instance = new SQLite3History();
            }
            return instance;
        }
        #endregion

        public void initializeTables()
        {
            // id is the primary key, so there is one row per call or voicemail id; if not exists
            // makes repeated calls harmless.
            executeCommand("create table if not exists callHistory (id TEXT PRIMARY KEY, EntryId TEXT, dateAdded TEXT, "
                + "dateEdited TEXT, displayName TEXT, address TEXT, domain TEXT, addressInt TEXT, callType TEXT, duration TEXT, "
                + "details TEXT, contactID TEXT, rec_filename TEXT, rec_duration TEXT, rec_is_video TEXT, custom1 TEXT, "
                + "synchronized TEXT);");
        }

        /// <summary>
        /// Opens the database at filePath through a fresh instance with callHistory created, then
        /// passes this store first and the file second to CopyTables.
        /// </summary>
        public void DropData(string filePath)
        {
            SQLite3History file = new SQLite3History();
            file.setFile(filePath);
            file.Initialize();
            file.initializeTables();
            SQLite3Transfer.CopyTables(this, file, "callHistory");
        }

        /// <summary>
        /// Same setup as DropData with the two stores swapped.
        /// </summary>
        public void ImportData(string filePath)
        {
            SQLite3History file = new SQLite3History();
            file.setFile(filePath);
            file.Initialize();
            file.initializeTables();
            SQLite3Transfer.CopyTables(file, this, "callHistory");
        }

        /// <summary>
        /// Loads the entry with this id (a call id or voicemail id) as the one-item table, which
        /// also becomes the current table.
        /// </summary>
        public void oneCallTable_update(string id)
        {
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("@id", id);
            // id is the primary key, so the table holds at most one row.
            DataTable dt = executeDataQuery("select " + historyColumns + " from callHistory where id = @id;", pars);
            tables[EHistoryTableType.httOneItemTable] = dt;
            // The same DataTable is kept under both keys, so reading the current table gives this
            // entry; a null result makes both lookups return null.
            tables[EHistoryTableType.httCurrentHistory] = dt;
        }

        /// <summary>
        /// The entry at ind of a loaded table, or null when the table is not loaded or shorter.
        /// </summary>
        public HistoryDataItem getHistoryItemAtInd(int ind, EHistoryTableType tableType)
        {
            DataTable dt;
            // An unloaded table, a null table or an ind at or past the row count all give null.
            if (!tables.TryGetValue(tableType, out dt) || dt == null || ind >= dt.Rows.Count)
                return null;
            DataRow row = dt.Rows[ind];
            HistoryDataItem hdi = new HistoryDataItem();
            hdi.Id = row["id"].ToString();
            hdi.EntryId = row["EntryId"].ToString();
            hdi.DateAdded = decodeToDateTime(row["dateAdded"].ToString());
            hdi.DateEdited = decodeToDateTime(row["dateEdited"].ToString());
            hdi.DisplayName = row["displayName"].ToString();
            hdi.Address = row["address"].ToString();
            hdi.Domain = row["domain"].ToString();
            hdi.AddressInt = row["addressInt"].ToString() == true.ToString();
            // Enum.Parse accepts the number text that updateHistoryItem writes, so "2" gives the
            // member whose value is 2.
            hdi.CallType = (CallTypeE)Enum.Parse(typeof(CallTypeE), row["callType"].ToString());
            hdi.Duration = TimeSpanFromString(row["duration"].ToString());
            hdi.Details = row["details"].ToString();
            hdi.ContactID = row["contactID"].ToString();
            hdi.RecFilename = row["rec_filename"].ToString();
            hdi.RecDuration = TimeSpanFromString(row["rec_duration"].ToString());
            hdi.RecIsVideo = row["rec_is_video"].ToString() == true.ToString();
            hdi.Custom1 = row["custom1"].ToString();
            hdi.Synchronized = row["synchronized"].ToString() == true.ToString();
            return hdi;
        }

        /// <summary>
        /// Writes the entry under its id: an existing row is updated, a new one inserted when
        /// addIfNew.
        /// </summary>
        public void updateHistoryItem(HistoryDataItem hdi, bool addIfNew)
        {
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("@id", hdi.Id);
            // pars starts with only @id for this check, and the same dictionary then takes the
            // remaining fields for the write.
            DataTable dt = executeDataQuery("select id from callHistory where id = @id;", pars);
            bool exists = dt != null && dt.Rows.Count > 0;
            // Without addIfNew a new entry is not written.
            if (!exists && !addIfNew)
                return;

            pars.Add("@EntryId", hdi.EntryId);
            pars.Add("@dateAdded", convertDateTimeToSort(hdi.DateAdded));
            pars.Add("@dateEdited", convertDateTimeToSort(hdi.DateEdited));
            pars.Add("@displayName", hdi.DisplayName);
            pars.Add("@address", hdi.Address);
            pars.Add("@domain", hdi.Domain);
            pars.Add("@addressInt", hdi.AddressInt.ToString());
            // The call type is stored as its number so Enum.Parse can read it back.
            pars.Add("@callType", ((int)hdi.CallType).ToString());
            pars.Add("@duration", TimeSpanToString(hdi.Duration));
            pars.Add("@details", hdi.Details);
            pars.Add("@contactID", hdi.ContactID);
            pars.Add("@rec_filename", hdi.RecFilename);
            pars.Add("@rec_duration", TimeSpanToString(hdi.RecDuration));
            pars.Add("@rec_is_video", hdi.RecIsVideo.ToString());
            pars.Add("@custom1", hdi.Custom1);
            pars.Add("@synchronized", hdi.Synchronized.ToString());
            if (exists)
            {
                executeCommand("update callHistory set EntryId = @EntryId, dateAdded = @dateAdded, dateEdited = @dateEdited, "
                    + "displayName = @displayName, address = @address, domain = @domain, addressInt = @addressInt, "
                    + "callType = @callType, duration = @duration, details = @details, contactID = @contactID, "
                    + "rec_filename = @rec_filename, rec_duration = @rec_duration, rec_is_video = @rec_is_video, "
                    + "custom1 = @custom1, synchronized = @synchronized where id = @id;", pars);
            }
            else
            {
                executeCommand("insert into callHistory (" + historyColumns + ") values (@id, @EntryId, @dateAdded, @dateEdited, "
                    + "@displayName, @address, @domain, @addressInt, @callType, @duration, @details, @contactID, @rec_filename, "
                    + "@rec_duration, @rec_is_video, @custom1, @synchronized);", pars);
            }
        }

        /// <summary>
        /// Sets the call type of the voicemail known by this server entry id or local id.
        /// </summary>
        public void changeVoicemailCallType(string entryId, CallTypeE callType)
        {
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("@id", entryId);
            pars.Add("@callType", ((int)callType).ToString());
            // Matching either column finds the entry by its server id or its local id; every row
            // matching either one is changed.
            executeCommand("update callHistory set callType = @callType where EntryId = @id or id = @id;", pars);
        }
    }
}
