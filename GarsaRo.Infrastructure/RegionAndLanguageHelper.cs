using System;
using System.Globalization;

namespace GarsaRo.Infrastructure
{
    public static class RegionAndLanguageHelper
    {
        /// <summary>
        /// The two-letter ISO code of the region this machine's current culture names; a neutral
        /// culture stands for its default region. The invariant culture names no region: then "".
        /// </summary>
        public static string GetMachineCurrentISO2()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            if (String.IsNullOrEmpty(culture.Name))
                return "";
            if (culture.IsNeutralCulture)
                culture = CultureInfo.CreateSpecificCulture(culture.Name);
            if (String.IsNullOrEmpty(culture.Name))
                return "";
            return new RegionInfo(culture.Name).TwoLetterISORegionName;
        }
    }
}
