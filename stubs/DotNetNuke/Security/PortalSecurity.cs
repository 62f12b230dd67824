// Stand-in for DotNetNuke (DNN host): PortalSecurity, written from the module's calls.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Security
{
    public class PortalSecurity
    {
        [Flags]
        public enum FilterFlag
        {
            MultiLine = 1,
            NoMarkup = 2,
            NoScripting = 4,
            NoSQL = 8,
            NoAngleBrackets = 16,
            NoProfanity = 32
        }

        /// <summary>True when the current user is a superuser or holds the role ("All Users" and, for anonymous
        /// visitors, "Unauthenticated Users" included).</summary>
        public static bool IsInRole(string role)
        {
            return UserController.GetCurrentUserInfo().IsInRole(role);
        }

        /// <summary>True when the current user holds one of the semicolon-separated roles.</summary>
        public static bool IsInRoles(string roles)
        {
            if (string.IsNullOrEmpty(roles)) return false;
            UserInfo user = UserController.GetCurrentUserInfo();
            return roles.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Any(r => user.IsInRole(r.Trim()));
        }

        private static readonly Regex ScriptBlocks = new Regex(@"<\s*(script|object|applet|embed|form|iframe|meta|link|style)\b[^>]*>.*?<\s*/\s*\1\s*>|<\s*/?\s*(script|object|applet|embed|form|iframe|meta|link|style)\b[^>]*>",
            RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);
        private static readonly Regex EventAttributes = new Regex(@"\s+on[a-z]+\s*=\s*(""[^""]*""|'[^']*'|[^\s>]+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex ScriptUrls = new Regex(@"(javascript|vbscript)\s*:", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex Markup = new Regex(@"<[^>]*>", RegexOptions.Compiled);

        /// <summary>Cleans user input as the flags ask: scripts and event handlers removed, markup encoded or
        /// stripped, angle brackets removed, quotes doubled for SQL, line breaks made &lt;br /&gt;.</summary>
        public string InputFilter(string userInput, FilterFlag filterType)
        {
            if (userInput == null) return string.Empty;
            string result = userInput;
            if ((filterType & FilterFlag.NoScripting) != 0)
            {
                result = ScriptBlocks.Replace(result, string.Empty);
                result = EventAttributes.Replace(result, string.Empty);
                result = ScriptUrls.Replace(result, string.Empty);
            }
            if ((filterType & FilterFlag.NoMarkup) != 0)
            {
                result = HttpUtility.HtmlEncode(result);
            }
            if ((filterType & FilterFlag.NoAngleBrackets) != 0)
            {
                result = Markup.Replace(result, string.Empty).Replace("<", string.Empty).Replace(">", string.Empty);
            }
            if ((filterType & FilterFlag.NoSQL) != 0)
            {
                result = result.Replace("'", "''");
            }
            if ((filterType & FilterFlag.MultiLine) != 0)
            {
                result = result.Replace("\r\n", "<br />").Replace("\n", "<br />");
            }
            return result;
        }
    }
}
