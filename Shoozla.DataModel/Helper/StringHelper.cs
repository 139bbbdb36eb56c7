namespace Shoozla.DataModel.Helper
{
    using System;

    /// <summary>
    /// Helper Class for concatenating and spliting artist and interpreten when looking up 
    /// unknown albums
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// Separator to find unknown album based on artist and interpreten
        /// </summary>
        private const char Separator = '|';

        /// <summary>
        /// Concatenates the artist and interpreten with a separator
        /// </summary>
        /// <param name="name1">The name1.</param>
        /// <param name="name2">The name2.</param>
        /// <returns>concatenated string</returns>
        public static string ConcatenateNames(string name1, string name2)
        {
                return name1 + Separator + name2; 
        }

        /// <summary>
        /// Separates the names from a concatenated string
        /// </summary>
        /// <param name="concatenatedName">Name of the concatenated.</param>
        /// <returns>Array of strings with artist and interpreten separated</returns>
        public static string[] GetSeparatedNames(string concatenatedName)
        {
            return concatenatedName.Split(Separator);
        }

        /// <summary>
        /// Prepares the string for web. It is only used for Album.cs, probably could be put there.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <returns></returns>
        public static string PrepareStringForWeb(this string s)
        {
            s = s.Replace("[", "");
            s = s.Replace("]", "");
            s = s.Replace("{", "");
            s = s.Replace("}", "");
            s = s.Replace(@"\", "");
            s = s.Replace("|", "");
            s = s.Replace("^", "");
            s = s.Replace("`", ""); 
            return s;
        }
    }
}
