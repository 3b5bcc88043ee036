using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml.Serialization;
using RennoZa.Common.SQLite3;

namespace RennoZa.Common.DataTypes
{
    /// <summary>
    /// The user profiles in users.db: one row per UserID, the whole UserDef kept as XML.
    /// </summary>
    public class SQLite3Users : SQLite3Base
    {
        private static XmlSerializer userSerializer = new XmlSerializer(typeof(UserDef));

        private UserDef userData;
        private List<string> usersList = new List<string>();

        private SQLite3Users()
        {
        }

        #region static methods
        protected static SQLite3Users instance;

        public static SQLite3Users getInstance()
        {
            if (instance == null)
            {
                instance = new SQLite3Users();
            }
            return instance;
        }
        #endregion

        /// <summary>
        /// The profile last read or written.
        /// </summary>
        public UserDef UserData
        {
            get { return userData; }
        }

        public void initializeTables()
        {
            executeCommand("create table if not exists users (Ind INTEGER PRIMARY KEY AUTOINCREMENT, UserID TEXT, Data TEXT);");
        }

        /// <summary>
        /// Loads the profile into UserData. An unknown user gives a new profile with only its
        /// UserID set and readNoErrors false.
        /// </summary>
        public void readUserDbData(string userID)
        {
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("@UserID", userID);
            DataTable dt = executeDataQuery("select Data from users where UserID = @UserID;", pars);
            if (dt == null || dt.Rows.Count == 0)
            {
                userData = new UserDef();
                userData.UserID = userID;
                return;
            }
            using (StringReader reader = new StringReader(dt.Rows[0][0].ToString()))
            {
                userData = (UserDef)userSerializer.Deserialize(reader);
            }
            userData.readNoErrors = true;
        }

        /// <summary>
        /// Stores the profile under its UserID and makes it UserData; null writes UserData again.
        /// </summary>
        public void writeUserDbData(UserDef newUserData)
        {
            if (newUserData != null)
                userData = newUserData;

            string data;
            using (StringWriter writer = new StringWriter())
            {
                userSerializer.Serialize(writer, userData);
                data = writer.ToString();
            }
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("@UserID", userData.UserID);
            pars.Add("@Data", data);
            DataTable dt = executeDataQuery("select Ind from users where UserID = @UserID;", pars);
            if (dt != null && dt.Rows.Count > 0)
            {
                executeCommand("update users set Data = @Data where UserID = @UserID;", pars);
            }
            else
            {
                executeCommand("insert into users (UserID, Data) values (@UserID, @Data);", pars);
            }
        }

        /// <summary>
        /// Reads the stored UserIDs, in the order they were first saved, for
        /// getDbUsersListCount and getDbUserNameAtInd.
        /// </summary>
        public void getDbUsersList()
        {
            usersList.Clear();
            DataTable dt = executeDataQuery("select UserID from users order by Ind;");
            if (dt == null)
                return;
            foreach (DataRow row in dt.Rows)
            {
                usersList.Add(row[0].ToString());
            }
        }

        public int getDbUsersListCount()
        {
            return usersList.Count;
        }

        public string getDbUserNameAtInd(int ind)
        {
            return usersList[ind];
        }

        public void deleteUserFromList(string userID)
        {
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("@UserID", userID);
            executeCommand("delete from users where UserID = @UserID;", pars);
            usersList.Remove(userID);
        }
    }
}
