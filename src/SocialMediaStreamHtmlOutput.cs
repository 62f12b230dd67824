/*
 * Renders the HTML and client script for a DotNetNuke gallery module that shows a Facebook or
 * Flickr media stream at one of three levels: an album list, the thumbnails of one album, or a
 * single item. The level comes from the query string. CreateSocialMediaGalleryHtml fetches data
 * through FacebookApi or FlickrApi and cuts sections out of theme template files by their marker
 * comments. It fills tokens through SocialMediaStreamTokens, pages the results and, for full
 * renders, appends a script that registers the gallery. Lightbox entries come from
 * GenerateSmbLightItem, whose share links are built by GetCurrentPageQueryStrings and
 * GetCurrentPageURL. AddFacebookStreamMedia maps Facebook photos into the shared SocialStreamMedia
 * shape.
 */
using System.Threading;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Argotic.Syndication;
using Argotic.Extensions.Core;
using LanraVex.Modules.LanraVexGallery.Facebook;
using LanraVex.Modules.LanraVexGallery.SocialMediaStream;
using System.IO;
using System.Web.Hosting;
using System.Web.Script.Serialization;
using DotNetNuke.Services.Localization;
using DotNetNuke.Common;
using System.Globalization;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// Has only static methods and no fields. The one lasting side effect of a call is the culture
    /// that CreateSocialMediaGalleryHtml assigns to the current thread, which stays in place for
    /// the rest of the work done on that thread.
    /// </summary>
    public class SocialMediaStreamHtmlOutput
    {
        /// <summary>
        /// Rebuilds the current query string minus the gallery's own parameters, so links made
        /// through GetCurrentPageURL keep the other parameters the page was opened with. Each kept
        /// pair is written as key=value followed by an ampersand: ?a=1&amp;mediaid=5&amp;b=2 gives
        /// "a=1&amp;b=2&amp;". When nothing is kept, the result is the empty string. Values are
        /// appended as Request.QueryString returns them, with no further encoding.
        /// </summary>
        public static string GetCurrentPageQueryStrings(System.Web.HttpRequest Request)
        {
            string outQueryStrings = "";

            foreach (string key in Request.QueryString.Keys)
            {
                // Null keys are tested first so that the ToLowerInvariant calls never run on null.
                // The names cmd, mediaid, mediaalbumid, mediatype and language are compared
                // case-insensitively and dropped; four of them are read by
                // CreateSocialMediaGalleryHtml to decide what to render. Keys for which
                // StringHelpers.IsXSSAttack returns true are dropped as well.
                if (key != null && !StringHelpers.IsXSSAttack(key) && key.ToLowerInvariant() != "cmd" && key.ToLowerInvariant() != "mediaid" && key.ToLowerInvariant() != "mediaalbumid" && key.ToLowerInvariant() != "mediatype" && key.ToLowerInvariant() != "language")
                {
                    string value = Request.QueryString[key];
                    // A key that passed is still dropped when its value fails the same check, so a
                    // pair is either kept whole or left out entirely.
                    if (!StringHelpers.IsXSSAttack(value))
                    {
                        outQueryStrings += key + "=" + value + "&";
                    }
                }

            }

            // Ends with an ampersand whenever at least one pair was kept; GetCurrentPageURL relies
            // on that trailing character in its friendly-URL branch.
            return outQueryStrings;
        }

        /// <summary>
        /// Turns ampersand-joined name=value pairs into a link to TabId, then adds outQueryStrings
        /// as the query. With friendly URLs the pairs become path segments handed to the DotNetNuke
        /// friendly URL provider. Otherwise they go to Globals.NavigateURL as separate additional
        /// parameters.
        /// </summary>
        public static string GetCurrentPageURL(string mediaURL, string outQueryStrings, bool UseFriendlyUrls, int PortalId, int TabId)
        {
            if (UseFriendlyUrls)
            {
                if (!String.IsNullOrEmpty(mediaURL))
                {
                    // Removes the last character unconditionally, expecting the trailing ampersand
                    // left by GetCurrentPageQueryStrings, and prefixes a slash. For "a=1&b=2&"
                    // this gives "/a=1&b=2"; the next line turns it into "/a=1/b=2". An empty or
                    // null mediaURL skips both steps.
                    mediaURL = "/" + mediaURL.Remove(mediaURL.Length - 1);

                    mediaURL = mediaURL.Replace("&", "/");
                }

                // The provider gets the tab looked up by TabId and PortalId, plus a Default.aspx
                // path whose TabId value is followed directly by the slash-separated segments, for
                // example TabId=42/a=1/b=2. How that becomes the final friendly link is up to the
                // provider.
                mediaURL = DotNetNuke.Services.Url.FriendlyUrl.FriendlyUrlProvider.Instance().FriendlyUrl(new DotNetNuke.Entities.Tabs.TabController().GetTab(TabId, PortalId, false), "DesktopModules/LanraVex-Gallery/Default.aspx?TabId=" + TabId.ToString() + mediaURL);
            }
            else
            {
                // RemoveEmptyEntries drops the empty piece after the trailing ampersand, so
                // "a=1&b=2&" becomes the two strings "a=1" and "b=2", each passed to NavigateURL
                // as its own parameter.
                string[] mediaURLParts = mediaURL.Split("&".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                mediaURL = DotNetNuke.Common.Globals.NavigateURL(TabId, "", mediaURLParts);
            }

            // The link from either branch may already carry a query. In that case outQueryStrings
            // is joined with an ampersand; otherwise a question mark starts a new query. An empty
            // outQueryStrings still adds the separator.
            if (mediaURL.Contains("?"))
            {
                mediaURL = mediaURL + "&" + outQueryStrings;
            }
            else
            {
                mediaURL = mediaURL + "?" + outQueryStrings;
            }

            return mediaURL;
        }

        // this function generates the lightbox items from the stream media
        public static LanraVex.Modules.LanraVexGallery.SocialMediaBox.Light.Item GenerateSmbLightItem(string albumId, SocialMediaStream.SocialStreamMedia streamMedia, SmbLiteSettings smbLightSettings, string currentPageQueryStrings, bool useFriendlyUrls, int portalId, int tabId, string socialParams)
        {
            //create the item
            SocialMediaBox.Light.Item smbLightItem = new SocialMediaBox.Light.Item();

            // galleryId takes albumId as given. Both callers pass the id local of
            // CreateSocialMediaGalleryHtml, which holds the album id at the thumbnail level and
            // stays empty at the details level.
            smbLightItem.galleryId = albumId;

            //set item ID
            smbLightItem.id = streamMedia.Id;

            // set media title
            if (smbLightSettings.ShowTitle && !String.IsNullOrEmpty(streamMedia.Name))
            {
                // Title stays null when titles are switched off or the media has no name. With the
                // serializer settings used by the callers, null properties are left out of the
                // JSON rather than written as null.
                smbLightItem.title = streamMedia.Name;
            }

            // set social url
            smbLightItem.socialUrl = GetCurrentPageURL(currentPageQueryStrings, "mediaid=" + smbLightSettings.ModuleID.ToString() + "_" + smbLightItem.id.ToString(), useFriendlyUrls, portalId, tabId) + "#" + smbLightSettings.ModuleID.ToString() + "_" + smbLightItem.id.ToString();

            // if this item is not a Facebook video, it's an image
            if (streamMedia.FacebookVideo == null)
            {
                // this is an image
                smbLightItem.type = "image";

                // make sure there are images
                if (streamMedia.Images != null && streamMedia.Images.Count > 0)
                {
                    // loop through images and get the highest resolution version
                    smbLightItem.src = streamMedia.Images.OrderByDescending(c => c.Width).First().Source;
                }
                // otherwise use the picture
                else
                {
                    // Media with no image list, or an empty one, uses the single Picture value.
                    // When images exist, the widest one is chosen: for widths 320, 720 and 1080
                    // the 1080 source wins. On equal widths the one listed first is kept, because
                    // OrderByDescending is a stable sort.
                    smbLightItem.src = streamMedia.Picture;
                }
            }
            else
            {
                // this is a video
                smbLightItem.type = "video";

                // set media source
                smbLightItem.source = "videoembed";

                // set the video ID (used by the videoembed function)
                smbLightItem.videoId = streamMedia.FacebookVideo.id;

                // skip videos without an id
                if (String.IsNullOrEmpty(smbLightItem.videoId))
                {
                    // Returning null makes both callers in CreateSocialMediaGalleryHtml leave this
                    // media out of the lightbox JSON. The type and source already set on the
                    // object are discarded with it.
                    return null;
                }

                // set src to the embeddable VIDEO tag provided by Facebook
                smbLightItem.src = streamMedia.FacebookVideo.embed_html;

                // fall back to default dimensions when they can't be read from the embed html
                if (!smbLightItem.setEmbeddedVideoDimensions(streamMedia.FacebookVideo.embed_html))
                {
                    // The fixed 480 by 360 frame applies whenever the embed markup yields no size,
                    // so every video item still carries a width and a height.
                    smbLightItem.width = 480;
                    smbLightItem.height = 360;
                }
            }

            // Image items leave with type image and a src. Video items leave with type video,
            // source videoembed, a videoId, the embed markup as src, and a size.
            return smbLightItem;
        }

        /// <summary>
        /// Produces the module's HTML for one request and, unless renderItemsOnly is set, a
        /// trailing registration script. page is 1-based, and values below 1 are treated as 1.
        /// mediaRemaining is always reset, then set to the count left after this page when paging
        /// applies. loadMoreButtonMessage is written only when a load-more button is built;
        /// otherwise the caller's value stays. An empty string is returned when Facebook yields no
        /// albums or photos.
        /// </summary>
        public static string CreateSocialMediaGalleryHtml(System.Web.HttpResponse Response, System.Web.HttpRequest Request, DotNetNuke.Entities.Portals.PortalSettings portalSettings, SocialMediaStream.SocialMediaStreamSettings socialMediaStreamSettings, int tabid, int moduleId, string moduleClientRoot, int page, bool renderItemsOnly, ref int mediaRemaining, ref string loadMoreButtonMessage)
        {
            string id = string.Empty;
            string eitem = string.Empty;
            string querystr = string.Empty;
            // Serves as the line separator inside the generated script blocks.
            string returnStr = System.Environment.NewLine;
            StringBuilder tokenReplacedHtml = new StringBuilder();
            StringBuilder smbLightItems = new StringBuilder();
            // SmbLightSet stays null unless a lightbox is chosen at the thumbnail or details
            // level. Lightbox JSON is built only on those same paths, so the script section reads
            // it only after it was loaded.
            SmbLiteSettings SmbLightSet = null;
            LightBoxType g_LightboxType = LightBoxType.None;
            int albumid = 0;
            int new_moduleid = 0;
            string mediaAlbumId = string.Empty;
            string flickrAlbumid = string.Empty;
            string templatename1 = string.Empty;
            string headerTemplate = string.Empty;
            string itemSection = string.Empty;
            string footerTemplate = string.Empty;
            // This default resource location is handed to Localization.GetString. The branches
            // below replace it with a specific SharedResources resx file when one exists on disk.
            string moduleClientRootLanguageFolder = moduleClientRoot + "/";
            string languageCode = string.Empty;


            // Check if loaded in a specific culture
            if (Request["language"] != null && CultureInfo.GetCultures(CultureTypes.SpecificCultures).Any(culture => culture.Name == Request["language"].ToString()))
            {

                // Only an exact, case-sensitive match with a specific culture name such as en-US
                // is accepted. Neutral names like en, and anything else, fall through to the
                // portal default language. Only CurrentCulture is changed, which drives number and
                // date formatting; CurrentUICulture is not touched here.
                languageCode = Request["language"].ToString();
                Thread.CurrentThread.CurrentCulture = new CultureInfo(languageCode);


                // Existence is tested under the application's physical path, while the stored
                // value is the moduleClientRoot-based path given to Localization.GetString. If the
                // requested language has no file, the portal default language file is tried. If
                // neither exists, the default from above stays.
                if (File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + "/DesktopModules/LanraVexGallery/App_LocalResources/SharedResources." + languageCode + ".resx"))
                {
                    moduleClientRootLanguageFolder = moduleClientRoot + "/App_LocalResources/SharedResources." + languageCode + ".resx";
                }
                else if (File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + "/DesktopModules/LanraVexGallery/App_LocalResources/SharedResources." + portalSettings.DefaultLanguage + ".resx"))
                {
                    moduleClientRootLanguageFolder = moduleClientRoot + "/App_LocalResources/SharedResources." + portalSettings.DefaultLanguage + ".resx";
                }

            }
            else
            {

                // With no acceptable language parameter, the thread culture follows the portal
                // default language. The CultureInfo constructor throws if DefaultLanguage is not a
                // culture name .NET recognises.
                Thread.CurrentThread.CurrentCulture = new CultureInfo(portalSettings.DefaultLanguage);

                if (File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + "/DesktopModules/LanraVexGallery/App_LocalResources/SharedResources." + portalSettings.DefaultLanguage + ".resx"))
                {
                    moduleClientRootLanguageFolder = moduleClientRoot + "/App_LocalResources/SharedResources." + portalSettings.DefaultLanguage + ".resx";
                }

            }

            // defines what the control is going to show: galleries, items (thumbnails) or details
            DisplayLevel displayLevel = DisplayLevel.Galleries;

            // Flickr streams without albums go straight to the items
            if (socialMediaStreamSettings.StreamSource == SocialMediaStream.SocialMediaStreamService.Flickr && !socialMediaStreamSettings.DisplayAlbums)
            {
                // Flickr streams shown without albums skip the album list and open at the
                // thumbnail level. A query-string request below can still move to the details
                // level.
                displayLevel = DisplayLevel.Items;
            }

            // if it's a specfic request
            if (Request.QueryString["mediatype"] != null && int.TryParse(Request.QueryString["mediaalbumid"], out new_moduleid) && new_moduleid == moduleId)
            {
                // The request counts only when mediaalbumid parses as an integer equal to this
                // module's id, so each gallery module on a page reacts only to links carrying its
                // own id. mediatype=gallery with a mediaid opens that album's thumbnails. Any
                // other mediatype with a mediaid opens the single-item view for that id. Without
                // mediaid, the level chosen above stays.
                if (Request.QueryString["mediatype"] == "gallery" && Request.QueryString["mediaid"] != null)
                {
                    id = Request.QueryString["mediaid"];
                    displayLevel = DisplayLevel.Items;
                }
                else if (Request.QueryString["mediaid"] != null)
                {
                    eitem = Request.QueryString["mediaid"];
                    displayLevel = DisplayLevel.Details;
                }
            }

            // first page by default
            if (page < 1)
            {
                // Page 0 would give a window from a negative start to item 0 and render nothing;
                // clamping to 1 shows the first page instead.
                page = 1;
            }

            // sets the items/galleries remaining to show
            mediaRemaining = 0;

            // keep the album query for the generated links
            if (Request.QueryString["mediaalbumid"] != null && int.TryParse(Request.QueryString["mediaalbumid"], out albumid))
            {
                // Carries a numeric album id into the links made by the token replacers.
                // mediaalbumid is used when present and numeric; otherwise tagalbumid is tried. If
                // neither parses, querystr stays empty.
                querystr = "&mediaalbumid=" + albumid.ToString();
            }
            else if (Request.QueryString["tagalbumid"] != null && int.TryParse(Request.QueryString["tagalbumid"], out albumid))
            {
                querystr = "&tagalbumid=" + albumid.ToString();
            }

            // tokens for each template type:
            List<string> availableTokensFromControl = new List<string>();
            // templateTokensToTranslate2 gathers tokens for the header and footer replacer.
            // availableTokensFromControl gathers tokens for each album or media entry. Both are
            // filled by ScanTemplateForGalleryTokens through ref.
            List<string> templateTokensToTranslate2 = new List<string>();

            // get the appropriate template and assign the tokens:
            switch (displayLevel)
            {
                // Album level: reads the gallery template, fetches albums from Facebook or Flickr,
                // and renders only the albums on the requested page. If the template file is
                // missing, this level adds nothing, and only the script is appended for a full
                // render.
                case DisplayLevel.Galleries:
                    {
                        // try to render the selected input album template
                        if (File.Exists(HostingEnvironment.MapPath(moduleClientRoot + "/Themes/" + socialMediaStreamSettings.ThemeFolder + "/InputTemplates/" + socialMediaStreamSettings.GalleryTemplate)))
                        {
                            StreamReader sr = new StreamReader(HostingEnvironment.MapPath(moduleClientRoot + "/Themes/" + socialMediaStreamSettings.ThemeFolder + "/InputTemplates/" + socialMediaStreamSettings.GalleryTemplate));

                            try
                            {
                                // Each section is the text after its opening marker, up to the
                                // closing marker; the closing marker is searched only in the text
                                // after the opening one. The added offsets equal the marker
                                // lengths, 21 for the repeated-section marker and 41 for each
                                // gallery header and footer start marker, so the markers
                                // themselves are excluded. A template lacking a pair leaves that
                                // section empty.
                                templatename1 = sr.ReadToEnd();

                                if (templatename1.Contains("<!-- TOBEREPEATED -->") && templatename1.Contains("<!-- TOBEREPEATEDFLOW -->"))
                                {
                                    itemSection = templatename1.Substring(templatename1.IndexOf("<!-- TOBEREPEATED -->") + 21);
                                    itemSection = itemSection.Substring(0, itemSection.IndexOf("<!-- TOBEREPEATEDFLOW -->"));
                                }

                                if (templatename1.Contains("<!--GALLERY_TITLE_HEADERTEMPLATE_START-->") && templatename1.Contains("<!--GALLERY_TITLE_HEADERTEMPLATE_END-->"))
                                {
                                    headerTemplate = templatename1.Substring(templatename1.IndexOf("<!--GALLERY_TITLE_HEADERTEMPLATE_START-->") + 41);
                                    headerTemplate = headerTemplate.Substring(0, headerTemplate.IndexOf("<!--GALLERY_TITLE_HEADERTEMPLATE_END-->"));
                                }

                                if (templatename1.Contains("<!--GALLERY_TITLE_FOOTERTEMPLATE_START-->") && templatename1.Contains("<!--GALLERY_TITLE_FOOTERTEMPLATE_END-->"))
                                {
                                    footerTemplate = templatename1.Substring(templatename1.IndexOf("<!--GALLERY_TITLE_FOOTERTEMPLATE_START-->") + 41);
                                    footerTemplate = footerTemplate.Substring(0, footerTemplate.IndexOf("<!--GALLERY_TITLE_FOOTERTEMPLATE_END-->"));
                                }
                            }
                            catch
                            {
                                // problems rendering the template
                            }
                            finally
                            {
                                // The finally block releases the file handle even when reading or
                                // cutting fails. Because the catch is empty, a template that fails
                                // midway renders with the sections cut before the error.
                                sr.Close();
                            }

                            // The repeated section and the footer are scanned into the
                            // header/footer list, and the whole template into the per-album list,
                            // so a token anywhere in the file is offered to each album entry.
                            SocialMediaStreamTokens.ScanTemplateForGalleryTokens(itemSection, ref templateTokensToTranslate2);
                            SocialMediaStreamTokens.ScanTemplateForGalleryTokens(footerTemplate, ref templateTokensToTranslate2);
                            SocialMediaStreamTokens.ScanTemplateForGalleryTokens(templatename1, ref availableTokensFromControl);

                            List<SocialStreamAlbum> socialStreamAlbums = new List<SocialStreamAlbum>();

                            // the url request
                            if (socialMediaStreamSettings.StreamSource == SocialMediaStream.SocialMediaStreamService.Facebook)
                            {
                                FacebookAlbumInfo albums = ApiIntegration.FacebookApi.GetAlbumList(socialMediaStreamSettings.FacebookAccessToken.Id, socialMediaStreamSettings.FacebookAccessToken.Token, true, socialMediaStreamSettings.SocialMediaStreamDataSource, socialMediaStreamSettings.AlbumLevelThumbnailSize);

                                // A null result, or one with no albums, ends the whole method with
                                // an empty string, so no script is emitted either. With
                                // DisplayAllAlbums off, only albums whose Id is in the module's
                                // saved list remain. That filter can leave zero albums, which
                                // renders an empty list instead of returning early.
                                if (albums != null && albums.Data.Count > 0)
                                {
                                    // filter albums if necessary
                                    if (socialMediaStreamSettings.DisplayAllAlbums == false)
                                    {
                                        List<string> albumList = SocialMediaStream.SocialMediaStreamController.LoadFacebookAlbumList(moduleId);

                                        // this could change the return of albums.Data.Count;
                                        albums.Data = albums.Data.Where(item => albumList.Any(c => c == item.Id)).ToList<LanraVex.Modules.LanraVexGallery.Facebook.Album>();
                                    }
                                }
                                else
                                {
                                    return "";
                                }

                                // Each Facebook album is mapped to the shared SocialStreamAlbum
                                // shape so the rendering loop below is the same for both services.
                                // Picture.Data is read without checks, so every album must carry
                                // it.
                                foreach (LanraVex.Modules.LanraVexGallery.Facebook.Album item in albums.Data)
                                {

                                    SocialStreamAlbum s = new SocialStreamAlbum
                                    {
                                        Id = item.Id,
                                        Name = item.Name,
                                        ImageCount = item.PhotoCount,
                                        Thumbnail = item.Picture.Data.Url,
                                        ThumbnailWidth = item.Picture.Data.Width.ToString(), // added support to get the image width
                                        OriginalPostUrl = item.Link
                                    };

                                    socialStreamAlbums.Add(s);
                                }

                            }
                            // OR, If Flickr:
                            else if (socialMediaStreamSettings.StreamSource == SocialMediaStream.SocialMediaStreamService.Flickr)
                            {

                                // The Flickr API key is a portal-level setting, copied from the
                                // cache into a fresh object passed by ref. The Flickr username
                                // comes from the module settings.
                                GalleryPortalSettings PortalSettings = new GalleryPortalSettings();
                                CacheController.GetGalleryPortalSettingsFromCache(portalSettings.PortalId, ref PortalSettings);


                                var flickrAlbums = ApiIntegration.FlickrApi.GetUserAlbums(PortalSettings.FlickrApiKey, socialMediaStreamSettings.FlickrUsername, true);


                                // A null or empty Flickr result just leaves the album list empty,
                                // unlike the Facebook branch, which returns early. Filtering uses
                                // the same saved list, LoadFacebookAlbumList, as the Facebook
                                // branch.
                                if (flickrAlbums != null && flickrAlbums.Count > 0)
                                {
                                    // filter albums if necessary
                                    if (socialMediaStreamSettings.DisplayAllAlbums == false)
                                    {
                                        List<string> albumList = SocialMediaStream.SocialMediaStreamController.LoadFacebookAlbumList(moduleId);

                                        // this could change the return of albums.Data.Count;
                                        flickrAlbums = flickrAlbums.Where(item => albumList.Any(c => c == item.Id)).ToList<LanraVex.Modules.LanraVexGallery.Flickr.Photoset>();
                                    }

                                    foreach (LanraVex.Modules.LanraVexGallery.Flickr.Photoset item in flickrAlbums)
                                    {

                                        // Starts with the small primary-photo thumbnail and width.
                                        // The medium or large variant replaces it only when that
                                        // size is configured and Flickr returned its URL. For
                                        // example, Large with an empty large URL keeps the small
                                        // one rather than falling back to medium.
                                        SocialStreamAlbum s = new SocialStreamAlbum
                                        {
                                            Id = item.Id,
                                            Name = item.Title.Content,
                                            ImageCount = item.Photos,
                                            Thumbnail = item.PrimaryPhotoExtras.UrlS,
                                            ThumbnailWidth = item.PrimaryPhotoExtras.WidthS
                                        };

                                        // use a larger thumbnail when requested and available
                                        if (socialMediaStreamSettings.AlbumLevelThumbnailSize == SocialMediaStreamThumbnailSize.Medium && !String.IsNullOrEmpty(item.PrimaryPhotoExtras.UrlN))
                                        {
                                            s.Thumbnail = item.PrimaryPhotoExtras.UrlN;
                                            s.ThumbnailWidth = item.PrimaryPhotoExtras.WidthN;
                                        }
                                        else if (socialMediaStreamSettings.AlbumLevelThumbnailSize == SocialMediaStreamThumbnailSize.Large && !String.IsNullOrEmpty(item.PrimaryPhotoExtras.UrlL))
                                        {
                                            s.Thumbnail = item.PrimaryPhotoExtras.UrlL;
                                            s.ThumbnailWidth = item.PrimaryPhotoExtras.WidthL;
                                        }

                                        socialStreamAlbums.Add(s);
                                    }
                                }
                            }

                            // The paging window is 1-based and inclusive. With 10 albums per page,
                            // page 2 gives startItem 11 and endItem 20. The loop below counts
                            // albums from 1 and renders only those inside the window.
                            int startItem = (page - 1) * socialMediaStreamSettings.AlbumNumberOfItemsPerPage + 1;
                            int endItem = page * socialMediaStreamSettings.AlbumNumberOfItemsPerPage;

                            StringBuilder moreAlbumsButton = new StringBuilder();

                            // added so only needed Albums are rendered
                            if (socialStreamAlbums.Count > socialMediaStreamSettings.AlbumNumberOfItemsPerPage)
                            {
                                // Paging figures and the button exist only when there are more
                                // albums than one page holds; otherwise mediaRemaining stays 0.
                                // With 10 per page and 25 albums, page 1 leaves 15, page 2 leaves
                                // 5, and page 3 gives -5, which is clamped to 0.
                                int totalMedia = socialStreamAlbums.Count;

                                // calculate what is remaining
                                mediaRemaining = totalMedia - (page * socialMediaStreamSettings.AlbumNumberOfItemsPerPage);

                                if (mediaRemaining < 0)
                                {
                                    mediaRemaining = 0;
                                }

                                // The format depends on what remains. More than a full page uses
                                // the non-default format, nothing left uses the format-0 text, and
                                // a partial last page uses the format-1 text. {0} is the remaining
                                // count and {1} the page size. With 15 left and 10 per page, the
                                // built-in text reads "See 15 more albums"; with 5 left it reads
                                // "See the last 5 albums". The built-in texts apply only when the
                                // resource lookup returns null.
                                string loadMoreButtonTitle = null;

                                // two stage .resx
                                if (mediaRemaining > socialMediaStreamSettings.AlbumNumberOfItemsPerPage)
                                {
                                    loadMoreButtonTitle = Localization.GetString("CallToActionButtonTextNonDefaultFormat", moduleClientRootLanguageFolder);
                                    if (loadMoreButtonTitle == null) loadMoreButtonTitle = "See {0} more albums";
                                }
                                else if (mediaRemaining == 0)
                                {
                                    loadMoreButtonTitle = Localization.GetString("CallToActionButtonTextDefaultFormat0", moduleClientRootLanguageFolder);
                                    if (loadMoreButtonTitle == null) loadMoreButtonTitle = "There are no more albums";
                                }
                                else
                                {
                                    loadMoreButtonTitle = Localization.GetString("CallToActionButtonTextDefaultFormat1", moduleClientRootLanguageFolder);
                                    if (loadMoreButtonTitle == null) loadMoreButtonTitle = "See the last {0} albums";
                                }


                                string loadMoreAccessibilityLabel = Localization.GetString("CallToActionButtonTextAccessibilityLabel", moduleClientRootLanguageFolder);
                                if (loadMoreAccessibilityLabel == null) loadMoreAccessibilityLabel = "Load more albums";

                                // alert message included for screen readers:
                                loadMoreButtonMessage = String.Format(loadMoreButtonTitle, mediaRemaining, socialMediaStreamSettings.AlbumNumberOfItemsPerPage);

                                // The button markup, wrapped in its marker comments, is not
                                // appended to the output here. It reaches the output only by being
                                // handed to ReplaceGalleryHeaderFooterTokens together with the
                                // footer.
                                moreAlbumsButton.Append("<!--MEDIACALLTOACTIONBUTTON_START-->" + "<li class=\"egLoadMoreButtonWrapper\">" + "<a href=\"#\" role=\"button\" title=\"" + loadMoreButtonMessage + "\"" + " aria-label=\"" + loadMoreAccessibilityLabel + "\"" + "></a></li><!--MEDIACALLTOACTIONBUTTON_END-->" + "\r\n");
                            }

                            // The footer goes through the replacer only when the repeated section
                            // or the footer held tokens. Otherwise it is output exactly as cut,
                            // and moreAlbumsButton goes unused.
                            if (templateTokensToTranslate2.Count > 0)
                            {
                                footerTemplate = SocialMediaStreamTokens.ReplaceGalleryHeaderFooterTokens(footerTemplate, templateTokensToTranslate2, moreAlbumsButton, moduleClientRootLanguageFolder);
                            }

                            // With renderItemsOnly set, only the album entries are returned: no
                            // repeated section, no list opening, no footer and no script.
                            if (renderItemsOnly == false)
                            {
                                tokenReplacedHtml.Append(itemSection);
                                tokenReplacedHtml.Append("<ul class=\"egAlbumsWrapper\">");
                            }

                            // loop through all the albums of the current page
                            int viewOrder = 1;

                            foreach (SocialStreamAlbum item in socialStreamAlbums)
                            {
                                // viewOrder counts every album, including those outside the
                                // window, so the window follows the order in which the service
                                // returned the albums.
                                if (viewOrder >= startItem && viewOrder <= endItem)
                                {
                                    string albumItemTag = "<main class=\"mediaitem\" id=\"item" + item.Id + "\">";

                                    tokenReplacedHtml.Append("<li>" + albumItemTag.Replace("mediatype=detail&", "mediatype=gallery&") + "\r\n");
                                    // Each album on the page becomes an li holding a main element
                                    // whose id is item followed by the album id. After it comes
                                    // the header template filled with this album's tokens and
                                    // querystr.
                                    tokenReplacedHtml.Append(SocialMediaStreamTokens.ReplaceGalleryItemTokens(portalSettings, tabid, headerTemplate, item, availableTokensFromControl, socialMediaStreamSettings, moduleClientRootLanguageFolder, true, querystr));
                                    tokenReplacedHtml.Append("\r\n");
                                }
                                viewOrder += 1;
                            }

                            if (renderItemsOnly == false)
                            {
                                tokenReplacedHtml.Append("\r\n");
                                // For full renders, the footer follows the album entries, carrying
                                // the load-more button if one was built and the footer had tokens.
                                tokenReplacedHtml.Append(footerTemplate);
                            }

                        }
                        break;
                    }
                // Thumbnail level for one album, either from Facebook or from Flickr with or
                // without albums. Templates are cut as at the album level, but with the ITEM
                // markers, whose start markers are 38 characters long. A lightbox JSON list is
                // built alongside the HTML.
                case DisplayLevel.Items:
                    {
                        // try to render the selected input item template
                        if (File.Exists(HostingEnvironment.MapPath(moduleClientRoot + "/Themes/" + socialMediaStreamSettings.ThemeFolder + "/InputTemplates/" + socialMediaStreamSettings.ItemTemplate)) && File.Exists(HostingEnvironment.MapPath(moduleClientRoot + "/Themes/" + socialMediaStreamSettings.ThemeFolder + "/InputTemplates/" + socialMediaStreamSettings.ItemTemplate)))
                        {
                            StreamReader sr = new StreamReader(HostingEnvironment.MapPath(moduleClientRoot + "/Themes/" + socialMediaStreamSettings.ThemeFolder + "/InputTemplates/" + socialMediaStreamSettings.ItemTemplate));

                            try
                            {
                                templatename1 = sr.ReadToEnd();

                                if (templatename1.Contains("<!-- TOBEREPEATED -->") && templatename1.Contains("<!-- TOBEREPEATEDFLOW -->"))
                                {
                                    itemSection = templatename1.Substring(templatename1.IndexOf("<!-- TOBEREPEATED -->") + 21);
                                    itemSection = itemSection.Substring(0, itemSection.IndexOf("<!-- TOBEREPEATEDFLOW -->"));
                                }

                                if (templatename1.Contains("<!--ITEM_TITLE_HEADERTEMPLATE_START-->") && templatename1.Contains("<!--ITEM_TITLE_HEADERTEMPLATE_END-->"))
                                {
                                    headerTemplate = templatename1.Substring(templatename1.IndexOf("<!--ITEM_TITLE_HEADERTEMPLATE_START-->") + 38);
                                    headerTemplate = headerTemplate.Substring(0, headerTemplate.IndexOf("<!--ITEM_TITLE_HEADERTEMPLATE_END-->"));
                                }

                                if (templatename1.Contains("<!--ITEM_TITLE_FOOTERTEMPLATE_START-->") && templatename1.Contains("<!--ITEM_TITLE_FOOTERTEMPLATE_END-->"))
                                {
                                    footerTemplate = templatename1.Substring(templatename1.IndexOf("<!--ITEM_TITLE_FOOTERTEMPLATE_START-->") + 38);
                                    footerTemplate = footerTemplate.Substring(0, footerTemplate.IndexOf("<!--ITEM_TITLE_FOOTERTEMPLATE_END-->"));
                                }

                            }
                            catch
                            {
                                // problems loading data
                            }
                            finally
                            {
                                // As at the album level, reading errors are swallowed and the file
                                // is closed in finally.
                                sr.Close();
                            }

                            List<SocialStreamMedia> socialStreamItems = new List<SocialStreamMedia>();

                            // the url request
                            if (socialMediaStreamSettings.StreamSource == SocialMediaStream.SocialMediaStreamService.Facebook)
                            {
                                // Fetches all photos of the album whose id came from mediaid. If
                                // there are no photos, the method ends with an empty string, as
                                // when the album list is missing at the album level.
                                FacebookAlbumPhotos photos = ApiIntegration.FacebookApi.GetAlbumPhotos(id, socialMediaStreamSettings.FacebookAccessToken.Token, socialMediaStreamSettings.FacebookAccessToken.Id);

                                if (photos != null && photos.Data != null && photos.Data.Count > 0)
                                {
                                    AddFacebookStreamMedia(socialStreamItems, photos);
                                }
                                else
                                {
                                    return "";
                                }
                            }
                            // Else, if Flickr:
                            else
                            {
                                // attempt to filter albums in Flickr if necessary
                                if (socialMediaStreamSettings.DisplayAllAlbums == false)
                                {
                                    // The saved list is used here only to pick the album when
                                    // exactly one is selected. With several or none selected, id
                                    // keeps its query-string value, which is empty when the stream
                                    // opened directly at this level.
                                    List<string> albumList = SocialMediaStream.SocialMediaStreamController.LoadFacebookAlbumList(moduleId);

                                    // when exactly one album is selected, use it
                                    if (albumList.Count == 1)
                                    {
                                        id = albumList[0];
                                    }

                                }

                                GalleryPortalSettings PortalSettings = new GalleryPortalSettings();
                                CacheController.GetGalleryPortalSettingsFromCache(portalSettings.PortalId, ref PortalSettings);

                                // An empty id is passed as the empty string, requesting the user's
                                // photo stream without an album; 5000 is passed as given. This
                                // branch runs for any service other than Facebook and does not
                                // return early. The Count read right after it therefore relies on
                                // a non-null list.
                                socialStreamItems = ApiIntegration.FlickrApi.GetUserPhotoStream(PortalSettings.FlickrApiKey, socialMediaStreamSettings.FlickrUsername, !String.IsNullOrEmpty(id) ? id : "", 5000, true);

                            }

                            // Determine if media remaining is needed
                            StringBuilder moreItemsButton = new StringBuilder();

                            // added so only needed items are rendered
                            if (socialStreamItems.Count > socialMediaStreamSettings.ItemsNumberOfItemsPerPage)
                            {
                                // calculate what is remaining
                                mediaRemaining = socialStreamItems.Count - (page * socialMediaStreamSettings.ItemsNumberOfItemsPerPage);

                                if (mediaRemaining < 0)
                                {
                                    mediaRemaining = 0;
                                }

                                // Same paging rules as for albums, using
                                // ItemsNumberOfItemsPerPage. With 20 per page and 50 items, page 1
                                // leaves 30 (the NonDefaultFormat2 text), page 2 leaves 10 (the
                                // Format3 text, "See the last 10 items" by default), and page 3
                                // leaves 0. The no-more case shares the key
                                // CallToActionButtonTextDefaultFormat0 with the album level.
                                string loadMoreButtonTitle = null;

                                // two stage .resx
                                if (mediaRemaining > socialMediaStreamSettings.ItemsNumberOfItemsPerPage)
                                {
                                    loadMoreButtonTitle = Localization.GetString("CallToActionButtonTextNonDefaultFormat2", moduleClientRootLanguageFolder);
                                    if (loadMoreButtonTitle == null) loadMoreButtonTitle = "See {0} more items";
                                }
                                else if (mediaRemaining == 0)
                                {
                                    loadMoreButtonTitle = Localization.GetString("CallToActionButtonTextDefaultFormat0", moduleClientRootLanguageFolder);
                                    if (loadMoreButtonTitle == null) loadMoreButtonTitle = "There are no more albums";
                                }
                                else
                                {
                                    loadMoreButtonTitle = Localization.GetString("CallToActionButtonTextDefaultFormat3", moduleClientRootLanguageFolder);
                                    if (loadMoreButtonTitle == null) loadMoreButtonTitle = "See the last {0} items";
                                }

                                string loadMoreAccessibilityLabel = Localization.GetString("CallToActionButtonTextAccessibilityLabel", moduleClientRootLanguageFolder);
                                if (loadMoreAccessibilityLabel == null) loadMoreAccessibilityLabel = "Load more albums";

                                // alert message included for screen readers:
                                loadMoreButtonMessage = String.Format(loadMoreButtonTitle, mediaRemaining, socialMediaStreamSettings.ItemsNumberOfItemsPerPage);

                                // Built like the album button. It is handed to the item footer
                                // replacer below only for full renders in which tokens were found.
                                moreItemsButton.Append("<!--MEDIACALLTOACTIONBUTTON_START-->" + "<li class=\"egLoadMoreButtonWrapper\">" + "<a href=\"#\" role=\"button\" title=\"" + loadMoreButtonMessage + "\"" + " aria-label=\"" + loadMoreAccessibilityLabel + "\"" + "></a></li><!--MEDIACALLTOACTIONBUTTON_END-->" + "\r\n");
                            }

                            // At this level the lightbox is used only when media should not open a
                            // details view. SMBPlus is served by the same SMBLight path, and the
                            // module's lightbox settings are read from the database.
                            if (!socialMediaStreamSettings.DisplayDetails)
                            {
                                if (socialMediaStreamSettings.LightboxType == LightBoxType.SMBLight || socialMediaStreamSettings.LightboxType == LightBoxType.SMBPlus)
                                {
                                    g_LightboxType = LightBoxType.SMBLight;
                                    SmbLightSet = SmbLiteSettingsDataDB.GetSmbLiteSettings(portalSettings.PortalId, moduleId);
                                }
                            }

                            if (g_LightboxType != LightBoxType.None)
                            {
                                // The array is opened here and closed after the loop, so the
                                // lightbox data is one object with an items array even when no
                                // item makes it in.
                                smbLightItems.Append("{\"items\":[");
                            }

                            // Same 1-based inclusive window as for albums: page 3 with 12 per page
                            // covers items 25 to 36.
                            int startItemId = (page - 1) * socialMediaStreamSettings.ItemsNumberOfItemsPerPage + 1;
                            int endItemId = page * socialMediaStreamSettings.ItemsNumberOfItemsPerPage;

                            if (renderItemsOnly == false)
                            {
                                // Unlike the album level, the repeated section and footer are
                                // scanned, and the footer replaced, only for full renders, the
                                // only case in which the footer is output.
                                SocialMediaStreamTokens.ScanTemplateForGalleryTokens(itemSection, ref templateTokensToTranslate2);
                                SocialMediaStreamTokens.ScanTemplateForGalleryTokens(footerTemplate, ref templateTokensToTranslate2);

                                if (templateTokensToTranslate2.Count > 0)
                                {
                                    footerTemplate = SocialMediaStreamTokens.ReplaceItemHeaderFooterTokens(footerTemplate, templateTokensToTranslate2, moreItemsButton, moduleClientRootLanguageFolder);
                                }

                                tokenReplacedHtml.Append(itemSection);
                                tokenReplacedHtml.Append("<ul class=\"egThumbnailsWrapper\">");
                            }

                            // Null-valued properties of lightbox items are left out of the JSON,
                            // so an image item carries no video keys and an untitled item no title
                            // key.
                            Newtonsoft.Json.JsonSerializerSettings serializeSettings = new JsonSerializerSettings();
                            serializeSettings.NullValueHandling = NullValueHandling.Ignore;

                            // the ITEM tokens list is needed before translating the ITEM thumbnails
                            SocialMediaStreamTokens.ScanTemplateForGalleryTokens(headerTemplate, ref availableTokensFromControl);

                            int viewOrderItem = 1;

                            // loop through all the media items for the queried gallery
                            foreach (SocialStreamMedia item in socialStreamItems)
                            {
                                // loop only through the items specific to the current page
                                if (viewOrderItem >= startItemId && viewOrderItem <= endItemId)
                                {
                                    string mediaItemTag = "<main class=\"mediaitem\" id=\"item" + item.Id + "\">";

                                    tokenReplacedHtml.Append("<li>" + mediaItemTag.Replace("mediatype=detail&", "mediatype=gallery&") + "\r\n");
                                    tokenReplacedHtml.Append(SocialMediaStreamTokens.ReplaceSingleItemTokens(portalSettings, tabid, headerTemplate, item, availableTokensFromControl, socialMediaStreamSettings, moduleClientRootLanguageFolder, true, querystr, false, socialStreamItems, null));
                                    tokenReplacedHtml.Append("\r\n");
                                }

                                // Lightbox entries are generated for every media item of the
                                // album, not only those on the current page, so the lightbox list
                                // spans the whole album while the HTML shows one page.
                                if (g_LightboxType == LightBoxType.SMBLight)
                                {
                                    // The current query string, minus the reserved keys, is
                                    // rebuilt for every item and used in its share link.
                                    // Friendly-URL use follows the host-level setting.
                                    SocialMediaBox.Light.Item smbLightItem = GenerateSmbLightItem(id, item, SmbLightSet, SocialMediaStreamHtmlOutput.GetCurrentPageQueryStrings(Request), DotNetNuke.Entities.Host.Host.UseFriendlyUrls, portalSettings.PortalId, tabid, querystr);

                                    if (smbLightItem == null)
                                    {
                                        // skip this item; move to the next
                                        continue;
                                    }

                                    // The comma depends on viewOrderItem, which the continue above
                                    // leaves unchanged for skipped videos. If the first item is
                                    // skipped, the next one therefore starts the list without a
                                    // comma.
                                    if (viewOrderItem != 1)
                                    {
                                        smbLightItems.Append(",");
                                    }

                                    smbLightItems.Append(JsonConvert.SerializeObject(smbLightItem, Formatting.None, serializeSettings));
                                }

                                viewOrderItem += 1;
                            }

                            if (g_LightboxType != LightBoxType.None)
                            {
                                smbLightItems.Append("]}");
                            }

                            if (renderItemsOnly == false)
                            {
                                tokenReplacedHtml.Append("\r\n");
                                // For full renders, the footer, which may contain the load-more
                                // button, follows the thumbnail list.
                                tokenReplacedHtml.Append(footerTemplate);
                            }
                        }
                        break;
                    }
                // Single-item level: finds the requested media and its album, renders the details
                // template once, and builds a lightbox list of the whole album. The template file
                // is checked before any service call but read only after the item is found. If the
                // item is not found, this level adds nothing.
                case DisplayLevel.Details:
                    {
                        if (File.Exists(HostingEnvironment.MapPath(moduleClientRoot + "/Themes/" + socialMediaStreamSettings.ThemeFolder + "/DetailTemplates/" + socialMediaStreamSettings.DetailsTemplate)) && File.Exists(HostingEnvironment.MapPath(moduleClientRoot + "/Themes/" + socialMediaStreamSettings.ThemeFolder + "/DetailTemplates/" + socialMediaStreamSettings.DetailsTemplate)))
                        {
                            SocialStreamMedia streamMediaItem = null;
                            List<SocialStreamMedia> navigationalMediaItems = new List<SocialStreamMedia>(); // note: paging is ignored here
                            SocialStreamAlbum streamMediaAlbum = null;

                            // the url request
                            if (socialMediaStreamSettings.StreamSource == SocialMediaStream.SocialMediaStreamService.Facebook)
                            {
                                LanraVex.Modules.LanraVexGallery.Facebook.AlbumPhoto photo = null;

                                if (Request.QueryString["mediaalbumid"] != null)
                                {
                                    mediaAlbumId = Request.QueryString["mediaalbumid"].ToString();
                                }

                                if (Request.QueryString["mediaalbumid"] != null)
                                {
                                    mediaAlbumId = "mediaalbumid";
                                }

                                // Make request to facebook for all photos in album
                                FacebookAlbumPhotos photos = ApiIntegration.FacebookApi.GetAlbumPhotos(mediaAlbumId, socialMediaStreamSettings.FacebookAccessToken.Token, socialMediaStreamSettings.FacebookAccessToken.Id);

                                // The album id and name are taken from the first photo's Album, so
                                // that first photo must carry one. The photo whose Id equals the
                                // mediaid from the query string is then searched, stopping at the
                                // first match.
                                if (photos != null && photos.Data != null && photos.Data.Count > 0)
                                {
                                    // get the album details from the first response
                                    streamMediaAlbum = new SocialStreamAlbum
                                    {
                                        Id = photos.Data[0].Album.Id,
                                        Name = photos.Data[0].Album.Name
                                    };

                                    // loop through all the items from the response to get the requested item by id
                                    foreach (LanraVex.Modules.LanraVexGallery.Facebook.AlbumPhoto photoItem in photos.Data)
                                    {
                                        // find the selected item
                                        if (eitem == photoItem.Id)
                                        {
                                            photo = photoItem;

                                            break;
                                        }
                                    }

                                    // If no photo matches, streamMediaItem stays null and the
                                    // details level renders nothing. Video items get their link
                                    // prefixed with the Facebook site root, as in
                                    // AddFacebookStreamMedia. Every Facebook image size is copied
                                    // so GenerateSmbLightItem can later pick the widest.
                                    if (photo != null)
                                    {
                                        // add the item
                                        streamMediaItem = new SocialStreamMedia()
                                        {
                                            Id = photo.Id,
                                            Name = photo.Name,
                                            Picture = photo.Picture,
                                            OriginalPostUrl = photo.FacebookVideo != null ? "https://www.facebook.com/" + photo.Link : photo.Link,
                                            FacebookVideo = photo.FacebookVideo
                                        };

                                        if (photo.Album != null)
                                        {
                                            streamMediaItem.ParentId = photo.Album.Id;
                                        }

                                        streamMediaItem.Images = new List<LanraVex.Modules.LanraVexGallery.SocialMediaStream.Image>();

                                        // add all the images
                                        foreach (LanraVex.Modules.LanraVexGallery.Facebook.Image image in photo.Images)
                                        {
                                            LanraVex.Modules.LanraVexGallery.SocialMediaStream.Image img = new LanraVex.Modules.LanraVexGallery.SocialMediaStream.Image
                                            {
                                                Source = image.Source,
                                                Width = image.Width,
                                                Height = image.Height
                                            };

                                            streamMediaItem.Images.Add(img);
                                        }
                                    }
                                }
                            }
                            // Else, if Flickr:
                            else if (socialMediaStreamSettings.StreamSource == SocialMediaStream.SocialMediaStreamService.Flickr)
                            {
                                // Flickr needs the portal API key here, as at the other levels.
                                GalleryPortalSettings PortalSettings = new GalleryPortalSettings();
                                CacheController.GetGalleryPortalSettingsFromCache(portalSettings.PortalId, ref PortalSettings);

                                // get the album
                                if (Request.QueryString["mediaalbumid"] != null)
                                {
                                    // The album name is looked up only when mediaalbumid is
                                    // present; otherwise flickrAlbumid stays empty and the stream
                                    // below is requested without an album. The Any check before
                                    // FirstOrDefault guarantees that album is not null where its
                                    // title is read.
                                    flickrAlbumid = Request.QueryString["mediaalbumid"].ToString();

                                    var albums = ApiIntegration.FlickrApi.GetUserAlbums(PortalSettings.FlickrApiKey, socialMediaStreamSettings.FlickrUsername, true);

                                    if (albums.Any(x => x.Id == flickrAlbumid))
                                    {
                                        var album = albums.FirstOrDefault(x => x.Id == flickrAlbumid);

                                        SocialStreamAlbum s = new SocialStreamAlbum
                                        {
                                            Id = flickrAlbumid,
                                            Name = album.Title.Content
                                        };
                                        streamMediaAlbum = s;
                                    }
                                }

                                // This list serves both to find the requested item and, later, as
                                // the whole album for navigation and the lightbox; 3000 is passed
                                // as given.
                                navigationalMediaItems = ApiIntegration.FlickrApi.GetUserPhotoStream(PortalSettings.FlickrApiKey, socialMediaStreamSettings.FlickrUsername, flickrAlbumid, 3000, true);

                                if (navigationalMediaItems.Any(x => x.Id == eitem))
                                {
                                    streamMediaItem = navigationalMediaItems.FirstOrDefault(x => x.Id == eitem);
                                }
                            }

                            // ok, we've got a valid request that the control can handle
                            if (streamMediaItem != null)
                            {
                                // Reached only once an item has been found, so the template file
                                // is opened only when there is something to render.
                                StreamReader sr = new StreamReader(HostingEnvironment.MapPath(moduleClientRoot + "/Themes/" + socialMediaStreamSettings.ThemeFolder + "/DetailTemplates/" + socialMediaStreamSettings.DetailsTemplate));

                                try
                                {
                                    templatename1 = sr.ReadToEnd();

                                    // The details section is the text between the
                                    // MEDIA_DETAILSTEMPLATE markers; 36 is the length of the start
                                    // marker, including its spaces.
                                    if (templatename1.Contains("<!-- MEDIA_DETAILSTEMPLATE_START -->") && templatename1.Contains("<!-- MEDIA_DETAILSTEMPLATE_END -->"))
                                    {
                                        itemSection = templatename1.Substring(templatename1.IndexOf("<!-- MEDIA_DETAILSTEMPLATE_START -->") + 36);
                                        itemSection = itemSection.Substring(0, itemSection.IndexOf("<!-- MEDIA_DETAILSTEMPLATE_END -->"));
                                    }

                                }
                                catch
                                {
                                    // error loading template
                                }
                                finally
                                {
                                    sr.Close();
                                }

                                // Tokens are scanned from the cut section only, so tokens
                                // elsewhere in the file are not offered to the replacer.
                                SocialMediaStreamTokens.ScanTemplateForGalleryTokens(itemSection, ref availableTokensFromControl);

                                // At this level the lightbox is set up whenever SMBLight or
                                // SMBPlus is configured, whatever the DisplayDetails setting.
                                if (socialMediaStreamSettings.LightboxType == LightBoxType.SMBLight || socialMediaStreamSettings.LightboxType == LightBoxType.SMBPlus)
                                {
                                    g_LightboxType = LightBoxType.SMBLight;
                                    SmbLightSet = SmbLiteSettingsDataDB.GetSmbLiteSettings(portalSettings.PortalId, moduleId);
                                }

                                string itemSectionId = "<main class=\"mediaitem\" id=\"item" + streamMediaItem.Id;

                                itemSectionId += "\">";

                                // all media items of the album, used for navigation and the lightbox
                                List<SocialStreamMedia> albumMediaItems = new List<SocialStreamMedia>();

                                // For Facebook the album is fetched again, keyed by the item's
                                // ParentId, or by the value chosen instead when mediaalbumid is
                                // present. An empty result ends the method with an empty string
                                // even though the item was found. Flickr reuses the stream already
                                // loaded.
                                if (socialMediaStreamSettings.StreamSource == SocialMediaStream.SocialMediaStreamService.Facebook)
                                {
                                    string parentAlbumId = streamMediaItem.ParentId;

                                    if (Request.QueryString["mediaalbumid"] != null)
                                    {
                                        parentAlbumId = "mediaalbumid";
                                    }

                                    FacebookAlbumPhotos albumPhotos = ApiIntegration.FacebookApi.GetAlbumPhotos(parentAlbumId, socialMediaStreamSettings.FacebookAccessToken.Token, socialMediaStreamSettings.FacebookAccessToken.Id);

                                    if (albumPhotos != null && albumPhotos.Data != null && albumPhotos.Data.Count > 0)
                                    {
                                        AddFacebookStreamMedia(albumMediaItems, albumPhotos);
                                    }
                                    else
                                    {
                                        return "";
                                    }
                                }
                                else if (socialMediaStreamSettings.StreamSource == SocialMediaStream.SocialMediaStreamService.Flickr)
                                {
                                    albumMediaItems = navigationalMediaItems;
                                }

                                tokenReplacedHtml.Append("<li>" + itemSectionId.Replace("mediatype=detail&", "mediatype=gallery&") + "\r\n");
                                // The details template gets the full album list and the album
                                // found above, an empty string in place of querystr, and true for
                                // the flag that the thumbnail level sets to false.
                                tokenReplacedHtml.Append(SocialMediaStreamTokens.ReplaceSingleItemTokens(portalSettings, tabid, itemSection, streamMediaItem, availableTokensFromControl, socialMediaStreamSettings, moduleClientRootLanguageFolder, true, "", true, albumMediaItems, streamMediaAlbum));
                                tokenReplacedHtml.Append("</main>");

                                // Lightbox JSON is built only when the lightbox is on and the
                                // album list is not empty. The builder is replaced rather than
                                // appended to.
                                if (g_LightboxType == LightBoxType.SMBLight && albumMediaItems.Count > 0)
                                {

                                    Newtonsoft.Json.JsonSerializerSettings serializeSettings = new JsonSerializerSettings();
                                    serializeSettings.NullValueHandling = NullValueHandling.Ignore;

                                    // wrap SMBLite items first
                                    smbLightItems = new StringBuilder("{\"items\":[");

                                    for (int i = 0; i < albumMediaItems.Count; i++)
                                    {
                                        SocialMediaBox.Light.Item smbLightItem = GenerateSmbLightItem(id, albumMediaItems[i], SmbLightSet, GetCurrentPageQueryStrings(Request), DotNetNuke.Entities.Host.Host.UseFriendlyUrls, portalSettings.PortalId, tabid, querystr);

                                        if (smbLightItem != null)
                                        {
                                            // Here the comma depends on the list index rather than
                                            // on how many items were written, so it precedes every
                                            // non-null item after position 0.
                                            if (i != 0)
                                            {
                                                smbLightItems.Append(",");
                                            }

                                            smbLightItems.Append(JsonConvert.SerializeObject(smbLightItem, Formatting.None, serializeSettings));
                                        }
                                    }

                                    smbLightItems.Append("]}");
                                }
                            }
                        }
                        break;
                    }
            }

            // The rendered HTML is complete at this point; the rest of the method only builds and
            // appends client script.
            string tokenReplacedHtmlStr = tokenReplacedHtml.ToString();

            string smbLightItemsStr = "";

            // Normalises the application path to end in exactly one slash: "/" stays "/", and both
            // "/site" and "/site/" become "/site/".
            string applicationPath = Request.ApplicationPath.TrimEnd(new char[] { '/' }) + "/";

            string galleryContainerClass = "";

            string currentGalleryId = string.Empty;

            // animate on first requests otherwise apply no transition
            string firstLoadTransition = "0";
            string pageLoadTransition = string.Empty;

            // Turns C# strings into quoted, escaped JavaScript string literals for the script
            // below.
            JavaScriptSerializer serializer = new JavaScriptSerializer();

            // smbLightItems has content only on paths that also loaded SmbLightSet, so
            // WrapperResizeDuration below is read from a loaded object.
            if (smbLightItems.Length != 0)
            {
                string singleItemScript = "";

                if (displayLevel == DisplayLevel.Details)
                {
                    // The details level tells the lightbox to show a single item; the other levels
                    // send their list without this option.
                    singleItemScript = "\tsmblight.configure({" + returnStr + "\t\tsingleItem: true" + returnStr + "\t});" + returnStr;
                }

                int wrapperResizeDuration = 0;

                // Fast maps to 200 and Slow to 500; any other value leaves 0.
                switch (SmbLightSet.WrapperResizeDuration)
                {
                    case WrapperResizeDurationValues.Fast:
                        wrapperResizeDuration = 200;
                        break;
                    case WrapperResizeDurationValues.Slow:
                        wrapperResizeDuration = 500;
                        break;
                }

                // Share options come from a second read of the same module settings. Each Show
                // flag is written as lowercase true or false so it forms a JavaScript boolean.
                SmbLiteSettings shareSettings = SmbLiteSettingsDataDB.GetSmbLiteSettings(portalSettings.PortalId, moduleId);

                // The init block comes first, then the optional single-item setting, then
                // sendItems with the JSON built above embedded as an object literal, so the
                // lightbox is configured before it receives items.
                smbLightItemsStr = "\t/* SocialMediaBox Light */" + returnStr
                    + "\tsmblight.init({" + returnStr
                    + "\t\tenabled: true," + returnStr
                    + "\t\tkeyboard: true," + returnStr
                    + "\t\tloop: true," + returnStr
                    + "\t\tswipe: true," + returnStr
                    + "\t\tcounter: true," + returnStr
                    + "\t\t" + returnStr
                    + "\t\tportalId: " + portalSettings.PortalId + "," + returnStr
                    + "\t\tlazyLoad: true," + returnStr
                    + "\t\tmoduleId: " + moduleId + "," + returnStr
                    + "\t\ttabId: " + tabid + "," + returnStr
                    + "\t\tfullScreen: true," + returnStr
                    + "\t\tapplicationPath: \"" + applicationPath + "\"," + returnStr
                    + "\t\tdebug: \"" + false.ToString().ToLowerInvariant() + "\"," + returnStr
                    + "\t\tautoPlay: false," + returnStr
                    + "\t\twrapperResizeDuration: " + wrapperResizeDuration.ToString() + "," + returnStr
                    + "\t\tmodulePath: \"" + applicationPath + "DesktopModules/LanraVex-Gallery/\"," + returnStr
                    + "\t\tshowTitle: true," + returnStr
                    + "\t\tshowDescription: true," + returnStr
                    + "\t\tshowDownload: false," + returnStr
                    + "\t\t" + returnStr
                    + "\t\tshare: {" + returnStr
                    + "\t\t\tfacebook: " + shareSettings.ShowFacbook.ToString().ToLowerInvariant() + "," + returnStr
                    + "\t\t\ttwitter: " + shareSettings.ShowTwitter.ToString().ToLowerInvariant() + "," + returnStr
                    + "\t\t\tgooglePlus: " + shareSettings.ShowGooglePlus.ToString().ToLowerInvariant() + "," + returnStr
                    + "\t\t\tlinkedin: " + shareSettings.ShowLinkedin.ToString().ToLowerInvariant() + "," + returnStr
                    + "\t\t\tpinterest: " + shareSettings.ShowPinterst.ToString().ToLowerInvariant() + "," + returnStr
                    + "\t\t" + returnStr
                    + "\t\t}," + returnStr
                    + "\t\t" + returnStr
                    + "\t\tembedFailureHtml: null" + returnStr
                    + "\t});" + returnStr
                    + singleItemScript
                    + "\tsmblight.sendItems({ data: " + smbLightItems.ToString() + returnStr
                    + "\t});" + returnStr;

                string detailsUrl;

                // CreateSingleMediaURL's result is serialized into a string literal. The two calls
                // differ only in the last flag, which is true when mediaAlbumId equals the literal
                // assigned in the Facebook details branches. Flickr streams pass flickrAlbumid,
                // which is empty when no album was requested.
                if (mediaAlbumId == "mediaalbumid")
                {
                    detailsUrl = serializer.Serialize(MediaDataManipulation.CreateSingleMediaURL(portalSettings.PortalId, tabid, moduleId, "mediatype=detail&mediaalbumid=", querystr, socialMediaStreamSettings.StreamSource == SocialMediaStream.SocialMediaStreamService.Flickr ? flickrAlbumid : mediaAlbumId, true));
                }
                else
                {
                    detailsUrl = serializer.Serialize(MediaDataManipulation.CreateSingleMediaURL(portalSettings.PortalId, tabid, moduleId, "mediatype=detail&mediaalbumid=", querystr, socialMediaStreamSettings.StreamSource == SocialMediaStream.SocialMediaStreamService.Flickr ? flickrAlbumid : mediaAlbumId, false));
                }

                // The variable is declared with a trailing comma, in the same form as the empty
                // fallback used in the registration script.
                smbLightItemsStr = smbLightItemsStr + "\tvar smblightDetailsUrl = " + detailsUrl + "," + returnStr;
            }

            // Nothing below runs when renderItemsOnly is set, so such calls return bare markup
            // even when a lightbox script was assembled above.
            if (renderItemsOnly == false)
            {
                if (displayLevel == DisplayLevel.Galleries)
                {
                    galleryContainerClass = "egGalleryContainer egAlbums";
                }
                else if (displayLevel == DisplayLevel.Items)
                {
                    galleryContainerClass = "egGalleryContainer egItems";

                    // currentMediaItem reports the open album. For Facebook it is the plain album
                    // id. For Flickr it is the album id or, without albums, the username, wrapped
                    // in ampersands on both sides.
                    if (socialMediaStreamSettings.StreamSource == SocialMediaStream.SocialMediaStreamService.Facebook)
                    {
                        currentGalleryId = id.ToString();
                    }
                    else if (socialMediaStreamSettings.StreamSource == SocialMediaStream.SocialMediaStreamService.Flickr)
                    {
                        if (socialMediaStreamSettings.DisplayAlbums == true)
                        {
                            currentGalleryId = "&" + id + "&";
                        }
                        else
                        {
                            currentGalleryId = "&" + socialMediaStreamSettings.FlickrUsername + "&";
                        }
                    }
                }
                else if (displayLevel == DisplayLevel.Details)
                {
                    galleryContainerClass = "egGalleryContainer egItem";

                    // At the details level it holds the media id taken from mediaid.
                    currentGalleryId = eitem.ToString();
                }

                pageLoadTransition = "0";

                // Registers this module with egGallery under its module id, passing page and
                // totalMedia. totalMedia is the remaining count computed above, not the album or
                // item total. The lightbox script, or an empty smblightDetailsUrl, is placed
                // inside the same jQuery ready callback.
                tokenReplacedHtmlStr = tokenReplacedHtmlStr + "<script type=\"text/javascript\">" + returnStr
                    + "/*<![CDATA[*/" + returnStr
                    + "jQuery(function ($) {" + returnStr
                    + "\tegGallery.register(" + moduleId + ", {" + returnStr
                    + "\t\tinitialized: false," + returnStr
                    + "\t\tportalId: " + portalSettings.PortalId + "," + returnStr
                    + "\t\tmoduleId: " + moduleId + "," + returnStr
                    + "\t\ttabId: " + tabid + "," + returnStr
                    + "\t\tapplicationPath: \"" + applicationPath + "\"," + returnStr
                    + "\t\tfriendlyUrls: " + true.ToString().ToLower() + "," + returnStr
                    + "\t\tfirstLoadTransition: " + firstLoadTransition + "," + returnStr
                    + "\t\tpageLoadTransition: " + pageLoadTransition + "," + returnStr
                    + "\t\tpage: " + page + "," + returnStr
                    + "\t\ttotalMedia: " + mediaRemaining + "," + returnStr
                    + "\t\tloading: false," + returnStr
                    + "\t\tcontainerClass: \"" + galleryContainerClass + "\"," + returnStr
                    + "\t\tcurrentMediaItem: " + serializer.Serialize(currentGalleryId) + returnStr
                    + "\t});" + returnStr
                    + (String.IsNullOrEmpty(smbLightItemsStr) ? "\tvar smblightDetailsUrl = \"\",\r\n" : smbLightItemsStr)
                    + "\tsmblightReady = true;" + returnStr
                    + "\tsmblightReady = true;" + returnStr
                    + "});" + returnStr
                    + "/*]]>*/</script>";
            }

            return tokenReplacedHtmlStr;
        }

        /// <summary>
        /// Appends one SocialStreamMedia per Facebook photo to the caller's list, marking each as
        /// Facebook media with its album as parent. Both the thumbnail and details levels use it,
        /// and existing entries in the list are kept.
        /// </summary>
        private static void AddFacebookStreamMedia(List<SocialStreamMedia> streamItems, FacebookAlbumPhotos photos)
        {
            foreach (LanraVex.Modules.LanraVexGallery.Facebook.AlbumPhoto item in photos.Data)
            {
                // Video entries get their Link prefixed with the Facebook site root; photo entries
                // keep the Link as returned.
                SocialStreamMedia s = new SocialStreamMedia()
                {
                    Id = item.Id,
                    Name = item.Name,
                    Picture = item.Picture,
                    StreamService = SocialMediaStream.SocialMediaStreamService.Facebook,
                    ParentId = item.Album.Id,
                    OriginalPostUrl = item.FacebookVideo != null ? "https://www.facebook.com/" + item.Link : item.Link,
                    FacebookVideo = item.FacebookVideo
                };

                if (item.Album != null)
                {
                    s.ParentId = item.Album.Id;
                }

                s.Images = new List<LanraVex.Modules.LanraVexGallery.SocialMediaStream.Image>();

                // Images is enumerated without a check, so every photo must carry a list. Each
                // copy keeps source, width and height so GenerateSmbLightItem can choose the
                // widest.
                foreach (LanraVex.Modules.LanraVexGallery.Facebook.Image image in item.Images)
                {
                    LanraVex.Modules.LanraVexGallery.SocialMediaStream.Image img = new LanraVex.Modules.LanraVexGallery.SocialMediaStream.Image
                    {
                        Source = image.Source,
                        Width = image.Width,
                        Height = image.Height
                    };

                    s.Images.Add(img);
                }

                streamItems.Add(s);
            }
        }
    }
}
