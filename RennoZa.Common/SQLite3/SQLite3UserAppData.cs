/*
 * Keeps the user's settings as key/value rows of the appdata table through one shared instance,
 * and exports or imports that table whole. DropData and ImportData open a second store on the
 * given file, create its table if absent, and let SQLite3Transfer.CopyTables replace one side's
 * rows with the other's.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace RennoZa.Common.SQLite3
{
    /// <summary>
    /// The signed-in user's settings in UserData.db: the key/value table appdata.
    /// </summary>
    public class SQLite3UserAppData : SQLite3Base
    {
        private SQLite3UserAppData()
        {
        }

        #region static methods
        protected static SQLite3UserAppData instance;

        public static SQLite3UserAppData getInstance()
        {
            if (instance == null)
            {
                instance = new SQLite3UserAppData();
            }
            return instance;
        }
        #endregion

        public void initializeTables()
        {
            // Key has no unique constraint, so UpdateAppDataField looks a key up before inserting;
            // its update changes every row holding that key.
            executeCommand("create table if not exists appdata (Ind INTEGER PRIMARY KEY AUTOINCREMENT, Key TEXT, Value TEXT);");
        }

        /// <summary>
        /// The stored value, or "" when the key has none.
        /// </summary>
        public string getAppDataField(string key)
        {
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("@Key", key);
            DataTable dt = executeDataQuery("select Value from appdata where Key = @Key;", pars);
            // A failed query (null) and a missing key both give ""; a stored null Value also reads
            // as "", as DBNull converts to an empty string. Only the first row is read.
            if (dt == null || dt.Rows.Count == 0)
                return "";
            return dt.Rows[0][0].ToString();
        }

        /// <summary>
        /// Sets the value of the key, adding the key when it is new.
        /// </summary>
        public void UpdateAppDataField(string key, string value)
        {
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("@Key", key);
            pars.Add("@Value", value);
            DataTable dt = executeDataQuery("select Ind from appdata where Key = @Key;", pars);
            if (dt != null && dt.Rows.Count > 0)
            {
                executeCommand("update appdata set Value = @Value where Key = @Key;", pars);
            }
            else
            {
                executeCommand("insert into appdata (Key, Value) values (@Key, @Value);", pars);
            }
        }

        public void DropData(string filePath)
        {
            // A separate store on the file, so the shared instance keeps its own.
            SQLite3UserAppData file = new SQLite3UserAppData();
            file.setFile(filePath);
            file.Initialize();
            file.initializeTables();
            // The file's rows are deleted first, then refilled with this store's rows.
            SQLite3Transfer.CopyTables(this, file, "appdata");
        }

        public void ImportData(string filePath)
        {
            SQLite3UserAppData file = new SQLite3UserAppData();
            file.setFile(filePath);
            file.Initialize();
            file.initializeTables();
            // Reversed: this store's appdata is emptied and refilled from the file, so keys absent
            // from the file are lost here.
            SQLite3Transfer.CopyTables(file, this, "appdata");
        }
    }
}
