/*
 * Static string helpers for a gallery module. They strip and decode HTML, escape text for
 * JavaScript, and pull video IDs and sizes out of YouTube, Vimeo and Wistia embed codes or URLs
 * into VideoIDSize objects. They also encrypt and decrypt text with TripleDES and tidy file names,
 * CSS class names, query strings and token markers. Nothing is stored between calls. Encryption
 * and Decryption share CreateDes, so the same key string yields the same cipher setup, and both
 * file-name cleaners finish with RemovePathInvalidChars.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Text.RegularExpressions;
using System.Text;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.IO;
using System.Xml;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// Keeps no fields; every method works only on its arguments, and several are extension methods
    /// on string.
    /// </summary>
    public static class StringHelpers
    {
        /// <summary>
        /// Decoding runs before tag stripping, so encoded markup such as "&amp;lt;b&amp;gt;x" first
        /// becomes "&lt;b&gt;x" and then "x".
        /// </summary>
        public static string DecodeAndCleanHtml(string htmlToClean)
        {
            htmlToClean = HttpUtility.HtmlDecode(htmlToClean);
            // The lazy pattern removes each tag up to its nearest ">"; since "." does not match a
            // newline, a tag broken across lines stays in the text.
            htmlToClean = Regex.Replace(htmlToClean, "<.*?>", string.Empty);
            return htmlToClean;
        }

        /// <summary>
        /// Builds a JSON-style escaped string one character at a time; a null input throws when the
        /// loop starts.
        /// </summary>
        public static string EncodeJsString(string s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in s)
            {
                switch (c)
                {
                    case '\"':
                        sb.Append("\\\"");
                        break;
                    case '\\':
                        sb.Append("\\\\");
                        break;
                    case '\b':
                        sb.Append("\\b");
                        break;
                    case '\f':
                        sb.Append("\\f");
                        break;
                    case '\n':
                        sb.Append("\\n");
                        break;
                    case '\r':
                        sb.Append("\\r");
                        break;
                    case '\t':
                        sb.Append("\\t");
                        break;
                    default:
                        int i = (int)c;
                        if (i < 32 || i > 127)
                        {
                            sb.AppendFormat("\\u{0:X04}", i);
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Any field not found keeps its default: an empty ID is never returned here, but width and
        /// height fall back to "0".
        /// </summary>
        public static VideoIDSize GetYouTubeCode(string YouTubeCode)
        {
            VideoIDSize idsize = new VideoIDSize();
            string getID = "";

            string getwidth = "0";
            string getheight = "0";

            // With an iframe, the ID is the whole src URL up to its closing quote, not only the
            // bare video code.
            if ((YouTubeCode.Contains("<iframe") & YouTubeCode.Contains("src=\"")))
            {
                // return IFRAME
                getID = YouTubeCode.Substring((YouTubeCode.IndexOf("src=\"") + 5));
                getID = getID.Substring(0, getID.IndexOf("\""));
            }
            else if (YouTubeCode.Contains("youtu.be/"))
            {
                // Adding 9 skips exactly "youtu.be/"; anything after a "?" is cut off, so
                // "youtu.be/abc?t=5" gives "abc".
                getID = YouTubeCode.Substring((YouTubeCode.IndexOf("youtu.be/") + 9));
                if (getID.Contains("?"))
                {
                    getID = getID.Substring(0, getID.IndexOf("?"));
                }
            }
            else
            {
                // Anything else is taken as the ID just as it was given.
                getID = YouTubeCode;
            }

            if (YouTubeCode.Contains("width="))
            {
                // Adding 7 skips "width=" and its opening quote, so width="560" yields "560";
                // without a closing quote later on, the Substring call throws.
                getwidth = YouTubeCode.Substring((YouTubeCode.IndexOf("width=") + 7));
                getwidth = getwidth.Substring(0, getwidth.IndexOf("\""));
            }
            else if (YouTubeCode.Contains("width: "))
            {
                // Adding 8 skips the 7-character "width: " marker plus one more character before
                // reading up to the next quote.
                getwidth = YouTubeCode.Substring((YouTubeCode.IndexOf("width: ") + 8));
                getwidth = getwidth.Substring(0, getwidth.IndexOf("\""));
            }

            // Height is looked up apart from width, so one can be found while the other stays "0".
            if (YouTubeCode.Contains("height="))
            {
                getheight = YouTubeCode.Substring((YouTubeCode.IndexOf("height=") + 8));
                getheight = getheight.Substring(0, getheight.IndexOf("\""));
            }
            else if (YouTubeCode.Contains("height: "))
            {
                getheight = YouTubeCode.Substring((YouTubeCode.IndexOf("height: ") + 9));
                getheight = getheight.Substring(0, getheight.IndexOf("\""));
            }

            idsize.videoID = getID;
            idsize.videoWidth = getwidth;
            idsize.videoHeight = getheight;

            return idsize;
        }

        /// <summary>
        /// Unlike GetYouTubeCode, input that is neither an iframe nor a vimeo.com link leaves the
        /// ID empty.
        /// </summary>
        public static VideoIDSize GetVimeoCode(string VimeoCode)
        {
            VideoIDSize idsize = new VideoIDSize();
            string getID = "";

            string getwidth = "0";
            string getheight = "0";

            if ((VimeoCode.Contains("<iframe") & VimeoCode.Contains("src=")))
            {
                // return IFRAME
                getID = VimeoCode.Substring((VimeoCode.IndexOf("src=") + 5));
                getID = getID.Substring(0, getID.IndexOf("\""));
            }
            else if (VimeoCode.Contains("vimeo.com/"))
            {
                // Adding 10 skips exactly "vimeo.com/", so "vimeo.com/12345?x=1" gives "12345".
                getID = VimeoCode.Substring((VimeoCode.IndexOf("vimeo.com/") + 10));
                if (getID.Contains("?"))
                {
                    getID = getID.Substring(0, getID.IndexOf("?"));
                }
            }

            // Width and height are read only when both attributes are present; otherwise both stay
            // "0".
            if ((VimeoCode.Contains("width=") & VimeoCode.Contains("height=")))
            {
                getwidth = VimeoCode.Substring((VimeoCode.IndexOf("width=") + 7));
                getwidth = getwidth.Substring(0, getwidth.IndexOf("\""));
                getheight = VimeoCode.Substring((VimeoCode.IndexOf("height=") + 8));
                getheight = getheight.Substring(0, getheight.IndexOf("\""));
            }

            idsize.videoID = getID;
            idsize.videoWidth = getwidth;
            idsize.videoHeight = getheight;

            return idsize;
        }

        public static VideoIDSize GetWistiaCode(string WistiaCode)
        {
            VideoIDSize idsize = new VideoIDSize();
            string getID = "";

            string getwidth = "0";
            string getheight = "0";

            if (WistiaCode.Contains("wistia.net/projects/"))
            {
                // Adding 20 skips exactly "wistia.net/projects/"; the result is then cut at the
                // first quote, and after that at the first "?".
                getID = WistiaCode.Substring((WistiaCode.IndexOf("wistia.net/projects/") + 20));
                if (getID.Contains("\""))
                {
                    getID = getID.Substring(0, getID.IndexOf("\""));
                }
                if (getID.Contains("?"))
                {
                    getID = getID.Substring(0, getID.IndexOf("?"));
                }
            }

            // As with Vimeo, sizes are set only when both attributes exist, skipping the marker
            // and its opening quote.
            if ((WistiaCode.Contains("width=") & WistiaCode.Contains("height=")))
            {
                getwidth = WistiaCode.Substring((WistiaCode.IndexOf("width=") + 7));
                getwidth = getwidth.Substring(0, getwidth.IndexOf("\""));
                getheight = WistiaCode.Substring((WistiaCode.IndexOf("height=") + 8));
                getheight = getheight.Substring(0, getheight.IndexOf("\""));
            }

            idsize.videoID = getID;
            idsize.videoWidth = getwidth;
            idsize.videoHeight = getheight;

            return idsize;
        }

        /// <summary>
        /// Returns an empty string for an unknown source or when no pattern matches.
        /// </summary>
        public static string VideoIdFromUrl(string source, string url)
        {
            Match result = null;
            string getID = "";
            switch (source)
            {
                case "vimeo":
                    result = Regex.Match(url, "([0-9]{2,11})");
                    if ((result.Success & result.Groups.Count == 2))
                    {
                        getID = result.Groups[1].Value;
                    }
                    break;
                case "youtube":
                    result = Regex.Match(url, @"(https?://youtu.be/)([\w\-]+)(&\S+)?");
                    if (!result.Success)
                        result = Regex.Match(url, @"(https?://www.youtube.com/watch\?v=)([\w\-]+)(&\S+)?");
                    if (!result.Success)
                        break;
                    getID = result.Groups[2].Value;
                    break;
                case "wistia":
                    if ((url.Contains("wistia") & url.Contains("/embed/iframe")))
                    {
                        // Adding 14 skips the 13-character "/embed/iframe" plus the next
                        // character, and everything after that is returned.
                        getID = url.Substring((url.IndexOf("/embed/iframe") + 14));
                    }
                    break;
            }
            return getID;
        }

        /// <summary>
        /// Any source starting with "wistia", whatever its case, maps to "wistia"; other values are
        /// only lowercased with the current culture.
        /// </summary>
        public static string GetEmbedVideoSource(string source)
        {
            if (source.ToLowerInvariant().StartsWith("wistia"))
            {
                return "wistia";
            }
            return source.ToLower();
        }

        /// <summary>
        /// Returns the raw cipher bytes; Decryption takes Base64 text, so the caller must
        /// Base64-encode this output before it can be decrypted.
        /// </summary>
        public static byte[] Encryption(string PlainText, string key)
        {
            TripleDES tripleDes = CreateDes(key);
            ICryptoTransform cryptoTransform = tripleDes.CreateEncryptor();
            // The plaintext is encoded as UTF-16 (Encoding.Unicode), and Decryption decodes with
            // the same encoding.
            byte[] TextByte = System.Text.Encoding.Unicode.GetBytes(PlainText);
            return cryptoTransform.TransformFinalBlock(TextByte, 0, TextByte.Length);
        }

        /// <summary>
        /// Convert.FromBase64String throws on input that is not valid Base64, and
        /// TransformFinalBlock throws when the key or padding does not match.
        /// </summary>
        public static string Decryption(string CypherText, string key)
        {
            byte[] b = Convert.FromBase64String(CypherText);
            TripleDES tripleDes = CreateDes(key);
            ICryptoTransform cryptotransform = tripleDes.CreateDecryptor();
            byte[] decryptedbyte = cryptotransform.TransformFinalBlock(b, 0, b.Length);
            return System.Text.Encoding.Unicode.GetString(decryptedbyte);
        }

        /// <summary>
        /// Both directions depend on this one setup; with the platform's default CBC mode and PKCS7
        /// padding, a wrong key string fails at decryption.
        /// </summary>
        private static TripleDES CreateDes(string key)
        {
            MD5CryptoServiceProvider m = new MD5CryptoServiceProvider();
            TripleDES des = new TripleDESCryptoServiceProvider();
            // MD5 yields 16 bytes, a valid TripleDES key length, so a key string of any length
            // works; the key is encoded as UTF-16, like the plaintext.
            des.Key = m.ComputeHash(System.Text.Encoding.Unicode.GetBytes(key));
            // The IV length is BlockSize / 8 = 64 / 8 = 8 bytes, and both directions build the
            // same array.
            des.IV = new byte[des.BlockSize / 8];
            return des;
        }

        /// <summary>
        /// Null and empty input both return an empty string rather than throwing.
        /// </summary>
        public static string escapeJavaScriptString(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }
            // Backslashes are doubled first so the backslashes added later are not doubled again;
            // since "\r" becomes a literal \n, "\r\n" ends up as \n\n.
            return s.Replace("\\", @"\\").Replace("\r", @"\n").Replace("\n", @"\n").Replace("\"", "\\\"").Replace("'", @"\'");
        }

        /// <summary>
        /// Strips tags, then truncates with "..." to about lenghtCut characters. For example,
        /// lenghtCut 10 becomes 6, and "Hello wonderful" is cut to "Hello " and returned as "Hello
        /// ...".
        /// </summary>
        public static string stringCut(string stringShrink, int lenghtCut)
        {
            if (lenghtCut < 1 || string.IsNullOrEmpty(stringShrink))
            {
                return "";
            }

            stringShrink = Regex.Replace(stringShrink, "<.*?>", string.Empty);

            // Four characters are held back for the ellipsis only when the limit is above 5, so
            // limits from 1 to 5 can produce results longer than the limit.
            if (lenghtCut > 5)
            {
                lenghtCut -= 4;
            }

            if (stringShrink.Length > lenghtCut)
            {
                string stringCut;
                string stringEnfOfTag;
                string stringNextChar;

                stringCut = stringShrink.Substring(0, lenghtCut);
                // Looks at the last kept character and the first dropped one, to find a ">" that
                // was not part of a stripped tag.
                stringEnfOfTag = stringCut.Substring((lenghtCut - 1), 1);
                stringNextChar = stringShrink.Substring(lenghtCut, 1);

                if ((stringEnfOfTag == ">" || stringNextChar == ">") == true)
                {
                    stringCut = stringCut.TrimEnd() + "...";
                }
                else if ((stringCut.Contains(">")) == true)
                {
                    // Drops everything from the last ">" onward before adding the ellipsis.
                    stringCut = stringCut.Substring(0, (stringCut.LastIndexOf(">"))) + "...";
                }
                else
                {
                    stringCut = stringCut + "...";
                }

                return stringCut;
            }

            return stringShrink;
        }

        /// <summary>
        /// Trims, turns "&gt;" and "_" into "-", and deletes the other listed characters, so "
        /// My_File(1).jpg" becomes "My-File1.jpg"; spaces and letters stay.
        /// </summary>
        public static string ReplaceChars(string strToClean)
        {
            strToClean = strToClean.Trim();
            strToClean = strToClean.Replace(">", "-");
            strToClean = strToClean.Replace(@"/", "");
            strToClean = strToClean.Replace(@"*", "");
            strToClean = strToClean.Replace(@"&", "");
            strToClean = strToClean.Replace("<", "");
            strToClean = strToClean.Replace(":", "");
            strToClean = strToClean.Replace("#", "");
            strToClean = strToClean.Replace(@"'", "");
            strToClean = strToClean.Replace(@"?", "");
            strToClean = strToClean.Replace("\"", "");
            strToClean = strToClean.Replace(@";", "");
            strToClean = strToClean.Replace("\\", "");
            strToClean = strToClean.Replace(@"%", "");
            strToClean = strToClean.Replace(@"(", "");
            strToClean = strToClean.Replace(@")", "");
            strToClean = strToClean.Replace(@"|", "");
            strToClean = strToClean.Replace(@"=", "");
            strToClean = strToClean.Replace(@"+", "");
            strToClean = strToClean.Replace(@"{", "");
            strToClean = strToClean.Replace(@"}", "");
            strToClean = strToClean.Replace(@"%20", "");
            strToClean = strToClean.Replace(@",", "");
            strToClean = strToClean.Replace("_", "-");
            strToClean = strToClean.Replace(@"^", "");
            strToClean = strToClean.Replace(@"[", "");
            strToClean = strToClean.Replace(@"]", "");
            return strToClean;
        }

        /// <summary>
        /// Which characters are removed depends on the platform running the code, because the set
        /// comes from Path.GetInvalidFileNameChars.
        /// </summary>
        public static string RemovePathInvalidChars(string strToClean)
        {
            char[] invalidFileNameCharacters = Path.GetInvalidFileNameChars();
            foreach (char invalidPathChar in invalidFileNameCharacters)
            {
                strToClean = strToClean.Replace(invalidPathChar.ToString(), string.Empty);
            }
            return strToClean;
        }

        /// <summary>
        /// Replaces only the first match; IndexOf is culture-sensitive, and an empty search matches
        /// at 0, so replace is put in front of the text.
        /// </summary>
        public static string ReplaceFirst(string text, string search, string replace)
        {
            int pos = text.IndexOf(search);
            if (pos < 0) return text;
            else return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
        }

        /// <summary>
        /// Acts only when the parameter follows "&amp;"; otherwise the input comes back unchanged.
        /// When it acts, the result is rebuilt from the parsed pairs and URL-decoded.
        /// </summary>
        public static string GetQueryStringWithOutParameter(string urlWithQueries, string parameter)
        {
            if (urlWithQueries.Contains("&" + parameter))
            {
                System.Collections.Specialized.NameValueCollection _query = HttpUtility.ParseQueryString(urlWithQueries);
                _query.Remove(parameter);
                return HttpUtility.UrlDecode(_query.ToString());
            }
            return urlWithQueries;
        }

        /// <summary>
        /// Returns true when any listed tag prefix appears, case-insensitively, as a plain
        /// substring, so "&lt;abbr" also matches "&lt;a"; it also returns true for an on-something=
        /// attribute inside a tag.
        /// </summary>
        public static bool IsXSSAttack(string stringToTest)
        {
            var XSSAttacksList = new List<string> { "<script", "<a", "<embed", "<object", "<html", "<iframe" };
            // A script tag with attributes, and an event handler (onload=, onerror=...) on any tag, count too.
            if (XSSAttacksList.Any(s => stringToTest.ToLowerInvariant().Contains(s)) || Regex.IsMatch(stringToTest, @"<[^>]*[\s/]on\w+\s*=", RegexOptions.IgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Every character that is not a word character, "_" or "-" becomes "_", so "my class.big"
        /// gives "my_class_big".
        /// </summary>
        public static string CleanCssClassName(this string Value)
        {
            return Regex.Replace(Value, @"[^\w_-]", "_");
        }

        /// <summary>
        /// Deletes only the markers and keeps what lies between them, so "[b]hi[/b]" with "[b]" and
        /// "[/b]" gives "hi".
        /// </summary>
        public static void RemoveOnlyTokens(string beginTokenToFind, string endTokenToFind, ref string content)
        {
            content = content.Replace(beginTokenToFind, string.Empty);
            content = content.Replace(endTokenToFind, string.Empty);
        }

        /// <summary>
        /// Each pass searches again from the start of the string, so "a[x]b[y]c" with "[" and "]"
        /// gives "abc"; a begin token with no end token after it stops all removal.
        /// </summary>
        public static void RemovePartTokens(string beginTokenToFind, string endTokenToFind, ref string content)
        {
            //get begin position of leftToken and look for the rightToken begin position
            for (int leftTokenOffset = content.IndexOf(beginTokenToFind); leftTokenOffset != -1; leftTokenOffset = content.IndexOf(beginTokenToFind))
            {
                // ADD: beginTokenToFind.Length, legnth of the leftToken
                int rightTokenOffset = content.IndexOf(endTokenToFind, leftTokenOffset + beginTokenToFind.Length);

                // if rightToken is NOT Excists. than break.
                if (rightTokenOffset == -1) break;

                // Remove String                        Offset + Token Length        - Offset
                content = content.Remove(leftTokenOffset, (rightTokenOffset + endTokenToFind.Length) - leftTokenOffset);
            }
        }

        /// <summary>
        /// Also removes digits and hyphens through the letter filter, so only ASCII letters, dots
        /// and underscores are kept before the path-character pass.
        /// </summary>
        public static string CleanFileName(String fileName)
        {
            //remove unused windows chars
            fileName = fileName.Replace("<", "").Replace("'", "");
            //unless is a ext.need normalized... deal with unicode chars... 
            fileName = Regex.Replace(fileName, @"\.(?!.+$)", "-");
            // Decomposition splits accented letters into a base letter and a combining mark, so
            // the filter below keeps the "e" of "é": "Café.jpg" becomes "Cafe.jpg".
            fileName = fileName.Normalize(NormalizationForm.FormD);
            //we like only standar words
            fileName = Regex.Replace(fileName, @"([^a-zA-Z._‌​]|(?<=['""][^']*)['""]" +
                                   @"(?=[^']*['""][^\\])[-])", "");
            //remove any gibrish
            fileName = RemovePathInvalidChars(fileName);

            return fileName;
        }

        /// <summary>
        /// Same steps as CleanFileName but without the letter filter, so digits, spaces and the
        /// combining marks left by FormD remain in the name.
        /// </summary>
        public static string CleanFileNameHtmlUploader(String fileName)
        {
            //remove unused windows chars
            fileName = fileName.Replace("<", "").Replace("'", "");
            //unless is a ext.need normalized... deal with unicode chars... 
            fileName = Regex.Replace(fileName, @"\.(?!.+$)", "-");
            fileName = fileName.Normalize(NormalizationForm.FormD);
            //remove any gibrish
            fileName = RemovePathInvalidChars(fileName);

            return fileName;
        }

        public static string CleanInvalidHexadecimalChars(this string inputText)
        {
            StringBuilder filteredtext = new StringBuilder();

            foreach (char c in inputText)
            {
                if (System.Xml.XmlConvert.IsXmlChar(c))
                {
                    filteredtext.Append(c);
                }
            }

            return filteredtext.ToString();
        }

        /// <summary>
        /// RelativeOrAbsolute also accepts relative paths such as "page.aspx", not only full URLs.
        /// </summary>
        public static bool IsValidUrl(string stringToTest)
        {
            if (Uri.IsWellFormedUriString(stringToTest, UriKind.RelativeOrAbsolute))
                return true;
            else
                return false;
        }

        /// <summary>
        /// The same logic as ReplaceFirst, written as an extension method on string.
        /// </summary>
        public static string ReplaceFirstOccurrence(this string text, string search, string replace)
        {
            int pos = text.IndexOf(search);
            if (pos < 0) return text;
            else return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
        }
    }
}
