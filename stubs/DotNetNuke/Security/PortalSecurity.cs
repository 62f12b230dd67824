// Stand-in for DotNetNuke (DNN host): PortalSecurity, written from the module's calls.
using System;
using System.Text.RegularExpressions;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Security
{
    public class PortalSecurity
    {
        [Flags]
        public enum FilterFlag
        {
            NoScripting = 4
        }

        /// <summary>True when the current user is a superuser or holds the role ("All Users" and, for anonymous
        /// visitors, "Unauthenticated Users" included).</summary>
        public static bool IsInRole(string role)
        {
            return UserController.GetCurrentUserInfo().IsInRole(role);
        }

        private static readonly Regex ScriptBlocks = new Regex(@"<\s*(script|object|applet|embed|form|iframe|meta|link|style)\b[^>]*>.*?<\s*/\s*\1\s*>|<\s*/?\s*(script|object|applet|embed|form|iframe|meta|link|style)\b[^>]*>",
            RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);
        private static readonly Regex EventAttributes = new Regex(@"\s+on[a-z]+\s*=\s*(""[^""]*""|'[^']*'|[^\s>]+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex ScriptUrls = new Regex(@"(javascript|vbscript)\s*:", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>Cleans user input as the flags ask: scripts and event handlers removed.</summary>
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
            return result;
        }
    }
}
