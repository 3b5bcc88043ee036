/*
 * Describes one server entry: prefix, host, port and suffix strings, optional realm, user and
 * password, an enabled flag and a family string. Every string field starts as "" and enabled
 * starts as true, so anything a constructor leaves unset reads as empty rather than null. The
 * overloaded constructors chain, each one adding fields to a shorter overload. The copy
 * constructor duplicates all nine fields. The properties read and write the fields with no checks.
 */
using System;

namespace RennoZa.Common.DataTypes
{
    public class ServerDef
    {
        private String prefix = "";
        private String server = "";
        private String port = "";
        private String suffix = "";
        private String user = "";
        private String realm = "";
        private String password = "";
        private bool enabled = true;
        private string family="";

        public ServerDef() { }

        /// <summary>
        /// The port is kept as a string and is neither parsed nor range-checked.
        /// </summary>
        public ServerDef(String newServer, String newPort) {
            this.server = newServer;
            this.port = newPort;
        }
        public ServerDef(String newServer, String newPort, bool newEnabled) {
            this.server = newServer;
            this.port = newPort;
            this.enabled = newEnabled;
        }

        /// <summary>
        /// Chains to the two-argument constructor, so enabled keeps its default of true and only
        /// family is added.
        /// </summary>
        public ServerDef(String newServer, String newPort, string newFamily) : this(newServer, newPort) {
            this.family = newFamily;
        }

        /// <summary>
        /// Chains to the three-argument constructor for server, port and enabled, then adds prefix
        /// and suffix.
        /// </summary>
        public ServerDef(String newPrefix, String newServer, String newPort, String newSuffix, bool newEnabled) : this(newServer, newPort, newEnabled)
        {
            this.prefix = newPrefix;
            this.suffix = newSuffix;
        }

        /// <summary>
        /// Parameter order after suffix is realm, user, password, then enabled, so positional
        /// callers must match it.
        /// </summary>
        public ServerDef(String newPrefix, String newServer, String newPort, String newSuffix, String newRealm, String newUser, String newPassword, bool newEnabled) : this(newPrefix, newServer, newPort, newSuffix, newEnabled)
        {
            this.realm = newRealm;
            this.user = newUser;
            this.password = newPassword;
        }

        /// <summary>
        /// Reads every field of source directly, so a null source throws NullReferenceException.
        /// </summary>
        public ServerDef(ServerDef source)
        {
            this.prefix = source.prefix;
            this.server = source.server;
            this.port = source.port;
            this.suffix = source.suffix;
            this.realm = source.realm;
            this.user = source.user;
            this.password = source.password;
            this.enabled = source.enabled;
            this.family = source.family;
        }

        public String Prefix {
            get { return this.prefix; }
            set { this.prefix = value; }
        }
        public String Server {
            get { return this.server; }
            set { this.server = value; }
        }
        public String Port {
            get { return this.port; }
            set { this.port = value; }
        }
        public String Suffix {
            get { return this.suffix; }
            set { this.suffix = value; }
        }
        /// <summary>
        /// Joins the four parts with no separators, e.g. prefix "a", server "b", port "80", suffix
        /// "c" gives "ab80c".
        /// </summary>
        private String getWholeDef()
        {
            return prefix + server + port + suffix;
        }
        public String User
        {
            get { return this.user; }
            set { this.user = value; }
        }
        public String Realm
        {
            get { return this.realm; }
            set { this.realm = value; }
        }
        public String Password
        {
            get { return this.password; }
            set { this.password = value; }
        }
        /// <summary>
        /// True unless a constructor or this setter turns it off.
        /// </summary>
        public bool Enabled
        {
            get { return this.enabled; }
            set { this.enabled = value; }
        }
        public String Family
        {
            get { return this.family; }
            set { this.family = value; }
        }
    }
}
