using System;
using RennoZa.Common.DataTypes;

namespace GarsaRo.Infrastructure
{
    /// <summary>
    /// The day label of the recents lists: "Today", "Yesterday", a weekday, "d MMM" or the short
    /// date, as DateTranslator gives it without the hour.
    /// </summary>
    public static class DateToString
    {
        public static string getString(DateTime date)
        {
            return DateTranslator.getFormatted(date, false);
        }
    }
}
