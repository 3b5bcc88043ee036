/*
 * Exercises the saved-user store behind the login form. A user row written through
 * AppCenter.UpdateUserDbData is listed, read and removed through UsersManager, together with a
 * per-user app-data field and the autologin name. The class belongs to the AppCenter collection,
 * so it runs on the AppCenter prepared by the SignedInPhone fixture. The last test covers the
 * hand-off of an accepted user, which becomes current and can be taken exactly once as the
 * awaiting user.
 */
using GarsaRo.Modules.User;
using GarsaRo.Tests.App;
using RennoZa.App;
using RennoZa.Common.DataTypes;
using Xunit;

namespace GarsaRo.Tests.User
{
    /// <summary>
    /// The users the login form offers, kept in AppCenter's users.db (the User module's UsersManager
    /// over AppCenter), on the signed-in phone's AppCenter.
    /// </summary>
    [Collection("AppCenter")]
    public class UsersManagerTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own manager.
        /// </summary>
        private readonly UsersManager users = new UsersManager();

        /// <summary>
        /// The parameter is unused. Asking for it makes xUnit set up the signed-in phone before
        /// these tests run.
        /// </summary>
        public UsersManagerTests(SignedInPhone phone)
        {
        }

        [Fact]
        public void RememberedUser_OfferedByTypedName_WithPasswordCountryAndSipLogin_UntilRemoved()
        {
            UserDef carol = new UserDef();
            carol.UserID = "sip-carol";
            carol.UserName = "sip-carol";
            carol.AppUser = "carol01";
            carol.AppPassword = "pw-carol";
            carol.AppPasswordRem = true;
            carol.CountryIso = "DE";
            // The user row goes in through AppCenter directly. A SipLogin field and the autologin
            // name are then set so one removeUser call can be checked against all three.
            AppCenter.Instance.UpdateUserDbData(carol);
            users.UpdateAppDataField("carol01", "SipLogin", "sip-carol");
            users.setAutologin("carol01");

            Assert.Contains("carol01", users.getUsers());
            UserDef stored = users.getUserData("carol01");
            Assert.Equal("pw-carol", stored.AppPassword);
            Assert.True(stored.AppPasswordRem);
            Assert.Equal("DE", stored.CountryIso);
            Assert.Equal("sip-carol", users.GetAppDataField("carol01", "SipLogin"));

            // After removal the name is gone from the list and getUserData gives null. The field
            // and the autologin name, which named this user above, both read as "".
            users.removeUser("carol01");
            Assert.DoesNotContain("carol01", users.getUsers());
            Assert.Null(users.getUserData("carol01"));
            Assert.Equal("", users.GetAppDataField("carol01", "SipLogin"));
            Assert.Equal("", users.getAutologin());
        }

        [Fact]
        public void Autologin_StoredWhereTheSignInReadsIt()
        {
            users.setAutologin("dave01");
            // Clearing the in-memory value before ReadAppDataLogin shows that the name comes back
            // from storage.
            AppCenter.Instance.AppConf.AutoLogin = null;
            AppCenter.Instance.AppConf.ReadAppDataLogin();
            Assert.Equal("dave01", AppCenter.Instance.AppConf.AutoLogin);
            Assert.Equal("dave01", users.getAutologin());

            // An empty name clears the autologin name.
            users.setAutologin("");
            Assert.Equal("", users.getAutologin());
        }

        [Fact]
        public void AcceptedUser_IsCurrentAndHandedToTheLoginWatcherOnce()
        {
            UserDef erin = new UserDef();
            users.setCurrentUser(erin);

            // The awaiting user can be taken once: a second call returns null, while
            // getCurrentUser still returns the same object.
            Assert.Same(erin, users.getAwaitingUser());
            Assert.Null(users.getAwaitingUser());
            Assert.Same(erin, users.getCurrentUser());
        }
    }
}
