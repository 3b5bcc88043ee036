/*
 * Keeps a local contact store in step with a web API and tells registered clients about changes.
 * `requestContacts` starts a thread that reads the local threads table and hands it to the caller.
 * That thread then asks the server for the user's contacts. Each returned contact is converted and
 * written to the store by `updateContact`, which notifies every client, and then presence
 * subscription and recent-history sync start. Chat messages and history items that match no stored
 * address become "unknown" contacts. `ContactDataModel` presents one stored contact to the view,
 * with its first profile as `MainItem` and the rest in `ContactItems`.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Threading;
using System.Drawing.Imaging;
using GarsaRo.Infrastructure;
using GarsaRo.Infrastructure.Converters;
using RennoZa.Common;
using RennoZa.Common.Chat;
using RennoZa.Common.Contacts;
using RennoZa.Common.DataTypes;
using RennoZa.Common.History;

using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;


namespace GarsaRo.Modules.Contacts
{
    /// <summary>
    /// Shared creation policy gives every importer of either `ContactsManager` or
    /// `IContactsManager` the same instance, so the client list and store reference are common to
    /// all of them.
    /// </summary>
    [Export]
    [Export(typeof(IContactsManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class ContactsManager : IContactsManager
    {
        /// <summary>
        /// Listeners for contact events. The list is read from worker threads, and notifications
        /// loop over a snapshot so that a callback can register or unregister without breaking the
        /// loop.
        /// </summary>
        List<IContactsClient> clients = new List<IContactsClient>();
        /// <summary>
        /// Short application name resolved once in the constructor. `decodePhoneType` checks labels
        /// against it case-insensitively.
        /// </summary>
        private readonly  string AppName;

        private CompositionContainer mCompositionContainer;
        /// <summary>
        /// Stays null until `InitializeManager` runs, so every store-backed member requires that
        /// call first.
        /// </summary>
        private SQLite3Contacts mContactsDB;
        private WindowsModel mWindModel;
        /// <summary>
        /// Resolved from the container the first time a server contact list arrives.
        /// </summary>
        private PelneDex mRennoZa;
        private ICountriesManager mCountMan;
        private IWebApi mWebApi;
        private IRecentsManager mRecentsMan;

        /// <summary>
        /// MEF supplies the container and window model. The container is kept so that
        /// `IUsersManager`, `PelneDex` and `IRecentsManager` can be fetched only when needed.
        /// </summary>
        [ImportingConstructor]
        public ContactsManager(CompositionContainer container, WindowsModel windModel)
        {
            mCompositionContainer = container;
            mWindModel = windModel;

            AppNameConverter appNameConv = new AppNameConverter();
            // Dereferences `windModel.Application`, so construction requires a window model with
            // an application. The resource value passes through `AppNameConverter` before it is
            // cast to string.
            AppName = (string)appNameConv.Convert(mWindModel.Application.TryFindResource("ApplicationNameShort"), typeof(string), null, null);
        }

        public void InitializeManager()
        {
            // Assigns the store used by all the query and update methods below.
            mContactsDB = RennoZa.Common.Contacts.SQLite3Contacts.getInstance();
        }

        public WindowsModel WindModel
        {
            get { return mWindModel; }
            set { mWindModel = value; }
        }

        [Import]
        public ICountriesManager CountMan
        {
            get { return mCountMan; }
            set { mCountMan = value; }
        }

        [Import]
        public IWebApi WebApi
        {
            get { return mWebApi; }
            set { mWebApi = value; }
        }

        /// <summary>
        /// Unlike `CountMan` and `WebApi`, this property is not imported, so it stays null unless
        /// set here or resolved in `resWebApiGetLocal`.
        /// </summary>
        public IRecentsManager RecentsMan
        {
            get { return mRecentsMan; }
            set { mRecentsMan = value; }
        }

        /// <summary>
        /// Runs on the thread started by `requestContacts`. The local list is delivered first, and
        /// only if the caller is still registered. A client that unregistered meanwhile gets
        /// nothing, yet the server sync below still runs.
        /// </summary>
        void getThreadsThreaded(object callerObj)
        {
            IContactsClient caller = callerObj as IContactsClient;

            List<Contact> cons = mContactsDB.getThreadsTable(false);

            if(clients.Contains(caller))
                caller.onContactsReady(cons);

            // The server reply comes back through `resWebApiGetLocal`, so stored contacts are
            // shown before any server data is merged.
            RequestServerContacts();
        }

        private void RequestServerContacts()
        {
            // Looked up on each call rather than imported, so the current user is read at request
            // time.
            IUsersManager usersMan = mCompositionContainer.GetExportedValue<IUsersManager>();
            UserDef user = usersMan.getCurrentUser();

            // Without a logged-in user no request is sent. Subscription and history sync then do
            // not happen either, because they are started only from the reply handler.
            if (user == null)
                return;

            mWebApi.WebApiGetLocal(resWebApiGetLocal, user.UserName, user.UserName, user.Password, "0");
        }

        /// <summary>
        /// Any response code other than 200 ends this sync; the next refresh of the list asks
        /// again with the credentials stored by then.
        /// </summary>
        void resWebApiGetLocal(WebApiResWrapper<List<CTcontact>> wpd)
        {
            //check if unauthorized, the next refresh retries if password changed
            if (wpd.ResCode != 200)
            {
                return;
            }

            // A successful response with no payload also ends the sync before subscription and
            // history requests.
            if (wpd.ResData == null)
                return;


            // Each contact is written and broadcast one at a time, so clients can receive one
            // `onContactUpdate` per server contact.
            foreach (CTcontact con in wpd.ResData)
                updateContact(con);

   
            // PelneDex is resolved lazily from the container. SUBSCRIBE is sent only after the
            // server contacts are stored, so presence requests cover the synced list.
            if (mRennoZa == null)
                mRennoZa = mCompositionContainer.GetExportedValue<PelneDex>();

            mRennoZa.SendSubscribe();

            //Getting recent history server side sync:
            if (mRecentsMan == null)
                mRecentsMan = mCompositionContainer.GetExportedValue<IRecentsManager>();

            // The recent count is refreshed before history is requested from the server.
            mRecentsMan.notifyNewCount();
            mRecentsMan.RequestServerHistory();
        }

        /// <summary>
        /// Reply handler for both set and add requests. The returned contact is stored through
        /// `updateContact`, so the local copy takes the server's id and fields.
        /// </summary>
        void resSetLocal(WebApiResWrapper<CTcontact> res)
        {
            if (res.ResData != null)
                updateContact(res.ResData);

            if (res.ReqAtt != null && res.ReqAtt.ContainsKey("EXISTING_ID"))
            {
                string existingID = (string)res.ReqAtt["EXISTING_ID"];
                
            }
        }

        /// <summary>
        /// Sends only the names, the rank and one item per profile. Other contact fields are not
        /// part of the request.
        /// </summary>
        void updateContactWebApi(Contact con)
        {
            CTcontactChange change = new CTcontactChange();

            change.firstName = con.FirstName;
            change.lastName = con.LastName;
            change.favorite = con.Rank;

            // An id that cannot be converted to an int is sent as 0.
            try { change.id = Convert.ToInt32(con.Id); }
            catch { change.id = 0; }

            change.items = new List<CTitemShort>();
            // Phone value takes priority over login. A profile with both yields only a phone item,
            // and a profile with neither yields no item. The fixed labels use the "n:Type" form
            // that `decodePhoneType` splits at the colon.
            for (int i = 0; i < con.Profiles.Count(); i++)
            {
                var profile = con.Profiles.itemAt(i);

                if (!string.IsNullOrEmpty(profile.Value))
                {
                    var item = new CTitemShort();
                    item.type = (int)EnumPhoneType.PhoneInt;
                    item.label = "1:Mobile";
                    item.countryCode = profile.CountryCode;
                    item.value = profile.Value;

                    change.items.Add(item);
                }
                else if (!string.IsNullOrEmpty(profile.Login))
                {
					var item = new CTitemShort();
					item.countryCode = "";
					item.label = "1:Sip";
					item.type = (int)EnumPhoneType.Sip;
					item.value = profile.Login;

                    change.items.Add(item);
                }
            }

            mWebApi.WebApiSetLocal(resSetLocal, change);
        }

        /// <summary>
        /// Same profile mapping as `updateContactWebApi`, but the payload carries no id. The local
        /// `con.Id` is passed alongside it, and the reply reaches `resSetLocal`.
        /// </summary>
        void addContactWebApi(Contact con)
        {
            var change = new CTcontactAdd();

            change.firstName = con.FirstName;
            change.lastName = con.LastName;
            change.favorite = con.Rank;

            change.items = new List<CTitemShort>();
            for (int i = 0; i < con.Profiles.Count(); i++)
            {
                var Profile = con.Profiles.itemAt(i);

                if (!string.IsNullOrEmpty(Profile.Value))
                {
                    var item = new CTitemShort();
                    item.type = (int)EnumPhoneType.PhoneInt;
                    item.label = "1:Mobile";
                    item.countryCode = Profile.CountryCode;
                    item.value = Profile.Value;

                    change.items.Add(item);
                }
                else if (!string.IsNullOrEmpty(Profile.Login))
                {
                    var item = new CTitemShort();
                    item.countryCode = "";
                    item.label = "1:Sip";
                    item.type = (int)EnumPhoneType.Sip;
                    item.value = Profile.Login;

                    change.items.Add(item);
                }
            }

            mWebApi.WebApiAddLocal(resSetLocal, change, con.Id);
        }

        /// <summary>
        /// Runs synchronously on the calling thread. It writes the contact and then notifies every
        /// registered client with the same object.
        /// </summary>
        public void updateContactThreaded(object objCon)
        {
            DateTime time = DateTime.Now;
            Contact con = objCon as Contact;
                      
            //Update contact to local DB 
            mContactsDB.updateContact(con, true, false);

            //notify all registered clients
            List<IContactsClient> clientsCopy = clients.Select(c => c).ToList();

            foreach (var client in clientsCopy)
                client.onContactUpdate(con);
        }

        void resWebApiDelContact(WebApiResWrapper<int> res)
        {

        }
        #region IContactsManager Members
        /// <summary>
        /// Duplicate registrations are ignored, so each client gets one callback per event.
        /// </summary>
        public void registerClient(IContactsClient client)
        {
            if (!clients.Contains(client))
            {
                clients.Add(client);
            }
        }

        public void unregisterClient(IContactsClient client)
        {
            if (clients.Contains(client))
            {
                clients.Remove(client);
            }
        }

        /// <summary>
        /// One new thread per request. It is a foreground thread by default, so it keeps the
        /// process alive until the local read and the server request call finish. Results arrive
        /// later through `onContactsReady`.
        /// </summary>
        public void requestContacts(IContactsClient caller)
        {
            Thread TGetConThreaded = new Thread(delegate() { getThreadsThreaded(caller); })
            { Name = "ContactsManager_getThreads" };
            TGetConThreaded.Start();
        }


        /// <summary>
        /// Synchronous store reads on the calling thread, with no client notification.
        /// </summary>
        public Contact requestContactOnFly(string contactID)
        {
            return mContactsDB.getContactForID(contactID);
        }

        public List<Contact> requestContactsForAddressOnFly(string address, bool isInt)
        {
            return mContactsDB.getContactsWithAddress(address, isInt);
        }

        public List<Contact> requestUnknownContactsOFly()
        {
            return mContactsDB.getUnknownContacts();
        }

        //must be called on worker thread:
        public Contact addUnknownContactOnFly(string address, bool isInt, string displayName)
        {
            Contact con = new Contact();
            con.Unknown = true;
            con.GroupID = "Unknown";

			// A leading plus is dropped, e.g. "+4912345" becomes "4912345".
			if (displayName.IndexOf("+") == 0)
				displayName = displayName.Substring(1);

			if (string.IsNullOrEmpty(displayName))
			{
				// An empty name falls back to a phone address without its "int" prefix, e.g.
				// "int4912345" gives "4912345".
				if (isInt && address.IndexOf("int") == 0)
					displayName = address.Substring(3);
			}

			con.Username = displayName;
			con.DisplayName = displayName;

			ContactItemProfile item = new ContactItemProfile();
			item.DisplayName = displayName;

			if (isInt)
			{
				// Strips the "int" prefix only when something follows it. An address of exactly
				// "int" is kept whole.
				if (address.IndexOf("int") == 0 && address.Length > 3)
					item.Value = address.Substring(3);
				else
					item.Value = address;

				item.Login = "";
				item.Type = ProfileTypes.PHONEURI;
			}
			else
			{
				item.Login = address;
				item.Value = "";

                item.Type = ProfileTypes.SIPURI;
                // For a SIP address whose name starts with a digit and differs from the address,
                // the name is stored as the value with type 3. For example, address "user1" with
                // name "555" gives Value "555".
                if (!string.IsNullOrEmpty(displayName) && char.IsDigit(displayName, 0) && displayName != address)
                {
                    item.Value = displayName;
                    item.Type = 3;
                }
			}


			con.Profiles.itemAdd(item);

			mContactsDB.updateContact(con, true, false);

            return con;
        }
		/// <summary>
		/// With no match, an unknown contact is created. `cons` keeps its count of 0, so the update
		/// branch is skipped. With matches and a non-empty name, only unknown contacts still
		/// lacking a display name are filled in.
		/// </summary>
		public void addOrUpdateUnknownContact(ChatMessage cm)
		{
			List<Contact> cons = requestContactsForAddressOnFly(cm.Address, cm.AddressInt);
			if (cons.Count == 0 && cons!=null)
			{
				addUnknownContactOnFly(cm.Address, cm.AddressInt, cm.DisplayName);
			}
			if (cons.Count > 0 && !string.IsNullOrEmpty(cm.DisplayName))
			{
				foreach (Contact con in cons)
				{
					if (con.Unknown && string.IsNullOrEmpty(con.DisplayName))
					{
						// Same object as in the list, so the edits below change the looked-up
						// contact directly.
						Contact Existing = con;
						
						Existing.DisplayName = cm.DisplayName;
						Existing.Username = cm.DisplayName;
					
						// Only profiles without a display name are rewritten, and their address is
						// reset from the message's address.
						foreach (ContactItemProfile profile in Existing.Profiles)
						{
							if (string.IsNullOrEmpty(profile.DisplayName))
							{
								profile.DisplayName = cm.DisplayName;

								if (profile.Type == ProfileTypes.PHONEURI)
								{
									profile.Login = "";
									profile.Value = cm.Address;
								}
								else
								{
									profile.Login = cm.Address;
									profile.Value = "";

                                    // Same digit-leading rule as in `addUnknownContactOnFly`,
                                    // applied to the message's name and address.
                                    if (char.IsDigit(cm.DisplayName, 0) && cm.DisplayName != cm.Address)
                                    {
                                        profile.Value = cm.DisplayName;
                                        profile.Type = 3;
                                    }
								}
							}
						}

						// Persisted without notifying clients.
						updateContactOnFly(Existing);
					}
				}
			}
		}
		/// <summary>
		/// History-item counterpart of the chat-message overload. For phone addresses it passes "+"
		/// plus the address as the name, and `addUnknownContactOnFly` strips the plus. Address
		/// "4912345" therefore yields display name "4912345".
		/// </summary>
		public void addOrUpdateUnknownContact(HistoryDataItem hdi)
		{
			List<Contact> cons = requestContactsForAddressOnFly(hdi.Address, hdi.AddressInt);
			if (cons.Count == 0 && cons != null)
			{
				addUnknownContactOnFly(hdi.Address,hdi.AddressInt, hdi.AddressInt? "+"+hdi.Address : hdi.DisplayName);
			}
			if (cons.Count > 0 && !string.IsNullOrEmpty(hdi.DisplayName))
			{
				foreach (Contact con in cons)
				{
					if (con.Unknown && string.IsNullOrEmpty(con.DisplayName))
					{
						Contact Existing = con;
						
						Existing.DisplayName = hdi.DisplayName;
						Existing.Username = hdi.DisplayName;
					
						foreach (ContactItemProfile profile in Existing.Profiles)
						{
							if (string.IsNullOrEmpty(profile.DisplayName))
							{
								profile.DisplayName = hdi.DisplayName;

								if (profile.Type == ProfileTypes.PHONEURI)
								{
									profile.Login = "";
									profile.Value = hdi.Address;
								}
								else
								{
									profile.Login = hdi.Address;
									profile.Value = "";

                                    if (char.IsDigit(hdi.DisplayName, 0) && hdi.DisplayName != hdi.Address)
                                    {
                                        profile.Value = hdi.DisplayName;
                                        profile.Type = 3;
                                    }
								}
							}
						}

						updateContactOnFly(Existing);
					}
				}
			}
		}

        //must be called on worker thread:
        public void updateContactOnFly(Contact con)
        {
            // Same store call as `updateContactThreaded` but with the last flag true, and no
            // client notification.
            mContactsDB.updateContact(con, true, true);
        }

        /// <summary>
        /// Null is ignored. Otherwise the request is sent and the reply handled by `resSetLocal`.
        /// </summary>
        public void updateContactOnServer(Contact con)
        {
            if (con == null)
                return;

            updateContactWebApi(con);
        }

        public void addContactOnServer(Contact con)
        {
            if (con == null)
                return;

            addContactWebApi(con);
        }

        /// <summary>
        /// Maps one server item to a profile. A phone item without login becomes `PHONEURI` with
        /// the trimmed value. A phone item with login keeps both and gets type 3. Any other type
        /// becomes `SIPURI` with the login and an empty value. Only leading spaces are trimmed, and
        /// `item.value` must be non-null in every branch, as must `login` in the SIP branch.
        /// </summary>
        public RennoZa.Common.Contacts.ContactItemProfile createProfileFromCTitem(GarsaRo.Infrastructure.CTitem item)
        {
            RennoZa.Common.Contacts.ContactItemProfile profile = new RennoZa.Common.Contacts.ContactItemProfile();
            profile.City = item.city;
            profile.Country = item.country;
            profile.CountryCode = item.countryCode;
            profile.Email = item.email;
            profile.FirstName = item.firstName;
            profile.Label = item.label;
            profile.LastName = item.lastName;

            if (item.type == (int)EnumPhoneType.PhoneInt)
            {
                if (string.IsNullOrEmpty(item.login))
                {
                    profile.Login = "";
                    profile.Value = item.value.TrimStart(new char[] { ' ' });
                    profile.Type = ProfileTypes.PHONEURI;//phone
                
                    profile.DisplayName = item.value.TrimStart(new char[] { ' ' });;
                }
                else
                {
                    profile.Login = item.login.TrimStart(new char[] { ' ' });
                    profile.Value = item.value.TrimStart(new char[] { ' ' });

                    profile.DisplayName = item.value.TrimStart(new char[] { ' ' });
                    profile.Type = 3;
                }
            }
            else
            {
                profile.Type = ProfileTypes.SIPURI;
                profile.Login = item.login.TrimStart(new char[] { ' ' });
                profile.Value = "";

                profile.DisplayName = item.value.TrimStart(new char[] { ' ' });
            }


            return profile;
        }

        //Decode item label from webapi into usable type:
        public EnumPhoneType decodePhoneType(string phoneType)
        {
            // Falls back to `PhoneInt` for labels of two characters or fewer, and for any label
            // whose parse throws, because the catch below swallows it.
            EnumPhoneType type = EnumPhoneType.PhoneInt;
            // A label containing the application name, in any case, is treated as SIP before any
            // parsing.
            if (phoneType.ToUpperInvariant().Contains(AppName.ToUpperInvariant()))
                return EnumPhoneType.Sip;

            try
            {
                if (phoneType.Length > 2)
                {
                    // Parses the text after the first colon. For example, "1:Sip" gives "Sip",
                    // which is `EnumPhoneType.Sip`. `Enum.Parse` here is case-sensitive and also
                    // accepts numeric text.
                    int i = phoneType.IndexOf(":");
                    if (i >= 0 && i < phoneType.Length + 1)
                        type = (EnumPhoneType)Enum.Parse(typeof(EnumPhoneType), phoneType.Substring(i + 1));
                    else
                        type = (EnumPhoneType)Enum.Parse(typeof(EnumPhoneType), phoneType);
                }
            }
            catch { }

            return type;
        }

        /// <summary>
        /// An id that cannot be converted to an int ends the method before any client is notified
        /// or the store changes. Otherwise clients are told first, the local row is kept but marked
        /// unknown, and then the server delete is sent.
        /// </summary>
        public void deleteContact(string conID)
        {
            var pointDel = new CTcontactDelete();
            try
            {
                pointDel.id = Convert.ToInt32(conID);
            }
            catch
            {
                return;
            }

            //notify all registered clients
            List<IContactsClient> clientsCopy = clients.Select(c => c).ToList();
            foreach (var client in clientsCopy)
            {
                client.onContactRemove(conID);
            }

            mContactsDB.setContactAsUnknown(conID);

            WebApi.WebApiDelLocal(resWebApiDelContact, pointDel);
        }

        /// <summary>
        /// Stores one server contact under its server id and notifies clients through
        /// `updateContactThreaded`.
        /// </summary>
        public void updateContact(CTcontact con)
        {
            Contact Existing = null;

            string address = "";
            bool isInt = false;
            // The lookup address comes from the last item only. For items [phone "123", SIP login
            // "u1"], address is "u1" with `isInt` false. With no items, the address stays "".
            foreach (CTitem item in con.items)
            {
                if (item.type == (int)EnumPhoneType.PhoneInt)
                {
                    address = item.value;
                    isInt = true;
                }
                else
                {
                    address = item.login;
                    isInt = false;
                }
            }

            var cons = mContactsDB.getContactsWithAddress(address, isInt);
            var unknownID = "";
            if (cons != null)
            {
                foreach (var cont in cons)
                {
                    if (cont.Unknown)
                        unknownID = cont.Id;
                }
            }
            // An unknown contact with the same address is re-keyed to the server id, so the save
            // below writes over that row under the same id. With several unknown matches, the last
            // one is used.
            if (!string.IsNullOrEmpty(unknownID))
            {
                mContactsDB.updateContactID(unknownID, con.id.ToString());
            }
            

            Contact saveCon;

            if (Existing == null)
                saveCon = new Contact(con.id.ToString());
            else
            {
                //take existing contact create new and merge profiles:
                saveCon = new Contact(Existing);
                saveCon.Profiles.Clear();

                string curDisplay = saveCon.DisplayName;
            }

            saveCon.FirstName = con.firstName;
            saveCon.LastName = con.lastName;

            // With no names at all, the first item's value becomes the last name, so the display
            // shows the number.
            if (string.IsNullOrEmpty(con.firstName) && string.IsNullOrEmpty(con.lastName) && con.items.Count > 0)
            {
                saveCon.LastName = con.items[0].value;
            }

            saveCon.Rank = con.favorite;

            // Joins with a space only when both parts exist, e.g. "Ann" and "Lee" give "Ann Lee",
            // and "" and "Lee" give "Lee".
            string display = "";
            if (!string.IsNullOrEmpty(saveCon.FirstName))
                display += saveCon.FirstName;

            display += !string.IsNullOrEmpty(display) && !string.IsNullOrEmpty(saveCon.LastName) ? " " : "";
            display += saveCon.LastName;

            saveCon.DisplayName = display;
            saveCon.Custom1 = "";

            int rank = 0;

            // Profiles keep server order with ranks 0, 1, 2…, and each one is tagged with the
            // server id.
            for (int i = 0; i < con.items.Count; i++)
            {
                ContactItemProfile item = createProfileFromCTitem(con.items[i]);
                item.ContactID = con.id.ToString();
                item.Rank = rank++;

                saveCon.Profiles.itemAddEnd(item);
            }

            // Marked synchronized and not deleted, stamped with the current time, then written and
            // broadcast.
            saveCon.Deleted = false;
            saveCon.Synchronized = true;
            saveCon.DateEdited = DateTime.Now;

            updateContactThreaded(saveCon);
        }
        #endregion
    }
    #region data models
    /// <summary>
    /// Non-shared, so each import gets a fresh model. `MainItem` is filled by MEF import, so an
    /// instance built outside the container has a null `MainItem`, and `updateData` would then
    /// throw.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class ContactDataModel : NotificationObject
    {
        private string mContactID = "";

        private string mDisplayName = "Unknown";
        private bool mHasItems;
        private string mFirstName = "";
        private string mLastName = "";
        private bool mKnown;
        private bool mUnknown;

        private Contact mBaseContact;
        private bool mIsFav;
        private bool mIsNotFav = true;

        private ContactItemDataModel mMainItem;

        /// <summary>
        /// Holds every profile after the first. The first one lives in `MainItem`.
        /// </summary>
        ObservableCollection<ContactItemDataModel> mContactItems = new ObservableCollection<ContactItemDataModel>(); 
        #region db -> model
        /// <summary>
        /// Rebuilds the model from a stored contact. With three profiles, `MainItem` takes profile
        /// 0 and `ContactItems` gets two entries, so `HasItems` is true. With one profile,
        /// `HasItems` is false.
        /// </summary>
        public void updateData(Contact con)
        {
            BaseContact = con;

            ContactID = con.Id;
            DisplayName = con.DisplayName;
            FirstName = con.FirstName;
            Unknown = con.Unknown;
			LastName = con.LastName;

			// The first name falls back to the display name, so the view always has something to
			// show there.
			if (string.IsNullOrEmpty(FirstName))
				FirstName = DisplayName;
            // The two flags are opposite only for ranks of zero or more. A negative rank leaves
            // both false.
            IsFav = con.Rank>0;
            IsNotFav = con.Rank == 0;

            bool hasMainItem = con.Profiles.Count() > 0;
            ContactItems.Clear();

            if (hasMainItem)
                MainItem.updateItem(con.Profiles.itemAt(0), con);
            else
                MainItem.ClearItem();

            for (int i = 1; i < con.Profiles.Count(); i++)
            {
                ContactItemProfile item = con.Profiles.itemAt(i);

                var itemNew = new ContactItemDataModel();
                itemNew.updateItem(item, con);


                ContactItems.Add(itemNew);
            }

            HasItems = ContactItems.Count > 0;
        }

        /// <summary>
        /// Applies the same status to the main item and every extra item.
        /// </summary>
        public void updatePresence(ContactStatus status)
        {
            mMainItem.updatePresence(status);

            foreach (ContactItemDataModel conItemDm in ContactItems)
            {
                conItemDm.updatePresence(status);
            }
        }
        #endregion
        #region model -> view
        public bool HasItems
        {
            get { return mHasItems; }
            set
            {
                mHasItems = value;
                RaisePropertyChanged(() => HasItems);
            }
        }

        /// <summary>
        /// Raises no change notification, unlike most properties here.
        /// </summary>
        public string ContactID
        {
            get { return mContactID; }
            set { mContactID = value; }
        }

        public string DisplayName
        {
            get { return mDisplayName; }
            // Raises a notification only on an actual change, as `LastName` does. The other
            // setters raise one on every assignment.
            set
            {
                if (mDisplayName != value)
                {
                    mDisplayName = value;
                    RaisePropertyChanged(() => DisplayName);
                }
            }
        }

        public bool Known
        {
            get { return mKnown; }
            set
            {
                mKnown = value;
                RaisePropertyChanged(() => Known);
            }
        }

        /// <summary>
        /// Also sets `Known` to the inverse, keeping the two flags opposite.
        /// </summary>
        public bool Unknown
        {
            get { return mUnknown; }
            set
            {
                mUnknown = value;
                RaisePropertyChanged(() => Unknown);
                Known = !value;
            }
        }

        public string FirstName
        {
            get { return mFirstName; }
            set
            {
                mFirstName = value;
                RaisePropertyChanged(() => FirstName);
            }
        }

        public string LastName
        {
            get { return mLastName; }
            set
            {
                if (mLastName != value)
                {
                    mLastName = value;
                    RaisePropertyChanged(() => LastName);
                }
            }
        }

        public Contact BaseContact
        {
            get { return mBaseContact; }
            set { mBaseContact = value; }
        }

        public bool IsFav
        {
            get { return mIsFav; }
            set
            {
                mIsFav = value;
                RaisePropertyChanged(() => IsFav);
            }
        }

        public bool IsNotFav
        {
            get { return mIsNotFav; }
            set {
                mIsNotFav = value;
                RaisePropertyChanged(() => IsNotFav);
            }
        }

        /// <summary>
        /// Computed on each read and never raises its own change notification, so bindings refresh
        /// only when something else triggers them.
        /// </summary>
        public bool IsSip
        {
            get
            {
                if (mMainItem != null && mMainItem.HasSip)
                    return true;

                if (ContactItems == null)
                    return false;

                foreach (var dm in ContactItems)
                {
                    if (dm.HasSip)
                        return true; 
                }
                
                return false;
            }
        }

        /// <summary>
        /// Exact, case-sensitive comparison of SIP addresses. It requires `MainItem` to be
        /// non-null.
        /// </summary>
        public bool ContainsSip(string sipID)
        {
            if (mMainItem.HasSip && mMainItem.AddrSip == sipID)
                return true;

            foreach (var pmodel in mContactItems)
            {
                if (pmodel.HasSip && pmodel.AddrSip == sipID)
                    return true;
            }

            return false;

        }

        [Import]
        public ContactItemDataModel MainItem
        {
            get { return mMainItem; }
            set
            {
                mMainItem = value;
                RaisePropertyChanged(() => MainItem);
            }
        }


        public ObservableCollection<ContactItemDataModel> ContactItems
        {
            get { return mContactItems; }
        }
        #endregion
    }

    #endregion
}
