/*
 * String extension methods that strip or swap carriage returns, line feeds and double quotation
 * marks. CommandoTool uses two of them to clean SQL text. Each one calls Replace on the receiver,
 * so a null string throws.
 */
using System;

namespace sellenor.Utilities
{
    public static class StringUtility
    {
        #region Remove
        public static string RemoveLineBreaks(this string pLines)
        {
            return pLines.Replace("\r","").Replace("\n","");
        }
        #endregion
        #region Replace
        /// <summary>
        /// CRLF is replaced first, so "a\r\nb" with " " gives "a b" rather than "a  b".
        /// </summary>
        public static string ReplaceLineBreaks(this string pLines, string pReplacement)
        {
            return pLines
                .Replace("\r\n", pReplacement)
                .Replace("\r", pReplacement)
                .Replace("\n", pReplacement);
        }
        #endregion
        #region Quotation
        public static string RemoveQuotationMarks(this string pText)
        {
            return pText.Replace("\"", "");
        }
        public static string ReplaceQuotationMarks(this string pText, string pReplacement)
        {
            return pText.Replace("\"", pReplacement);
        }
        #endregion
    }
}
