/*
 * Shared MEF part that caches the signed-in user's definition, profile data, avatar and status
 * line, and pushes changes to registered IUserClient objects. Requests go to IWebApi with a
 * callback. Profile and password requests store the asking client in reqQueue under the request ID
 * the call returns, so the callback can find who asked. Most broadcasts run on a new thread over a
 * copy of the client list taken under its lock. Avatar, profile and password updates report
 * progress through ShowProgressView. The presence manager delivers the user's own presence changes
 * to onStatusUpdate, which refreshes the status and fetches or loads the avatar.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using RennoZa.App;
using RennoZa.Common;
using GarsaRo.Infrastructure;
using Microsoft.Practices.Prism.ViewModel;
using System.Threading;
using RennoZa.Common.DataTypes;
using RennoZa.Common.Contacts;
using System.IO;
using System;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.ComponentModel.Composition.Hosting;


namespace GarsaRo.Modules.User
{
    [Export(typeof(IUserManager)), PartCreationPolicy(CreationPolicy.Shared)]
    public class UserManager : NotificationObject, IUserManager, IPresenceClient
    {
        /// <summary>
        /// Read at each use: PelneDex starts AppCenter, possibly after this manager is composed.
        /// </summary>
        AppCenter appCe { get { return AppCenter.Instance; } }
        /// <summary>
        /// Supplies UserDataPath, the folder where setUserAvatar saves the resized avatar before
        /// uploading it.
        /// </summary>
        ApplicationData mAppData;
        private WindowsModel mWindModel;
        PelneDex mRennoZa;
        IWebApi mWebApi;

        /// <summary>
        /// Overlay whose flags, texts and timeout ShowProgressView fills in for each avatar,
        /// profile or password operation.
        /// </summary>
        UserProgressViewModel mProgressModel;
        /// <summary>
        /// Only its ShadowVisible flag is used: it is set by ShowProgressView and cleared by
        /// HideProgressView.
        /// </summary>
        UserProfileViewModel mProfileModel;

        /// <summary>
        /// The presence source; assigning it registers this manager, which then receives presence
        /// changes through onStatusUpdate.
        /// </summary>
        private IPresenceManager mPresMan;

        /// <summary>
        /// Registered listeners; the list also serves as the lock object for register, unregister
        /// and ClientsSnapshot.
        /// </summary>
        private List<IUserClient> clients = new List<IUserClient>();

        /// <summary>
        /// Maps the request ID returned by IWebApi to the client waiting for that response, for
        /// profile and password requests. The dictionary is also the lock that keeps a callback
        /// from running its lookup before the ID has been added.
        /// </summary>
        private Dictionary<Int32, IUserClient> reqQueue = new Dictionary<int, IUserClient>();

        ContactStatus userStatus;
        /// <summary>
        /// Set only by SetUserData; while it is null RequestUserDef sends nothing. onStatusUpdate
        /// compares each presence ContactID with its UserName.
        /// </summary>
        UserDef currentUser;
        /// <summary>
        /// Cached profile; while null, RequestUserProfile asks the WebApi, and afterwards it is
        /// served from here. It is replaced by a successful profile response and by a successful
        /// personal-data upload.
        /// </summary>
        CTpresonalData userData;
        /// <summary>
        /// Last image passed to updateUserAvatar; null after an avatar removal, in which case
        /// RequestUserAvatar answers nothing.
        /// </summary>
        BitmapSource avatar;
        /// <summary>
        /// Null until the first status update; RequestUserStatus sends it even then.
        /// </summary>
        string statusLine;

        /// <summary>
        /// Path of the most recently saved upload; resWebApiSetAvatar applies a response only when
        /// its file name equals this value.
        /// </summary>
        private string lastAvatarPath = "";

        // ctor
        [ImportingConstructor]
        public UserManager()
        {
        }

        [Import]
        ApplicationData AppData
        {
            set { this.mAppData = value; }
        }

        [Import]
        public WindowsModel WindModel
        {
            set { this.mWindModel = value; }
            get { return this.mWindModel; }
        }

        [Import]
        PelneDex RennoZa
        {
            set { mRennoZa = value; }
        }


        [Import]
        public IWebApi WebApi 
        {
            set { this.mWebApi = value; }
            get { return this.mWebApi; }
        }

        [Import]
        public UserProgressViewModel ProgressModel
        {
            set
            {
                mProgressModel = value;
                // Lets the progress view's hide action run HideProgressView, which clears the
                // profile page shadow.
                mProgressModel.ProgressViewHide = new Action(HideProgressView);
            }
            get { return mProgressModel; }
        }

        [Import]
        public UserProfileViewModel ProfileModel
        {
            set 
            { 
                mProfileModel = value;
            }
            get { return mProfileModel; }
        }

        [Import]
        public IPresenceManager PresMan
        {
            set
            {
                mPresMan = value;
                // Registration happens as soon as composition assigns this property.
                mPresMan.registerClient(this);
            }
            get { return mPresMan; }
        }



        /// <summary>
        /// Adding a client already present does nothing, so each client is notified once per
        /// broadcast.
        /// </summary>
        public void registerUserClient(IUserClient client)
        {
            lock (clients)
            {
                if (!clients.Contains(client))
                {
                    clients.Add(client);
                }
            }
        }

        /// <summary>
        /// Removing a client that is not registered does nothing.
        /// </summary>
        public void unregisterUserClient(IUserClient client)
        {
            lock (clients)
            {
                if (clients.Contains(client))
                {
                    clients.Remove(client);
                }
            }
        }

        /// <summary>
        /// A copy of the clients taken under the lock, for the broadcasts that run on other threads
        /// while clients register or unregister.
        /// </summary>
        private IUserClient[] ClientsSnapshot()
        {
            lock (clients)
            {
                return clients.ToArray();
            }
        }

        /// <summary>
        /// Has an empty body; the manager's state comes from the imports, SetUserData and the
        /// WebApi callbacks.
        /// </summary>
        public void InitializeManager()
        {
        }

        /// <summary>
        /// Removes the waiting client from reqQueue, then, only for code 200 with data, caches the
        /// profile and passes it to that one client on the callback's thread. On any other code the
        /// entry is still removed and the client gets no reply.
        /// </summary>
        private void resWebAPiProfile(WebApiResWrapper<CTpresonalData> resData)
        {

            IUserClient c;
            // Each response matches a request added by RequestUserProfile, which holds the lock
            // until its ID is in the queue.
            lock (reqQueue)
            {
                c = reqQueue[resData.ReqID];

                reqQueue.Remove(resData.ReqID);
            }

            if (resData.ResCode == 200 && resData.ResData != null)
            {
                userData = resData.ResData;    
                c.onUserProfileUpdate(userData);    
            }
        }

        /// <summary>
        /// Gives no reply while no user is set; otherwise the client is called on a new thread.
        /// </summary>
        public void RequestUserDef(IUserClient client)
        {
            if (currentUser == null)
                return;

            var thread = new Thread(new ThreadStart(() =>
            {
                client.onUserDefUpdate(currentUser);
            }));
            
            thread.Start();
        }

        /// <summary>
        /// While no profile is cached, each call sends its own request, so two calls before the
        /// first response produce two requests, each with its own client entry.
        /// </summary>
        public void RequestUserProfile(IUserClient client)
        {
            if (userData == null)
            {
                // The ID is added after the call returns; the lock keeps a fast response waiting
                // until its client is in the queue.
                lock (reqQueue)
                {
                    Int32 reqID = mWebApi.WebApiProfile(new Action<WebApiResWrapper<CTpresonalData>>(resWebAPiProfile), "");
                    reqQueue.Add(reqID, client);
                }
            }
            else
            {
                
                // Cached profile, delivered on a new thread so the caller returns at once.
                var thread = new Thread(new ThreadStart(() =>
                {
                    client.onUserProfileUpdate(userData);
                }));
 
                thread.Start();
            }
        }


        /// <summary>
        /// Sends nothing while no avatar is cached, for example after the avatar was removed.
        /// </summary>
        public void RequestUserAvatar(IUserClient client)
        {
            if( avatar != null )
            {
                var thread = new Thread(new ThreadStart(() =>
                {
                    client.onAvatarUpdate(avatar);
                }));
                
                thread.Start();
            }
        }

        /// <summary>
        /// Always answers, with a null line if no status has been set yet.
        /// </summary>
        public void RequestUserStatus(IUserClient client)
        {
            var thread = new Thread(new ThreadStart(() =>
            {
                client.onStatusUpdate(statusLine);
            }));
            thread.Start();
        }


        /// <summary>
        /// The thread sends the parameter value to each client in the copy; clients registered
        /// after the copy is taken miss this broadcast but can call RequestUserDef.
        /// </summary>
        public void SetUserData(UserDef currentUser)
        {
            this.currentUser = currentUser;


            Thread t = new Thread(new ThreadStart(() =>
            {
                foreach (var c in ClientsSnapshot())
                {
                    c.onUserDefUpdate(currentUser);
                }
            }));
            t.Start();
        }

        

        /// <summary>
        /// On code 200 shows a success overlay with timeout 3000, clears the stored avatar path,
        /// resets the avatar change time to DateTime.MinValue, publishes the comment for user slot
        /// 0 and broadcasts a null avatar; any other code shows the error overlay and keeps the
        /// avatar.
        /// </summary>
        private void resWebApiDelAvatar(WebApiResWrapper<string> resData)
        {
            if (resData.ResCode == 200)
            {
                // Arguments in order: progress, error title, success title, title text,
                // contact-support, result line, action button text, timeout.
                ShowProgressView(false, false, true, "",
                    false, (string)mWindModel.Application.TryFindResource("StringUserProfileAvatarRemoved"), (string)mWindModel.Application.TryFindResource("StringOK"),
                    3000);
                appCe.setUserAvatarPath("");
                appCe.setUserALC(DateTime.MinValue);
                appCe.PublishUserComment(0);
                
                updateUserAvatar(null);
            }
            else
            {
                ShowProgressView(false, true, false, "",
                    true, (string)mWindModel.Application.TryFindResource("StringUserProfileAvatarNotRemoved"), (string)mWindModel.Application.TryFindResource("StringTryAgain"),
                    3000);
            }
        }

        /// <summary>
        /// The success overlay is shown for every 200 response, but the new avatar is applied only
        /// if the request attributes carry "fileName" and it equals lastAvatarPath.
        /// </summary>
        private void resWebApiSetAvatar(WebApiResWrapper<string> resData)
        {
            if (resData.ResCode == 200)
            {
                ShowProgressView(false, false, true, "",
                    false, (string)mWindModel.Application.TryFindResource("StringUserProfileAvatarSent"), (string)mWindModel.Application.TryFindResource("StringOK"),
                    3000);

                if (!resData.ReqAtt.ContainsKey("fileName"))
                    return;

                // Example: uploads saved as A then B set lastAvatarPath to B; when A's response
                // arrives its path differs, so it returns and B's response later applies B.
                string newPath = (string)resData.ReqAtt["fileName"];

                // Avoid all sorts of strange synchronous events which may occur when user goes through profile-page rapidly.
                if (string.Compare(newPath, lastAvatarPath) != 0)
                    return;

                appCe.setUserAvatarPath(newPath);
                appCe.setUserALC(DateTime.UtcNow);
                appCe.PublishUserComment(0);
                
                // The stored image is read back through AppCenter and converted to a BitmapSource
                // before it is broadcast.
                BitmapSource clone = WpfBitmapConverter.ToWpfBitmap(appCe.getUserAvatar());

                updateUserAvatar(clone);
            }
            else
            {
                ShowProgressView(false, true, false, "",
                    true, (string)mWindModel.Application.TryFindResource("StringUserProfileAvatarNotSent"), (string)mWindModel.Application.TryFindResource("StringTryAgain"),
                    3000);
            }
        }

        /// <summary>
        /// A null or empty path asks the WebApi to delete the avatar. Otherwise the image is
        /// cropped to a centred square, scaled down to at most 200 by 200, saved under a new name
        /// in UserDataPath and uploaded.
        /// </summary>
        public void setUserAvatar(string tempPath)
        {
            if (string.IsNullOrEmpty(tempPath))
            {
                ShowProgressView(true, false, false, (string)mWindModel.Application.TryFindResource("StringUserProfileRemovingAvatar"),
                    false, "", "",
                    0);
                mWebApi.WebApiDelAvatar(new Action<WebApiResWrapper<string>>(resWebApiDelAvatar));
            }
            else
            {
                System.Drawing.Bitmap bitmap, resized;

                using (bitmap = new System.Drawing.Bitmap(tempPath))
                {
                    // Wider than tall: the square side is the height and the crop is centred
                    // horizontally. Example 640x480: side 480, x = (640 - 480) / 2 = 80, crop (80,
                    // 0, 480, 480), then scaled to 200x200 since 480 > 200.
                    if (bitmap.Width > bitmap.Height)
                    {
                        int side = bitmap.Height;
                        int x = (bitmap.Width - side)/2;
                        // Images smaller than 200 keep their size; for 150x100, side 100, x 25,
                        // and no scaling.
                        int newSide = Math.Min(200, side);
                        resized = bitmap.Clone(new System.Drawing.Rectangle(x, 0, side, side), bitmap.PixelFormat);
                        if (side > newSide)
                        {
                            resized = new System.Drawing.Bitmap(resized, newSide, newSide);
                        }
                    }
                    else
                    {
                        // Taller or square: the side is the width and the crop is centred
                        // vertically. Example 300x300: y = 0, the whole image is taken and scaled
                        // to 200x200.
                        int side = bitmap.Width;
                        int y = (bitmap.Height - side) / 2;
                        int newSide = Math.Min(200, side);
                        resized = bitmap.Clone(new System.Drawing.Rectangle(0, y, side, side), bitmap.PixelFormat);
                        if (side > newSide)
                        {
                            resized = new System.Drawing.Bitmap(resized, newSide, newSide);
                        }
                    }

                    if( resized != null )
                    {
                        ShowProgressView(true, false, false, (string)mWindModel.Application.TryFindResource("StringUserProfileSendingAvatar"),
                            false, "", "",
                            0);

                        // The name is six characters from the 32-digit "N" form of a new GUID,
                        // starting at index 3, plus ".jpg". It is stored before the upload so the
                        // callback can compare it.
                        lastAvatarPath = Path.Combine(mAppData.UserDataPath, Guid.NewGuid().ToString("N").Substring(3, 6)+".jpg");
                        resized.Save(lastAvatarPath);
                        // The callback expects this path back in the request attributes under
                        // "fileName".
                        mWebApi.WebApiSetAvatar(new Action<WebApiResWrapper<string>>(resWebApiSetAvatar), lastAvatarPath);
                    }
                }
            }
        }

        /// <summary>
        /// A null argument is allowed and tells clients the avatar was removed.
        /// </summary>
        public void updateUserAvatar(BitmapSource newAvatar)
        {
            avatar = newAvatar;

            Thread t = new Thread(new ThreadStart(() =>
            {
                foreach (var c in ClientsSnapshot())
                {
                    c.onAvatarUpdate(newAvatar);
                }
            }));
            t.Start();
        }


        /// <summary>
        /// Changes only the local cache and listeners; nothing is published here.
        /// </summary>
        public void updateUserStatus(string newStatus)
        {
            statusLine = newStatus;

            Thread t = new Thread(new ThreadStart(() =>
            {
                foreach (var c in ClientsSnapshot())
                {
                    c.onStatusUpdate(newStatus);
                }
            }));
            t.Start();
        }

        /// <summary>
        /// Writes the comment for user slot 0 and publishes it only when asked; onStatusUpdate
        /// passes false because that status came from presence already.
        /// </summary>
        public void setUserStatus(string newStatus, bool publish)
        {
            appCe.setUserComment(newStatus, 0);
            if( publish )
                appCe.PublishUserComment(0);
            updateUserStatus(newStatus);
        }

        /// <summary>
        /// On code 200 the profile sent with the request, read back from the "data" attribute,
        /// replaces the cache, and each client is notified on the callback's own thread. On failure
        /// the cache stays as it was.
        /// </summary>
        private void resWebApiPersonalData(WebApiResWrapper<string> resData)
        {
            if (resData.ResCode == 200 )
            {
                ShowProgressView(false, false, true, "",
                    false, (string)mWindModel.Application.TryFindResource("StringUserProfileDataSent"), (string)mWindModel.Application.TryFindResource("StringOK"),
                    3000);
                
                if( resData.ReqAtt.ContainsKey("data") )
                {
                    userData = (CTpresonalData) resData.ReqAtt["data"];

                    foreach (var c in ClientsSnapshot())
                    {
                        c.onUserProfileUpdate(userData);
                    }
 
                    
                } 
            }
            else
            {
                ShowProgressView(false, true, false, "",
                    true, (string)mWindModel.Application.TryFindResource("StringUserProfileDataNotSent"), (string)mWindModel.Application.TryFindResource("StringTryAgain"),
                    3000);

            }
        }

        /// <summary>
        /// The progress overlay has timeout 0 here; the callback replaces it with a success or
        /// error overlay.
        /// </summary>
        public void setUserProfile(CTpresonalData personalData)
        {
            ShowProgressView(true, false, false, (string)mWindModel.Application.TryFindResource("StringUserProfileSendingData"),
                false, "", "",
                0);
            mWebApi.WebApiPersonalData(new Action<WebApiResWrapper<string>>(resWebApiPersonalData), personalData);
        }



        /// <summary>
        /// An unknown request ID leaves the client null and the response is ignored. The client
        /// gets the response code only when the request's "data" is a string dictionary holding
        /// NEWPASS.
        /// </summary>
        private void resWebApiChangePassword(WebApiResWrapper<string> resData)
        {
            IUserClient c = null;
            lock (reqQueue)
            {
                if (reqQueue.TryGetValue(resData.ReqID, out c))
                    reqQueue.Remove(resData.ReqID);
            }
            if (c != null)
            {

                object d = resData.ReqAtt["data"];
                if (d is Dictionary<string, string>)
                {
                    Dictionary<string, string> attves = d as Dictionary<string, string>;
                    string newpass;
                    if (attves.ContainsKey("NEWPASS"))
                    {
                        if (attves.TryGetValue("NEWPASS", out newpass))
                        {
                            // Update user-def.
                            if (resData.ResCode == 200 && !String.IsNullOrEmpty(newpass))
                            {
                                appCe.getUserDataFromConfig(0);
                                appCe.userData.AppPassword = newpass;
                                appCe.UpdateUserDbData(null);
                            }

                            c.onPasswordChanged(resData.ResCode);
                        }

                    }

                }




            }
        }

        /// <summary>
        /// The lock is held across the call and the Add, so a quick callback waits until the client
        /// is in reqQueue.
        /// </summary>
        public void setUserPassword(IUserClient client, string oldPass, string newPass)
        {
            lock (reqQueue)
            {
                Int32 id = mWebApi.WebApiChangePassword(new Action<WebApiResWrapper<string>>(resWebApiChangePassword), oldPass, newPass);
                reqQueue.Add(id, client);
            }
        }


        /// <summary>
        /// Ignores anything that is not a ContactStatus and any contact other than the current
        /// user.
        /// </summary>
        public void onStatusUpdate(object status)
        {
            
            if( status as ContactStatus != null )
            {
                ContactStatus conStat = (ContactStatus) status;
                if (conStat.ContactID == currentUser.UserName)
                {
                    userStatus = conStat;
                    // Example: if the server's avatar change time is later than the local one, for
                    // instance local DateTime.MinValue, the new time is saved and the avatar
                    // downloaded; otherwise the image at AvatarPath is loaded if one is given.
                    setUserStatus(userStatus.StatusLine,false);

                    DateTime localAlc = appCe.AppConf.UserALC;
                    if (conStat.AvatarLC > localAlc)
                    {
                        appCe.AppConf.UserALC = conStat.AvatarLC;
                        appCe.AppConf.SaveUserALC();

                        // The download is handled by resWebApiGetAvatar.
                        mWebApi.WebApiGetAvatar(new Action<WebApiResWrapper<System.Drawing.Bitmap>>(resWebApiGetAvatar), conStat.ContactID, conStat.AvatarLC);
                    }
                    else
                    {
                        if (!String.IsNullOrEmpty(conStat.AvatarPath))
                        {
                            BitmapSource newAvatar = WpfBitmapConverter.ToWpfBitmap(conStat.AvatarPath);
                            updateUserAvatar(newAvatar);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only a 200 response with a bitmap replaces the avatar; on failure the current one stays.
        /// </summary>
        private void resWebApiGetAvatar(WebApiResWrapper<System.Drawing.Bitmap> resWrapper)
        {
            if( resWrapper.ResCode == 200 && resWrapper.ResData != null )
            {
                // Create clone because it seems that assigned images on RGBA-format may corrupt rendering.
                BitmapSource clone = WpfBitmapConverter.ToWpfBitmap(resWrapper.ResData);
                updateUserAvatar(clone);
            }
        }




        /// <summary>
        /// Just to be a data-client until we have transferred this module into Modules.Users
        /// where it belong.
        /// </summary>

        public void HideProgressView()
        {
            // Hides only the shadow; the progress model keeps the values last set.
            mProfileModel.ShadowVisible = false;
        }

        /// <summary>
        /// The title, result line and action button are each shown only when their text is
        /// non-empty, so calls pass "" to hide them.
        /// </summary>
        public void ShowProgressView(bool progressVis, bool errorVis, bool successVis, string titleContent,
            bool supportVis, string lineContent, string actionContent,
            int timeout)
        {
            mProfileModel.ShadowVisible = true;
            mProgressModel.ProgressVisible = progressVis;
            mProgressModel.TitleErrorVisible = errorVis;
            mProgressModel.TitleSuccessVisible = successVis;
            mProgressModel.TitleMainContent = titleContent;
            mProgressModel.TitleMainVisible = !String.IsNullOrEmpty(titleContent);
            mProgressModel.ContactSupportVisible = supportVis;
            mProgressModel.ResultLineContent = lineContent;
            mProgressModel.ResultLineVisible = !String.IsNullOrEmpty(lineContent);
            mProgressModel.ActionButtonContent = actionContent;
            mProgressModel.ActionButtonVisible = !String.IsNullOrEmpty(actionContent);
            mProgressModel.Timeout = timeout;
        }    
    }
}
