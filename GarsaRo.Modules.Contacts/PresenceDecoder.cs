/*
 * Turns presence text from the server into ContactStatus values. DecodePresenceLine splits the
 * input into separate presence blocks with decomposePresenceLines, parses each block with
 * processOnePresenceLine, and returns the non-null results as a List<ContactStatus> typed as
 * object. Parsing is plain substring search on tag text, not XML parsing, so generally only the
 * first occurrence of each tag in a block counts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using RennoZa.Common.Contacts;
using RennoZa.Common.Enumerations;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Contacts
{
    [Export(typeof(IPresenceDecoder))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class PresenceDecoder : IPresenceDecoder
    {        
        #region Implement IPresenceDecoder
        public object DecodePresenceLine(string line)
        {
            List<string> lst = decomposePresenceLines(line);
            List<ContactStatus> ret = new List<ContactStatus>();
            foreach (string lin in lst)
            {
                // A block without a "sip:" followed by "@" parses to null and is left out, so the
                // result can be shorter than the block count, or empty.
                var temp = processOnePresenceLine(lin);
                if (temp != null)
                {
                    ret.Add(temp);
                }
            }
            return ret;
        }
        #endregion

        /// <summary>
        /// 把一個Server傳過來的訊息拆成多行 <presence..>..</presence>
        /// </summary>
        public List<string> decomposePresenceLines(string presenceLine)
        {
            string line = presenceLine;
            List<string> rerr = new List<string>();
            string presenceStart = "<presence";
            string tupleStart = "<tuple";
            string tupleEnd = "</tuple>";
            string presenceEnd = "</presence>";
            // sestlimit is 9 + 6 + 8 + 11 = 34, the combined length of the four markers. A
            // remainder of 34 characters or fewer ends the loop.
            int sestlimit = presenceStart.Length + tupleStart.Length + tupleEnd.Length + presenceEnd.Length;
            while (line.Length > sestlimit)
            {
                // Each pass needs the four markers in order, each searched from the position of
                // the previous one. If any marker is missing, the blocks found so far are returned
                // and the rest of the text is ignored.
                int indexPresStar = line.IndexOf(presenceStart);
                if (indexPresStar < 0)
                {
                    return rerr;
                }

                int indexTupStar = line.IndexOf(tupleStart, indexPresStar);
                if (indexTupStar <= indexPresStar)
                {
                    return rerr;
                }

                int indexTupEnd = line.IndexOf(tupleEnd, indexTupStar);
                if (indexTupEnd <= indexTupStar)
                {
                    return rerr;
                }

                int indexPresEnd = line.IndexOf(presenceEnd, indexTupEnd);
                if (indexPresEnd <= indexTupEnd)
                {
                    return rerr;
                }
                // A block runs from "<presence" to the end of "</presence>". Text before
                // "<presence" is discarded, and the search resumes after the block. For
                // "ab<presence…</presence>cd", the block is stored and line becomes "cd".
                rerr.Add(line.Substring(indexPresStar, indexPresEnd + presenceEnd.Length-indexPresStar));
                line = line.Substring(indexPresEnd + presenceEnd.Length);
            }
            return rerr;
        }

        /// <summary>
        /// 處理處理<presence...>..</presence>類型訊息
        /// </summary>
        public ContactStatus processOnePresenceLine(string presenceLine)
        {
            string line = presenceLine;
            //獲得sip地址
            int indexStart = line.IndexOf("sip:");
            // The address is the text between the first "sip:" and the first "@" after it.
            // For "sip:alice@host", that gives "alice".
            int indexEnd = indexStart < 0 ? -1 : line.IndexOf("@", indexStart);
            if (indexStart < 0 || indexEnd < 0)
            {
                return null;
            }
            // 4 is the length of "sip:", so the substring starts just after it and stops before
            // the "@".
            var sipAddress = line.Substring(indexStart + 4, indexEnd - 4 - indexStart);

            //獲取基本狀態 
            indexStart = line.IndexOf("<basic>");
            // The basic state is the text between "<basic>" (7 characters) and "</basic>". A block
            // without these tags gets an empty state, which maps to Close below.
            indexEnd = line.IndexOf("</basic>");
            string basic;
            if (indexStart < 0 || indexEnd < 0)
            {
                indexStart = 0;
                basic = "";
            }
            else
            {
                basic = line.Substring(indexStart + 7, indexEnd - 7 - indexStart);//+basicStarlen
            }
            // The text between "<alc>" (5 characters) and "</alc>" becomes AvatarLC.
            indexStart = line.IndexOf("<alc>");
            indexEnd = line.IndexOf("</alc>");
            string alcTime;
            if (indexStart < 0 || indexStart + indexEnd < 5)
            {
                alcTime = "";
            }
            else
            {
                alcTime = line.Substring(indexStart + 5, indexEnd - 5 - indexStart);//+alcStarlen            
            }
            DateTime alcDT;
            if (!string.IsNullOrEmpty(alcTime))
            {
                // Every "0001" is replaced by "1900" before parsing. Parsing uses the invariant
                // culture and reads a value without a zone as UTC. TryParse does not throw on bad
                // input: a value it cannot read leaves alcDT at DateTime.MinValue, while a missing
                // tag gives the 1900-01-01 01:01:01 default.
                alcTime = alcTime.Replace("0001", "1900");
                try
                {
                    DateTime.TryParse(alcTime, CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out alcDT);
                }
                catch
                {
                    alcDT = new DateTime(1900, 1, 1, 1, 1, 1);
                }
            }
            else
            {
                alcDT = new DateTime(1900, 1, 1, 1, 1, 1);
            }
            //-----------------------------------------------------
            //獲取聯絡人狀態文字
            indexStart = line.IndexOf("<text>");
            indexEnd = line.IndexOf("</text>");
            string tex;
            if (indexStart < 0 || indexStart + indexEnd < 6)
            {
                tex = "";
            }
            else
            {
                tex = line.Substring(indexStart + 6, indexEnd - 6 - indexStart);//+texStarlen
                // After the status text is read, line is cut to start at "</text>". The timestamp
                // search below therefore sees only what follows the text.
                line = line.Substring(indexEnd);
            }
            //-----------------------------------------------------
            //獲取聯絡人狀態文字更新時間
            indexStart = line.IndexOf("<timestamp>");
            indexEnd = line.IndexOf("</timestamp>");
            DateTime texTime;
            // 11 is the length of "<timestamp>". As with the alc time, a missing tag gives the
            // 1900 default, and an unreadable value leaves DateTime.MinValue.
            if (indexStart > 0 && indexStart + indexEnd >= 11)
            {
                try
                {
                    string texTimeStr = line.Substring(indexStart + 11, indexEnd - 11 - indexStart);//+texTimerStarlen
                    texTimeStr = texTimeStr.Replace("0001", "1900");
                    DateTime.TryParse(texTimeStr, CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out texTime);
                }
                catch
                {
                    texTime = new DateTime(1900, 1, 1, 1, 1, 1);
                }
            }
            else
            {
                texTime = new DateTime(1900, 1, 1, 1, 1, 1);
            }
            //-----------------------------------------------------   
            EnumContactState state;
            // The match is case-sensitive: only exactly "open" and "push" map to their own states.
            // "close", an empty string and anything else all give Close.
            switch (basic)
            {
                case "open":
                    state = EnumContactState.Open;
                    break;
                case "push":
                    state = EnumContactState.Push;
                    break;
                default:
                case "close":
                    state = EnumContactState.Close;
                    break;
            }
            return new ContactStatus(sipAddress) { Status = state, StatusLine = tex, StatusLineTime = texTime, AvatarLC = alcDT };
        }
    }
}
