/*
 * Builds the table that maps emoticon texts to bitmap resources. emotList keeps every accepted
 * spelling, canonical form followed by its aliases, and MessageDivider scans it in order. emotDict
 * maps each EmotEnum value to its canonical coupler only, so getText and getLength report that
 * first spelling. Because the list is searched front to back with a plain substring test, an
 * emoticon that contains another (">:o" contains ":o") must be listed before it.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace GarsaRo.Modules.Chat
{
    /// <summary>
    /// Shared creation policy gives every importer from one container the same instance, so the
    /// table is built once per container and MessageConverter sees it on each call.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class EmotLib
    {
        /// <summary>
        /// Every accepted spelling in match-priority order: MessageDivider.Divide walks it from the
        /// front and splits on the first entry the text contains.
        /// </summary>
        public List<EmotCoupler> emotList;
        /// <summary>
        /// Holds one canonical coupler per EmotEnum value and no aliases; a value never added here
        /// makes getText and getLength throw KeyNotFoundException.
        /// </summary>
        public Dictionary<EmotEnum, EmotCoupler> emotDict;

        /// <summary>
        /// The constructor takes no imports; it creates both collections before createInitial fills
        /// them, since Add on a null field would throw.
        /// </summary>
        [ImportingConstructor]
        public EmotLib()
        {
            emotList = new List<EmotCoupler>();
            emotDict = new Dictionary<EmotEnum, EmotCoupler>();

            //itt minden emoticonnak hozzá kell rendelni egy fájlt
            createInitial();
        }

        /// <summary>
        /// Meant to run once per instance: a second call appends duplicate list entries and then
        /// stops at the first emotDict.Add, which throws ArgumentException for the existing key
        /// em01.
        /// </summary>
        public void createInitial()
        {
            EmotCoupler coupler;

            // Pattern for each group: the first spelling goes into both collections, and the lines
            // after it add aliases to the list only, each with the same resource image.
            coupler = new EmotCoupler("<lol>", Properties.Resources.emoticon_01);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em01, coupler);
            // Contains is case-sensitive, so upper- and lower-case spellings need separate
            // entries; "<LOL>" would not match "<lol>".
            emotList.Add(new EmotCoupler("<LOL>", Properties.Resources.emoticon_01));

            coupler = new EmotCoupler(";-)", Properties.Resources.emoticon_02);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em02, coupler);
            emotList.Add(new EmotCoupler(";)", Properties.Resources.emoticon_02));

            coupler = new EmotCoupler("8-)", Properties.Resources.emoticon_03);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em03, coupler);
            emotList.Add(new EmotCoupler("8)", Properties.Resources.emoticon_03));
            // A group may mix symbol and word spellings; all three entries here show the same
            // image.
            emotList.Add(new EmotCoupler("<bigeyes>", Properties.Resources.emoticon_03));

            coupler = new EmotCoupler(";-P", Properties.Resources.emoticon_04);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em04, coupler);
            emotList.Add(new EmotCoupler(";P", Properties.Resources.emoticon_04));
            // Four entries cover the dash and case variants, since each must match literally:
            // ";-p" and ";P" are different strings to Contains.
            emotList.Add(new EmotCoupler(";-p", Properties.Resources.emoticon_04));
            emotList.Add(new EmotCoupler(";p", Properties.Resources.emoticon_04));

            coupler = new EmotCoupler(";-D", Properties.Resources.emoticon_05);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em05, coupler);
            emotList.Add(new EmotCoupler(";D", Properties.Resources.emoticon_05));
            emotList.Add(new EmotCoupler(";-d", Properties.Resources.emoticon_05));
            emotList.Add(new EmotCoupler(";d", Properties.Resources.emoticon_05));

            coupler = new EmotCoupler("B-|", Properties.Resources.emoticon_06);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em06, coupler);
            emotList.Add(new EmotCoupler("B|", Properties.Resources.emoticon_06));

            coupler = new EmotCoupler("B-D", Properties.Resources.emoticon_07);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em07, coupler);
            emotList.Add(new EmotCoupler("BD", Properties.Resources.emoticon_07));

            // Listed ahead of the ":-o" group because each spelling here contains one of those
            // (">:o" holds ":o"); in the other order ">:o" would split into a ">" text piece and
            // the ":o" image.
            coupler = new EmotCoupler(">:o", Properties.Resources.emoticon_16);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em16, coupler);
            emotList.Add(new EmotCoupler(">:-o", Properties.Resources.emoticon_16));
            emotList.Add(new EmotCoupler(">:O", Properties.Resources.emoticon_16));
            emotList.Add(new EmotCoupler(">:-O", Properties.Resources.emoticon_16));

            // Safe after the ">:o" group: by the time these are tried, any ">:o" in the text has
            // already been cut out.
            coupler = new EmotCoupler(":-o", Properties.Resources.emoticon_08);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em08, coupler);
            emotList.Add(new EmotCoupler(":o", Properties.Resources.emoticon_08));
            emotList.Add(new EmotCoupler(":-O", Properties.Resources.emoticon_08));
            emotList.Add(new EmotCoupler(":O", Properties.Resources.emoticon_08));

            // Both "O.o" and "o.O" are kept because matching is literal.
            coupler = new EmotCoupler("O.o", Properties.Resources.emoticon_09);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em09, coupler);
            emotList.Add(new EmotCoupler("o.O", Properties.Resources.emoticon_09));

            coupler = new EmotCoupler("X-D", Properties.Resources.emoticon_10);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em10, coupler);
            emotList.Add(new EmotCoupler("XD", Properties.Resources.emoticon_10));
            emotList.Add(new EmotCoupler("x-D", Properties.Resources.emoticon_10));
            emotList.Add(new EmotCoupler("xD", Properties.Resources.emoticon_10));

            coupler = new EmotCoupler(":-*", Properties.Resources.emoticon_11);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em11, coupler);
            emotList.Add(new EmotCoupler(":*", Properties.Resources.emoticon_11));

            coupler = new EmotCoupler(":-@", Properties.Resources.emoticon_12);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em12, coupler);
            emotList.Add(new EmotCoupler(":@", Properties.Resources.emoticon_12));

            // A word-only emoticon with no alias, so it is the only entry for its image in both
            // collections.
            coupler = new EmotCoupler("<love>", Properties.Resources.emoticon_13);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em13, coupler);

            // Parentheses here are literal characters, since Contains does plain substring
            // matching without patterns.
            coupler = new EmotCoupler("($)", Properties.Resources.emoticon_14);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em14, coupler);
            emotList.Add(new EmotCoupler("<dollars>", Properties.Resources.emoticon_14));

            coupler = new EmotCoupler("(*)", Properties.Resources.emoticon_15);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em15, coupler);
            emotList.Add(new EmotCoupler("<stars>", Properties.Resources.emoticon_15));

            coupler = new EmotCoupler("B->", Properties.Resources.emoticon_17);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em17, coupler);
            emotList.Add(new EmotCoupler("B>", Properties.Resources.emoticon_17));

            coupler = new EmotCoupler("=P", Properties.Resources.emoticon_18);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em18, coupler);
            emotList.Add(new EmotCoupler("=p", Properties.Resources.emoticon_18));

            // The canonical spelling "<3" and the alias "<hearts>" share one image; getText(em19)
            // returns "<3".
            coupler = new EmotCoupler("<3", Properties.Resources.emoticon_19);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em19, coupler);
            emotList.Add(new EmotCoupler("<hearts>", Properties.Resources.emoticon_19));

            // Placed before the ":-)" group for the same reason as ">:o": ">:)" contains ":)" and
            // would otherwise lose its first character to a text piece.
            coupler = new EmotCoupler(">:-)", Properties.Resources.emoticon_27);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em27, coupler);
            emotList.Add(new EmotCoupler(">:)", Properties.Resources.emoticon_27));

            // Also ahead of ":-)": "O:)" holds ":)", so this order keeps "O:)" as one image
            // instead of an "O" and a ":)".
            coupler = new EmotCoupler("O:-)", Properties.Resources.emoticon_45);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em45, coupler);
            emotList.Add(new EmotCoupler("O:)", Properties.Resources.emoticon_45));

            // Both earlier groups that contain these spellings are already in the list, so ":-)"
            // and ":)" are only tried on text from which those were removed.
            coupler = new EmotCoupler(":-)", Properties.Resources.emoticon_20);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em20, coupler);
            emotList.Add(new EmotCoupler(":)", Properties.Resources.emoticon_20));

            coupler = new EmotCoupler("<omg>", Properties.Resources.emoticon_21);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em21, coupler);

            coupler = new EmotCoupler(":-(", Properties.Resources.emoticon_22);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em22, coupler);
            emotList.Add(new EmotCoupler(":(", Properties.Resources.emoticon_22));

            coupler = new EmotCoupler("<smoking>", Properties.Resources.emoticon_23);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em23, coupler);

            // ":'-(" does not contain ":-(" because of the apostrophe, so its position after that
            // group does not matter.
            coupler = new EmotCoupler(":'-(", Properties.Resources.emoticon_24);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em24, coupler);
            emotList.Add(new EmotCoupler(":'(", Properties.Resources.emoticon_24));

            coupler = new EmotCoupler(":-x", Properties.Resources.emoticon_25);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em25, coupler);
            emotList.Add(new EmotCoupler(":x", Properties.Resources.emoticon_25));
            emotList.Add(new EmotCoupler(":-X", Properties.Resources.emoticon_25));
            emotList.Add(new EmotCoupler(":X", Properties.Resources.emoticon_25));

            // "=D" has no dash or case alias, unlike most symbol groups.
            coupler = new EmotCoupler("=D", Properties.Resources.emoticon_26);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em26, coupler);

            coupler = new EmotCoupler(":-|", Properties.Resources.emoticon_28);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em28, coupler);
            emotList.Add(new EmotCoupler(":|", Properties.Resources.emoticon_28));

            coupler = new EmotCoupler(":-P", Properties.Resources.emoticon_29);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em29, coupler);
            emotList.Add(new EmotCoupler(":P", Properties.Resources.emoticon_29));
            emotList.Add(new EmotCoupler(":-p", Properties.Resources.emoticon_29));
            emotList.Add(new EmotCoupler(":p", Properties.Resources.emoticon_29));

            coupler = new EmotCoupler("8-*", Properties.Resources.emoticon_30);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em30, coupler);
            emotList.Add(new EmotCoupler("8*", Properties.Resources.emoticon_30));

            coupler = new EmotCoupler("<search>", Properties.Resources.emoticon_31);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em31, coupler);

            coupler = new EmotCoupler("B-)", Properties.Resources.emoticon_32);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em32, coupler);
            emotList.Add(new EmotCoupler("B)", Properties.Resources.emoticon_32));

            coupler = new EmotCoupler(":-<", Properties.Resources.emoticon_33);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em33, coupler);
            emotList.Add(new EmotCoupler(":<", Properties.Resources.emoticon_33));

            // Again the longer forms come first: ">:-D" and ">:D" contain ":-D" and ":D" from the
            // group that follows.
            coupler = new EmotCoupler(">:-D", Properties.Resources.emoticon_34);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em34, coupler);
            emotList.Add(new EmotCoupler(">:D", Properties.Resources.emoticon_34));

            coupler = new EmotCoupler(":-D", Properties.Resources.emoticon_35);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em35, coupler);
            emotList.Add(new EmotCoupler(":D", Properties.Resources.emoticon_35));

            coupler = new EmotCoupler("<ayfkm>", Properties.Resources.emoticon_36);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em36, coupler);

            coupler = new EmotCoupler("$-D", Properties.Resources.emoticon_37);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em37, coupler);
            emotList.Add(new EmotCoupler("$D", Properties.Resources.emoticon_37));

            // "|O" and "<tired>" are aliases reachable only through emotList; getText(em38) gives
            // "|-O".
            coupler = new EmotCoupler("|-O", Properties.Resources.emoticon_38);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em38, coupler);
            emotList.Add(new EmotCoupler("|O", Properties.Resources.emoticon_38));
            emotList.Add(new EmotCoupler("<tired>", Properties.Resources.emoticon_38));

            coupler = new EmotCoupler(":->", Properties.Resources.emoticon_39);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em39, coupler);
            emotList.Add(new EmotCoupler(":>", Properties.Resources.emoticon_39));

            coupler = new EmotCoupler("<mustache>", Properties.Resources.emoticon_40);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em40, coupler);
            // "<mustage>" is a second word spelling mapped to the same resource as "<mustache>".
            emotList.Add(new EmotCoupler("<mustage>", Properties.Resources.emoticon_40));

            coupler = new EmotCoupler("<santa>", Properties.Resources.emoticon_41);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em41, coupler);

            // "x_x" does not contain the ":x" spelling from the ":-x" group, so the two groups do
            // not compete.
            coupler = new EmotCoupler("x_x", Properties.Resources.emoticon_42);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em42, coupler);
            emotList.Add(new EmotCoupler("<dead>", Properties.Resources.emoticon_42));

            coupler = new EmotCoupler("<reindeer>", Properties.Resources.emoticon_43);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em43, coupler);

            coupler = new EmotCoupler(":-F", Properties.Resources.emoticon_44);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em44, coupler);
            emotList.Add(new EmotCoupler(":F", Properties.Resources.emoticon_44));

            coupler = new EmotCoupler("<sweat>", Properties.Resources.emoticon_46);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em46, coupler);

            coupler = new EmotCoupler(":-]", Properties.Resources.emoticon_47);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em47, coupler);
            emotList.Add(new EmotCoupler(":]", Properties.Resources.emoticon_47));

            coupler = new EmotCoupler("<clover>", Properties.Resources.emoticon_48);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em48, coupler);

            coupler = new EmotCoupler("<sun>", Properties.Resources.emoticon_49);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em49, coupler);

            coupler = new EmotCoupler("<flower>", Properties.Resources.emoticon_50);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em50, coupler);

            coupler = new EmotCoupler("<bear>", Properties.Resources.emoticon_51);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em51, coupler);

            // Last group: em52 is the final key, and "<clown>" is the lowest-priority entry in the
            // list.
            coupler = new EmotCoupler("<clown>", Properties.Resources.emoticon_52);
            emotList.Add(coupler);
            emotDict.Add(EmotEnum.em52, coupler);
       }

        /// <summary>
        /// Counts spellings, aliases included, so it is larger than the number of keys in emotDict.
        /// </summary>
        public int TextCount { get { return emotList.Count; } }

        /// <summary>
        /// Valid indexes run from 0 to TextCount - 1; the List indexer throws
        /// ArgumentOutOfRangeException outside that range.
        /// </summary>
        public EmotCoupler getEmot(int index)
        {
            return emotList[index];
        }

        /// <summary>
        /// Returns only the canonical spelling: em01 gives "&lt;lol&gt;", never its alias
        /// "&lt;LOL&gt;".
        /// </summary>
        public string getText(EmotEnum emot)
        {
            return emotDict[emot].EmotText;
        }

        /// <summary>
        /// Length of the canonical spelling, e.g. em20 maps to ":-)", so 3; em13 maps to
        /// "&lt;love&gt;", so 6.
        /// </summary>
        public int getLength(EmotEnum emot)
        {
            return emotDict[emot].EmotText.Length;
        }
    }
}
