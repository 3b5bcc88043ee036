/*
 * Keeps contact statuses in an in-memory dictionary in front of the SQLite3Contacts store and
 * tells listeners about changes. Each lookup tries the dictionary first and then the database.
 * updateCurrentStatus creates, saves, caches and announces a status, and getStatus falls back to
 * it when neither source has one. Avatar changes go through updateAvatar, and a newer avatar stamp
 * seen in updateCurrentStatus is reported to the getAvatarD callback.
 */
using System;
using System.Collections.Generic;

using RennoZa.Common.Logger;
using RennoZa.Common.DataTypes;
using RennoZa.Common.Enumerations;

namespace RennoZa.Common.Contacts
{
        public class ContactStatusManager
        {
                /// <summary>
                /// Keyed by contact id; entries are added only by updateCurrentStatus and removed
                /// only by deleteStatus.
                /// </summary>
                private Dictionary<string, ContactStatus> statuses = new Dictionary<string, ContactStatus>();
                private SQLite3Contacts db;

                /// <summary>
                /// Событие генерится из класса ContactStatus
                /// </summary>
                public event EventHandler<ContactStatusEventArgs> ContactStatusChanged;

                /// <summary>
                /// Called with the contact id and the new stamp when updateCurrentStatus sees a
                /// stamp newer than the stored one; when this is null, no call is made.
                /// </summary>
                public Action<string, DateTime> getAvatarD;

                public ContactStatusManager()
                {
                        db = SQLite3Contacts.getInstance();
                }

                /// <summary>
                /// Получить статус контакта
                /// </summary>
                /// <param name="contactID"></param>
                /// <returns></returns>
                public ContactStatus getStatus(string contactID)
                {
                        ContactStatus result;
                        // A null id throws ArgumentNullException from the dictionary.
                        if (statuses.ContainsKey(contactID))
                                return statuses[contactID];
                        else
                                result = db.getContactStatus(contactID);

                        // An unknown contact gets an offline status with year-1 stamps and an
                        // empty line, and updateCurrentStatus also saves, caches and announces it.
                        if (result == null)
                                result = updateCurrentStatus(contactID, EnumContactState.escOffline,
                                        new DateTime(1, 1, 1, 1, 1, 1), "", new DateTime(1, 1, 1, 1, 1, 1));

                        return result;
                }

                /// <summary>
                /// Удалить из памяти статус - проводится при удалении друга
                /// </summary>
                /// <param name="contactID"></param>
                public void deleteStatus(string contactID)
                {
                        // Удаляем из памяти статус контакта
                        if (statuses.ContainsKey(contactID))
                                statuses.Remove(contactID);
                }

                /// <summary>
                /// Изменить статус
                /// Вызывается только при изменение Presence !!!
                /// </summary>
                /// <param name="contactID"></param>
                /// <param name="status"></param>
                /// <param name="alc"></param>
                /// <param name="statusLine"></param>
                /// <param name="statusLineTime"></param>
                public ContactStatus updateCurrentStatus(string contactID, EnumContactState status, DateTime alc, string statusLine, DateTime statusLineTime)
                {
                        CommonLogger.Debug("ContactStatusManager, updateCurrentStatus: called");

                        ContactStatus cs = null;
                        if (statuses.ContainsKey(contactID))
                                cs = statuses[contactID];

                        if (cs == null)
                        {
                                CommonLogger.Debug("ContactStatusManager, updateCurrentStatus: found in statuses");
                                // Load or create new status
                                cs = db.getContactStatus(contactID);
                        }

                        if (cs == null)
                        {
                                CommonLogger.Debug("ContactStatusManager, updateCurrentStatus: creating new status");
                                cs = new ContactStatus(contactID); // will be inserted in SqlUpdateCS
                        }

                        // These three fields are overwritten on every call, even when they are
                        // unchanged.
                        cs.Status = status;
                        cs.StatusLine = statusLine;
                        cs.StatusLineTime = statusLineTime;

                        // Узнаем, надо ли обновить аватару контакта
                        bool needCheckAlc = alc.Ticks > cs.AvatarLC.Ticks;
                        // Compares tick counts: a stored stamp of year 1 with any later alc gives
                        // true, so getAvatarD runs before the stored stamp is replaced.
                        if (needCheckAlc && (getAvatarD != null)) getAvatarD(contactID, alc);

                        // The stamp is written whether it is newer or not, so an older alc
                        // replaces a newer stored one.
                        cs.AvatarLC = alc;

                        CommonLogger.Debug("ContactStatusManager, updateCurrentStatus: updating contact status");
                        // Save in DB
                        try
                        {
                                // A save failure is only logged; the status still goes into the
                                // dictionary and the event still fires, so memory and database can
                                // differ.
                                db.updateContactStatus(cs);
                        }
                        catch (Exception exc)
                        {
                                CommonLogger.Warn("ContactStatusManager, updateCurrentStatus: error saving to database", exc);
                        }

                        // A status read from the database or newly created is cached only here.
                        if (!statuses.ContainsKey(contactID))
                        {
                                CommonLogger.Debug("ContactStatusManager, updateCurrentStatus: adding new status");
                                statuses.Add(contactID, cs);
                        }

                        // The handler receives the cached object itself, which later calls modify
                        // in place.
                        if (ContactStatusChanged != null)
                        {
                                CommonLogger.Debug("ContactStatusManager, updateCurrentStatus: calling ContactStatusChanged");
                                ContactStatusChanged(this, new ContactStatusEventArgs(contactID, cs));
                        }

                        CommonLogger.Debug("ContactStatusManager, updateCurrentStatus: finishing");
                        return cs;
                }

                /// <summary>
                /// Изменить аватару
                /// </summary>
                /// <param name="contactID"></param>
                /// <param name="newPath"></param>
                /// <param name="newDate"></param>
                public bool updateAvatar(string contactID, string newPath, DateTime newDate)
                {
                        // Unlike updateCurrentStatus, this neither creates a missing status nor
                        // caches one read from the database, and a database error propagates to
                        // the caller.
                        ContactStatus cs = null;

                        if (statuses.ContainsKey(contactID))
                                cs = statuses[contactID];

                        if (cs == null)
                                cs = db.getContactStatus(contactID);

                        if (cs != null)
                        {
                                // The setter may clear the path if the image cannot be loaded, and
                                // that cleared path is what gets saved and announced.
                                cs.AvatarPath = newPath;
                                db.updateContactStatus(cs);

                                if (ContactStatusChanged != null)
                                {
                                        ContactStatusChanged(this, new ContactStatusEventArgs(contactID, cs));
                                }
                        }

                        // False only when the contact has no status in memory or in the database.
                        return (cs != null);
                }

                /// <summary>
                /// Для принудительного обновления информации по контакту 
                /// </summary>
                /// <param name="contactID"></param>
                public void DoUpdateStatus(string contactID)
                {
                        // For a contact with no stored status, getStatus creates one through
                        // updateCurrentStatus, which already raises the event, so handlers receive
                        // it twice.
                        ContactStatus cs = getStatus(contactID);
                        if (cs != null)
                        {
                                if (ContactStatusChanged != null)
                                {
                                        ContactStatusChanged(this, new ContactStatusEventArgs(contactID, cs));
                                }
                        }
                }
        }
}
