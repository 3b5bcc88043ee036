namespace RennoZa.Common
{
    public static class StringExtensions
    {
        /// <summary>
        /// Trim that gives "" for null.
        /// </summary>
        public static string SafeTrim(this string value)
        {
            return value == null ? "" : value.Trim();
        }
    }
}
