/*
 * Parses a chat message that starts with "~[" into a command kind plus its fields. Only the first
 * tag is read. ID, CONF and READ take the text between a fixed offset and the first "]" as Code.
 * ATT pulls three colon-prefixed values, each ended by a space or the closing bracket, with single
 * quotes removed. A malformed or unknown tag yields ecfUNS, and a message without the prefix comes
 * back as ecfNone with empty fields.
 */
using System;

namespace GarsaRo.Modules.Chat
{
    class ChatFunction
    {
        public EChatFunction function;
        public int id = -1;
        public string Code = "";
        public string Rest = "";
        public string attRID = "";
        public string attType = "";
        public string attExt = "";

        /// <summary>
        /// mess must not be null. IndexOf(tag) == 2 holds only when the tag sits right after "~[",
        /// since none of the tags can start at index 0 or 1 of a prefixed message.
        /// </summary>
        public static ChatFunction getFunction(string mess)
        {
            //default is an empty ChatFunction
            ChatFunction res = new ChatFunction();
            res.function = EChatFunction.ecfNone;

            int startIndex = 0;
            int stopIndex = 0;

            if (mess.IndexOf("~[") == 0)
            {
                if (mess.IndexOf("ID") == 2)
                {
                    res.function = EChatFunction.ecfID;
                    // Offset 5 skips "~[ID" and one more character: "~[ID:42]hi" has "42" at
                    // indices 5-6 and "]" at 7, giving Code "42" and Rest "hi".
                    startIndex = 5;
                    stopIndex = mess.IndexOf("]");
                    if ((stopIndex > startIndex) && (stopIndex + 1 <= mess.Length))
                    {
                        res.Code = mess.Substring(startIndex, stopIndex - startIndex);
                        if (mess.Length > (stopIndex+1))
                        {
                            res.Rest = mess.Substring(stopIndex + 1);
                        }
                        else
                        {
                            res.Rest = "";
                        }
                    }
                    else
                    {
                        res.function = EChatFunction.ecfUNS;
                    }
                }
                else
                    if (mess.IndexOf("CONF") == 2)
                {
                    res.function = EChatFunction.ecfCONF;
                    // Offset 7 skips "~[CONF" plus one character, so "~[CONF:ab]" yields Code
                    // "ab"; anything after "]" is dropped.
                    startIndex = 7;
                    stopIndex = mess.IndexOf("]");
                    if (stopIndex > startIndex)
                    {
                        res.Code = mess.Substring(startIndex, stopIndex - startIndex);
                        res.Rest = "";
                    }
                    else
                    {
                        res.function = EChatFunction.ecfUNS;
                    }
                }
                else
                    if (mess.IndexOf("ATT") == 2)
                {
                    res.function = EChatFunction.ecfATT;
                    // Each field starts after a ':' and ends at the next space, the last one at
                    // "]": "~[ATT a:'r1' b:'img' c:'png']" gives r1, img and png.
                    startIndex = mess.IndexOf(":")+1;
                    stopIndex = mess.IndexOf(" ", startIndex);
                    if (stopIndex > startIndex)
                    {
                        res.attRID = mess.Substring(startIndex, stopIndex - startIndex).Replace("'","");
                        startIndex = mess.IndexOf(":", stopIndex)+1;
                        stopIndex = mess.IndexOf(" ", startIndex);
                    }
                    // If an earlier delimiter was missing, the indices stay unchanged, so this
                    // test and the last one also fail and the result becomes ecfUNS, though fields
                    // already read stay filled.
                    if (stopIndex > startIndex)
                    {
                        res.attType = mess.Substring(startIndex, stopIndex - startIndex).Replace("'", "");
                        startIndex = mess.IndexOf(":", stopIndex)+1;
                        stopIndex = mess.IndexOf("]", startIndex);
                    }
                    if (stopIndex > startIndex)
                    {
                        res.attExt = mess.Substring(startIndex, stopIndex - startIndex).Replace("'", "");
                        res.Rest = "";
                    }
                    else
                    {
                        res.function = EChatFunction.ecfUNS;
                    }
                }
                else
                    if (mess.IndexOf("READ") == 2)
                {
                    res.function = EChatFunction.ecfREAD;
                    startIndex = 7;
                    stopIndex = mess.IndexOf("]");
                    if (stopIndex > startIndex)
                    {
                        res.Code = mess.Substring(startIndex, stopIndex - startIndex);
                        res.Rest = "";
                    }
                    else
                    {
                        res.function = EChatFunction.ecfUNS;
                    }
                }
                else
                {
                    res.function = EChatFunction.ecfUNS;
                }

                if (res.function == EChatFunction.ecfUNS)
                {
                    res.Rest = "";
                }
            }

            return res;
        }
    }
}
