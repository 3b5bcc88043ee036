/*
 * Keeps contact presence for registered clients. A lock-guarded in-memory cache of ContactStatus
 * by contact ID is filled from the SQLite contacts store on first lookup. updatePresence decodes a
 * presence line and queues updateCurrentStatus on the thread pool. That method merges each new
 * status into the cached object, saves it and notifies every client. It also asks the web API for
 * an avatar when the server's avatar time is later. resGetAvatar saves the reply under the user
 * data folder and passes it on to updateAvatar. InitializeManager must run before any DB use,
 * because contactsDB is null until then.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.Concurrent;
using System.Threading;

using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;

using System.Drawing;

using RennoZa.Common.Logger;
using RennoZa.Common.Contacts;

using GarsaRo.Infrastructure;
using GarsaRo.Infrastructure.Converters;
using System.Windows;


namespace GarsaRo.Modules.Contacts
{
    /// <summary>
    /// With the shared creation policy, importers under either contract get one instance per
    /// container, so the cache and the client list are common to all of them.
    /// </summary>
    [Export]
    [Export(typeof(IPresenceManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class PresenceManager : IPresenceManager
    {
        // members
        private readonly String AppName;

        private CompositionContainer mCompositionContainer;
        private WindowsModel mWindModel;
        private SQLite3Contacts contactsDB;

        /// <summary>
        /// ConcurrentBag accepts adds from several threads without a lock. unregisterClient
        /// replaces the whole bag rather than removing from it.
        /// </summary>
        protected ConcurrentBag<IPresenceClient> clients = new ConcurrentBag<IPresenceClient>();

        private IWebApi mWebApi;
        private IUsersManager mUsersManager;
        private ApplicationData mApplicationData;
        private IPresenceDecoder mPresenceDecoder;

        private TimeSpan wSum = TimeSpan.Zero;

        // statusMem sould be accessed in disposable manner!
        private Dictionary<String, ContactStatus> statusMem = new Dictionary<String, ContactStatus>();
        /// <summary>
        /// Every access to statusMem takes the writer lock, so lookups run one at a time, including
        /// the DB read on a cache miss.
        /// </summary>
        private ReaderWriterLock _lock = new ReaderWriterLock();

        // ctor
        [ImportingConstructor]
        public PresenceManager(CompositionContainer container,
                               WindowsModel windModel)
        {
            mCompositionContainer = container;
            mWindModel = windModel;
            AppNameConverter c = new AppNameConverter();
            // The short application name comes from the ApplicationNameShort resource through
            // AppNameConverter. resGetAvatar later passes it to StringCipher.EncryptPath to name
            // avatar files.
            AppName = (string)c.Convert((string)mWindModel.Application.TryFindResource("ApplicationNameShort"), typeof(string), null, null);
        }

        // methods
        public void InitializeManager()
        {
            // contactsDB is used by getContactStatus on a cache miss, by updateCurrentStatus, by
            // updateAvatar and by getPresenceForIdOnFly, so this call must come first.
            contactsDB = SQLite3Contacts.getInstance();
        }

        // getters/setters
        public WindowsModel WindModel
        {
            get { return mWindModel; }
            set { mWindModel = value; }
        }

        [Import]
        public IWebApi WebApi
        {
            get { return mWebApi; }
            set { mWebApi = value; }
        }

        /// <summary>
        /// MEF can import into this private, setter-only property. The value is used only for the
        /// call in updateCurrentStatus.
        /// </summary>
        [Import]
        private IUsersManager UsersManager
        {
            set { mUsersManager = value; }
        }


        [Import]
        public ApplicationData ApplicationData
        {
            get { return mApplicationData; }
            set { mApplicationData = value; }
        }

        [Import]
        public IPresenceDecoder PresenceDecoder
        {
            get { return mPresenceDecoder; }
            set { mPresenceDecoder = value; }
        }

        // functions
        protected IPresenceClient[] getClientsList()
        {
            // Returns a snapshot array, which later adds or a rebuilt bag do not change.
            IPresenceClient[] res = this.clients.ToArray<IPresenceClient>();
            return res;
        }

        /// <summary>
        /// General function to get contact status for requested contact
        /// It loads status via DB manager fast
        /// so it is CoC completition model
        /// </summary>
        /// <param name="contactID">Requested Contact ID</param>
        /// <returns>null if call failed</returns>
        public ContactStatus getContactStatus(String contactID)
        {
            // A null or empty ID returns null without taking the lock.
            if (String.IsNullOrEmpty(contactID))
            {
                return null;
            }
            else
            {
                // check is there contact status in memory
                _lock.AcquireWriterLock(-1);
                // The cached object itself is returned. Callers that change it, as
                // updateCurrentStatus and updateAvatar do, change what every later lookup sees.
                if (this.statusMem.ContainsKey(contactID))
                {
                    var res = this.statusMem[contactID];
                    _lock.ReleaseWriterLock();
                    return res;
                }
                else
                {
                    // The DB read runs inside the lock; if it throws, the lock is released before
                    // the exception goes on, so later callers are not blocked.
                    ContactStatus status;
                    try
                    {
                        status = this.contactsDB.getContactStatus(contactID);
                    }
                    catch
                    {
                        _lock.ReleaseWriterLock();
                        throw;
                    }
                    // A contact with no stored status gets a new ContactStatus with an empty
                    // AvatarPath, and it is cached. A non-empty ID therefore yields null only if
                    // the DB read throws.
                    if (status == null)
                    {
                        status = new ContactStatus(contactID);
                        status.AvatarPath = "";
                    }

                    // The key cannot already exist here, because the check and the Add happen
                    // under the same writer lock.
                    statusMem.Add(contactID, status);
                    _lock.ReleaseWriterLock();

                    return status;
                }
            }
        }
        public void deleteStatus(String contactID)
        {
          
        }

        private void resGetAvatar(WebApiResWrapper<Bitmap> av)
        {
            // Any result code other than 200 is dropped, with nothing saved and no client
            // notified.
            if (av.ResCode != 200)
            {
                return;
            }
            else
            {
                object tmp;

                String retID = "";
                // If SIPID is missing or not a string, retID stays empty.
                if (av.ReqAtt.TryGetValue("SIPID", out tmp) && tmp is String)
                {
                    retID = tmp as String;
                }

                DateTime retLC;
                if (av.ReqAtt.TryGetValue("ALC", out tmp))
                {
                    // ALC is expected as a boxed Int64 tick count. Without it, the current UTC
                    // time becomes the avatar time.
                    Int64 ticks = (Int64)tmp;
                    retLC = new DateTime(ticks);
                }
                else
                {
                    retLC = DateTime.UtcNow;
                }

                Bitmap img = av.ResData;

                // save avatar to file
                String db = Path.Combine(mApplicationData.UserDataPath, "Avatars");
                // The Avatars folder is created on the first saved avatar.
                if (!System.IO.Directory.Exists(db))
                {
                    System.IO.Directory.CreateDirectory(db);
                }

                // The file name is derived from the contact ID and AppName by
                // StringCipher.EncryptPath, with ".jpg" appended.
                String avatarName = StringCipher.EncryptPath(retID, AppName);
                String avatarPath = Path.Combine(db, avatarName + ".jpg");

                try
                {
                    // An existing file at the path is deleted before Save writes the new image.
                    if (System.IO.File.Exists(avatarPath))
                    {
                        CommonLogger.Debug("MainForm.WeApi, resAddContactAvatar(WebProgressData): deleting old file", null);
                        System.IO.File.Delete(avatarPath);
                    }
                    CommonLogger.Debug("MainForm.WeApi, resAddContactAvatar(WebProgressData): saving new file", null);
                    
                    img.Save(avatarPath);

                    CommonLogger.Debug("MainForm.WeApi, resAddContactAvatar(WebProgressData): dstatusManager.updateAvatar() calling", null);
                }
                catch
                {
                    // If deleting or saving fails, updateAvatar is skipped, so the cached path
                    // stays as it was and clients are not notified.
                    return;
                }

                // Reached only after a successful save. The cached status takes the new path and
                // clients are notified.
                updateAvatar(retID, avatarPath, retLC);
            }
        }

        // methods

        /// <summary>
        /// General function to retrieve avatar from Lanmenia
        /// This function never got called from UI thread
        /// So there are no MethodInvocation issues
        /// </summary>
        /// <param name="csObj">Object is List of ContactStatus</param>
        public void updateCurrentStatus(object csObj)
        {
            // csObj is the state object of the thread-pool item that updatePresence queued.
            List<ContactStatus> statuses = csObj as List<ContactStatus>;
            foreach(var newStatus in statuses)
            {
                CommonLogger.Debug("ContactStatusManager, updateCurrentStatus: called", null);

                // get old status
                ContactStatus status = getContactStatus(newStatus.ContactID);
                // getContactStatus yields null only for a null or empty ContactID. That ends the
                // whole method, so the remaining entries in the list are not processed.
                if (status == null)
                {
                    return;
                }

                // we have new status object
                // update status object

                status.Status = newStatus.Status;
                status.StatusLine = newStatus.StatusLine;
                status.StatusLineTime = newStatus.StatusLineTime;

                DateTime newLC = newStatus.AvatarLC;
                // A download is requested only when the server's avatar time is strictly later
                // than the cached one. For example, cached ticks of 100 with new ticks of 150
                // trigger a request, while equal ticks do not.
                if (newLC.Ticks > status.AvatarLC.Ticks)
                {
                    // status file is not updated. need to recieve it from the server
                    this.mUsersManager.getCurrentUser();
                    this.mWebApi.WebApiGetAvatar(this.resGetAvatar, status.ContactID, newStatus.AvatarLC);
                }

                // drop local avatar if server said so
                if (newStatus.AvatarLC.Year < 1950)
                {
                    // This branch runs for any AvatarLC with a year below 1950, such as
                    // default(DateTime) with year 1. A non-empty cached path has its file deleted,
                    // and a failed delete is only logged.
                    if (!String.IsNullOrEmpty(status.AvatarPath))
                    {
                        try
                        {
                            CommonLogger.Debug("PresenceManager, updateCurrentStatus: trying to delete avatar", null);
                            System.IO.File.Delete(status.AvatarPath);
                            CommonLogger.Debug("PresenceManager, updateCurrentStatus: deleting avatar succed", null);

                        }
                        catch
                        {
                            CommonLogger.Warn("PresenceManager, updateCurrentStatus: deleting avatar NOT succed", null);
                        }
                    }
                    // The path is cleared even when deleting the file failed.
                    status.AvatarPath = "";
                }

                // set new local avatar state
                status.AvatarLC = newStatus.AvatarLC;

                // save updates to DB
                CommonLogger.Debug("ContactStatusManager, updateCurrentStatus: updating contact status", null);

                // Saves the merged object, including the new AvatarLC, before any client is
                // notified.
                this.contactsDB.updateContactStatus(status);

                // Presence is updated - all client will be notified       
                processPresence(status);
            }
        }

        /// <summary>
        /// Process presence thru managers and GUI
        /// </summary>
        /// <param name="status"></param>
        public void processPresence(ContactStatus status)
        {
            /// нужно вызывать всеx клиентов независимо от того где был проиходен апдет en masse
            /// updateAv or Presence
            updatePresenceThreaded(status);
        }

        /// <summary>
        /// Function to set new avatar path
        /// Updates avatar only (solely)
        /// </summary>
        /// <param name="contactID">id of a contact</param>
        /// <param name="newPath">path of a new avatar</param>
        /// <param name="newDate">date of action</param>
        /// <returns></returns>
        public bool updateAvatar(String contactID, String newPath, DateTime newDate)
        {
            // Works on the cached object, so the new AvatarPath is seen by later lookups. The DB
            // is written only when the path changed, but clients are notified either way.
            ContactStatus status = getContactStatus(contactID);
            if (status != null)
            {
                // really modify status?
                if (status.AvatarPath != newPath)
                {
                    // save local values and to DB

                    status.AvatarPath = newPath;

                    this.contactsDB.updateContactStatus(status);
                }

                // notify changes
                processPresence(status);

                // return success
                return true;
            }
            else
            {
                // Failed to find contact status
                // Sinalate to caller to call updateCurrentStatus()
                return false;
            }
        }

        /// <summary>
        /// Runs on the thread started by requestPresence. An empty address is answered with a
        /// placeholder status, and the client is called only if it is registered at that moment.
        /// </summary>
        protected void requestPresenceThreaded(IPresenceClient client, String address)
        {
            ContactStatus cStatus;
            if (String.IsNullOrEmpty(address))
            {
                cStatus = new ContactStatus("__empty");
            }
            else
            {
                cStatus = getContactStatus(address);
                if (cStatus == null)
                {
                    cStatus = new ContactStatus(address);
                }
            }

            IPresenceClient[] target = this.getClientsList();
            if (clients.Contains(client))
            {
                CommonLogger.Debug("PresenceManager, requestPresenceThreaded:  calling client onStatusUpdate", null);
                client.onStatusUpdate(cStatus);
            }
        }

        /// <summary>
        /// Calls each client in turn on the caller's thread, which for updateCurrentStatus is a
        /// thread-pool thread. A client that throws ends the loop, so the clients after it miss
        /// this update.
        /// </summary>
        protected void updatePresenceThreaded(ContactStatus status)
        {
            foreach (var client in this.clients)
            {
                client.onStatusUpdate(status);
            }
        }

        public void registerClient(IPresenceClient client)
        {
            // Contains scans the bag by Equals, and checking first keeps one entry per client.
            if (!this.clients.Contains(client))
            {
                try
                {
                    this.clients.Add(client);
                    CommonLogger.Debug("PresenceManager, registerCLient: client succesfully added", null);
                }
                catch(Exception e)
                {
                    CommonLogger.Warn("PresenceManager, registerCLient: client adding error", e);
                }
            }
        }

        /// <summary>
        /// The field is swapped to a new bag without this client. A loop already running over the
        /// old bag finishes with the old contents.
        /// </summary>
        public void unregisterClient(IPresenceClient client)
        {
            if (this.clients.Contains(client))
            {
                try
                {
                    // The bag has no keyed removal, so it is rebuilt without this client.
                    this.clients = new ConcurrentBag<IPresenceClient>(this.clients.Where(c => c != client));
                    CommonLogger.Debug("PresenceManager, registerCLient: client succesfully removed", null);
                }
                catch (Exception e)
                {
                    CommonLogger.Warn("PresenceManager, registerCLient: client removing error", e);
                }
            }
        }

        public void requestPresence(IPresenceClient client, String address)
        {
            // Each request gets its own new thread. The answer reaches the client through
            // onStatusUpdate, not as a return value.
            Thread wThread = new Thread(() => requestPresenceThreaded(client, address));
            wThread.Name = "PresenceManager_requestPresence";
            wThread.Start();
        }

        /// <summary>
        /// Returns the cached ContactStatus typed as Object, or null for a null or empty address.
        /// </summary>
        public Object getPresenceOnFly(String address)
        {
            return this.getContactStatus(address);
        }

        public Object getPresenceForIdOnFly(String conID)
        {
            Contact contact = this.contactsDB.getContactForID(conID);
            // The first profile's login is used as the presence address. A missing contact, no
            // profiles or an empty login each give a new ContactStatus built from the contact ID.
            if (contact != null && contact.Profiles.Count() > 0)
            {
                String adr = contact.Profiles.itemAt(0).Login;
                if (!String.IsNullOrEmpty(adr))
                {
                    return this.getPresenceOnFly(adr);
                }
                else
                {
                    return new ContactStatus(conID);
                }
            }
            else
            {
                return new ContactStatus(conID);
            }
        }

        public void updatePresence(Object status)
        {
            // Input that is not a string is ignored.
            if (!(status is String))
            {
                return;
            }

            String presenceLine = status as String;
            List<ContactStatus> statuses = this.mPresenceDecoder.DecodePresenceLine(presenceLine) as List<ContactStatus>;
            // The merge runs on a thread-pool thread, so this method returns at once.
            // updateCurrentStatus receives the decoded list as its state object.
            ThreadPool.QueueUserWorkItem(new WaitCallback(this.updateCurrentStatus), statuses);
        }

    }

}
