/*
 * Plain holder of account, login and server settings for one user, with public fields and
 * properties and no logic. The constructor sets readNoErrors to false and the transport to UDP and
 * nothing else. Every server list starts as null and Expires as 0, so code that fills an instance
 * must create the lists before adding to them.
 */
using System;
using System.Collections.Generic;

using RennoZa.Common.Enumerations;

namespace RennoZa.Common.DataTypes
{
        public class UserDef
        {
                // Поля
                public bool readNoErrors;
                public string AppUser;
                public String AppPassword;
                public bool AppPasswordRem;
                public String AppEmail;
                public String AppCode;
                public String UserID;
                public String UserName;
                public String DisplayName;
                public String Authorization;
                public String Password;
                public EnumTransportType UseTransport;
                public bool UseICE;
                public EnumPresenceType UsePresence;
                public object Custom1;
                public object Custom2;

                public List<ServerDef> Server;
                public List<ServerDef> Tunnel { get; set; }
                public List<ServerDef> TunnelSip { get; set; }
                public List<ServerDef> Turn;
                public List<ServerDef> Stun;
                public List<ServerDef> Proxy;
                public List<ServerDef> XCap { get; set; }
                public Int32 Expires;
                public String CountryIso;

                // Конструкторы
                public UserDef()
                {
            readNoErrors = false;
            UseTransport = EnumTransportType.UDP;
                }

        };
};
