/*
 * Parses one contact line of the form "Name" <sip:ident@domain;params> into a display name, an
 * address without parameters, the part before "@" and the part after it. All parsing happens once
 * in the constructor, and the results are exposed through read-only properties with matching Have
 * checks. For example, "\"123\" <sip:INT42@host;user=phone>" gives Username "+123", Uri
 * "INT42@host", Ident "42", Domain "host" and IsInt true: a name of three or more digits gets a
 * leading "+", and a leading "INT" in the ident, in any letter case, is stripped and sets IsInt.
 */
using System;
using System.Text.RegularExpressions;

namespace RennoZa.Common.Contacts
{
        public class ContactExtractor
        {
                protected string defLine; // вся строка
                private string username = null;  // видимое
                private string uri = null;
                private string ident = null;
                private string domain = null;
                private bool isInt = false;

                /// <summary>
                /// Private so that an instance cannot exist without a line to parse.
                /// </summary>
                private ContactExtractor()
                {
                }

                public ContactExtractor(string newDefLine)
                {
                        defLine = newDefLine;
                        // A null line throws NullReferenceException here.
                        int start = defLine.IndexOf("\"");
                        int end = -1;

                        if (start >= 0)
                                end = defLine.IndexOf("\"", start + 1);
                        // end > 1 requires the closing quote to be past position 1. The pair "" at
                        // the start of the line therefore gives an empty name.
                        if (end > 1)
                        {
                                username = defLine.Substring(start + 1, (end - 1) - start);

                                // Удивительный глюк от сервера, которой не всегда добавляет +
                                if ((username.Length > 2) && Regex.IsMatch(username, "^([0-9]*)+$") && (username[0] != '+'))
                                        username = "+" + username;
                        }
                        else
                                username = "";

                        // The search for "sip:" runs over the whole line, the quoted name
                        // included.
                        start = defLine.IndexOf("sip:");
                        if (start >= 0)
                                end = defLine.IndexOf(">", start + 1);
                        else
                                end = -1;

                        // The address is the text between "sip:" and the next ">" when at least
                        // two characters lie between them; otherwise the rest of the line after
                        // "sip:" is taken, and with no "sip:" at all the whole line is used.
                        if (end > start + 5)
                                uri = defLine.Substring(start + 4, (end - 4) - start);
                        else if (start >= 0)
                                uri = defLine.Substring(start + 4);
                        else
                                uri = defLine;

                        // When the address is empty, Ident and Domain stay null and IsInt stays
                        // false.
                        if (String.IsNullOrEmpty(uri)) return;

                        // Вырезать ;user=phone; // но не в /n !!!
                        end = uri.IndexOf(";");
                        // Cutting at the first ";" drops ";user=phone" with any other parameter.
                        // For example, "123@host;user=phone" is cut to "123@host".
                        if (end > 0)
                                uri = uri.Substring(0, end);

                        if (String.IsNullOrEmpty(uri)) return;

                        start = uri.IndexOf("@");
                        // An "@" at the first or last position does not count as a separator.
                        if (start > 0 && start < uri.Length - 1)
                        {
                                ident = uri.Substring(0, start);
                                domain = uri.Substring(start + 1);
                        }
                        else
                        {
                                // Without a usable "@", the whole text becomes the ident, Uri is
                                // emptied and Domain stays null, so HaveUri is false for a bare
                                // number such as "555".
                                ident = uri;
                                uri = "";
                        }

                        // Only a leading "INT" matches; Uri keeps the prefix, and only Ident loses
                        // it.
                        if (ident.ToUpperInvariant().IndexOf("INT") == 0)
                        {
                                ident = ident.Substring(3);
                                isInt = true;
                        }

                        // An internal contact without a quoted name shows its stripped ident as
                        // the name.
                        if (String.IsNullOrEmpty(username) && isInt)
                                username = ident;
                }

                /// <summary>
                /// Parses the source's line again and then takes the source's username.
                /// </summary>
                public ContactExtractor(ContactExtractor source)
                        : this(source.defLine)
                {
                        username = source.username;
                }

                public string DefLine
                {
                        get
                        {
                                return defLine;
                        }
                }

                /// <summary>
                /// Видимое
                /// </summary>
                public string Username
                {
                        get
                        {
                                return username;
                        }
                }

                public bool HaveUsername
                {
                        get
                        {
                                return !String.IsNullOrEmpty(username);
                        }
                }

                public string Uri
                {
                        get
                        {
                                return uri;
                        }
                }

                public bool HaveUri
                {
                        get
                        {
                                return !String.IsNullOrEmpty(uri);
                        }
                }

                public string Ident
                {
                        get
                        {
                                return ident;
                        }
                }

                public bool HaveIdent
                {
                        get
                        {
                                return !String.IsNullOrEmpty(ident);
                        }
                }

                public string Domain
                {
                        get
                        {
                                return domain;
                        }
                }

                public bool HaveDomain
                {
                        get
                        {
                                return !String.IsNullOrEmpty(domain);
                        }
                }

                public bool IsInt
                {
                        get
                        {
                                return isInt;
                        }
                }
        }
}
