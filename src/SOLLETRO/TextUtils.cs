/*
 * Removes everything shaped like an angle-bracket tag from a string.
 */
using System;
using System.Text.RegularExpressions;

namespace SOLLETRO
{
    public class TextUtils
    {
        /// <summary>
        /// The lazy .*? ends each match at the nearest &gt;, so "&lt;b&gt;hi&lt;/b&gt;" becomes
        /// "hi". A lone "&lt;" stays as it is.
        /// </summary>
        private static Regex _htmlRegex = new Regex("<.*?>");
        
        public static string StripTagsRegex(string source)
        {
            return _htmlRegex.Replace(source, string.Empty);
        }

    }
}
