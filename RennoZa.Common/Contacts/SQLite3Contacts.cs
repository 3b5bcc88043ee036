/*
 * Stores and reads the signed-in user's contacts through one shared instance, turning each
 * contacts row and its contactItems rows into a Contact with profiles. Writes go through
 * updateContact, which reads the contact back to choose between update and insert, records its
 * group name in contactGroups and can replace all of its profiles. Lookups by phone number or SIP
 * login search contactItems for contact ids, then load each whole contact by id. initializeTables
 * must run before the other calls so the four tables exist. DropData and ImportData build a second
 * instance over another file and copy the same tables out of this store or into it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RennoZa.Common.SQLite3;

namespace RennoZa.Common.Contacts
{
    /// <summary>
    /// Contacts of the signed-in user in UserData.db: the contacts table, one row per profile in
    /// contactItems, the presence/avatar state in contactStatus and the group names in
    /// contactGroups. Booleans are stored as "True"/"False", dates as yyyyMMddHHmmss.
    /// </summary>
    public class SQLite3Contacts : SQLite3Base
    {
        /// <summary>
        /// Column list shared by every contacts select and by the insert in updateContact;
        /// readContacts reads these columns by name, so a new column must be added here, to the
        /// insert values and to readContacts.
        /// </summary>
        private const string contactColumns = "id, EntryId, firstName, lastName, displayName, username, groupID, rank, "
            + "deleted, ignored, unknown, synchronized, custom1, dateAdded, dateEdited";

        /// <summary>
        /// Private, so getInstance gives the shared instance; DropData and ImportData are the only
        /// other places that construct one, each bound to another file.
        /// </summary>
        private SQLite3Contacts()
        {
        }

        #region static methods
        protected static SQLite3Contacts instance;

        /// <summary>
        /// Creates the instance on the first call and returns that same object afterwards; nothing
        /// here sets its file.
        /// </summary>
        public static SQLite3Contacts getInstance()
        {
            if (instance == null)
            {
                instance = new SQLite3Contacts();
            }
            return instance;
        }
        #endregion

        /// <summary>
        /// Each statement uses if not exists, so running this on a database that already has the
        /// tables changes nothing.
        /// </summary>
        public void initializeTables()
        {
            updateContactsTable();
            updateGroupsTable();
            executeCommand("create table if not exists contactStatus (id TEXT PRIMARY KEY, avatarLC TEXT, avatarPath TEXT, "
                + "statusLine TEXT, statusLineTime TEXT);");
        }

        /// <summary>
        /// Creates the contacts and contact items tables when they are missing.
        /// </summary>
        public void updateContactsTable()
        {
            // Every column is TEXT, so ranks and booleans are written with ToString and parsed
            // back in readContacts; id is the primary key, so there is at most one row per
            // contact.
            executeCommand("create table if not exists contacts (id TEXT PRIMARY KEY, EntryId TEXT, firstName TEXT, lastName TEXT, "
                + "displayName TEXT, username TEXT, groupID TEXT, rank TEXT, deleted TEXT, ignored TEXT, unknown TEXT, "
                + "synchronized TEXT, custom1 TEXT, dateAdded TEXT, dateEdited TEXT);");
            // Ind grows with each insert, giving profiles an insertion order that readProfiles
            // uses to break ties between equal ranks and that contactIdsForAddress sorts by.
            executeCommand("create table if not exists contactItems (Ind INTEGER PRIMARY KEY AUTOINCREMENT, contactID TEXT, "
                + "rank TEXT, type TEXT, login TEXT, value TEXT, displayName TEXT, firstName TEXT, lastName TEXT, country TEXT, "
                + "city TEXT, countryCode TEXT, email TEXT, isPrimary TEXT);");
        }

        /// <summary>
        /// Creates the group names table when it is missing.
        /// </summary>
        public void updateGroupsTable()
        {
            // The schema does not make name unique; addGroup looks the name up before inserting
            // it.
            executeCommand("create table if not exists contactGroups (Ind INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT);");
        }

        /// <summary>
        /// Opens the database at filePath through a fresh instance and makes sure its four tables
        /// exist before any copy, then passes this store first and the file second to CopyTables.
        /// </summary>
        public void DropData(string filePath)
        {
            SQLite3Contacts file = new SQLite3Contacts();
            file.setFile(filePath);
            file.Initialize();
            file.initializeTables();
            SQLite3Transfer.CopyTables(this, file, "contacts", "contactItems", "contactGroups", "contactStatus");
        }

        /// <summary>
        /// Same setup as DropData with the two stores swapped: the file instance goes first and
        /// this one second.
        /// </summary>
        public void ImportData(string filePath)
        {
            SQLite3Contacts file = new SQLite3Contacts();
            file.setFile(filePath);
            file.Initialize();
            file.initializeTables();
            SQLite3Transfer.CopyTables(file, this, "contacts", "contactItems", "contactGroups", "contactStatus");
        }

        #region lookups by address

        /// <summary>
        /// Id of the first contact with a profile holding this phone number, or "".
        /// </summary>
        public string getContactID_INT(string number)
        {
            // true makes the search use the value column, where profiles keep phone numbers.
            return firstContactIdForAddress(number, true);
        }

        /// <summary>
        /// Id of the first contact with a profile holding this SIP login, or "".
        /// </summary>
        public string getContactID_SIP(string login)
        {
            // false makes the search use the login column instead of value.
            return firstContactIdForAddress(login, false);
        }

        public string getUsername_ID(string contactID)
        {
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("@id", contactID);
            // A missing contact gives "" rather than null.
            DataTable dt = executeDataQuery("select username from contacts where id = @id;", pars);
            if (dt == null || dt.Rows.Count == 0)
                return "";
            return dt.Rows[0][0].ToString();
        }

        /// <summary>
        /// Index of the group of the contact shown under this name; 0 when there is none.
        /// </summary>
        public int getGroupIdForContact(string name)
        {
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("@name", name);
            // Joins through the group name: a contact's groupID holds the name, not the Ind, and
            // the Ind of the contactGroups row with that name is returned. When several contacts
            // share the display name, the first returned row wins.
            DataTable dt = executeDataQuery("select g.Ind from contactGroups g, contacts c where c.groupID = g.name "
                + "and c.displayName = @name;", pars);
            if (dt == null || dt.Rows.Count == 0)
                return 0;
            // Ind is an INTEGER column, so the value converts directly.
            return Convert.ToInt32(dt.Rows[0][0]);
        }

        private List<string> contactIdsForAddress(string address, bool isInt)
        {
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("@addr", address);
            // Only the column name comes from the bool, never from caller text, so the address
            // always travels as a parameter; distinct keeps a contact with several matching
            // profiles from being listed twice.
            DataTable dt = executeDataQuery("select distinct contactID from contactItems where "
                + (isInt ? "value" : "login") + " = @addr order by Ind;", pars);
            List<string> result = new List<string>();
            // A null query result gives an empty list, which callers treat as no match.
            if (dt == null)
                return result;
            foreach (DataRow row in dt.Rows)
            {
                result.Add(row[0].ToString());
            }
            return result;
        }

        private string firstContactIdForAddress(string address, bool isInt)
        {
            List<string> ids = contactIdsForAddress(address, isInt);
            // No match gives "" rather than null.
            return ids.Count > 0 ? ids[0] : "";
        }

        #endregion

        #region contacts

        /// <summary>
        /// All contacts, unknown ones (made from calls and messages) only when asked for.
        /// </summary>
        public List<Contact> getThreadsTable(bool includeUnknown)
        {
            Dictionary<string, string> pars = new Dictionary<string, string>();
            // Left empty when unknown contacts are wanted, so every row is read.
            string where = "";
            if (!includeUnknown)
            {
                where = " where unknown <> @unknown";
                // true.ToString() is "True", the text updateContact writes, so rows holding
                // "False" pass; a NULL unknown column does not, since NULL <> 'True' is not true
                // in SQL.
                pars.Add("@unknown", true.ToString());
            }
            return readContacts("select " + contactColumns + " from contacts" + where + " order by displayName;", pars);
        }

        public List<Contact> getUnknownContacts()
        {
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("@unknown", true.ToString());
            return readContacts("select " + contactColumns + " from contacts where unknown = @unknown;", pars);
        }

        /// <summary>
        /// The contact with its profiles, or null when there is none.
        /// </summary>
        public Contact getContactForID(string contactID)
        {
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("@id", contactID);
            // id is the primary key, so the list holds at most one contact.
            List<Contact> res = readContacts("select " + contactColumns + " from contacts where id = @id;", pars);
            return res.Count > 0 ? res[0] : null;
        }

        /// <summary>
        /// Contacts with a profile holding the address: the phone number (Value) when isInt,
        /// else the SIP login.
        /// </summary>
        public List<Contact> getContactsWithAddress(string address, bool isInt)
        {
            List<Contact> result = new List<Contact>();
            // Each id costs one more query for the contact and one for its profiles.
            foreach (string id in contactIdsForAddress(address, isInt))
            {
                Contact con = getContactForID(id);
                // Skips a contactItems row whose contactID has no contacts row.
                if (con != null)
                    result.Add(con);
            }
            return result;
        }

        /// <summary>
        /// Writes the contact: an existing row is updated, a new one inserted unless existingOnly.
        /// With updateItems the stored profiles are replaced by the contact's profiles.
        /// </summary>
        public void updateContact(Contact con, bool updateItems, bool existingOnly)
        {
            // The read decides between update and insert below; it also loads the stored profiles,
            // which are not used here.
            bool exists = getContactForID(con.Id) != null;
            // With existingOnly a new contact writes nothing at all, not even its group name.
            if (!exists && existingOnly)
                return;

            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("@id", con.Id);
            pars.Add("@EntryId", con.EntryId);
            pars.Add("@firstName", con.FirstName);
            pars.Add("@lastName", con.LastName);
            pars.Add("@displayName", con.DisplayName);
            pars.Add("@username", con.Username);
            pars.Add("@groupID", con.GroupID);
            pars.Add("@rank", con.Rank.ToString());
            pars.Add("@deleted", con.Deleted.ToString());
            pars.Add("@ignored", con.Ignored.ToString());
            pars.Add("@unknown", con.Unknown.ToString());
            pars.Add("@synchronized", con.Synchronized.ToString());
            pars.Add("@custom1", con.Custom1);
            // Dates are written as yyyyMMddHHmmss, so comparing the text orders them by time.
            pars.Add("@dateAdded", convertDateTimeToSort(con.DateAdded));
            pars.Add("@dateEdited", convertDateTimeToSort(con.DateEdited));
            if (exists)
            {
                executeCommand("update contacts set EntryId = @EntryId, firstName = @firstName, lastName = @lastName, "
                    + "displayName = @displayName, username = @username, groupID = @groupID, rank = @rank, deleted = @deleted, "
                    + "ignored = @ignored, unknown = @unknown, synchronized = @synchronized, custom1 = @custom1, "
                    + "dateAdded = @dateAdded, dateEdited = @dateEdited where id = @id;", pars);
            }
            else
            {
                executeCommand("insert into contacts (" + contactColumns + ") values (@id, @EntryId, @firstName, @lastName, "
                    + "@displayName, @username, @groupID, @rank, @deleted, @ignored, @unknown, @synchronized, @custom1, "
                    + "@dateAdded, @dateEdited);", pars);
            }

            // Runs after both update and insert, so any group a written contact names ends up in
            // contactGroups.
            addGroup(con.GroupID);

            // Without updateItems the stored profiles stay as they were; a newly inserted contact
            // then has none.
            if (updateItems)
            {
                Dictionary<string, string> idPar = new Dictionary<string, string>();
                idPar.Add("@id", con.Id);
                // All stored profiles go before the inserts, so the result is exactly the
                // contact's current profiles; an empty Profiles leaves no rows.
                executeCommand("delete from contactItems where contactID = @id;", idPar);
                for (int i = 0; i < con.Profiles.Count(); i++)
                {
                    // Each profile is stored under con.Id, whatever its own ContactID holds.
                    insertProfile(con.Id, con.Profiles.itemAt(i));
                }
            }
        }

        /// <summary>
        /// The contact stays, with its profiles, as an unknown contact, so history and chat keep
        /// pointing to it.
        /// </summary>
        public void setContactAsUnknown(string contactID)
        {
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("@id", contactID);
            pars.Add("@unknown", true.ToString());
            pars.Add("@synchronized", false.ToString());
            // The group is set to the name "Unknown" without adding that name to contactGroups.
            pars.Add("@groupID", "Unknown");
            executeCommand("update contacts set unknown = @unknown, synchronized = @synchronized, groupID = @groupID "
                + "where id = @id;", pars);
        }

        /// <summary>
        /// Moves the contact and its profiles to the new id (an unknown contact taking the id the
        /// server gave it).
        /// </summary>
        public void updateContactID(string oldID, string newID)
        {
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("@old", oldID);
            pars.Add("@new", newID);
            // Both tables are updated so the profiles follow the contact; newID must not already
            // be a contacts id, because id is the primary key there.
            executeCommand("update contacts set id = @new where id = @old;", pars);
            executeCommand("update contactItems set contactID = @new where contactID = @old;", pars);
        }

        private void addGroup(string name)
        {
            // Null or empty group names are never stored.
            if (String.IsNullOrEmpty(name))
                return;
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("@name", name);
            DataTable dt = executeDataQuery("select Ind from contactGroups where name = @name;", pars);
            // Inserts only when the query ran and found no row, so each name is added once; a null
            // result inserts nothing.
            if (dt != null && dt.Rows.Count == 0)
            {
                executeCommand("insert into contactGroups (name) values (@name);", pars);
            }
        }

        private void insertProfile(string contactID, ContactItemProfile pro)
        {
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("@contactID", contactID);
            pars.Add("@rank", pro.Rank.ToString());
            pars.Add("@type", pro.Type.ToString());
            pars.Add("@login", pro.Login);
            pars.Add("@value", pro.Value);
            pars.Add("@displayName", pro.DisplayName);
            pars.Add("@firstName", pro.FirstName);
            pars.Add("@lastName", pro.LastName);
            pars.Add("@country", pro.Country);
            pars.Add("@city", pro.City);
            pars.Add("@countryCode", pro.CountryCode);
            pars.Add("@email", pro.Email);
            pars.Add("@isPrimary", pro.Primary.ToString());
            // Ind is left out so SQLite assigns the next value.
            executeCommand("insert into contactItems (contactID, rank, type, login, value, displayName, firstName, lastName, "
                + "country, city, countryCode, email, isPrimary) values (@contactID, @rank, @type, @login, @value, @displayName, "
                + "@firstName, @lastName, @country, @city, @countryCode, @email, @isPrimary);", pars);
        }

        private List<Contact> readContacts(string query, Dictionary<string, string> pars)
        {
            List<Contact> result = new List<Contact>();
            DataTable dt = executeDataQuery(query, pars);
            if (dt == null)
                return result;
            foreach (DataRow row in dt.Rows)
            {
                // The stored id is passed to the constructor so the Contact keeps its database id.
                Contact con = new Contact(row["id"].ToString());
                con.EntryId = row["EntryId"].ToString();
                con.FirstName = row["firstName"].ToString();
                con.LastName = row["lastName"].ToString();
                con.DisplayName = row["displayName"].ToString();
                con.Username = row["username"].ToString();
                con.GroupID = row["groupID"].ToString();
                // Rank is stored as text and converted back to an int here.
                con.Rank = Convert.ToInt32(row["rank"].ToString());
                // Any text other than "True", including an empty value, reads as false.
                con.Deleted = row["deleted"].ToString() == true.ToString();
                con.Ignored = row["ignored"].ToString() == true.ToString();
                con.Unknown = row["unknown"].ToString() == true.ToString();
                con.Synchronized = row["synchronized"].ToString() == true.ToString();
                con.Custom1 = row["custom1"].ToString();
                // Dates come back from the same yyyyMMddHHmmss text that convertDateTimeToSort
                // writes.
                con.DateAdded = decodeToDateTime(row["dateAdded"].ToString());
                con.DateEdited = decodeToDateTime(row["dateEdited"].ToString());
                // One more query per contact, so reading n contacts takes n + 1 queries.
                readProfiles(con);
                result.Add(con);
            }
            return result;
        }

        private void readProfiles(Contact con)
        {
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("@id", con.Id);
            // Casting rank to INTEGER sorts "2" before "10", where text order would put "10"
            // first; rows with equal rank keep insertion order by Ind.
            DataTable dt = executeDataQuery("select * from contactItems where contactID = @id order by cast(rank as INTEGER), Ind;", pars);
            if (dt == null)
                return;
            foreach (DataRow row in dt.Rows)
            {
                ContactItemProfile pro = new ContactItemProfile();
                pro.ContactID = con.Id;
                pro.Type = Convert.ToInt32(row["type"].ToString());
                pro.Login = row["login"].ToString();
                pro.Value = row["value"].ToString();
                pro.DisplayName = row["displayName"].ToString();
                pro.FirstName = row["firstName"].ToString();
                pro.LastName = row["lastName"].ToString();
                pro.Country = row["country"].ToString();
                pro.City = row["city"].ToString();
                pro.CountryCode = row["countryCode"].ToString();
                pro.Email = row["email"].ToString();
                pro.Primary = row["isPrimary"].ToString() == true.ToString();
                // Profiles are appended in query order, so Profiles follows rank, then insertion
                // order.
                con.Profiles.itemAddEnd(pro);
            }
        }

        #endregion

        #region contact status

        /// <summary>
        /// The stored avatar and status line of the contact, or null when none is stored.
        /// </summary>
        public ContactStatus getContactStatus(string contactID)
        {
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("@id", contactID);
            // id is the primary key of contactStatus, so at most one row comes back.
            DataTable dt = executeDataQuery("select avatarLC, avatarPath, statusLine, statusLineTime from contactStatus "
                + "where id = @id;", pars);
            if (dt == null || dt.Rows.Count == 0)
                return null;
            DataRow row = dt.Rows[0];
            // Both dates are decoded from the stored text; the paths and status line are returned
            // as stored.
            return new ContactStatus(contactID, decodeToDateTime(row["avatarLC"].ToString()), row["avatarPath"].ToString(),
                row["statusLine"].ToString(), decodeToDateTime(row["statusLineTime"].ToString()));
        }

        public void updateContactStatus(ContactStatus status)
        {
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("@id", status.ContactID);
            pars.Add("@avatarLC", convertDateTimeToSort(status.AvatarLC));
            pars.Add("@avatarPath", status.AvatarPath);
            pars.Add("@statusLine", status.StatusLine);
            pars.Add("@statusLineTime", convertDateTimeToSort(status.StatusLineTime));
            // insert or replace keys on id, so a contact's second status replaces its whole row
            // rather than merging fields.
            executeCommand("insert or replace into contactStatus (id, avatarLC, avatarPath, statusLine, statusLineTime) "
                + "values (@id, @avatarLC, @avatarPath, @statusLine, @statusLineTime);", pars);
        }

        #endregion
    }
}
