/*
 * Wraps one SQLite database file behind a single reused connection and command, guarded by a lock
 * that every instance shares. Initialize must run first: it creates the connection, opens the file
 * once, and then CheckAndPrepare reads the stored schema version and wipes all tables when it is
 * older than dbVer. Each execute helper opens the connection, runs one statement and closes it
 * again, unless BeginTransaction has set dbTransaction, in which case the connection stays open
 * until Commit. Static helpers convert dates and time spans to and from strings and join lists
 * into comma-separated SQL fragments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using System.Data;

namespace RennoZa.Common.SQLite3
{
    
    public class SQLite3Base
    {
        /// <summary>
        /// Schema version this code expects; a stored version lower than this makes CheckAndPrepare
        /// drop every table and start over.
        /// </summary>
        private static int dbVer = 1;
        /// <summary>
        /// Static, so calls on all instances in the process are serialized together, not just calls
        /// on the same object.
        /// </summary>
        private static Object thisLock = new Object();
        /// <summary>
        /// Set by Initialize and cleared by Deinitialize; only the parameterized executeCommand
        /// checks it, returning -1 while it is false.
        /// </summary>
        private bool dbAssigned = false;
        public bool IsNewDB
        {
            get { return isNewDB; }
        }
        public SQLiteConnection DbConnection
        {
            get { return dbConnection; }
        }
        /// <summary>
        /// True when the file did not exist at the moment Initialize ran, before opening the
        /// connection created it.
        /// </summary>
        private bool isNewDB = false;
        SQLiteConnection dbConnection;
        /// <summary>
        /// One command object is reused for every statement, so each helper resets its text and
        /// parameters before running.
        /// </summary>
        SQLiteCommand dbCommand;
        /// <summary>
        /// Non-null only between BeginTransaction and Commit; every helper tests it to decide
        /// whether to open and close the connection itself.
        /// </summary>
        SQLiteTransaction dbTransaction;
        private string dbFileName = "";

        public SQLite3Base() { }
        /// <summary>
        /// Only stores the path; no connection exists until Initialize is called.
        /// </summary>
        public SQLite3Base(string newFileName) : this()
        {
            if (dbCommand != null)
            {
                dbCommand.Connection = dbConnection;
            }
            setFile(newFileName);
        }
        public void setFile(string newDbFileName)
        {
            dbFileName = newDbFileName;
        }
        public string getDBfile()
        {
            return dbFileName;
        }
        /// <summary>
        /// Must be called before any other instance method, because the connection and command are
        /// null until this runs.
        /// </summary>
        public void Initialize()
        {
            lock (thisLock)
            {
                // Checked before the connection is opened, since the open below creates a missing
                // file.
                if (!System.IO.File.Exists(dbFileName))
                {
                    isNewDB = true;
                }
                // The served provider cannot encrypt: connections open without a password, and the
                // re-key below fails and is ignored.
                String NEWPASS = "DB_PASSWORD_PLACEHOLDER";

                String decrypted = "System.Security.SecureString";
                // An existing file is opened and re-keyed to NEWPASS; if that fails the error is
                // ignored.
                if (!isNewDB)
                {
                    try
                    {
                        String conStr = "Data Source = " + dbFileName +
                            "; Version = 3;";
                        SQLiteConnection tempconn = new SQLiteConnection(conStr);
                        tempconn.Open();
                        tempconn.ChangePassword(NEWPASS);
                        tempconn.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
                String connectionString = "Data Source = " + dbFileName +
                            "; Version = 3;";
                dbConnection = new SQLiteConnection(connectionString);
                dbCommand = new SQLiteCommand(dbConnection);
                if (dbConnection != null)
                {
                    dbAssigned = true;
                    // Opening once here creates the file when it is new; the connection is then
                    // closed so later helpers can follow their open-and-close pattern.
                    dbConnection.Open();
                    dbConnection.Close();
                }
            }
            // Runs outside the lock; the helpers it calls take the lock themselves.
            CheckAndPrepare();
        }
        /// <summary>
        /// Leaves the connection open so that the following helper calls run inside the transaction
        /// until Commit. If opening or starting fails and no transaction was created, the
        /// connection is closed and the command is detached from any transaction.
        /// </summary>
        public void BeginTransaction()
        {
            lock (thisLock)
            {
                try
                {
                    dbConnection.Open();
                    dbCommand.Transaction = dbTransaction = dbConnection.BeginTransaction();
                }
                catch (Exception)
                {
                    if (dbTransaction == null)
                    {
                        dbConnection.Close();
                        dbCommand.Transaction = null;
                    }
                }
            }
        }
        /// <summary>
        /// Commit errors are swallowed, but the transaction is cleared and the connection closed in
        /// every case, so later helpers return to opening and closing per call. Calling this with
        /// no active transaction throws a NullReferenceException that the catch absorbs.
        /// </summary>
        public void Commit()
        {
            lock (thisLock)
            {
                try
                {
                    dbTransaction.Commit();
                }
                catch (Exception exc)
                {
                    exc.ToString();
                }
                dbCommand.Transaction = dbTransaction = null;
                dbConnection.Close();
            }
        }
        private void CheckAndPrepare()
        {
            // Starts at the current version, so a missing, empty or non-numeric stored value
            // counts as up to date and nothing is dropped.
            int ver = dbVer;
            if (checkTableExists("dbver"))
            {
                String query = "Select ver from dbver;";
                DataTable dt = executeDataQuery(query);
                if (dt.Rows.Count > 0 && dt.Columns.Count > 0)
                {
                    // The version is the first column of the first row of dbver.
                    String strver = dt.Rows[0].ItemArray[0].ToString();
                    try
                    {
                        ver = Convert.ToInt32(strver);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else
            {
                CreateVerTable();
            }
            // Example: stored "0" with dbVer 1 gives 0 < 1, so every name listed in sqlite_master,
            // dbver included, is dropped and dbver is recreated holding 1.
            if (ver < dbVer)
            {
                String query;
                //Dropping tables...

                query = "SELECT name FROM sqlite_master";
                DataTable dt = executeDataQuery(query);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    query = "DROP TABLE " + dt.Rows[i].ItemArray[0].ToString() + ";";
                    // The result of each drop is not checked, so one failing statement does not
                    // stop the loop.
                    executeCommand(query);
                }
                CreateVerTable();
            }
        }
        /// <summary>
        /// Creates dbver and inserts one row holding dbVer as text, which CheckAndPrepare later
        /// parses back with Convert.ToInt32. The insert uses the parameterized overload, which does
        /// nothing unless dbAssigned is already true, as Initialize ensures.
        /// </summary>
        private void CreateVerTable()
        {
            String query;
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("@par_Ver", dbVer.ToString());
            query = "create table dbver (" +
                "Ind INTEGER PRIMARY KEY AUTOINCREMENT, " +
                "ver TEXT)" +
                ";";
            executeCommand(query);
            query = "insert INTO dbver (" +
                "ver)" +
                " values (@par_Ver);";
            executeCommand(query, pars);
        }

        /// <summary>
        /// Reads the provider's "Columns" schema collection and returns true when at least one row
        /// matches both the column and the table name.
        /// </summary>
        public Boolean checkColumnExists(string tableName, string columnName)
        {
            SQLiteConnection m_dbConnection = dbConnection;
            DataTable dt;
            lock (thisLock)
            {
                // Inside a transaction the connection is already open and must stay open, so it is
                // neither opened nor closed here.
                if (dbTransaction == null)
                {
                    m_dbConnection.Open();
                }
                dt = m_dbConnection.GetSchema("Columns");
                if (dbTransaction == null)
                {
                    m_dbConnection.Close();
                }
            }
            DataRow[] rows = dt.Select("COLUMN_NAME='" + columnName + "' AND TABLE_NAME='" + tableName + "'");
            if (rows.Length > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Only clears dbAssigned; afterwards the parameterized executeCommand returns -1, while
        /// the other helpers still run.
        /// </summary>
        public void Deinitialize()
        {
            if (dbAssigned)
            {
                dbAssigned = false;

            }
        }

        /// <summary>
        /// sqlite_master lists indexes, views and triggers as well as tables, so any schema object
        /// with this name counts. A failed query gives a null table and returns false.
        /// </summary>
        public bool checkTableExists(string tableName)
        {
            String query = "SELECT name FROM sqlite_master WHERE name = @par_Name;";
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("@par_Name", tableName);
            DataTable dt = executeDataQuery(query, pars);
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when the statement ran and false when it threw, after closing the
        /// connection if no transaction holds it.
        /// </summary>
        public bool executeCommand(string command)
        {
            lock (thisLock)
            {
                if (dbTransaction == null)
                {
                    dbConnection.Open();
                }
                dbCommand.CommandText = command;
                if (dbCommand.Connection == null)
                {
                    dbCommand.Connection = dbConnection;
                }
                // Clears parameters left on the shared command by an earlier call, since this
                // overload adds none.
                dbCommand.Parameters.Clear();

                try
                {
                    dbCommand.ExecuteNonQuery();
                }
                catch (Exception)
                {
                    if (dbTransaction == null)
                    {
                        dbConnection.Close();
                    }
                    Console.WriteLine("!!!executeCommand(String)");
                    return false;
                }
                if (dbTransaction == null)
                {
                    
                       dbConnection.Close();
                }
            }
            return true;
        }
        /// <summary>
        /// Returns the affected row count, or -1 when not initialized or when the statement throws.
        /// Inside a transaction it skips the close and reaches the final return, so it gives -1
        /// even on success.
        /// </summary>
        public int executeCommand(String command, Dictionary<String, String> pars)
        {
            if (!dbAssigned)
            {
                return -1;
            }
            lock (thisLock)
            {
                int result = -1;
                if (dbTransaction == null)
                {
                    dbConnection.Open();
                }
                dbCommand.CommandText = command;
                if (dbCommand.Connection == null)
                {
                    dbCommand.Connection = dbConnection;
                }
                dbCommand.Parameters.Clear();
                foreach (var kvp in pars)
                {
                    // Every value is bound as a string.
                    dbCommand.Parameters.Add(new SQLiteParameter(kvp.Key, kvp.Value));
                }
                try
                {
                    result = dbCommand.ExecuteNonQuery();
                }
                catch (Exception)
                {
                    if (dbTransaction == null)
                    {
                        dbConnection.Close();
                    }
                    Console.WriteLine("!!!executeCommand(String, Dictionary<String, String>)");
                    return -1;
                }
                if (dbTransaction == null)
                {
                    dbConnection.Close();
                    return result;
                }
            }
            return -1;
        }
        /// <summary>
        /// Fills a DataSet through an adapter and returns its first table, or null when creating
        /// the adapter or filling fails.
        /// </summary>
        public DataTable executeDataQuery(String command)
        {
            lock (thisLock)
            {
                if (dbTransaction == null)
                {
                    dbConnection.Open();
                }
                dbCommand.CommandText = command;
                if (dbCommand.Connection == null)
                {
                    dbCommand.Connection = dbConnection;
                }
                dbCommand.Parameters.Clear();
                SQLiteDataAdapter dataAdapter;
                try
                {
                    dataAdapter = new SQLiteDataAdapter(dbCommand);
                }
                catch (Exception)
                {
                    if (dbTransaction == null)
                    {
                        dbConnection.Close();
                    }
                    Console.WriteLine("!!!executeDataQuery(String)");
                    return null;
                }
                DataSet dataSet = new DataSet();
                try
                {
                    dataAdapter.Fill(dataSet);
                }
                catch
                {
                    if (dbTransaction == null)
                    {
                        dbConnection.Close();
                    }
                    Console.WriteLine("!!!executeDataQuery(String)");
                    return null;
                }
                DataTable ret = dataSet.Tables[0];
                if (dbTransaction == null)
                {
                    dbConnection.Close();
                }
                return ret;
            }
        }
        /// <summary>
        /// Same as the overload above, but binds each dictionary entry as a string parameter first.
        /// </summary>
        public DataTable executeDataQuery(String command, Dictionary<String, String> pars)
        {
            lock (thisLock)
            {
                if (dbTransaction == null)
                {
                    dbConnection.Open();
                }
                dbCommand.CommandText = command;
                if (dbCommand.Connection == null)
                {
                    dbCommand.Connection = dbConnection;
                }
                dbCommand.Parameters.Clear();
                foreach (var kvp in pars)
                {
                    dbCommand.Parameters.Add(new SQLiteParameter(kvp.Key, kvp.Value));
                }
                SQLiteDataAdapter dataAdapter;
                try
                {
                    dataAdapter = new SQLiteDataAdapter(dbCommand);
                }
                catch (Exception)
                {
                    if (dbTransaction == null)
                    {
                        dbConnection.Close();
                    }
                    Console.WriteLine("!!!executeDataQuery(String, Dictionary<String, String>)");
                    return null;
                }
                DataSet dataSet = new DataSet();
                try
                {
                    dataAdapter.Fill(dataSet);
                }
                catch
                {
                    if (dbTransaction == null)
                    {
                        dbConnection.Close();
                    }
                    Console.WriteLine("!!!executeDataQuery(String, Dictionary<String, String>)");
                    return null;
                }
                DataTable ret = dataSet.Tables[0];
                if (dbTransaction == null)
                {
                    dbConnection.Close();
                }
                return ret;
            }
        }
        protected void PrepareWhereInClouse(List<string> ids, Dictionary<string, string> pars, out string clouseContent)
        {
            try
            {
                StringBuilder buildr = new StringBuilder();
                int i = 1;
                foreach (string id in ids)
                {
                    buildr.Append("@Id" + i.ToString() + ",");
                    pars.Add("@Id" + i.ToString(), id);
                    i++;
                }
                clouseContent = buildr.ToString().TrimEnd(',');
            }
            catch
            {
                clouseContent = string.Empty;
            }
        }
        /// <summary>
        /// Produces yyyyMMddHHmmss with every part zero-padded (month 3 becomes "03", a three-digit
        /// year gets one leading zero), so comparing the strings orders them by time.
        /// </summary>
        public static String convertDateTimeToSort(DateTime dt)
        {
            String dateTimeStr;
            String curString;

            dateTimeStr = dt.Year.ToString();
            while (dateTimeStr.Length < 4)
            {
                dateTimeStr = "0" + dateTimeStr;
            }
            curString = dt.Month.ToString();
            if (dt.Month < 10)
                curString = "0" + curString;
            dateTimeStr += curString;
            curString = dt.Day.ToString();
            if (dt.Day < 10)
                curString = "0" + curString;
            dateTimeStr += curString;
            curString = dt.Hour.ToString();
            if (dt.Hour < 10)
                curString = "0" + curString;
            dateTimeStr += curString;
            curString = dt.Minute.ToString();
            if (dt.Minute < 10)
                curString = "0" + curString;
            dateTimeStr += curString;
            curString = dt.Second.ToString();
            if (dt.Second < 10)
                curString = "0" + curString;
            dateTimeStr += curString;
            return dateTimeStr;
        }
        /// <summary>
        /// Reverses convertDateTimeToSort by reading fixed offsets 0, 4, 6, 8, 10 and 12. A null or
        /// empty string, a string shorter than 14 characters or any non-numeric or out-of-range
        /// part yields DateTime.Now.
        /// </summary>
        public static DateTime decodeToDateTime(String inp)
        {
            DateTime ret;
            if (!String.IsNullOrEmpty(inp))
            {
                try
                {
                    ret = new DateTime(Convert.ToInt32(inp.Substring(0,4)), Convert.ToInt32(inp.Substring(4,2)), Convert.ToInt32(inp.Substring(6,2)), Convert.ToInt32(inp.Substring(8,2)), Convert.ToInt32(inp.Substring(10,2)), Convert.ToInt32(inp.Substring(12,2)));
                    
                }
                catch
                {
                    ret = DateTime.Now;
                }
            }
            else
            {
                return DateTime.Now;
            }
            return ret;
        }
        /// <summary>
        /// Uses the current culture's default format, so the result depends on the machine and does
        /// not sort like convertDateTimeToSort.
        /// </summary>
        public static String convertToDateTime(DateTime dt)
        {
            return dt.ToString();
        }
        public static String convertToDateTime(String inp)
        {
            DateTime ret = decodeToDateTime(inp);
            return convertToDateTime(ret);
        }
        /// <summary>
        /// Parses a tick count and rounds it to whole seconds of 10,000,000 ticks, with Math.Round
        /// sending halves to the even value. Example: "15000000" gives 1.5, which rounds to 2
        /// seconds, while "25000000" gives 2.5, which also rounds to 2. Non-numeric input yields a
        /// zero span.
        /// </summary>
        public static TimeSpan TimeSpanFromString(String value)
        {
            try
            {
                long value100ns = 10000000L * (long)Math.Round(Convert.ToInt64(value) / 10000000d);
                return new TimeSpan(value100ns);
            }
            catch (Exception)
            {
                return new TimeSpan();
            }
        }

        /// <summary>
        /// Writes the raw tick count; read back through TimeSpanFromString, any fraction of a
        /// second is rounded away.
        /// </summary>
        public static String TimeSpanToString(TimeSpan value)
        {
            try
            {
                return value.Ticks.ToString();
            }
            catch (Exception)
            {
            }

            return String.Empty;
        }

        /// <summary>
        /// Joins items with ", ", optionally wrapping each in single quotes; an empty list gives
        /// "".
        /// </summary>
        public static String combineStringsComma(List<String> li, bool useQuote = false)
        {
            String ret = "";
            for (int i = 0; i < li.Count; i++)
            {
                ret += (useQuote ? "'" : "") + li[i] + (useQuote ? "'" : "");
                if (i < li.Count - 1)
                {
                    ret += ", ";
                }
            }
            return ret;
        }
        /// <summary>
        /// Pairs items by index, so li2 must have at least li1.Count items. Example: ["x","y"],
        /// ["1","2"], "=", false, true gives "x ='1', y ='2'", with a space before joinChar but
        /// none after it.
        /// </summary>
        public static String combineTwoStringsComma(List<String> li1, List<String> li2, String joinChar, bool useQuote1, bool useQuote2)
        {
            String ret = "";
            for (int i = 0; i < li1.Count; i++)
            {
                ret += (useQuote1 ? "'" : "") + li1[i] + (useQuote1 ? "'" : "") + " " + joinChar + (useQuote2 ? "'" : "") + li2[i] + (useQuote2 ? "'" : "");
                if (i < li1.Count - 1)
                {
                    ret += ", ";
                }
            }
            return ret;
        }
        /// <summary>
        /// Like the list overload, but pairs every item of li1 with the same single value.
        /// </summary>
        public static String combineTwoStringsComma(List<String> li1, String li2, String joinChar, bool useQuote1, bool useQuote2)
        {
            String ret = "";
            for (int i = 0; i < li1.Count; i++)
            {
                ret += (useQuote1 ? "'" : "") + li1[i] + (useQuote1 ? "'" : "") + " " + joinChar + (useQuote2 ? "'" : "") + li2 + (useQuote2 ? "'" : "");
                if (i < li1.Count - 1)
                {
                    ret += ", ";
                }
            }
            return ret;
        }
        public static String combineDictionaryComma(Dictionary<String, String> li1, String joinChar, bool useQuote1, bool useQuote2)
        {
            String ret = "";
            foreach (var kvp in li1)
            {
                ret += (useQuote1 ? "'" : "") + kvp.Key + (useQuote1 ? "'" : "") + " " + joinChar + (useQuote2 ? "'" : "") + kvp.Value + (useQuote2 ? "'" : "");
                ret += ", ";
            }
            // Removes the trailing ", " added after the last pair; an empty dictionary makes the
            // length -2, and Substring throws.
            ret = ret.Substring(0, ret.Count()-2);
            return ret;
        }

    }
}
