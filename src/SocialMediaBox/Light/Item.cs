/*
 * Holds one media entry for a social media box as public fields and fills in its pixel size from
 * text. Each public dimension method finds where the numbers start in a string, cuts the string
 * there and passes the pieces to _setVideoDimensions, which sets width and height together or
 * leaves both unchanged.
 */
using System;
using DotNetNuke.Entities.Portals;
using System.Web;
using DotNetNuke.Entities.Users;
using DotNetNuke.Web.Client.ClientResourceManagement;

using DotNetNuke.Entities.Modules;
using System.Linq;

namespace LanraVex.Modules.LanraVexGallery.SocialMediaBox.Light
{
    public class Item
    {
        public string id;
        public string type = "";
        public string src = "";
        public string title = "";
        public string socialUrl = "";
        public string source = "";
        public string galleryId = "";
        /// <summary>
        /// Width and height stay null until a dimension method succeeds, and those methods set the
        /// two only as a pair.
        /// </summary>
        public int? width = null;
        public int? height = null;
        public int? journalId = null;
        public string videoId;
        public string altTag = "";

        /// <summary>
        /// These are created with the item, so a new Item never starts with null comments or likes.
        /// </summary>
        public ItemComment comments = new ItemComment();
        public ItemLikes likes = new ItemLikes();

        /// <summary>
        /// Only the first run of digits in each string is used, so any text after the number is
        /// ignored. If either string has no digits, or a run is too long for Int32, the method
        /// returns false and changes neither field.
        /// </summary>
        protected bool _setVideoDimensions(string startsWithWidth, string startsWithHeight)
        {
            System.Text.RegularExpressions.Match widthMatch = System.Text.RegularExpressions.Regex.Match(startsWithWidth, @"\d+"); // first digit run
            System.Text.RegularExpressions.Match heightMatch = System.Text.RegularExpressions.Regex.Match(startsWithHeight, @"\d+"); // first digit run

            int parsedWidth;
            int parsedHeight;

            if (widthMatch.Success
                && heightMatch.Success
                && Int32.TryParse(widthMatch.Groups[0].Value, out parsedWidth)
                && Int32.TryParse(heightMatch.Groups[0].Value, out parsedHeight))
            {
                width = parsedWidth;
                height = parsedHeight;

                return true;
            }

            return false;
        }

        public bool setFlowplayerDimensions(String srcUrl)
        {
            if (srcUrl.Contains(@"video/")
                && srcUrl.Contains(@" width="))
            {
                // The width text starts just past "video/", which is 6 characters long. The height
                // text starts 12 characters after the point where " width=" begins in that
                // remainder, and Substring throws if fewer characters remain.
                String subStringWithWidth = srcUrl.Substring(srcUrl.IndexOf(@"video/") + 6);
                String subStringWithHeight = subStringWithWidth.Substring(subStringWithWidth.IndexOf(@" width=") + 12);

                return _setVideoDimensions(subStringWithWidth, subStringWithHeight);
            }

            return false;
        }

        public bool setEmbeddedVideoDimensions(String embedCode)
        {
            if ( embedCode.Contains("width=")
                || embedCode.Contains("WIDTH=") )
            {
                if ( embedCode.Contains("height=") 
                    || embedCode.Contains("HEIGHT="))
                {
                    String subStringWithWidth = "";
                    String subStringWithHeight = "";

                    // When both spellings are present, the lowercase attribute is used; mixed case
                    // such as Width= is never found.
                    if ( embedCode.Contains("width=") )
                    {
                        // The offset skips "width=" plus one more character. For width="640"
                        // height="360", the width text begins at 640 and the height text at 360,
                        // which gives 640 by 360.
                        subStringWithWidth = embedCode.Substring(embedCode.IndexOf("width=") + 7);
                    }
                    else if ( embedCode.Contains("WIDTH=") )
                    {
                        subStringWithWidth = embedCode.Substring(embedCode.IndexOf("WIDTH=") + 8);
                    }

                    if ( embedCode.Contains("height=") )
                    {
                        // The height is looked for in the whole embed code, so it may come before
                        // or after the width.
                        subStringWithHeight = embedCode.Substring(embedCode.IndexOf("height=") + 8);
                    }
                    else if ( embedCode.Contains("HEIGHT=") )
                    {
                        subStringWithHeight = embedCode.Substring(embedCode.IndexOf("HEIGHT=") + 9);
                    }

                    return _setVideoDimensions(subStringWithWidth, subStringWithHeight);
                }
            }

            return false;
        }
    }


}
