/*
 * Extracts the text between two delimiters, with ParseETag using braces.
 */
using System;

namespace Solvivia.SiliconCore.TeamsIntegration
{
    public static class StringHelpers
    {
        public static string ParseETag(string etag)
        {
            return (GetStrBetweenTags(etag, "{", "}"));
        }
        public static string GetStrBetweenTags(string value, string startTag, string endTag)
        {
            if (value.Contains(startTag) && value.Contains(endTag))
            {
                // Uses the first occurrence of each tag; "\"{ABC},1\"" gives "ABC", and a missing
                // tag gives null.
                int Start = value.IndexOf(startTag) + startTag.Length; return value.Substring(Start, value.IndexOf(endTag) - Start);
            }

            else { return null; }
        }
    }
}
