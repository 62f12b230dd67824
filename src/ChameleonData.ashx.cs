/*
 * Turns one gallery media row into the item markup of the social media box. GetSocialMediaItemHtml
 * fills an SmbItemInitOptions from the row's columns, branching on the MediaType code, then hands
 * it to the controller's GenerateItemScript. Two helpers feed it: GetImageDownURL builds an
 * encrypted download link for images, and GetCurrentPageURL builds the back link. That link's
 * parameters arrive as a comma-separated "key=value," list, the format GetCurrentPageQueryStrings
 * emits. SetupEmbedVideo separately rewrites the size attributes of embed markup and, for wistia,
 * injects a volume query parameter.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Portals;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LanraVex.Modules.LanraVexGallery
{
    public partial class ChameleonData : IHttpHandler
    {
        #region upload methods
        public string SetupEmbedVideo(string embedVideoCode, string Width, string Height, string fixedResponsive, string Info, string initialVolume)
        {
            int responsiveNumber;
            // Any mode other than "fixed" treats Width as a whole-number fraction of the
            // container, so "1" becomes width "100%" with height "auto". A non-integer Width
            // throws here.
            if (fixedResponsive != "fixed")
            {
                responsiveNumber = Convert.ToInt32(Width);
                responsiveNumber *= 100;
                Width = responsiveNumber.ToString() + "%";
                Height = "auto";
            }
            string newWidth = "width=\"" + Width + "\"";
            string newHeight = "height=\"" + Height + "\"";
            string newCode = embedVideoCode;
            // Resizing happens only when both attributes exist. The first width and height values
            // found are read, and Replace then swaps every occurrence of that exact attribute
            // text.
            if (newCode.Contains("width=\"") && newCode.Contains("height=\""))
            {
                // The offset 7 is the length of width=", so the value runs up to the next quote;
                // width="640" gives wTemp width="640". The height offset 8 works the same way.
                string wTemp = embedVideoCode.Substring(embedVideoCode.IndexOf("width=\"") + 7);
                wTemp = wTemp.Substring(0, wTemp.IndexOf("\""));
                wTemp = "width=\"" + wTemp + "\"";
                string hTemp = embedVideoCode.Substring(embedVideoCode.IndexOf("height=\"") + 8);
                hTemp = hTemp.Substring(0, hTemp.IndexOf("\""));
                hTemp = "height=\"" + hTemp + "\"";
                newCode = newCode.Replace(wTemp, newWidth);
                newCode = newCode.Replace(hTemp, newHeight);
            }

            //start inserting volume option
            if (Info.Contains("wistia") && newCode.Contains("src=\""))
            {
                int startIndex = 0;
                string sub = newCode;
                // startIndex points just past src=" in newCode, and sub holds the src value up to
                // its closing quote.
                startIndex = sub.IndexOf("src=\"") + 5;
                sub = sub.Substring(sub.IndexOf("src=\"") + 5);
                sub = sub.Substring(0, sub.IndexOf("\""));
                // Converts a percentage to a two-decimal fraction, so "75" becomes "0.75". The
                // comma replace keeps a dot decimal separator under cultures that format with a
                // comma. Non-numeric input throws.
                initialVolume = ((Convert.ToDecimal(initialVolume) / Convert.ToDecimal(100))).ToString("F2").Replace(",", ".");
                if (sub.Contains("?"))
                {
                    // Inserts right after '?', so existing parameters follow: src="x?a=1" becomes
                    // src="x?volume=0.75&a=1".
                    startIndex = startIndex + sub.IndexOf("?") + 1;
                    newCode = newCode.Insert(startIndex, "volume=" + initialVolume + "&");
                }
                else
                {
                    // With no query string the parameter is appended at the end of the src value,
                    // just before its closing quote: "x" becomes "x?volume=0.75".
                    startIndex = startIndex + sub.Length;
                    newCode = newCode.Insert(startIndex, "?volume=" + initialVolume);
                }
            }
            return newCode;
        }

        /// <summary>
        /// Collects the request's query parameters as "key=value," pairs. It skips null keys, pairs
        /// that StringHelpers.IsXSSAttack flags, and the gallery-state keys listed below, compared
        /// case-insensitively. It always ends with chmoduleid and no trailing comma. Example:
        /// ?tabid=5&amp;mediaid=3 with modID 12 gives "tabid=5,chmoduleid=12".
        /// </summary>
        protected string GetCurrentPageQueryStrings(HttpContext ctx, int modID)
        {
            string queryStrings = "";
            foreach (string key in ctx.Request.QueryString.Keys)
            {
                if (key != null && !StringHelpers.IsXSSAttack(key))
                    if (key.ToLowerInvariant() != "mediaid" && key.ToLowerInvariant() != "chmoduleid" && key.ToLowerInvariant() != "authorid" && key.ToLowerInvariant() != "journalid" && key.ToLowerInvariant() != "action" && key.ToLowerInvariant() != "chenable" && key.ToLowerInvariant() != "rating" && key.ToLowerInvariant() != "searchtextformedialist" && key.ToLowerInvariant() != "canloaddata" && key.ToLowerInvariant() != "searchtextforauthors" && key.ToLowerInvariant() != "searchtextforjournals" && key.ToLowerInvariant() != "orderdir" && key.ToLowerInvariant() != "albumid")
                    {
                        string value = ctx.Request.QueryString[key];
                        if (!StringHelpers.IsXSSAttack(value))
                        {
                            queryStrings += key + "=" + value + ",";
                        }
                    }
            }
            queryStrings += "chmoduleid=" + modID.ToString();
            return queryStrings;
        }

        protected string GetImageDownURL(object oHiresImage, object oNormalImage, string siteRoot)
        {
            string mediaDownURL = "";
            // A hires value of more than 10 characters is preferred; otherwise the normal file
            // name is used. A DBNull hires value turns into an empty string and so falls back.
            if (oHiresImage.ToString().Length > 10)
            {
                byte[] encbuff = StringHelpers.Encryption(oHiresImage.ToString(), "ENCRYPTION_KEY_PLACEHOLDER");
                string encBase64 = Convert.ToBase64String(encbuff, Base64FormattingOptions.None);
                // Base64 output can contain '+', '/' and '=', so it is URL-encoded before becoming
                // the img parameter.
                encBase64 = HttpContext.Current.Server.UrlEncode(encBase64);
                mediaDownURL = siteRoot + "ChameleonDownload.ashx?img=" + encBase64;
            }
            else
            {
                byte[] encbuff = StringHelpers.Encryption(oNormalImage.ToString(), "ENCRYPTION_KEY_PLACEHOLDER");
                string encBase64 = Convert.ToBase64String(encbuff, Base64FormattingOptions.None);
                encBase64 = HttpContext.Current.Server.UrlEncode(encBase64);
                mediaDownURL = siteRoot + "ChameleonDownload.ashx?img=" + encBase64;
            }

            return mediaDownURL;
        }

        /// <summary>
        /// mediaURL is a comma-separated "key=value" list that is expected to end in a comma.
        /// Friendly mode turns "a=1,b=2," into "&amp;a=1&amp;b=2" and appends it to the
        /// Default.aspx?tabid path before the provider rewrites it. Otherwise the pairs go to
        /// NavigateURL as extra parameters, and RemoveEmptyEntries makes the trailing comma
        /// harmless.
        /// </summary>
        protected string GetCurrentPageURL(string mediaURL, int portalID, int TabID, bool UseFriendlyUrls)
        {
            if (UseFriendlyUrls)
            {
                if (!string.IsNullOrEmpty(mediaURL))
                {
                    mediaURL = "&" + mediaURL.Remove(mediaURL.Length - 1); //remove , at the end
                    mediaURL = mediaURL.Replace(",", "&");
                }
                // with friendly url
                TabController moTabs = new TabController();
                TabInfo toTab = moTabs.GetTab(TabID, portalID, false);
                mediaURL = DotNetNuke.Services.Url.FriendlyUrl.FriendlyUrlProvider.Instance().FriendlyUrl(toTab, @"Default.aspx?tabid=" + TabID.ToString() + mediaURL);
            }
            else
            {
                string[] arrMediaURL = mediaURL.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                mediaURL = DotNetNuke.Common.Globals.NavigateURL(TabID, "", arrMediaURL);
            }
            return mediaURL;
        }
        #endregion

        private string GetSocialMediaItemHtml(int instanceID, int portalID, int tabID, string siteRoot, SocialMediaBoxController mySMBController, SmbItemInitOptions smbiio, string mediaURL, int pagepos, DataRow MediaInfo, bool UseFriendLyURLs, string iSiteRoot)
        {
            // These fields are filled for every media type; the title, description and upload date
            // depend on the box's display settings.
            smbiio.mediaID = Convert.ToInt32(MediaInfo["MediaID"]);
            smbiio.userIDUploader = Convert.ToInt32(MediaInfo["UserId"]);
            smbiio.mediaPosition = pagepos;
            smbiio.thumbnailPath = MediaInfo["ThumbnailUrl"].ToString();
            if (mySMBController.smbMainSettings.ShowTitle)
            {
                smbiio.title = MediaInfo["Title"].ToString();
            }
            if (mySMBController.smbMainSettings.ShowDescription)
            {
                smbiio.description = MediaInfo["FileName"].ToString();
            }
            if (mySMBController.smbMainSettings.ShowUploaderInfo)
            {
                // A missing upload date falls back to the current UTC time.
                smbiio.DateUploaded = (MediaInfo["UploadDT"] == DBNull.Value) ? DateTime.UtcNow : Convert.ToDateTime(MediaInfo["UploadDT"]);
            }
            // MediaType codes handled: "i" image, "e" embed, "v" vendor video, "a" audio. Any
            // other code leaves type and itemResource unset.
            if (MediaInfo["MediaType"].ToString() == "i")
            {
                if (mySMBController.smbPermissions.AllowToDownload)
                    smbiio.downloadUrl = GetImageDownURL(MediaInfo["HiresUrl"], MediaInfo["FileName"], iSiteRoot);
                smbiio.itemResource = MediaInfo["FileName"].ToString();
                smbiio.type = "image";
            }
            else if (MediaInfo["MediaType"].ToString() == "e")
            {
                smbiio.type = "video";
                smbiio.videoType = "embedded";
                string embedVideoCode = MediaInfo["FileName"].ToString();
                string OriginalWidth = "";
                string OriginalHeight = "";
                if (embedVideoCode.Contains("?") && embedVideoCode.Contains("width=") && embedVideoCode.Contains("height="))
                {
                    OriginalWidth = embedVideoCode.Substring(embedVideoCode.IndexOf("width=") + 6);
                    OriginalWidth = OriginalWidth.Substring(0, OriginalWidth.IndexOf('&'));
                    OriginalHeight = embedVideoCode.Substring(embedVideoCode.IndexOf("height=") + 7);
                    embedVideoCode = embedVideoCode.Substring(0, embedVideoCode.IndexOf('?'));
                }
                smbiio.mWidth = OriginalWidth;
                smbiio.mHeight = OriginalHeight;
                smbiio.itemResource = embedVideoCode;
            }
            else if (MediaInfo["MediaType"].ToString() == "v")
            {
                VideoIDSize videoInfo = new VideoIDSize();
                if (MediaInfo["MediaVendor"].ToString() == "YouTube")
                {
                    smbiio.videoType = "youtube";
                    videoInfo = StringHelpers.GetYouTubeCode(MediaInfo["FileName"].ToString());
                }
                else if (MediaInfo["MediaVendor"].ToString() == "Vimeo")
                {
                    smbiio.videoType = "vimeo";
                    videoInfo = StringHelpers.GetVimeoCode(MediaInfo["FileName"].ToString());
                }
                else if (MediaInfo["MediaVendor"].ToString().StartsWith("wistia"))
                {
                    smbiio.videoType = "wistia";
                    videoInfo = StringHelpers.GetWistiaCode(MediaInfo["FileName"].ToString());
                }
                else
                {
                    // In the mp4 branch no vendor parser runs, so the size and ID below come from
                    // a freshly constructed VideoIDSize.
                    smbiio.videoType = "mp4";
                }

                smbiio.mWidth = videoInfo.videoWidth;
                smbiio.mHeight = videoInfo.videoHeight;
                smbiio.itemResource = videoInfo.videoID;
                smbiio.type = "video";
            }
            else if (MediaInfo["MediaType"].ToString() == "a")
            {
                smbiio.itemResource = MediaInfo["FileName"].ToString();
                smbiio.type = "audio";
            }

            // Rating is unboxed directly as Decimal and formatted with the invariant culture, so
            // the script always gets a dot decimal.
            smbiio.ratingValue = ((Decimal)MediaInfo["Rating"]).ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (MediaInfo["JournalId"] != DBNull.Value)
            {
                smbiio.journaID = Convert.ToInt32(MediaInfo["JournalId"]);
            }

            // The extra comma is what GetCurrentPageURL strips in friendly mode, so the last real
            // character of mediaURL survives. Example: "tabid=5,chmoduleid=12" becomes
            // "&tabid=5&chmoduleid=12".
            string backURL = GetCurrentPageURL(mediaURL + ",", portalID, tabID, UseFriendLyURLs);
            // Picks '&' or '?' depending on whether the built URL already has a query string, then
            // adds the uploader and media IDs.
            smbiio.mediaBackURL = backURL + (backURL.Contains("?") ? "&" : "?") + "authorid=" + MediaInfo["UserId"].ToString() + "&mediaid=" + MediaInfo["MediaID"].ToString();
            // "0" marks an item the current user has not rated; otherwise the rating ID is passed
            // in invariant form.
            smbiio.isRatedByCurrentUser = (MediaInfo["UserRatingID"] == DBNull.Value) ? "0" : ((Decimal)MediaInfo["UserRatingID"]).ToString(System.Globalization.CultureInfo.InvariantCulture);
            return mySMBController.GenerateItemScript(smbiio, true);
        }
    }
}
