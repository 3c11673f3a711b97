namespace telnovel.ui
{
    using System;

    public static class StringExtension
    {
        /// <summary>
        /// Returns null if the trimmed version of the string is empty, trimmed string otherwise
        /// </summary>
        /// <param name="str">The string to check</param>
        /// <returns>null if the trimmed version of the string is empty, trimmed string otherwise</returns>
        public static string TrimToNull(this string str)
        {
            if (str == null)
            {
                return null;
            }
            string trimmed = str.Trim();
            // A trimmed string that is empty also returns null, so "   " and "" both give null.
            if (String.IsNullOrWhiteSpace(trimmed))
            {
                return null;
            }

            return trimmed;
        }
    }
}
