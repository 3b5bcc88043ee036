/*
 * Turns a DateTime into a short display label relative to the current day. Today gives the time or
 * a "Today" label, yesterday gives a "Yesterday" label, and two to seven days back gives the
 * weekday name. An older date in a matching year gives day and month, and anything else gives the
 * culture's short date. The one static method compares calendar fields against DateTime.Today,
 * nearest day first, and returns on the first match. The private constructor keeps the class from
 * being instantiated.
 */
using System;

namespace RennoZa.Common.DataTypes
{
    using RennoZa.Common;

    public class DateTranslator
    {
        /// <summary>
        /// The labels are public static and not readonly, so a caller can replace them and every
        /// later call uses the new text.
        /// </summary>
        public static string TODAY_STRING = "Today";
        public static string YESTERDAY_STRING = "Yesterday";

        private DateTranslator()
        {
        }

        /// <summary>
        /// Only year, month and day are compared, so the time part of newDT never affects which
        /// label is chosen; a future date skips every day check and reaches the year test.
        /// </summary>
        public static string getFormatted(DateTime newDT, bool showHour = true)
        {
            DateTime theDate = DateTime.Today;

            if (theDate.Year == newDT.Year && theDate.Month == newDT.Month && theDate.Day == newDT.Day)
            {
                if (showHour)
                {
                    // 24-hour clock, e.g. 14:05 on today's date gives "14:05".
                    return newDT.ToString("HH:mm");
                }
                else
                {
                    return TODAY_STRING;
                }
            }

            theDate = DateTime.Today - TimeSpan.FromDays(1);
            if (theDate.Year == newDT.Year && theDate.Month == newDT.Month && theDate.Day == newDT.Day)
            {
                return YESTERDAY_STRING;
            }

            theDate = DateTime.Today - TimeSpan.FromDays(2);
            if (theDate.Year == newDT.Year && theDate.Month == newDT.Month && theDate.Day == newDT.Day)
            {
                // Weekday names come from DayOfWeek.ToString, so they are the enum names such as
                // "Monday", not culture-formatted text.
                return theDate.DayOfWeek.ToString();
            }

            theDate = DateTime.Today - TimeSpan.FromDays(3);
            if (theDate.Year == newDT.Year && theDate.Month == newDT.Month && theDate.Day == newDT.Day)
            {
                return theDate.DayOfWeek.ToString();
            }

            theDate = DateTime.Today - TimeSpan.FromDays(4);
            if (theDate.Year == newDT.Year && theDate.Month == newDT.Month && theDate.Day == newDT.Day)
            {
                return theDate.DayOfWeek.ToString();
            }

            theDate = DateTime.Today - TimeSpan.FromDays(5);
            if (theDate.Year == newDT.Year && theDate.Month == newDT.Month && theDate.Day == newDT.Day)
            {
                return theDate.DayOfWeek.ToString();
            }

            theDate = DateTime.Today - TimeSpan.FromDays(6);
            if (theDate.Year == newDT.Year && theDate.Month == newDT.Month && theDate.Day == newDT.Day)
            {
                return theDate.DayOfWeek.ToString();
            }
            
            theDate = DateTime.Today - TimeSpan.FromDays(7);
            if (theDate.Year == newDT.Year && theDate.Month == newDT.Month && theDate.Day == newDT.Day)
            {
                return theDate.DayOfWeek.ToString();
            }

            // theDate still holds the date seven days back, so the year is compared with that
            // date. On 3 January 2024 it is 27 December 2023, so a date in 2023 gets "d MMM".
            if (theDate.Year == newDT.Year)
            {
                // E.g. "5 Mar"; the month abbreviation follows the current culture.
                return newDT.ToString("d MMM");
            }

            return newDT.ToShortDateString();
        }
    }
}
