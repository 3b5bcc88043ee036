using System;
using System.Collections.Generic;

namespace RennoZa.App.DataTypes
{
    /// <summary>
    /// One "ID:Name" entry of an engine list (codecs with their priority, devices with their id).
    /// </summary>
    public class IntStrData
    {
        public int ID;
        public string Name;
    }

    public static class IntStrProcessor
    {
        /// <summary>
        /// Decodes "126:H264;125:H263-1998". Entries are split on ';', each one at its first ':',
        /// so names such as "SILK/8000/1" stay whole; an entry whose ID is not a number is skipped.
        /// </summary>
        public static List<IntStrData> Decode(string list)
        {
            List<IntStrData> result = new List<IntStrData>();
            if (String.IsNullOrEmpty(list))
                return result;

            foreach (string entry in list.Split(';'))
            {
                int sep = entry.IndexOf(':');
                int id;
                if (sep > 0 && Int32.TryParse(entry.Substring(0, sep).Trim(), out id))
                {
                    result.Add(new IntStrData { ID = id, Name = entry.Substring(sep + 1) });
                }
            }
            return result;
        }
    }
}
