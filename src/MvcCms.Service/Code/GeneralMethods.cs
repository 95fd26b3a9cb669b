/*
 * Helpers for the log and for showing comments and paths: a short call chain, a gravatar URL,
 * URL-safe titles, relative times and comment markup.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using MvcCms.Data.Entities;

namespace MvcCms.Service.Code
{
    public static class GeneralMethods
    {
        //the names of the methods that called the caller, nearest first, for the log
        public static string GetStackNames()
        {
            // Frame 0 is GetStackNames itself, so Skip(1) starts at its caller. It gives up to
            // three names, fewer when the stack is shallower.
            return string.Join(" < ", new StackTrace().GetFrames().Skip(1).Take(3).Select(frame => frame.GetMethod().Name));
        }

        //the gravatar of the commenter's e-mail
        public static string GetAddedByAvatarUrl(ContentComment comment)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes((comment.Email ?? "").Trim().ToLower()));
                // BitConverter writes the bytes as dash-separated pairs; dropping the dashes and
                // lowering gives 32 hex characters.
                return "https://www.gravatar.com/avatar/" + BitConverter.ToString(hash).Replace("-", "").ToLower();
            }
        }
    }

    public static class Extensions
    {
        //lower case, words joined by "-", other characters dropped
        public static string ToUrlFormat(this string title)
        {
            // A null title throws here. "First Page!" becomes "first page", and letters outside
            // a–z, such as é, are dropped.
            var words = Regex.Replace(title.ToLower(), @"[^a-z0-9\s-]", "");
            // Trimming first keeps outer spaces from turning into hyphens. A run such as " - "
            // collapses to one "-", so "first page" gives "first-page".
            return Regex.Replace(words.Trim(), @"[\s-]+", "-");
        }

        public static string ToTimeSinceString(this DateTime date)
        {
            var since = DateTime.Now - date;
            if (since.TotalMinutes < 1)
                return "just now";
            // Counts are truncated, so 2 h 59 min gives "2 hours ago". A future date has negative
            // minutes and reads "just now".
            if (since.TotalHours < 1)
                return Ago((int)since.TotalMinutes, "minute");
            if (since.TotalDays < 1)
                return Ago((int)since.TotalHours, "hour");
            return Ago((int)since.TotalDays, "day");
        }

        private static string Ago(int count, string unit)
        {
            return count + " " + unit + (count == 1 ? "" : "s") + " ago";
        }

        public static string ConvertUrlsToLinks(this string text)
        {
            // A URL runs to the next whitespace or "<", so trailing punctuation becomes part of
            // the link.
            return Regex.Replace(text, @"\bhttps?://[^\s<]+", "<a href=\"$0\">$0</a>");
        }

        //a link to the member's profile; nothing for an anonymous comment
        public static string ToProfileLink(this string userName)
        {
            var name = HttpUtility.HtmlEncode(userName);
            return string.IsNullOrEmpty(userName) ? "" : "<a href=\"/profile/" + name + "\">" + name + "</a>";
        }

        public static string ToComment(this string encodedBody)
        {
            // CRLF is turned into LF first, so each line break gives one "<br />" with no stray
            // "\r". The body should already be HTML-encoded, because the added tags are markup.
            return encodedBody.Replace("\r\n", "\n").Replace("\n", "<br />");
        }
    }
}
