namespace LanraVex.Modules.LanraVexGallery
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Web;
    using System.Web.SessionState;

    using Newtonsoft.Json;

    using DotNetNuke.Entities.Tabs;
    using DotNetNuke.Services.Localization;
    using DotNetNuke.Services.Url.FriendlyUrl;

    /// <summary>
    /// Summary description for MediaDataManipulation
    /// </summary>
    public class MediaDataManipulation : IRequiresSessionState
    {
        // MediaType values of the media rows ("Embeded_Video" is spelled as it is stored).
        public const string ImageType = "Image";
        public const string VideoType = "Video";
        public const string AudioType = "Audio";
        public const string EmbeddedVideoType = "Embeded_Video";

        /// <summary>
        /// generate the url to a media item
        /// </summary>
        /// <param name="PortalId">The portal id</param>
        /// <param name="TabId">The tab id</param>
        /// <param name="ModuleId">The module id</param>
        /// <param name="PictureID">The media id</param>
        /// <param name="socialParams">The social parameters that might be appended</param>
        /// <param name="albumId">The album id where the media should point to.</param>
        /// <param name="isVideo">If the media is video, a temporary solution, as the player doesn't work for now</param>
        /// <returns>A media url (mostly nice url)</returns>
        public static string CreateSingleMediaURL(int PortalId, int TabId, int ModuleId, string PictureID, string socialParams, string albumId = "", bool isVideo = false)
        {
            string url;

            string queryString = "&ModId=" + ModuleId
                + (String.IsNullOrEmpty(albumId) ? "" : "&AlbId=" + albumId)
                + (isVideo ? "&vid=1" : "")
                + "&PicId=" + PictureID + socialParams;
            TabInfo tbInfo = new TabController().GetTab(TabId, PortalId, false);
            url = FriendlyUrlProvider.Instance().FriendlyUrl(tbInfo, "~/" + "tabid/" + TabId.ToString() + queryString);

            return url;
        }

        /// <summary>
        /// Generate the addThis buttons
        /// </summary>
        /// <param name="linkToShare">The link to share</param>
        /// <param name="titleToShare">The title to share</param>
        /// <returns>html otput with the addThis buttons</returns>
        public static string generateAddThisShareButtons(string linkToShare, string titleToShare, string AddThisProfileID)
        {
            return "<!-- AddThis Button BEGIN -->"
                    + "<div class=\"addthis_toolbox addthis_32x32_style addthis_default_style\" addthis:url=\"" + HttpUtility.HtmlAttributeEncode(linkToShare) + "\" addthis:title=\"" + HttpUtility.HtmlAttributeEncode(titleToShare) + "\" >"
                    + "</div><script type=\"text/javascript\" src=\"//s7.addthis.com/js/250/addthis_widget.js"
                    + (String.IsNullOrEmpty(AddThisProfileID) ? "" : "#pubid=" + AddThisProfileID)
                    + "\"></script>"
                    + "<!-- AddThis Button END -->";
        }

        /// <summary>
        /// generate the addThis buttons
        /// </summary>
        /// <param name="linkToShare">The link to share</param>
        /// <param name="titleToShare">The title to share</param>
        /// <param name="gravitySettings">the gallery module settings</param>
        /// <param name="isDetails">is in media details</param>
        /// <returns>html output with the addThis buttons</returns>
        public static string generateAddThisLikeDetailsButtons(string linkToShare, string titleToShare, GravityGallerySettings gravitySettings, bool isDetails, string AddThisProfileID)
        {
            linkToShare = HttpUtility.HtmlAttributeEncode(linkToShare);
            titleToShare = HttpUtility.HtmlAttributeEncode(titleToShare);
            var sb = new StringBuilder();
            sb.AppendLine("<!-- AddThis Button BEGIN --><div class=\"addthis_toolbox addthis_32x32_style addthis_default_style\">");

            if (isDetails)
            {
                if (gravitySettings.DetailsDisplayLikeButtonFacebook)
                {
                    sb.AppendLine("<a class=\"addthis_button_facebook_like\" fb:like:layout=\"button_count\" addthis:url=\"" + linkToShare + "\"/>");
                }

                if (gravitySettings.DetailsDisplayLikeButtonTwitter)
                {
                    sb.AppendLine("<a class=\"addthis_button_tweet\" addthis:url=\"" + linkToShare + "\" addthis:title=\"" + titleToShare + "\"/>");
                }

                if (gravitySettings.DetailsDisplayLikeButtonGooglePlus)
                {
                    sb.AppendLine("<a class=\"addthis_button_google_plusone\" g:plusone:size=\"medium\" addthis:url=\"" + linkToShare + "\"/>");
                }

                if (gravitySettings.DetailsDisplayLikeButtonLinkedIn)
                {
                    sb.AppendLine("<a class=\"addthis_button_linkedin_counter\" addthis:url=\"" + linkToShare + "\"/>");
                }

                if (gravitySettings.DetailsDisplayLikeButtonPinterest)
                {
                    sb.AppendLine("<a class=\"addthis_counter addthis_pill_style\"></a>");
                }
            }
            else
            {
                if (gravitySettings.ItemsListDisplayLikeButtonFacebook)
                {
                    sb.AppendLine("<a class=\"addthis_button_facebook_like\" fb:like:layout=\"button_count\" addthis:url=\"" + linkToShare + "\"/>");
                }

                if (gravitySettings.ItemsListDisplayLikeButtonTwitter)
                {
                    sb.AppendLine("<a class=\"addthis_button_tweet\" addthis:url=\"" + linkToShare + "\" addthis:title=\"" + titleToShare + "\"/>");
                }

                if (gravitySettings.ItemsListDisplayLikeButtonGooglePlus)
                {
                    sb.AppendLine("<a class=\"addthis_button_google_plusone\" g:plusone:size=\"medium\" addthis:url=\"" + linkToShare + "\"/>");
                }

                if (gravitySettings.ItemsListDisplayLikeButtonLinkedIn)
                {
                    sb.AppendLine("<a class=\"addthis_button_linkedin_counter\" addthis:url=\"" + linkToShare + "\"/>");
                }

                if (gravitySettings.ItemsListDisplayLikeButtonPinterest)
                {
                    sb.AppendLine("<a class=\"addthis_counter addthis_pill_style\"></a>");
                }
            }

            sb.AppendLine(@"</div><script type=""text/javascript"">
$(document).ready(function () {
    if (typeof addthis != ""undefined"") {
        addthis.toolbox('.addthis_toolbox');
    }
});
</script>");
            sb.AppendLine("<script type=\"text/javascript\" src=\"//s7.addthis.com/js/250/addthis_widget.js" + (String.IsNullOrEmpty(AddThisProfileID) ? "" : "#pubid=" + AddThisProfileID) + "\"></script>");
            sb.AppendLine("<!-- AddThis Button END -->");

            return sb.ToString();
        }

        /// <summary>
        /// generates the html for the rating stars
        /// </summary>
        /// <param name="mediaInfo">The media item info</param>
        /// <param name="PortalID">The media's portal id</param>
        /// <param name="ModuleId">The module id</param>
        /// <param name="UserId">The current user id</param>
        /// <returns>html data for the rating stars</returns>
        public static string generateMediaRatingStars(GalleryMedia mediaInfo, int PortalID, int ModuleId, int UserId)
        {
            bool isRated = false;
            string rating = "0";
            if (UserId == -1 && (HttpContext.Current.Session["PicId_" + mediaInfo.PictureID.ToString()] != null))
            {
                rating = HttpContext.Current.Session["PicId_" + mediaInfo.PictureID.ToString()].ToString();
                isRated = true;
            }
            else
            {
                if (mediaInfo.CurrentUserRating != 0)
                {
                    rating = mediaInfo.CurrentUserRating.ToString();
                    isRated = true;
                }
            }

            return @"<div class=""rating stars"" data-rate=" + rating + @" data-israted=""" + isRated.ToString().ToLower() + @"""></div>";
        }

        /// <summary>
        /// Generate the normal URL for the low/Normal resolution pictures or videos thumbs
        /// </summary>
        /// <param name="NormalImage">The NormalImage data</param>
        /// <param name="HiresImage">The Hi Resolution Image data</param>
        /// <param name="PortalID">The portal id</param>
        /// <param name="PictureID">The PIcture ID</param>
        /// <param name="ModuleID">The Module ID</param>
        /// <returns>returns the normal/low url for the main picture</returns>
        public static string GetLighboxImageDownURL(string NormalImage, string HiresImage, int PortalID, int PictureID, int ModuleID)
        {
            string hiResUrl = "";

            string imageToConsider = HiresImage.Length > 10 ? HiresImage : NormalImage;
            if (imageToConsider.Contains("?timestamp="))
            {
                imageToConsider = imageToConsider.Substring(0, imageToConsider.IndexOf("?timestamp="));
            }

            byte[] outputb = StringHelpers.Encryption(ModuleID.ToString(), "ENCRYPTION_KEY_PLACEHOLDER");
            string moduleIdEncrypted = Convert.ToBase64String(outputb, Base64FormattingOptions.None);
            moduleIdEncrypted = HttpContext.Current.Server.UrlEncode(moduleIdEncrypted);

            byte[] outputb2 = StringHelpers.Encryption(PictureID.ToString(), "ENCRYPTION_KEY_PLACEHOLDER");
            string albumIdEncrypted = Convert.ToBase64String(outputb2, Base64FormattingOptions.None);
            albumIdEncrypted = HttpContext.Current.Server.UrlEncode(albumIdEncrypted);

            hiResUrl = VirtualPathUtility.ToAbsolute("~/GravityService.asmx");

            hiResUrl = hiResUrl + "/DownloadPicture?portalId=" + PortalID.ToString() + "&picId=" + albumIdEncrypted + "&modId=" + moduleIdEncrypted;

            return hiResUrl;
        }

        /// <summary>
        /// Generate the html of the audio player for an audio item
        /// </summary>
        /// <param name="mediaInfo">media item info</param>
        /// <param name="width">The player width</param>
        /// <returns>the audio player html</returns>
        public static string generateAudioJsPlayerData(GalleryMedia mediaInfo, int width)
        {
            return @"<audio src=""" + mediaInfo.FileName + @""" controls=""controls"" preload=""none""></audio>";
        }

        /// <summary>
        /// Generate the data for the flowplayer js flash player embeding in the gallery
        /// </summary>
        /// <param name="request">The Page request object</param>
        /// <param name="mediaInfo">The media info object</param>
        /// <param name="width">video width</param>
        /// <param name="height">video height</param>
        /// <param name="commercialFlowPlayer">is the flow player commercial</param>
        /// <returns>return the video embed code</returns>
        public static string generateEmbededVideoFlowPlayerData(HttpRequest request, GalleryMedia mediaInfo, int width, int height, string commercialFlowPlayer)
        {
            string url = mediaInfo.FileName;
            if (url.Contains("?timestamp="))
            {
                url = url.Substring(0, url.IndexOf("?timestamp="));
            }

            url = UrlHelpers.ToAbsoluteUrl(request, url);

            string output = @"<a href=""" + commercialFlowPlayer + @"""
   style=""display:block"" 
   id=""player"">
</a> 

<script>
    flowplayer(""player"", ""/Js/Flowplayer/flowplayer-3.2.16.swf"", {
        // fullscreen button not needed here
        plugins: {
            controls: {
                fullscreen: false,
                height: 30,
                autoHide: true
            }
        },
        clip: {
            
            // these two configuration variables does the trick
            autoPlay: false, 
            autoBuffering: true // <- do not place a comma here
            , url: '" + url + @"'
            
        }
    });
</script>";
            return output;
        }
        
        /// <summary>
        /// generate the embeded image data
        /// </summary>
        /// <param name="mediaInfo">the media object</param>
        /// <returns>the image embed code</returns>
        public static string generateEmbededImageData(GalleryMedia mediaInfo)
        {
            return @"<img src=""" + mediaInfo.ThumbToView + @""" />";
        }

        /// <summary>
        /// Generate the lightbox url for the smb (dirty lightbox solution) 
        /// </summary>
        /// <param name="mediaInfo">the media object</param>
        /// <param name="gravitySettings">the module settings</param>
        /// <returns>the smb lightbox  media url</returns>
        public static string generateVideoSMBLigtboxUrl(GalleryMedia mediaInfo, GravityGallerySettings gravitySettings)
        {
            string link = mediaInfo.FileName;
            if (link.Contains("?timestamp="))
            {
                link = link.Substring(0, link.IndexOf("?timestamp="));
            }

            return link;
        }

        /// <summary>
        /// generate the prettyPhoto lightbox media url
        /// </summary>
        /// <param name="mediaInfo">the media object</param>
        /// <param name="gravitySettings">the mdoule settings</param>
        /// <returns>the ligth url for pretty photo lightbox</returns>
        public static string generateVideoPreetyPhotoLigtboxUrl(GalleryMedia mediaInfo, GravityGallerySettings gravitySettings)
        {
            return gravitySettings.ModulePath + "flowplayer.html?fileUrl=" + setVideoUrlAndSize(mediaInfo.FileName) + "&width=600&heigth=300&settings=flowplayerconfig.js" + MediaDataManipulation.getVideoSize(mediaInfo.ShortEmbedUrl);
        }

        /// <summary>
        /// Generate an lightbox url for the embed media objects
        /// </summary>
        /// <param name="objUrl">The url of the embedded media</param>
        /// <param name="emCOde">The embed code</param>
        /// <param name="Info">The embed info</param>
        /// <param name="modPath">The module path</param>
        /// <returns>The lightbox url</returns>
        public static string generateEmbedVideoLightboxUrl(string objUrl, string emCOde, string Info, string modPath)
        {
            string size = MediaDataManipulation.GetLightBoxSize(Info, emCOde);

            if (objUrl.Contains("?timestamp="))
            {
                size = size.Replace('?', '&');
            }

            string url = objUrl + size;

            if (url.Contains("undefined"))
            {
                url = url.Replace("width=undefined", "");
                url = url.Replace("height=undefined", "");
            }

            if (url.ToLowerInvariant().Contains("dailymotion.com"))
            {
                string Url1 = objUrl.ToString().Replace("dailymotion.com/video", "dailymotion.com/embed/video");
                url = modPath + "customlightbox.htm?url=" + Url1;
            }
            else if (url.ToLowerInvariant().Contains("youtube.com"))
            {
                string Url1 = HttpUtility.HtmlEncode(url);

                if (url.Contains("?timestamp="))
                {
                    Url1 = Url1 + "&" + size;
                }
                else
                {
                    Url1 = Url1 + "?" + size;
                }

                url = modPath + "customlightbox.htm?url=" + Url1;
            }

            return url;
        }

        /// <summary>
        /// Offers the size of the lightbox based on the emaded codes
        /// </summary>
        /// <param name="info">The info</param>
        /// <param name="embedCode">the embed code</param>
        /// <returns>a string.format data to be appended after the url</returns>
        public static string GetLightBoxSize(object info, object embedCode)
        {
            string size = "";
            string emcode = info.ToString();

            if (embedCode.ToString().Contains("ustream.tv") && embedCode.ToString().Contains("embed/live"))
            {
                size = "?rel=0";
            }

            string embedUrl = HttpUtility.HtmlDecode(embedCode.ToString());

            if (info != null && info != DBNull.Value && emcode == "60056")
            {
                embedUrl = embedUrl.Substring(embedUrl.IndexOf(@"width=""") + 7);
                string width = embedUrl.Substring(0, embedUrl.IndexOf('"'));
                embedUrl = embedUrl.Substring(embedUrl.IndexOf(@"height=""") + 8);
                string height = embedUrl.Substring(0, embedUrl.IndexOf('"'));
                size = @"EmbedVideoFileWidth=" + width + "&EmbedVideoFileHeight=" + height;
            }
            else if (info != null && info != DBNull.Value && emcode == "60055")
            {
                embedUrl = embedUrl.Substring(embedUrl.IndexOf(@"width=""") + 7);
                string width = embedUrl.Substring(0, embedUrl.IndexOf('"'));

                embedUrl = embedUrl.Substring(embedUrl.IndexOf(@"height=""") + 8);
                string height = embedUrl.Substring(0, embedUrl.IndexOf('"'));
                size = @"EmbedVideoFileWidth=" + width + "&EmbedVideoFileHeight=" + height;
            }
            else
            {
                try
                {
                    embedUrl = embedUrl.Substring(embedUrl.IndexOf(@"width=""") + 7);
                    string width = embedUrl.Substring(0, embedUrl.IndexOf('"'));
                    embedUrl = embedUrl.Substring(embedUrl.IndexOf(@"height=""") + 8);
                    string height = embedUrl.Substring(0, embedUrl.IndexOf('"'));
                    size = @"EmbedVideoFileWidth=" + width + "&EmbedVideoFileHeight=" + height;
                }
                catch
                {/*do nothing*/
                }
            }

            return size;
        }

        /// <summary>
        /// Sets the embedded video URL
        /// </summary>
        /// <param name="vidUrl">The url of the video</param>
        /// <returns>returns the basic url with custom sizes</returns>
        public static string setVideoUrlAndSize(string vidUrl)
        {
            string vUrl = "";
            vUrl = vidUrl.Replace(@"width=""", @"width=""600");
            vUrl = vUrl.Replace(@"height=""", @"height=""300");
            return vUrl;
        }

        /// <summary>
        /// Gets the adjusted width and height values for the video player
        /// </summary>
        /// <param name="videoData">The video URL</param>
        /// <returns>An adjusted URL</returns>
        public static string getVideoSize(string videoData)
        {
            string userSize = "";
            string height = GetVideoHeight(videoData);
            string width = GetVideoWidth(videoData);
            int newwidth = int.Parse(width) + 10;
            int newheight = int.Parse(height) + 30;
            userSize = @"?width=""" + newwidth.ToString() + @""" height=""" + newheight.ToString();
            return userSize;
        }

        /// <summary>
        /// Offers the width from an embed tag
        /// </summary>
        /// <param name="videoData">The embed tag</param>
        /// <returns>the extracted width</returns>
        public static string GetVideoWidth(string videoData)
        {
            string height = "";
            height = videoData.Substring(videoData.IndexOf(@"width=""") + 7);
            if (height.Contains(@""""))
            {
                height = height.Substring(0, height.IndexOf(@""""));
            }
            
            return height;
        }

        /// <summary>
        /// Offers the height from an embed tag
        /// </summary>
        /// <param name="videoData">The embed tag</param>
        /// <returns>the extracted height</returns>
        public static string GetVideoHeight(string videoData)
        {
            string Width = "";
            Width = videoData.Substring(videoData.IndexOf(@"height=""") + 8);
            if (Width.Contains(@""""))
            {
                Width = Width.Substring(0, Width.IndexOf(@""""));
            }

            return Width;
        }

        /// <summary>
        /// get's the audiofilename 
        /// </summary>
        /// <param name="objFilename">The audio file name or url</param>
        /// <returns>The absolute url of the audio file</returns>
        public static string GetAudioFileName(string objFilename)
        {
            var fileName = string.Empty;
            if (objFilename.Contains("http://") || objFilename.Contains("https://"))
            {
                fileName = objFilename.ToString();
            }
            else
            {
                fileName = "http://" + HttpContext.Current.Request.ServerVariables["HTTP_HOST"].ToString() + objFilename.ToString();
            }

            return fileName;
        }

        /// <summary>
        /// Determines the size of a document and whether it should be displayed in bytes, kilobytes, megabytes, or gigabytes
        /// </summary>
        /// <param name="FileSize">The size in bytes</param>
        /// <returns>The formatted size with its unit</returns>
        public static string GetDocumentFileSizeInKB(long FileSize)
        {
            string[] sizes = { "B", "KB", "MB", "GB" };
            Double len = Convert.ToDouble(FileSize);
            int order = 0;
            while (len >= 1024 && order + 1 < sizes.Length)
            {
                order++;
                len = len / 1024;
            }

            return String.Format("{0:0.##} {1}", len, sizes[order]);
        }

        /// <summary>
        /// Convert Degree Angle To Double
        /// </summary>
        /// <param name="degrees">The degrees</param>
        /// <param name="minutes">The minutes</param>
        /// <param name="seconds">The seconds</param>
        /// <param name="reference">The hemisphere reference (n, s, e, w)</param>
        /// <returns>The angle in decimal degrees</returns>
        public static float ConvertDegreeAngleToDouble(double degrees, double minutes, double seconds, string reference)
        {
            float result = (float)(degrees + (minutes / 60) + (seconds / 3600));
            if ((reference.ToLower() == "s") || (reference.ToLower() == "w"))
            {
                result = -result;
            }
            return result;
        }

        /// <summary>
        /// Changes the video embedded code so that we change it's dimentions, if the video is responsive, multiply the width by 100
        /// </summary>
        /// <param name="emCode">The embeded video code</param>
        /// <param name="Width">the width</param>
        /// <param name="Height">The height</param>
        /// <param name="Responsive">is the video set responsive</param>
        /// <returns>The embed code with the new dimensions</returns>
        public static string changeVideoDims(string emCode, string Width, string Height, bool Responsive)
        {
            int newWidth; 
            if (Responsive)
            {
                newWidth = Convert.ToInt32(Width);
                newWidth = newWidth * 100;
                Width = newWidth.ToString() + "%";
            }

            string newWidthStr = @"width=""" + Width + @"""";
            string newHeigthStr = @"height=""" + Height + @"""";

            string dimmedEmbedCode = emCode;
            string OldWidthStr = emCode.Substring(emCode.IndexOf(@"width=""") + 7);
            OldWidthStr = OldWidthStr.Substring(0, OldWidthStr.IndexOf(@""""));
            OldWidthStr = @"width=""" + OldWidthStr + @"""";

            string OldHeightStr = emCode.Substring(emCode.IndexOf(@"height=""") + 8);
            OldHeightStr = OldHeightStr.Substring(0, OldHeightStr.IndexOf(@""""));
            OldHeightStr = @"height=""" + OldHeightStr + @"""";

            dimmedEmbedCode = dimmedEmbedCode.Replace(OldWidthStr, newWidthStr);
            dimmedEmbedCode = dimmedEmbedCode.Replace(OldHeightStr, newHeigthStr);

            return dimmedEmbedCode;
        }

        /// <summary>
        /// generate the edit category html
        /// </summary>
        /// <param name="PortalId">The portal id</param>
        /// <param name="ModuleId">The module id</param>
        /// <param name="gravityResourceFile">The proper resource file</param>
        /// <returns>the html code of the edit category that is displayed in the category selector area</returns>
        public static string GenerateCategoryEditHtml(int PortalId, int ModuleId, string gravityResourceFile)
        {
            return @" 
<style>
    .editCategoryTitleContainer input[type=""text""]
    {
        width:420px;
        }
    .editCategoryTitleContainer .dnnLabel
    {
        float:left;
        width:150px;
        }
</style>
<div>
    <a id=""lnkeditCategoryClose_" + ModuleId + @""" class=""editCategoryClose"">&nbsp;</a>
    <div id=""editCategoryPanel_" + ModuleId + @""" class=""editCategoryPanel"">
        <div class=""header"">
            <span class=""title"" id=""spanEditCategoryTitle_" + ModuleId + @"""></span>
            <hr />
        </div>
        <div class=""localesPanel"" id=""divCategoryLocalesPanel_" + ModuleId + @""">
            " + DotNetNuke.Services.Localization.Localization.GetString("Locale", gravityResourceFile) + @" <select class=""localesSwitch"" id=""ddlCategoryEditLanguageSwitcher_" + ModuleId + @""">
            </select>
        </div>
        <div id=""divEditCategoryContent_" + ModuleId + @""">
            <div class=""editCategoryTitleContainer"">
                <label class=""dnnLabel""> " + DotNetNuke.Services.Localization.Localization.GetString("Title", gravityResourceFile) + @" </label>
                <input type=""text"" id=""txtEditCategoryTitle_" + ModuleId + @""" /><br />
                <a class=""dnnLabel"" id=""lnkEditCategoryPretifyMode_" + ModuleId + @"""></a> 

                <label class=""dnnLabel"">Description:</label>
                <textarea id=""txtEditCategoryDescription_" + ModuleId + @""" name="""" rows="""" cols="""" class=""clearInputSelect"" style=""width:400px;height:50px""></textarea>

                <label class=""dnnLabel"" for=""txtEditCategoryTitlePlural_" + ModuleId + @"""> " + DotNetNuke.Services.Localization.Localization.GetString("TitlePluralForm", gravityResourceFile) + @" </label>
                <input type=""text"" id=""txtEditCategoryTitlePlural_" + ModuleId + @""" /><br />
            </div>
    
            <div class=""editCategoryTitleSwitch"">
 
                <div class=""dnnLabel"">" + DotNetNuke.Services.Localization.Localization.GetString("IsTitleTranslatable", gravityResourceFile) + @"
                    <a id=""lnkEditCategoryAllowTranslations_" + ModuleId + @"""></a>
                </div>
                <div class=""dnnLabel"" id=""divEditCategoryPluralSwitch_" + ModuleId + @""">
                    <a id=""lnkEditCategoryAllowTranslationsPlural_" + ModuleId + @"""></a>
                    <label for=""lnkEditCategoryAllowTranslationsPlural_" + ModuleId + @""">" + DotNetNuke.Services.Localization.Localization.GetString("IsTitlePluralFormTranslatable", gravityResourceFile) + @"</label>
                </div>
            </div>
        </div>
        <div class=""editCategoryButtonContainer"" id=""divEditCategoryButtons_" + ModuleId + @""">
            <a id=""aEditCategorySave_" + ModuleId + @""" class=""editCategorySave"" data-ids=""" + PortalId + "," + ModuleId + @""">" + DotNetNuke.Services.Localization.Localization.GetString("Save", gravityResourceFile) + @"</a>
            <a id=""aEditCategorySaveAndClose_" + ModuleId + @""" class=""editCategorySave"" data-ids=""" + PortalId + "," + ModuleId + @""">" + DotNetNuke.Services.Localization.Localization.GetString("SaveAndClose", gravityResourceFile) + @"</a>
            <a id=""aEditCategoryCancel_" + ModuleId + @""" class=""editCategoryCancel"">" + DotNetNuke.Services.Localization.Localization.GetString("Cancel", gravityResourceFile) + @"</a>
        </div>
    </div>
    <div id=""divEditCategoryConfirm_" + ModuleId + @""" class=""editCategoryConfirm"">
        <span>" + DotNetNuke.Services.Localization.Localization.GetString("DiscardChanges", gravityResourceFile) + @"</span>
        <a id=""aEditCategoryConfirmCancel_" + ModuleId + @""" class=""editCategoryCancel"">" + DotNetNuke.Services.Localization.Localization.GetString("Cancel", gravityResourceFile) + @"</a>
    </div>
    <input type=""hidden"" id=""hfEditCategoryId_" + ModuleId + @""" value="""" />
</div>";
        }

        /// <summary>
        /// Generate the html for the edit gallery modal
        /// </summary>
        /// <param name="PortalId">The portal id</param>
        /// <param name="ModuleId">The module id</param>
        /// <param name="isCommunityMode">is in community more</param>
        /// <param name="gravityResourceFile">The proper resource file</param>
        /// <returns>html code for the edit gallery modal</returns>
        public static string GenerateGalleryEditHtml(int PortalId, int ModuleId, bool isCommunityMode, string gravityResourceFile)
        {
            string permsHtml = string.Empty;

            if (isCommunityMode)
            {
                permsHtml = permsHtml + @" <div class=""dnnLabel"">" + DotNetNuke.Services.Localization.Localization.GetString("RolesAreas", gravityResourceFile) + @"</div>";

                permsHtml += @"<br /> <select id=""ddlEditGalleryPermissions_" + ModuleId + @""" class=""divEditGalleryPermissions"" data-moduleid=""" + ModuleId + @"""> ";
                permsHtml = permsHtml + @" <option value=""0"">" + DotNetNuke.Services.Localization.Localization.GetString("RolesViewOnly", gravityResourceFile) + @"</option>";
                permsHtml = permsHtml + @" <option value=""1"">" + DotNetNuke.Services.Localization.Localization.GetString("RolesViewAddMedia", gravityResourceFile) + @"</option>";
                permsHtml = permsHtml + @" <option value=""2"">" + DotNetNuke.Services.Localization.Localization.GetString("RolesMediaManagement", gravityResourceFile) + @"</option>";
                permsHtml = permsHtml + @" <option value=""3"">" + DotNetNuke.Services.Localization.Localization.GetString("RolesFullControl", gravityResourceFile) + @"</option>";
                permsHtml += @"</select>";
            }

            return @" 
<style>
    .editGalleryTitleContainer input[type=""text""]
    {
        width:420px;
        }

    .divEditGalleryPermissions
    {
        width:420px;
        }

    .editGalleryTitleContainer .dnnLabel
    {
        float:left;
        width:150px;
        }
    </style>
<div>
    <a id=""lnkeditGalleryClose_" + ModuleId + @""" class=""editGalleryClose"">&nbsp;</a>
    <div id=""editGalleryPanel_" + ModuleId + @""" class=""editGalleryPanel"">
        <div class=""header"">
            <span class=""title"" id=""spanEditGalleryTitle_" + ModuleId + @"""></span>
            <hr />
        </div>
        <div class=""localesPanel"" id=""divGalleryLocalesPanel_" + ModuleId + @""">
            " + DotNetNuke.Services.Localization.Localization.GetString("Locale", gravityResourceFile) + @" <select class=""localesSwitch"" id=""ddlGalleryEditLanguageSwitcher_" + ModuleId + @"""></select>
        </div>
        <div id=""divEditGalleryContent_" + ModuleId + @""">

            <div class=""editGalleryTitleContainer"">
                <label class=""dnnLabel"">" + DotNetNuke.Services.Localization.Localization.GetString("Title", gravityResourceFile) + @"</label>
                <input type=""text"" id=""txtEditGalleryTitle_" + ModuleId + @""" />
                <a class=""dnnLabel"" id=""lnkEditGalleryPretifyMode_" + ModuleId + @"""></a> 

                <div id=""divEditGalleryDescription_" + ModuleId + @""">
                    <label class=""dnnLabel"" for=""txtEditGalleryDescription_" + ModuleId + @""">" + DotNetNuke.Services.Localization.Localization.GetString("Description", gravityResourceFile) + @":</label>
                    <textarea id=""txtEditGalleryDescription_" + ModuleId + @""" name="""" rows="""" cols="""" class=""clearInputSelect"" style=""width:400px;height:50px""></textarea>
                </div>
            </div>

            <div class=""editGalleryTitleSwitch"">
                <div class=""dnnLabel"">" + DotNetNuke.Services.Localization.Localization.GetString("IsTitleTranslatable", gravityResourceFile) + @"
                    <a id=""lnkEditGalleryAllowTranslations_" + ModuleId + @"""></a>
                </div>
            </div>

            <div id=""editGalleryEditPermissionsModule_" + ModuleId + @""">
                " + permsHtml + @"
            </div>

            <div class=""editGalleryTitleSwitch"" id=""divEditGalleryDescriptionSwitch_" + ModuleId + @""">
                <a id=""lnkEditGalleryAllowDescriptionTranslations_" + ModuleId + @"""></a>
                <div class=""dnnLabel"">" + DotNetNuke.Services.Localization.Localization.GetString("IsDescriptionTranslatable", gravityResourceFile) + @"</div>
            </div>
        </div>

        <div class=""editGalleryButtonContainer"" id=""divEditGalleryButtons_" + ModuleId + @""">
            <a id=""aEditGallerySave_" + ModuleId + @""" class=""editGallerySave"" data-ids=""" + PortalId + "," + ModuleId + @""">" + DotNetNuke.Services.Localization.Localization.GetString("Save", gravityResourceFile) + @"</a>
            <a id=""aEditGallerySaveAndClose_" + ModuleId + @""" class=""editGallerySave"" data-ids=""" + PortalId + "," + ModuleId + @""">" + DotNetNuke.Services.Localization.Localization.GetString("SaveAndClose", gravityResourceFile) + @"</a>
            <a id=""aEditGalleryCancel_" + ModuleId + @""" class=""editGalleryCancel"">" + DotNetNuke.Services.Localization.Localization.GetString("Cancel", gravityResourceFile) + @"</a>
        </div>
    </div>
    <div id=""editGalleryThumbPanel_" + ModuleId + @""" class=""editGalleryThumbPanel"">
        <div class=""dnnLabel"">" + DotNetNuke.Services.Localization.Localization.GetString("GalleryThumbnail", gravityResourceFile) + @"</div>
        <a class=""editGalleryThumbAdd"" data-ids=""" + PortalId + "," + ModuleId + @""">" + DotNetNuke.Services.Localization.Localization.GetString("Add", gravityResourceFile) + @"</a>
        <a id=""aEditGalleryThumbSave_" + ModuleId + @""" class=""editGallerySave"" data-ids=""" + PortalId + "," + ModuleId + @""">" + DotNetNuke.Services.Localization.Localization.GetString("SaveAndClose", gravityResourceFile) + @"</a>
        <div class=""dnnLabel"" id=""divEditGalleryThumbRemove_" + ModuleId + @""">" + DotNetNuke.Services.Localization.Localization.GetString("Remove", gravityResourceFile) + @"</div>
        <a id=""aEditGalleryThumbCancel_" + ModuleId + @""" class=""editGalleryCancel"">" + DotNetNuke.Services.Localization.Localization.GetString("Cancel", gravityResourceFile) + @"</a>
    </div>
    <input type=""hidden"" id=""hfEditGalleryId_" + ModuleId + @""" value="""" />
</div>";
        }

        /// <summary>
        /// Generate the edit media html trigger
        /// </summary>
        /// <param name="ModueleId">the module id</param>
        /// <param name="PictureID">the media id</param>
        /// <param name="gravityResourceFile">The proper resource file</param>
        /// <returns>the EditMediaHtmlTrigger</returns>
        public static string GenerateEditMediaHtmlTrigger(int ModueleId, int PictureID, string gravityResourceFile)
        {
            return @"<li data-mid=""" + PictureID + @""" class=""editmedia"">" + DotNetNuke.Services.Localization.Localization.GetString("Modify", gravityResourceFile) + @"</li>"
                + @"<li class=""editMedia_" + PictureID + @""">" +
                @"<a id=""aEditMedia_" + ModueleId + @"""></a></li>";
        }

        /// <summary>
        /// generate a list edit media html trigger
        /// </summary>
        /// <param name="ModueleId">module id</param>
        /// <param name="PictureID">media id</param>
        /// <param name="gravityResourceFile">The proper resource file</param>
        /// <returns>The html for the edit media</returns>
        public static string GenerateEditMediaHtmlTriggerForList(int ModueleId, int PictureID, string gravityResourceFile)
        {
            return @"<li data-mid=""" + PictureID + @""" class=""editmedia editmediaList"">" + DotNetNuke.Services.Localization.Localization.GetString("Modify", gravityResourceFile) + @"</li>"
            + @"<li class=""editMedia_" + PictureID + @""">" +
            @"<a id=""aEditMedia_" + ModueleId + @""" class=""editMediaList""></a></li>";
        }
        
        /// <summary>
        /// Generate the HTML for the edit media modal
        /// </summary>
        /// <param name="PortalId">The portal id.</param>
        /// <param name="ModuleId">The module id</param>
        /// <param name="TabId">The tab id</param>
        /// <param name="socialParams">Sicail parameters</param>
        /// <param name="isItemDetails">Specifies whether the item is from the preferred item details</param>
        /// <param name="gravityResourceFile">The preffered resource file depedning on the control that tries to access it</param>
        /// <returns>The html code</returns>
        public static string GenerateMediaEditHtml(int PortalId, int ModuleId, int TabId, string socialParams, bool isItemDetails, string gravityResourceFile, bool enableHtmlEditor)
        {
            string itemDetailsHref = string.Empty; //we need this for preffered item details
            if (isItemDetails)
            {
                TabInfo tbinfo = new TabController().GetTab(TabId, PortalId, false);
                itemDetailsHref = FriendlyUrlProvider.Instance().FriendlyUrl(tbinfo, "~/" + "tabid/" + TabId.ToString() + socialParams);
            }

            string oneDescriptionEditClass = "ckeditor_notVisible";
            string oneDescriptionThatsEditorUsesTextarea = "";

            if (enableHtmlEditor)
            {
                oneDescriptionEditClass = "ckeditor_Visible";
                oneDescriptionThatsEditorUsesTextarea = "clearInputSelect";
            }

            string htmlToReturn = @" 
<div id=""divEditMediaSmall_" + ModuleId + @""">
    <div class=""editMediaDescriptionEditor " + oneDescriptionEditClass + @"""><textarea class=""ckeditor_notVisible " + oneDescriptionThatsEditorUsesTextarea + @""" id=""txtEditMediaDescription_" + ModuleId + @"""></textarea></div>
    <a id=""lnkeditMediaSmallClose_" + ModuleId + @""" class=""editMediaSmallClose"">&nbsp;</a>
    <div id=""editMediaSmallPanelTitles_" + ModuleId + @""" class=""editMediaSmallPanelTitles"">
        <div class=""header"">
            <a href=""" + itemDetailsHref + @""" class=""showOnEditMode"">" + DotNetNuke.Services.Localization.Localization.GetString("TakeMeThere", gravityResourceFile) + @"</a>";

            htmlToReturn += @"
            <span class=""title"" id=""spanEditMediaSmallTitle_" + ModuleId + @"""></span>
            <hr />
        </div>
        <div class=""localesPanel"" id=""divMediaLocalesPanel_" + ModuleId + @""">
            <label for=""ddlMediaEditLanguageSwitcher_" + ModuleId + @""">" + DotNetNuke.Services.Localization.Localization.GetString("Locale", gravityResourceFile) + @"</label>
            <select class=""localesSwitch"" id=""ddlMediaEditLanguageSwitcher_" + ModuleId + @"""></select>
        </div>
        <div id=""divEditMediaContent_" + ModuleId + @""">
            <div class=""editMediaTitleContainer"">
                <label class=""dnnLabel"" for=""txtEditMediaTitle_" + ModuleId + @"""> " + DotNetNuke.Services.Localization.Localization.GetString("Title", gravityResourceFile) + @" </label>
                <input type=""text"" id=""txtEditMediaTitle_" + ModuleId + @""" />
            </div>

            <div class=""editMediaDescriptionContainer"" id=""divEditMediaDescription_" + ModuleId + @""">
                <label class=""dnnLabel"" for=""txtEditMediaDescription_" + ModuleId + @""">" + DotNetNuke.Services.Localization.Localization.GetString("Description", gravityResourceFile) + @":</label>
                <span class=""dnnHelpText"">" + DotNetNuke.Services.Localization.Localization.GetString("DescriptionHelp", gravityResourceFile) + @"</span>
            </div>
            
            <div class=""editMediaTitleSwitch"" id=""divEditMediaTitleSwitch_" + ModuleId + @""">
                <a id=""lnkEditMediaAllowTranslations_" + ModuleId + @"""></a>
                <a id=""lnkEditMediaAllowDescriptionTranslations_" + ModuleId + @"""></a>
                <div class=""dnnLabel"" id=""divEditMediaTranslationsLabel_" + ModuleId + @""">" + DotNetNuke.Services.Localization.Localization.GetString("IsTitleTranslatable", gravityResourceFile) + @"</div>
            </div>
        </div>
        <div class=""editMediaButtonContainer"" id=""divEditMediaButtons_" + ModuleId + @""">
            <a id=""aEditMediaSaveTitles_" + ModuleId + @""" class=""editMediaSaveTitles"" data-ids=""" + PortalId + "," + ModuleId + @""">" + DotNetNuke.Services.Localization.Localization.GetString("Save", gravityResourceFile) + @"</a>
            <a class=""editMediaSaveTitles"" data-ids=""" + PortalId + "," + ModuleId + @""">" + DotNetNuke.Services.Localization.Localization.GetString("SaveAndClose", gravityResourceFile) + @"</a>
            <a id=""aEditMediaCancelTitles_" + ModuleId + @""" class=""editMediaCancelTitles"">" + DotNetNuke.Services.Localization.Localization.GetString("Cancel", gravityResourceFile) + @"</a>
        </div>
    </div>
    <div id=""editMediaSmallPanelKeywords_" + ModuleId + @"""  class=""editMediaSmallPanelKeywords ckeditor_Visible"">
        <div class=""header"">
            <span class=""title"">" + DotNetNuke.Services.Localization.Localization.GetString("Keywords", gravityResourceFile) + @"</span>
            <hr />
        </div>
        <div class=""editKeywordsButtonContainer"">
            <a class=""editMediaAddKeyword"" data-ids=""" + PortalId + "," + ModuleId + @""">" + DotNetNuke.Services.Localization.Localization.GetString("Add", gravityResourceFile) + @"</a>
            <a class=""editMediaSaveKeywords"" data-ids=""" + PortalId + "," + ModuleId + @""">" + DotNetNuke.Services.Localization.Localization.GetString("SaveAndClose", gravityResourceFile) + @"</a>
        </div>
        <div id=""divEditKeywordsContent_" + ModuleId + @""">
            <label class=""centerVerticalTextAndImages"">" + DotNetNuke.Services.Localization.Localization.GetString("Tags", gravityResourceFile) + @"</label>
            <input type=""text"" class=""txtEditKeyword"" />
            <ul class=""ulEditKeywords clearfix"">
            </ul>
        </div>
        <a id=""aEditMediaCancelKeywords_" + ModuleId + @""" class=""editMediaCancelKeywords"">" + DotNetNuke.Services.Localization.Localization.GetString("Cancel", gravityResourceFile) + @"</a>
    </div>
    <input type=""hidden"" id=""hfMediaKeywordId_" + ModuleId + @""" value=""""/>
</div>";
            return htmlToReturn;
        }

        /// <summary>
        /// Generate the UploadMediaHtmlTrigger
        /// </summary>
        /// <param name="ModuleId">module id</param>
        /// <param name="jsonGalleryIds">A json with gallery ids</param>
        /// <param name="gravityResourceFile">The proper resource file</param>
        /// <returns>the UploadMediaHtmlTrigger</returns>
        public static string GenerateUserUploadHtmlTrigger(int ModuleId, string jsonGalleryIds, string gravityResourceFile)
        {
            string htmlToReturn = string.Empty;
            List<int> galleryIds = JsonConvert.DeserializeObject<List<int>>(jsonGalleryIds);
            if (galleryIds.Count > 0)
            {
                htmlToReturn = @"<li id=""liUploadMedia_" + ModuleId + @""">"
                    + @"<a id=""aUploadMedia_" + ModuleId + @""">" + DotNetNuke.Services.Localization.Localization.GetString("UploadNew", gravityResourceFile) + @"</a></li>";
            }

            return htmlToReturn;
        }

        /// <summary>
        /// Generate the html for user uploads modal.
        /// </summary>
        /// <param name="ModuleId">The module id</param>
        /// <param name="gravitySettings">Gallery module settings</param>
        /// <param name="jsonGalleryIds">gallery IDs in json string format</param>
        /// <param name="localeCode">language code of the portal</param>
        /// <param name="useHtmlUpload">Use ace HTML uploader</param>
        /// <param name="groupDNNID">If gallery working in community mode, to what groupDNN (community) ID does the gallery relate?</param>
        /// <param name="gravityResourceFile">The proper resource file</param>
        /// <returns>The html output for user uploads</returns>
        public static string GenerateUserUploadHtml(int ModuleId, GravityGallerySettings gravitySettings, string jsonGalleryIds, string localeCode, bool useHtmlUpload, int groupDNNID, string gravityResourceFile)
        {
            string htmlToReturn = string.Empty;
            List<int> galleryIds = JsonConvert.DeserializeObject<List<int>>(jsonGalleryIds);
            if (galleryIds.Count > 0)
            {
                string singleValue = string.Empty;
                string galleryOptions = string.Empty;
                string categoriesToSelect = string.Join(",", galleryIds.Select(t => t.ToString()).ToArray());
                if (categoriesToSelect.EndsWith(","))
                {
                    categoriesToSelect = categoriesToSelect.Substring(0, categoriesToSelect.Length - 1);
                }

                List<GalleryInfo> galleryList = GravityGalleryDataDB.LoadGalleriesByGalleryIDList(categoriesToSelect, localeCode).OrderBy(c => c.Title).ToList();

                if (galleryIds.Count == 1)
                {
                    singleValue = "selected=\"selected\"";
                    galleryOptions += @"<span class=""dnnLabel singleUploadGallery"">" + Localization.GetString("SelectedGallery", gravityResourceFile) + " " + HttpUtility.HtmlEncode(galleryList[0].Title) + @"</span>";
                }

                galleryOptions += @"<select " + singleValue + @" id=""ddlUploadGallerySelector_" + ModuleId + @""" title=""" + Localization.GetString("PleaseSelect", gravityResourceFile) + @""" class=""ddlUploadGallerySelector"" data-moduleid=""" + ModuleId + @""" name=""ddlUploadGallerySelector_" + ModuleId + @""">";
                foreach (GalleryInfo galleryInfo in galleryList)
                {
                    galleryOptions += @"<option value=""" + galleryInfo.GalleryID + @""">" + HttpUtility.HtmlEncode(galleryInfo.Title) + @"</option>";
                }

                galleryOptions += @"</select>";

                var galleryModuleSettings = DataAcess.GetGalleryModuleSettings(ModuleId);

                if (galleryModuleSettings.EnablePostingToJournal)
                {
                    singleValue = string.Empty;
                    if (galleryModuleSettings.AutoJournalPost)
                    {
                        singleValue = "checked=\"checked\"";
                    }
                    galleryOptions += @"<div class=""dnnLabel"">"
                        + @"<input class=""postToJournalCheckbox"" type=""checkbox"" " + singleValue + @" id=""cbPostToJournal_" + ModuleId + @""" />"
                        + @"<label for=""cbPostToJournal_" + ModuleId + @""">" + Localization.GetString("PostToJournal", gravityResourceFile) + @"</label></div>";
                }

                string moduleUploaderScript = string.Empty;

                if (useHtmlUpload)
                {
                    moduleUploaderScript = @"
                $(""#btnMediaUploadSaveDetails_" + ModuleId + @""").on('click', function () {
                    var file = $('#fileinput_" + ModuleId + @"')[0].files[0];
                    
                    if(file != undefined)
                    {
                        GravityUploadHandler.startMediaUpload(" + ModuleId + @");
                    }
                });

                $('.uploadPictureInputFileUpload').aceFileInput({
                    dict: { 'file_icon': 'glyphicon glyphicon-picture' }
                }).ace_file_input('update_settings',{btn_choose:'" + Localization.GetString("Choose", gravityResourceFile) + @"',no_file: '" + Localization.GetString("NoFileSelected", gravityResourceFile) + @"',btn_change: '" + Localization.GetString("Change", gravityResourceFile) + @"'});";
                }
                else
                {
                    moduleUploaderScript = @"$(""#btnMediaUploadSaveDetails_" + ModuleId + @""").hide();
                    $(""#btnMediaUploadCancelDetails_" + ModuleId + @""").hide().attr('title', '" + Localization.GetString("NoFileSelected", gravityResourceFile) + @"');";
                }

                bool autoApprovePosts = gravitySettings.ApproveUploadedImages;
                string autoApproveMsg = string.Empty;
                if (autoApprovePosts)
                {
                    autoApproveMsg = Localization.GetString("ApproveMedBeforeUpload", gravityResourceFile);
                }
                else
                {
                    autoApproveMsg = Localization.GetString("ApproveMedAfterUpload", gravityResourceFile);
                }

                htmlToReturn = @" 
<style>
#divUploadMediaModContent_" + ModuleId + @"
{
	height:500px;
}

#uploadMediaPanelOne_" + ModuleId + @" .dnnLabel   
{
	width:150px;
}

.lt-ie9 label
{
  float:left;
}

.lt-ie10 .uploadMediaLocalesPanel
{
    width:107px;
}
</style>
<input type=""hidden"" id=""hfUploadMediaGroupId_" + ModuleId + @""" value=""" + groupDNNID + @""" />
<div id=""uploadMediaPanelOne_" + ModuleId + @""">
    <h3 class=""add-category-header"">" + DotNetNuke.Services.Localization.Localization.GetString("UploadNew", gravityResourceFile) + @"</h3>
    <div class=""dnnLabel uploadMediaLocalesPanel"">" + DotNetNuke.Services.Localization.Localization.GetString("Locale", gravityResourceFile) + @"
        <select class=""localesSwitch uploadMediaLocaleSwitch"">
        </select>
    </div>
    <div class=""allGalleriesSelector"">
        <label class=""dnnLabel"">" + DotNetNuke.Services.Localization.Localization.GetString("SelectGallery", gravityResourceFile) + @"</label>" + galleryOptions + @"
    </div>
<script type=""text/javascript"">
" + moduleUploaderScript + @"
</script>
<div class=""alert alert-info dnnFormMessage dnnFormSuccess uploadMediaAlterMsg"" id=""divUploadMediaApproveMsg_" + ModuleId + @""" data-moduleid=""" + ModuleId + @""">" + autoApproveMsg + @"</div>
<form class=""frmUploadMedia"">
    <div class=""uploadMediaTitleContainer"">
        <label class=""dnnLabel"">" + DotNetNuke.Services.Localization.Localization.GetString("Title", gravityResourceFile) + @"</label>
        <input type=""text"" id=""txtUploadMediaTitle_" + ModuleId + @""" />
    </div>

    <div class=""uploadMediaDescriptionContainer"">
        <label class=""dnnLabel"">" + DotNetNuke.Services.Localization.Localization.GetString("Description", gravityResourceFile) + @":</label>
        <textarea class=""uploadMediaInput"" id=""txtUploadMediaDescription_" + ModuleId + @""" name="""" rows="""" cols=""""></textarea>
    </div>
      
    <div id=""divUploadMediaTranslationsPanel_" + ModuleId + @""">
        <div class=""uploadMediaTitleSwitch"">
            <div class=""dnnLabel uploadMediaCheckbox"">" + DotNetNuke.Services.Localization.Localization.GetString("IsTitleTranslatable", gravityResourceFile) + @"
                <a id=""lnkUploadMediaAllowTranslations_" + ModuleId + @"""></a>
            </div>
        
            <div class=""dnnLabel uploadMediaCheckbox"" id=""divUploadMediaDescriptionSwitch_" + ModuleId + @""">
                " + DotNetNuke.Services.Localization.Localization.GetString("IsDescriptionTranslatable", gravityResourceFile) + @"
                <a id=""lnkUploadMediaAllowDescriptionTranslations_" + ModuleId + @"""></a>
            </div>
        </div>
    </div>
    <div class=""uploadMediaFileContainer"">
        <input type=""file"" class=""uploadPictureInputFileUpload"" id=""fileinput_" + ModuleId + @""" name=""fileinput_" + ModuleId + @""" style=""float:left;""/>
    </div>

    <br/>

    <div class=""uploadMediaButtonContainerInfo"">
        <a class=""hoverElement btn btn-primary"" id=""btnMediaUploadSaveDetails_" + ModuleId + @""">" + DotNetNuke.Services.Localization.Localization.GetString("Save", gravityResourceFile) + @"</a>
        <a class=""hoverElement btn btn-primary"" id=""btnMediaUploadCancelDetails_" + ModuleId + @""">" + DotNetNuke.Services.Localization.Localization.GetString("Cancel", gravityResourceFile) + @"</a>
    </div>
</form>
<div id=""progress_" + ModuleId + @"""></div>
</div>" + Environment.NewLine;
            }

            return htmlToReturn;
        }

        /// <summary>
        /// Generate the webpage lightbox HTML trigger
        /// </summary>
        /// <param name="ModuleId">the module id</param>
        /// <param name="gravityResourceFile">The proper resource file</param>
        /// <returns>the html for the webpage lightbox HTML trigger</returns>
        public static string GenerateUserCreateGalleryHtmlTrigger(int ModuleId, string gravityResourceFile)
        {
            return @"<li id=""liUploadCreateGallery_" + ModuleId + @""">"
                + @"<a id=""aUploadCreateGallery_" + ModuleId + @""">" + DotNetNuke.Services.Localization.Localization.GetString("CreateGallery", gravityResourceFile) + @"</a></li>";
        }

        /// <summary>
        /// Generate the Create gallery modal
        /// </summary>
        /// <param name="PortalID">the portal id</param>
        /// <param name="ModuleId">the module id</param>
        /// <param name="gravitySettings">the module settings object</param>
        /// <param name="parentCategoryList">the parent category - meaning, database selection of user created galleries</param>
        /// <param name="parentCategoryID">the parent category id.</param>
        /// <param name="localeCode">The language code to use</param>
        /// <param name="isCommunityMode">is in community mode</param>
        /// <param name="groupDNNID">in which community the action takes place</param>
        /// <param name="gravityResourceFile">the proper resource file depending on the control accesing it</param>
        /// <returns>Html for the create gallery lightbox</returns>
        public static string GenerateUserCreateGalleryHtml(int PortalID, int ModuleId, GravityGallerySettings gravitySettings, List<CategoryInfo> parentCategoryList, int parentCategoryID, string localeCode, bool isCommunityMode, int groupDNNID, string gravityResourceFile)
        {
            string categoryListElement = string.Empty;
            string addPermissionHtml = string.Empty;
            if (parentCategoryID != 0 || parentCategoryList.Count == 1 || isCommunityMode)
            {
                CategoryInfo parentCategory = new CategoryInfo();
                if (parentCategoryList.Count == 1)
                {
                    parentCategory = parentCategoryList[0];
                }
                else if (isCommunityMode)
                {
                    if (parentCategoryList.Any(c => c.Title == "MyUploads"))
                    {
                        parentCategory = parentCategoryList.First(c => c.Title == "MyUploads");
                    }
                    else
                    {
                        parentCategory = GravityGalleryDataDB.LoadCategoryInfoByName("MyUploads", string.Empty, PortalID);
                    }
                }
                else
                {
                    if (parentCategoryList.Any(c => c.CategoryID == parentCategoryID))
                    {
                        parentCategory = parentCategoryList.First(x => x.CategoryID == parentCategoryID);
                    }
                    else
                    {
                        parentCategory = new GravityGalleryController().LoadCategoryInfo(PortalID, parentCategoryID);
                    }
                }

                categoryListElement = @"<label class=""dnnLabel parentCategoryLabel"" " + (isCommunityMode ? @"disabled=""disabled""" : string.Empty) + @">" + DotNetNuke.Services.Localization.Localization.GetString("Galleries", gravityResourceFile) + " " + HttpUtility.HtmlEncode(parentCategory.Title) + @"</label>";
                categoryListElement += @"<select id=""ddlCreateGalleryCategorySelector_" + ModuleId + @""" class=""ddlCreateGalleryCategorySelector"" data-moduleid=""" + ModuleId + @""">";
                categoryListElement += @"<option value=""" + parentCategory.CategoryID + @""" selected=""selected"">" + HttpUtility.HtmlEncode(parentCategory.Title) + @"</option>";
                categoryListElement += @"</select>";

                addPermissionHtml += @"<div class=""dnnLabel"" " + (!isCommunityMode ? @"style=""display:none""" : string.Empty) + @">" + DotNetNuke.Services.Localization.Localization.GetString("RolesAreas", gravityResourceFile) + @"</div>";
                addPermissionHtml += @"<div class=""uploadGalleryPermisions"" " + (!isCommunityMode ? @"style=""display:none""" : string.Empty) + @"><select id=""ddlUploadGalleryPermissions_" + ModuleId + @""" class=""divEditGalleryPermissions"" data-moduleid=""" + ModuleId + @""">";
                addPermissionHtml = addPermissionHtml + @"<option value=""0"">" + DotNetNuke.Services.Localization.Localization.GetString("RolesViewOnly", gravityResourceFile) + @"</option>";
                addPermissionHtml = addPermissionHtml + @"<option value=""1"">" + DotNetNuke.Services.Localization.Localization.GetString("RolesViewAddMedia", gravityResourceFile) + @"</option>";
                addPermissionHtml = addPermissionHtml + @"<option value=""2"">" + DotNetNuke.Services.Localization.Localization.GetString("RolesMediaManagement", gravityResourceFile) + @"</option>";
                addPermissionHtml = addPermissionHtml + @"<option value=""3"">" + DotNetNuke.Services.Localization.Localization.GetString("RolesFullControl", gravityResourceFile) + @"</option>";
                addPermissionHtml += @"</select>";
            }
            else
            {
                categoryListElement = @"<label class=""dnnLabel"" for=""ddlCreateGalleryCategorySelector_" + ModuleId + @""">" + DotNetNuke.Services.Localization.Localization.GetString("PleaseSelect", gravityResourceFile) + @"</label>"
                    + @"<select id=""ddlCreateGalleryCategorySelector_" + ModuleId + @""" class=""ddlCreateGalleryCategorySelector"" data-moduleid=""" + ModuleId + @""">";
                foreach (CategoryInfo categoryInfo in parentCategoryList.OrderBy(c => c.Title).ToList())
                {
                    categoryListElement += @"<option value=""" + categoryInfo.CategoryID + @""">" + HttpUtility.HtmlEncode(categoryInfo.Title) + @"</option>";
                }

                categoryListElement += @"</select>";
            }

            string htmlToReturn = @" 
<style>
#divCreateGalleryModContent_" + ModuleId + @"
{
    height: 500px;
}
#uploadGalleryPermisionsModule_" + ModuleId + @" .propertyGrants
{
	width: 315px;
	}
 .lt-ie9 .uploadGalleryPermisions .dnnLabel
 {
	width: 100% !important;
 }
</style>
<input type=""hidden"" id=""hfCreateGalleryGroupId_" + ModuleId + @""" value=""" + groupDNNID + @""" />
<div id=""uploadGalleryPanelOne_" + ModuleId + @""">
    <h3 class=""add-category-header"">" + DotNetNuke.Services.Localization.Localization.GetString("AddNewGallery", gravityResourceFile) + @"</h3>
    <div class=""allCategoriesSelector"" id=""divCreateGalleryCategories_" + ModuleId + @""">" + categoryListElement + @"</div>";

            htmlToReturn = htmlToReturn + @"
    <div class=""uploadGalleryTitleContainer"" id=""divUploadGalleryTitle_" + ModuleId + @""">
        <label class=""dnnLabel"">
            " + DotNetNuke.Services.Localization.Localization.GetString("Title", gravityResourceFile) + @"</label>
        <input type=""text"" id=""txtUploadGalleryTitle_" + ModuleId + @""" />
    </div>
    <div class=""dnnLabel galleryLocalesPanel"" id=""divUploadGalleryLocalesPanel_" + ModuleId + @""">
        <select class=""localesSwitch galleryLocaleSwitcher"" id=""ddlUploadGalleryLanguageSwitcher_" + ModuleId + @""">
        </select>
    </div>
    <div class=""uploadGalleryDescriptionContainer"">
        <label class=""dnnLabel"" for=""txtUploadGalleryDescription_" + ModuleId + @""">
            " + DotNetNuke.Services.Localization.Localization.GetString("Description", gravityResourceFile) + @":</label>
        <textarea id=""txtUploadGalleryDescription_" + ModuleId + @""" name="""" rows="""" cols=""""></textarea>
    </div>
    <div class=""uploadGalleryTitleSwitch"">
        <div class=""dnnLabel"">
            " + DotNetNuke.Services.Localization.Localization.GetString("IsTitleTranslatable", gravityResourceFile) + @"
            <a id=""lnkUploadGalleryAllowTranslations_" + ModuleId + @"""></a>
        </div>
    </div>
    <div id=""uploadGalleryPermisionsModule_" + ModuleId + @""">
        " + addPermissionHtml + @"
    </div>
    </div>
    <div id=""uploadGalleryThumb_" + ModuleId + @""" class=""editGalleryTitleContainer"">
        <label class=""dnnLabel"" for=""fileinputGalleryThumbUpload_" + ModuleId + @""">" + DotNetNuke.Services.Localization.Localization.GetString("UploadGalleryThumb", gravityResourceFile) + @"</label>
        <input type=""file"" class=""uploadPictureInputFileUpload"" id=""fileinputGalleryThumbUpload_" + ModuleId + @""" name=""fileinputGalleryThumbUpload_" + ModuleId + @""" style=""float: left;""/>
    </div>
    <div class=""uploadGalleryButtonContainer"">
        <a class=""hoverElement"" data-ids=""" + PortalID + "," + ModuleId + @""">" + DotNetNuke.Services.Localization.Localization.GetString("AddNewGallery", gravityResourceFile) + @"</a>
        <a id=""aUploadGalleryCancel_" + ModuleId + @""" class=""hoverElement"">" + DotNetNuke.Services.Localization.Localization.GetString("Cancel", gravityResourceFile) + @"</a>
    </div>
</div>
<div id=""uploadGalleryPanelThree_" + ModuleId + @""" class=""modal-message-bg"">
    <div class=""progress-bar progress-bar-success progress-bar-striped"">
        <div class=""progress-bar-info""> 
        </div>
    </div>
</div>
";

            return htmlToReturn;
        }

        /// <summary>
        /// Generate the create category HTML trigger
        /// </summary>
        /// <param name="ModuleId">the module id</param>
        /// <param name="gravityResourceFile">The proper resource file</param>
        /// <returns>the html for the create category trigger</returns>
        public static string GenerateUserCreateCategoryHtmlTrigger(int ModuleId, string gravityResourceFile)
        {
            return @"<li id=""liUploadCreateCategory_" + ModuleId + @""">"
                + @"<a id=""aUploadCreateCategory_" + ModuleId + @""">" + DotNetNuke.Services.Localization.Localization.GetString("CreateCategory", gravityResourceFile) + @"</a></li>";
        }

        /// <summary>
        /// Generate the Create category modal
        /// </summary>
        /// <param name="PortalID">the portal id</param>
        /// <param name="ModuleId">the module id</param>
        /// <param name="gravitySettings">the module settings object</param>
        /// <param name="localeCode">The language code to use</param>
        /// <param name="gravityResourceFile">the proper resource file depending on the control accesing it</param>
        /// <returns>Html for the create category lightbox</returns>
        public static string GenerateUserCreateCategoryHtml(int PortalID, int ModuleId, GravityGallerySettings gravitySettings, string localeCode, string gravityResourceFile)
        {
            return @" 
<div id=""uploadCategoryPanelOne_" + ModuleId + @""">
    <div id=""divCreateCategoryModContent_" + ModuleId + @""">
        <h3 class=""add-category-header"">" + DotNetNuke.Services.Localization.Localization.GetString("AddNewCategory", gravityResourceFile) + @"</h3>
        <div class=""createCategoryTitleContainer"" id=""divCreateCategoryTitle_" + ModuleId + @""">
            <label class=""dnnLabel"">" + DotNetNuke.Services.Localization.Localization.GetString("Title", gravityResourceFile) + @"</label>
            <input type=""text"" id=""txtCreateCategoryTitle_" + ModuleId + @""" />
            <a class=""dnnLabel"" id=""lnkCreateCategoryPretifyMode_" + ModuleId + @"""></a>

            <label class=""dnnLabel"">Description:</label>
            <textarea id=""txtCreateCategoryDescription_" + ModuleId + @""" name="""" rows="""" cols="""" class=""clearInputSelect""></textarea>

            <label class=""dnnLabel"" for=""txtCreateCategoryTitlePlural_" + ModuleId + @""">" + DotNetNuke.Services.Localization.Localization.GetString("TitlePluralForm", gravityResourceFile) + @"</label>
            <input type=""text"" id=""txtCreateCategoryTitlePlural_" + ModuleId + @""" />
        </div>
        <div class=""createCategoryTitleSwitch"">
            <div class=""dnnLabel"">" + DotNetNuke.Services.Localization.Localization.GetString("IsTitleTranslatable", gravityResourceFile) + @"
                <a id=""lnkCreateCategoryAllowTranslations_" + ModuleId + @"""></a>
            </div>
            <div class=""dnnLabel"" id=""divCreateCategoryLocalesPanel_" + ModuleId + @""">
                <select class=""localesSwitch"" id=""ddlCreateCategoryLanguageSwitcher_" + ModuleId + @"""></select>
            </div>
            <div class=""dnnLabel"" id=""divCreateCategoryPluralSwitch_" + ModuleId + @""">" + DotNetNuke.Services.Localization.Localization.GetString("AllowPluralTranslations", gravityResourceFile) + @"
                <a id=""lnkCreateCategoryAllowTranslationsPlural_" + ModuleId + @"""></a>
            </div>
        </div>
        <div class=""createCategoryButtonContainer"" id=""divCreateCategoryButtons_" + ModuleId + @""">
            <a class=""hoverElement"" data-ids=""" + PortalID + "," + ModuleId + @""">" + DotNetNuke.Services.Localization.Localization.GetString("AddNewCategory", gravityResourceFile) + @"</a>
            <a id=""aCreateCategoryCancel_" + ModuleId + @""" class=""hoverElement"">" + DotNetNuke.Services.Localization.Localization.GetString("Cancel", gravityResourceFile) + @"</a>
        </div>
    </div>
</div>
<div id=""uploadCategoryPanelTwo_" + ModuleId + @""" class=""modal-message-bg"">
    <div class=""progress-bar progress-bar-success progress-bar-striped"">
        <div class=""progress-bar-info""> 
        </div>
    </div>
</div>
";
        }

        /// <summary>
        /// Generate the html for the report media modal
        /// </summary>
        /// <param name="ModuleId">The module id</param>
        /// <param name="PictureID">The media id</param>
        /// <param name="gravityResourceFile">The proper resource file</param>
        /// <returns>html for the report media modal</returns>
        public static string GenerateUserReportMediaHtmlTrigger(int ModuleId, int PictureID, string gravityResourceFile)
        {
            return @"<li data-mid=""" + PictureID + @""" class=""reportmedia"">" + DotNetNuke.Services.Localization.Localization.GetString("Report", gravityResourceFile) + "</li>"
                + @"<li class=""reportMedia_" + PictureID + @""">"
                + @"<a id=""aReportMedia_" + ModuleId + @"""></a></li>";
        }

        /// <summary>
        /// Generate the html for the report media modal
        /// </summary>
        /// <param name="PortalId">The portal id</param>
        /// <param name="ModuleId">Tthe module id</param>
        /// <param name="gravityResourceFile">The proper resource file</param>
        /// <returns>html for the report media modal</returns>
        public static string GenerateUserReportMediaHtml(int PortalId, int ModuleId, string gravityResourceFile)
        {
            return @" 
<style>
    .reportMediaCommentContainer
    {
        width:280px !important;
        }
    #divReportMediaModContent_" + ModuleId + @" textarea
    {
        width:420px;
        height:50px;
        resize:none;
        }
</style>
<form id=""frmReportVideo_" + ModuleId + @""">
<div id=""divReportMediaModContent_" + ModuleId + @""">
        
    <label class=""dnnLabel"" id=""lblReportMedia_" + ModuleId + @""">" + DotNetNuke.Services.Localization.Localization.GetString("ReportMedia", gravityResourceFile) + @"</label>
       
    <div id=""divReasonComments_" + ModuleId + @""" class=""reportMediaCommentContainer"">
        <label class=""dnnLabel"">
            " + DotNetNuke.Services.Localization.Localization.GetString("AdditionalComments", gravityResourceFile) + @"</label>
        <textarea name="""" rows="""" cols="""" data-ids=""" + PortalId + "," + ModuleId + @""" placeholder=""" + DotNetNuke.Services.Localization.Localization.GetString("AdditionalCommentsHint", gravityResourceFile) + @"""></textarea>
    </div>
    <label class=""dnnLabel"" for=""divReportReasons_" + ModuleId + @""">" + DotNetNuke.Services.Localization.Localization.GetString("ReportSelectreason", gravityResourceFile) + @"
        <span class=""dnnFormRequired"">" + DotNetNuke.Services.Localization.Localization.GetString("ReportReasonRequired", gravityResourceFile) + @"</span>
    </label>
    <div id=""divReportReasons_" + ModuleId + @""" class=""reportReasons"">
        <span class=""reportReason""><input type=""radio"" name=""rblReportReason_" + ModuleId + @""" value=""" + (int)ReportMediaReasons.Violence + @""" class=""rbReportReason_" + ModuleId + @""" /><label>" + DotNetNuke.Services.Localization.Localization.GetString(ReportMediaReasons.Violence.ToString() + ".Text", gravityResourceFile) + @"</label></span>
        <span class=""reportReason"" data-moduleid=""" + ModuleId + @"""><input type=""radio"" name=""rblReportReason_" + ModuleId + @""" value=""" + (int)ReportMediaReasons.Spam + @""" class=""rbReportReason_" + ModuleId + @""" /><label>" + DotNetNuke.Services.Localization.Localization.GetString(ReportMediaReasons.Spam.ToString() + ".Text", gravityResourceFile) + @"</label></span>
        <span class=""reportReason"" data-moduleid=""" + ModuleId + @"""><input type=""radio"" name=""rblReportReason_" + ModuleId + @""" value=""" + (int)ReportMediaReasons.Hate + @""" class=""rbReportReason_" + ModuleId + @""" /><label>" + DotNetNuke.Services.Localization.Localization.GetString(ReportMediaReasons.Hate.ToString() + ".Text", gravityResourceFile) + @"</label></span>
        <span class=""reportReason"" data-moduleid=""" + ModuleId + @"""><input type=""radio"" name=""rblReportReason_" + ModuleId + @""" value=""" + (int)ReportMediaReasons.SexualllyExplicit + @""" class=""rbReportReason_" + ModuleId + @""" /><label>" + DotNetNuke.Services.Localization.Localization.GetString(ReportMediaReasons.SexualllyExplicit.ToString() + ".Text", gravityResourceFile) + @"</label></span>
        <span class=""reportReason"" data-moduleid=""" + ModuleId + @"""><input type=""radio"" name=""rblReportReason_" + ModuleId + @""" value=""" + (int)ReportMediaReasons.Unauthorized + @""" class=""rbReportReason_" + ModuleId + @""" /><label>" + DotNetNuke.Services.Localization.Localization.GetString(ReportMediaReasons.Unauthorized.ToString() + ".Text", gravityResourceFile) + @"</label></span>
    </div>
    <div id=""divReportMediaButtonContainer_" + ModuleId + @""" class=""reportMediaButtonContainer"">
        <a class=""hoverElement reportMediaSend"">" + DotNetNuke.Services.Localization.Localization.GetString("Report", gravityResourceFile) + @"</a>
        <a id=""aReportMediaCancel_" + ModuleId + @""" class=""hoverElement"">" + DotNetNuke.Services.Localization.Localization.GetString("Cancel", gravityResourceFile) + @"</a>
    </div> 
</div>
<input type=""hidden"" id=""hfReportMediaId_" + ModuleId + @""" value="""" />
</form>";
        }

        public static string GenerateUserApproveHtml(int PortalID, int moduleID, int TabId, string socialParams, bool UseFriendlyUrls, string gravityResourceFile)
        {
            int tId = TabId;
            int mId = moduleID;
            string altTabName = "";
            string flatUrl;
            List<string> eListOfQSparams = new List<string>();
            eListOfQSparams.Add("do=approvemedia");
            eListOfQSparams.Add("ModId=" + moduleID);
            eListOfQSparams.Add("galId=0");
            eListOfQSparams.Add(socialParams.Replace("&","") );
            flatUrl = Common.General.GetNoSkinUrl(tId, mId, altTabName, eListOfQSparams);

            return @"<li><a class=""dnnGravityLink"" href=""" + flatUrl + @""">" + DotNetNuke.Services.Localization.Localization.GetString("ApproveMedia", gravityResourceFile) + @"</a></li>";
        }
        
        public static string GenerateUserManageCommentsHtml(int PortalID, int moduleID, int TabId, string socialParams, bool UseFriendlyUrls, string gravityResourceFile)
        {
            int tId = TabId;
            int mId = moduleID;
            string altTabName = "";
            string flatUrl;
            List<string> eListOfQSparams = new List<string>();
            eListOfQSparams.Add("do=managethecomments");
            eListOfQSparams.Add("ModId=" + moduleID);
            eListOfQSparams.Add(socialParams.Replace("&", ""));
            flatUrl = Common.General.GetNoSkinUrl(tId, mId, altTabName, eListOfQSparams);

            return @"<li><a class=""dnnGravityLink"" href=""" + flatUrl + @""">" + DotNetNuke.Services.Localization.Localization.GetString("ManageComments", gravityResourceFile) + @"</a></li>";
        }

        public static string GenerateFlowplayerCommercialTag(GalleryPortalSettings gps)
        {
            string flowplayer_tag = "";

            if (!string.IsNullOrEmpty(gps.FlowplayerKey))
            {
                flowplayer_tag = "key=FLOWPLAYER_KEY_PLACEHOLDER";

                if (!string.IsNullOrEmpty(gps.FlowplayerLogoUrl))
                {
                    flowplayer_tag = flowplayer_tag + @"&logo.url=""" + gps.FlowplayerLogoUrl + @"""";
                }

            }

            return flowplayer_tag;
        }

        public static string CreatePortfolioGalleriesList(int moduleId, GalleryInfoPaggingResults GalleriesToDisplay, string additionalClasses, string gravityResourceFile, bool portfolioItemListDisplayAll)
        {

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            bool isFirst = true;

            sb.Append(@"<h2 class=""portfolioGalleries");
            if (additionalClasses != null)
            {
                sb.Append(" " + additionalClasses);
            }
            sb.AppendLine(@""">");

            string hiddenZeroName = DotNetNuke.Services.Localization.Localization.GetString("HiddenZeroName", gravityResourceFile);

            if (portfolioItemListDisplayAll && !String.IsNullOrEmpty(hiddenZeroName))
            {
                isFirst = false;
                sb.AppendLine(@"<span data-id=""0"" data-dataurl=""GetGalleryMedias"">" + HttpUtility.HtmlEncode(hiddenZeroName) + "</span>");
            }

            foreach (GalleryInfo galleryInfo in GalleriesToDisplay.GalleryInfoList)
            {
                string liClass = "";
                if (isFirst)
                {
                    liClass = @"class=""gallerySelected " + StringHelpers.CleanCssClassName(galleryInfo.Title) + @"""";
                    isFirst = false;
                }
                else
                {
                    liClass = @"class=""" + StringHelpers.CleanCssClassName(galleryInfo.Title) + @"""";
                }
                sb.AppendLine(@"<span " + liClass + @" data-id=""" + galleryInfo.GalleryID + @""" id=""portfolioGallery_" + galleryInfo.GalleryID + @""" data-dataurl=""GetGalleryMedias"">" + HttpUtility.HtmlEncode(galleryInfo.Title) + "</span>");
            }

            sb.AppendLine(@"</h2>");
            sb.AppendLine(@"<input type=""hidden"" id=""portfolioMediaCurrentPages_" + moduleId + @""" value=""" + GalleriesToDisplay.GalleryInfoList.Count + @""" />");
            return sb.ToString();
        }


    }
}
