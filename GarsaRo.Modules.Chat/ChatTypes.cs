/*
 * Shared names and enumerations for the chat module: the region name for the emoticon subview, and
 * enums that label emoticons, chat functions and message parts.
 */
namespace GarsaRo.Modules.Chat
{
    public static class ChatRegionNames
    {
        /// <summary>
        /// Used as the region name set on EmoticonsContent in ChatControlsViewBasic.
        /// </summary>
        public const string RegionControlsSubview = "RegionControlsSubview";
    }

    public enum EmotEnum
    {
        em01,
        em02,
        em03,
        em04,
        em05,
        em06,
        em07,
        em08,
        em09,
        em10,
        em11,
        em12,
        em13,
        em14,
        em15,
        em16,
        em17,
        em18,
        em19,
        em20,
        em21,
        em22,
        em23,
        em24,
        em25,
        em26,
        em27,
        em28,
        em29,
        em30,
        em31,
        em32,
        em33,
        em34,
        em35,
        em36,
        em37,
        em38,
        em39,
        em40,
        em41,
        em42,
        em43,
        em44,
        em45,
        em46,
        em47,
        em48,
        em49,
        em50,
        em51,
        em52
    }

    public enum EChatFunction
    {
        ecfNone,
        /// <summary>
        /// An alias with the same value, 0, as ecfNone, so both names parse to it.
        /// </summary>
        ecfNONE = ecfNone,
        ecfID,
        ecfCONF,
        ecfREAD,
        ecfATT,
        ecfUNS
    }

    public enum MessagePartType
    {
        mess,
        emot
    }
}
