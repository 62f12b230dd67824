/*
 * Serves an XML feed of gallery media for a client-side portfolio view: it reads a per-module XML
 * settings file, loads media rows for one gallery or for several galleries of a category through
 * DataAcess, and streams a trsPortfolio document straight into the response. ProcessRequest drives
 * the whole path, and the two settings readers decide which keys are read according to the request
 * type. WriteThumbnailIfExists probes candidate thumbnail files on disk and writes one element per
 * file found, FixJpegExtension rewrites jpeg suffixes before some of those probes, and RepNames
 * appends embed size parameters to video player URLs. No state is kept between requests: every
 * value comes from the request parameters, the settings file and the rows of the current call.
 * When the context holds no portal settings or the settings file does not exist, the response is
 * an empty text/xml body.
 */
using System;
using System.Web;
using System.Web.Script.Serialization;
using System.Globalization;
using System.Data.SqlClient;
using System.Data;
using System.Xml;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using DotNetNuke.Services.Localization;

using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Common;
using Newtonsoft.Json;
using DotNetNuke.Web.Client;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// HTTP handler with no fields, so all work for a request happens inside ProcessRequest and its
    /// static helpers.
    /// </summary>
    public class PortfolioHandler : IHttpHandler
    {

        /// <summary>
        /// Builds the whole response in one pass: it parses parameters, loads settings, fetches
        /// galleries and media, then writes the category list followed by one item element per
        /// media row. Nothing is buffered, because the XmlTextWriter writes straight into
        /// Response.Output.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            //Get parameters from JS Call
            string requestType = context.Request.Params["reqType"];
            // Convert.ToInt32 turns a missing parameter (null) into 0, but a non-numeric value
            // throws FormatException before any output is written.
            int moduleID = System.Convert.ToInt32(context.Request.Params["modID"]);
            int portalID = System.Convert.ToInt32(context.Request.Params["portalID"]);
            string WorkingDirectory = context.Request.Params["workingDir"];
            string imagesRootPath = context.Request.Params["imagesRoot"];
            // Stays en-US unless the portal has more than one active language and the page locale
            // differs from the portal default.
            string currentCulture = "en-US";
            string cacheVersion = context.Request.Params["version"];
            string openMediaUrl = context.Request.Params["openMediaUrl"];
            string encryptMediaUrl = context.Request.Params["encryptUrl"];
            string tabUrl = context.Request.Params["tabUrl"];
            string showSourcePaths = context.Request.Params["showSource"];
            // These two hold per-item source paths; they are reset at the top of every row so that
            // one item's value never leaks into the next item.
            string videoSource = "";
            string audioSource = "";

            //Set content type to XML used in SS Transition.
            context.Response.ContentType = "text/xml";

            // UTF-8 on the response should match the encoding that WriteStartDocument declares,
            // since the writer wraps Response.Output.
            context.Response.ContentEncoding = System.Text.Encoding.UTF8;

            // The portal settings are taken from the request's Items collection; without them the
            // handler writes nothing at all.
            PortalSettings ps = (PortalSettings)context.Items["PortalSettings"];
            if (ps != null)
            {
                SSSettings settings = new SSSettings();
                XmlDocument xDoc = new XmlDocument();
                // The settings file is named after the module id and lives under the working
                // directory, e.g. module 45 with WorkingDirectory "/DesktopModules/X/" maps
                // "/DesktopModules/X/45.xml".
                string xmlConfigPath = moduleID + ".xml";


                // A missing settings file ends the request with an empty body, because every later
                // step depends on the loaded settings.
                if (System.IO.File.Exists(HttpContext.Current.Server.MapPath(WorkingDirectory + xmlConfigPath)))
                {
                    //Set locale for culture based results
                    if (Localization.ActiveLanguagesByPortalID(portalID) > 1)
                    {
                        // A null locale or one equal to the portal default leaves currentCulture
                        // at en-US, so localized queries then use that culture.
                        CultureInfo currentLocale = Localization.GetPageLocale(ps);
                        if (currentLocale != null && currentLocale.Name != ps.DefaultLanguage)
                        {
                            currentCulture = currentLocale.Name;
                        }
                    }

                    // The document is loaded only after the existence check, so Load does not fail
                    // on a missing file, but malformed XML still throws here.
                    xDoc.Load(HttpContext.Current.Server.MapPath(WorkingDirectory + xmlConfigPath));
                    // The three slider-style request types use the reader that has defaults for
                    // optional keys and also reads the nested gallery settings.
                    if ((requestType == "trsPortfolio") || (requestType == "praPortfolio")  || (requestType == "sldPortfolio"))
                    {
                        // For any request type outside these four names, settings keep the values
                        // of a freshly constructed SSSettings.
                        settings = GetPortfolioSettingsFromXMLFancy(xDoc);

                    }
                    if ((requestType == "portfolioFancy"))
                    {
                        // The plain reader does not read NGGalleriesToShow, so it is set to empty
                        // here; the split below then yields only an empty segment and adds no
                        // gallery.
                        settings = GetPortfolioSettingsFromXML(xDoc);
                        // This empty value matters only when nested galleries are enabled without
                        // show-all, where it results in an empty gallery list.
                        settings.NGGalleriesToShow = "";
                    }

                    //Get gallery images or gallery category.
                    int theID = DataAcess.SelectCategoryId(portalID, Convert.ToInt32(settings.GalleryID));
                    settings.NGCategoryItems = theID.ToString();

                    DataSet dataset = new DataSet();
                    // NestedCategory copies the looked-up category id; both nested-gallery queries
                    // below read it from here.
                    settings.NestedCategory = settings.NGCategoryItems;
                    DataSet dsCatGalleries = new DataSet();

                    // Settings flags are compared as the exact strings "True", so a value such as
                    // "true" counts as off.
                    if (settings.DisplayNestedGalleries == "True")
                    {
                        if (settings.NGShowAllGalleries == "True")
                        {
                            // Show-all returns every gallery in the category; each row's first
                            // column is used later as the gallery id.
                            dsCatGalleries = DataAcess.GetCatGalleries(Convert.ToInt32(settings.NestedCategory));
                        }
                        else
                        {
                            
                            // The category query is run only to obtain a table with the right
                            // schema; its rows are cleared at once and replaced by the listed
                            // galleries.
                            dsCatGalleries = DataAcess.GetCatGalleries(Convert.ToInt32(settings.NestedCategory));
                            dsCatGalleries.Tables[0].Clear();
                            // NGGalleriesToShow is a semicolon list, e.g. "3;7;" splits into "3",
                            // "7" and "", and the empty segment is skipped; a non-numeric segment
                            // makes Convert.ToInt32 throw.
                            string[] galsToShow = settings.NGGalleriesToShow.Split(';');
                            foreach (string galStringID in galsToShow)
                            {
                                if (galStringID != "")
                                {
                                    DataSet dsTempGal1 = DataAcess.GetOneGallery(Convert.ToInt32(galStringID));
                                    // Merge appends the single gallery's rows to the cleared
                                    // table, so the resulting order follows the order of the list.
                                    dsCatGalleries.Tables[0].Merge(dsTempGal1.Tables[0]);
                                    dsTempGal1.Dispose();
                                }
                            }
                        }
                
                    }

                    //Build XML DOCUMENT
                    XmlTextWriter xml = new XmlTextWriter(context.Response.Output);
                    // Output shape is trsPortfolio > category (gallery entries) then gallery (item
                    // entries); every Start call below must be matched by an End in the same
                    // order.
                    xml.WriteStartDocument();
                    xml.WriteStartElement("trsPortfolio");

                    //Get images
                    if (settings.DisplayNestedGalleries == "True")
                    {
                        // Clone copies only the schema of the main gallery's result, and Clear
                        // makes sure the table starts with no rows, so it can collect rows merged
                        // from every nested gallery.
                        dataset = DataAcess.GetRandomImagesFromGallerySortingLocalized(ps.PortalId, int.Parse(settings.GalleryID), false, settings.MediaSorting, settings.MediaSortingAscType, currentCulture).Clone();
                        dataset.Tables[0].Clear();
                        xml.WriteStartElement("category");
                        foreach (DataRow drbp in dsCatGalleries.Tables[0].Rows)
                        {
                            // Column 0 of each category row is taken as the gallery id; its media
                            // is fetched with the same sorting and culture as the single-gallery
                            // case.
                            DataSet catImageSet = DataAcess.GetRandomImagesFromGallerySortingLocalized(ps.PortalId, int.Parse(drbp.ItemArray[0].ToString()), false, settings.MediaSorting, settings.MediaSortingAscType, currentCulture);
                            // The title is read from the first column of the first row, so the
                            // query must return at least one row for every gallery or indexing
                            // throws.
                            DataSet catGalleryTitleDescription = DataAcess.SelectLocalizedGalleryTitleDescription(portalID, int.Parse(drbp.ItemArray[0].ToString()), currentCulture);
                            // The gallery entry is written as raw markup; only the title passes
                            // through HtmlEncode, and the id is inserted as it stands.
                            xml.WriteRaw("<gallery id='" + drbp.ItemArray[0].ToString() + "' title=\"" + HttpContext.Current.Server.HtmlEncode(catGalleryTitleDescription.Tables[0].Rows[0].ItemArray[0].ToString()) + "\" />");
                            // Rows of each gallery are appended in the order the galleries appear
                            // in dsCatGalleries, so the items follow that gallery order.
                            dataset.Tables[0].Merge(catImageSet.Tables[0]);
                            catImageSet.Dispose();
                        }
                        xml.WriteEndElement();
                    }
                    else
                    {
                        // Without nested galleries the dataset is the one gallery's media, and the
                        // category element holds a single gallery entry.
                        dataset = DataAcess.GetRandomImagesFromGallerySortingLocalized(ps.PortalId, int.Parse(settings.GalleryID), false, settings.MediaSorting, settings.MediaSortingAscType, currentCulture);
                        DataSet dsGalleryTitleDescription = DataAcess.SelectLocalizedGalleryTitleDescription(portalID, Convert.ToInt32(settings.GalleryID), currentCulture);
                        xml.WriteStartElement("category");
                        xml.WriteRaw("<gallery id='" + settings.GalleryID  + "' title=\"" + HttpContext.Current.Server.HtmlEncode(dsGalleryTitleDescription.Tables[0].Rows[0].ItemArray[0].ToString()) + "\" />");
                        xml.WriteEndElement();
                    }


                    // Every media row becomes one item element inside this gallery element,
                    // written in dataset row order.
                    xml.WriteStartElement("gallery");

                    foreach (DataRow dr in dataset.Tables[0].Rows)
                    {
                        videoSource = "";
                        audioSource = "";
                        xml.WriteStartElement("item");

                        // xFile is the default location; the image, audio and video branches
                        // overwrite it, while other media types such as link keep it.
                        string drImageLocation = dr["xFile"].ToString();

                        //Image Logic
                        if (dr["MediaType"].ToString() == "image")
                        {
                            // Images use ImageUrl instead of xFile, with "~/" and then any
                            // remaining "~" removed, e.g. "~/Portals/0/a.jpg" becomes
                            // "Portals/0/a.jpg".
                            drImageLocation = dr["ImageUrl"].ToString();
                            if (drImageLocation.Contains("~"))
                            {
                                drImageLocation = drImageLocation.Replace("~/", "");
                                drImageLocation = drImageLocation.Replace("~", "");
                            }
                            if (drImageLocation.ToLower().Contains("tg_size"))
                            {
                                // The match is case-insensitive but Replace changes only the exact
                                // text "TG_Size"; the result is rooted at WorkingDirectory plus
                                // "Gallery/".
                                string newDrImg = drImageLocation.ToString().Replace("TG_Size", "SS_Size");
                                drImageLocation = WorkingDirectory + "Gallery/" + newDrImg;
                            }
                        }
                        else if (dr["MediaType"].ToString() == "audio")
                        {
                            // Only the exact setting "True" turns on autostart; any other value
                            // leaves the player parameter at false.
                            string playOnLoad = "false";
                            if (settings.AudioPlayOnLoad == "True")
                            {
                                playOnLoad = "true";
                            }
                            // A value holding both "http" and "//" is treated as an absolute URL
                            // and passed as it is; anything else gets the server host name
                            // prepended.
                            if (dr["xFile"].ToString().Contains("http") && dr["xFile"].ToString().Contains("//"))
                            {
                                drImageLocation = WorkingDirectory + "htm5audioplayer.swf?file=" + dr["xFile"].ToString() + "&autoStart=" + playOnLoad + "&repeat=list";
                            }
                            else
                            {
                                drImageLocation = WorkingDirectory + "htm5audioplayer.swf?file=" + HttpContext.Current.Request.ServerVariables["SERVER_NAME"].ToString() + dr["xFile"].ToString() + "&autostart=" + playOnLoad + "&repeat=list";
                            }
                            // Only with showSource=True does the item carry its raw xFile, written
                            // below as subDescription.
                            if (showSourcePaths == "True")
                            {
                                audioSource = dr["xFile"].ToString();
                            }
                        }
                        //Flow Player Logic
                        else if (dr["MediaType"].ToString() == "video")
                        {
                            // Video playback flags come from settings and are turned into the
                            // lowercase words the player query string carries.
                            string playOnLoad = "false";
                            if (settings.PlayOnLoad == "True")
                            {
                                playOnLoad = "true";
                            }
                            string infoText = "none";
                            string showInfo = "false";
                            if (settings.InfoButton == "True")
                            {
                                // The info text is the row's description taken as it is; with the
                                // info button off it is the literal "none".
                                infoText = dr["Description"].ToString();
                                showInfo = "true";
                            }
                            string allowFullscreen = "false";
                            if (settings.AllowFullscren == "True")
                            {
                                allowFullscreen = "true";
                            }

                            // Escaping & and ? as %26 and %3F stops the clip URL from splitting
                            // the outer query string; single quotes become double quotes.
                            string videoPath = dr["xFile"].ToString().Replace("&", "%26").Replace("?", "%3F").Replace("'", "\"");
                            // The closing "}}" ends the clip and config objects that the player
                            // URL opens with {"clip":{"url":", so the options sit inside the url
                            // value.
                            string playerOptions = "&skin=" + settings.VGSkin + "&autoPlay=" + playOnLoad + "&infoButton=" + showInfo + "&infoText=" + infoText + "&allowFullscreen=" + allowFullscreen + "}}";

                            if (settings.UseFlowPlayer == "True")
                            {
                                // The FlowPlayer flag only changes the padding RepNames adds to
                                // the embed size; the player file is the same in both branches.
                                drImageLocation = WorkingDirectory + "flowplayer-3.1.5.swf?config={\"clip\":{\"url\":\"" + HttpContext.Current.Request.ServerVariables["SERVER_NAME"].ToString() + videoPath + playerOptions + RepNames(dr["xFile"].ToString(), true);
                            }
                            else
                            {
                                drImageLocation = WorkingDirectory + "flowplayer-3.1.5.swf?config={\"clip\":{\"url\":\"" + HttpContext.Current.Request.ServerVariables["SERVER_NAME"].ToString() + videoPath + playerOptions + RepNames(dr["xFile"].ToString(), false);
                            }

                            // A xFile containing "youtube" replaces the built player URL with the
                            // raw xFile value.
                            if (dr["xFile"].ToString().Contains("youtube"))
                            {
                                drImageLocation = dr["xFile"].ToString();
                            }

                            // The Vimeo check comes after the YouTube check, so a row matching
                            // both ends up with the Vimeo player URL.
                            if (dr["MediaSource"].ToString() == "http://player.vimeo.com/video/")
                            {
                                if (settings.UseFlowPlayer == "True")
                                {
                                    drImageLocation = WorkingDirectory + "vimeo_player.swf?clip_id=" + videoPath + playerOptions + RepNames(dr["xFile"].ToString(), true);
                                }
                                else
                                {
                                    drImageLocation = WorkingDirectory + "vimeo_player.swf?clip_id=" + videoPath + playerOptions + RepNames(dr["xFile"].ToString(), false);
                                }
                            }
                            // Only with showSource=True does the item carry its raw xFile, written
                            // below as subTitle.
                            if (showSourcePaths == "True")
                            {
                                videoSource = dr["xFile"].ToString();
                            }
                        }

                        // "false" is the value written to linkReal unless the link branch below
                        // builds a tab URL.
                        string linkRealPath = "false";
                        bool thumbFound = false;

                        string nameOfImg = dr["xFile"].ToString();
                        // Keeps only the part after the last '/', e.g.
                        // "/Portals/0/Gallery/photo.jpg" gives "photo.jpg"; a value without '/' is
                        // kept whole.
                        nameOfImg = nameOfImg.Substring(nameOfImg.LastIndexOf('/') + 1);
                        if (nameOfImg.StartsWith("SS_SIZE"))
                        {
                            nameOfImg = nameOfImg.Substring(5);
                        }


                        /////////////////////////////
                        // CALCULATE THUMBNAIL NAMES
                        //////////////////////////////

                        string thumbBase = imagesRootPath + "/" + moduleID + "/" + requestType;
                        // The gallery id is joined to the file name with no separator, e.g. "12"
                        // and "photo.jpg" give "12photo.jpg".
                        string galleryFolder = dr["GalleryID"].ToString();

                        // CHECK IF DEFAULT THUMB WORKS
                        string pathToThumb = thumbBase + "/Gallery/" + galleryFolder + nameOfImg;
                        // This removes that relative prefix when imagesRoot was passed in that
                        // form, so the probe maps as a root-relative path.
                        pathToThumb = pathToThumb.Replace("/DesktopModules/LanraVexGallery/API/../../..", "");
                        // HtmlEncode is applied only to this first probe of each group; the other
                        // probes pass their paths unencoded.
                        pathToThumb = HttpContext.Current.Server.HtmlEncode(pathToThumb);
                        // Probes do not stop at the first hit: every candidate that exists writes
                        // its own imagePath, so an item can carry several imagePath elements.
                        if (WriteThumbnailIfExists(xml, FixJpegExtension(pathToThumb), cacheVersion))
                        {
                            thumbFound = true;
                        }
                        if (WriteThumbnailIfExists(xml, FixJpegExtension(thumbBase + "/Gallery/" + nameOfImg), cacheVersion))
                        {
                            thumbFound = true;
                        }
                        // Insert puts "_thumb" before the last dot, e.g. "photo.jpg" gives
                        // "photo_thumb.jpg"; a name with no dot makes LastIndexOf return -1 and
                        // Insert throw.
                        if (WriteThumbnailIfExists(xml, FixJpegExtension(thumbBase + "/Gallery/" + galleryFolder + nameOfImg.Insert(nameOfImg.LastIndexOf('.'), "_thumb")), cacheVersion))
                        {
                            thumbFound = true;
                        }
                        // This variant places "_thumb" between the gallery id and the name, e.g.
                        // "12_thumbphoto.jpg".
                        if (WriteThumbnailIfExists(xml, FixJpegExtension(thumbBase + "/Gallery/" + galleryFolder + "_thumb" + nameOfImg), cacheVersion))
                        {
                            thumbFound = true;
                        }

                        // CHECK THE SAME THUMBS WITHOUT EXTENSION FIX
                        pathToThumb = thumbBase + "/Gallery/" + galleryFolder + nameOfImg;
                        pathToThumb = pathToThumb.Replace("/DesktopModules/LanraVexGallery/API/../../..", "");
                        pathToThumb = HttpContext.Current.Server.HtmlEncode(pathToThumb);
                        if (WriteThumbnailIfExists(xml, pathToThumb, cacheVersion))
                        {
                            thumbFound = true;
                        }
                        if (WriteThumbnailIfExists(xml, thumbBase + "/Gallery/" + nameOfImg, cacheVersion))
                        {
                            thumbFound = true;
                        }
                        if (WriteThumbnailIfExists(xml, thumbBase + "/Gallery/" + galleryFolder + nameOfImg.Insert(nameOfImg.LastIndexOf('.'), "_thumb"), cacheVersion))
                        {
                            thumbFound = true;
                        }
                        if (WriteThumbnailIfExists(xml, thumbBase + "/Gallery/" + galleryFolder + "_thumb" + nameOfImg, cacheVersion))
                        {
                            thumbFound = true;
                        }

                        // LINKS WITHOUT THUMB USE THE LINKED FILE NAME
                        if (dr["MediaType"].ToString() == "link" && !thumbFound)
                        {
                            string linkImg = dr["xFile"].ToString();
                            // As with nameOfImg, only the text after the last '/' of the link
                            // target is kept.
                            linkImg = linkImg.Substring(linkImg.LastIndexOf('/') + 1);
                            // A name without an extension gets its "_thumb" at the end.
                            int linkImgDot = linkImg.LastIndexOf('.') < 0 ? linkImg.Length : linkImg.LastIndexOf('.');

                            // Both passes run the same four probes, so each existing file among
                            // them writes one imagePath per pass.
                            for (int pass = 0; pass < 2; pass++)
                            {
                                WriteThumbnailIfExists(xml, FixJpegExtension(thumbBase + "/TG_SMartImage/" + galleryFolder + linkImg), cacheVersion);
                                WriteThumbnailIfExists(xml, FixJpegExtension(thumbBase + "/Gallery/" + galleryFolder + linkImg), cacheVersion);
                                WriteThumbnailIfExists(xml, FixJpegExtension(thumbBase + "/Gallery/" + linkImg), cacheVersion);
                                WriteThumbnailIfExists(xml, FixJpegExtension(thumbBase + "/Gallery/" + galleryFolder + linkImg.Insert(linkImgDot, "_thumb")), cacheVersion);
                            }

                            // The unfixed-extension probes follow, ending with the "_thumb"-prefix
                            // form that the loop above does not try.
                            WriteThumbnailIfExists(xml, thumbBase + "/TG_SMartImage/" + galleryFolder + linkImg, cacheVersion);
                            WriteThumbnailIfExists(xml, thumbBase + "/Gallery/" + galleryFolder + linkImg, cacheVersion);
                            WriteThumbnailIfExists(xml, thumbBase + "/Gallery/" + linkImg, cacheVersion);
                            WriteThumbnailIfExists(xml, thumbBase + "/Gallery/" + galleryFolder + linkImg.Insert(linkImgDot, "_thumb"), cacheVersion);
                            WriteThumbnailIfExists(xml, thumbBase + "/Gallery/" + galleryFolder + "_thumb" + linkImg, cacheVersion);
                        }

                        // A tab link is built only for link rows and only when the request sets
                        // openMediaUrl=True.
                        if (dr["MediaType"].ToString() == "link" && openMediaUrl == "True")
                        {
                            if (encryptMediaUrl == "True")
                            {
                                // The link target is encrypted, Base64-encoded and then
                                // URL-encoded so that it can be appended to tabUrl as text safe
                                // for a query string.
                                string encodedURL = Convert.ToBase64String(StringHelpers.Encryption(dr["xFile"].ToString(), "ENCRYPTION_KEY_PLACEHOLDER"), Base64FormattingOptions.None);
                                encodedURL = HttpContext.Current.Server.UrlEncode(encodedURL);

                                linkRealPath = tabUrl + encodedURL;
                            }

                            // A non-empty GiveUrl replaces the value built above and is used even
                            // when encryptUrl is not True.
                            if (dr["GiveUrl"].ToString() != null && dr["GiveUrl"].ToString() != "")
                            {
                                string encodedURL2 = Convert.ToBase64String(StringHelpers.Encryption(dr["GiveUrl"].ToString(), "ENCRYPTION_KEY_PLACEHOLDER"), Base64FormattingOptions.None);
                                encodedURL2 = HttpContext.Current.Server.UrlEncode(encodedURL2);
                                linkRealPath = tabUrl + encodedURL2;
                            }
                        }
                        // Element names are what the client script reads, so they stay fixed even
                        // where they do not describe their content, such as linkURL holding the
                        // title.
                        xml.WriteElementString("fullImagePath", drImageLocation);
                        if (videoSource != "")
                        {
                            xml.WriteElementString("subTitle", videoSource);
                        }
                        if (audioSource != "")
                        {
                            xml.WriteElementString("subDescription", audioSource);
                        }
                        // category holds the row's gallery id, which ties each item back to a
                        // gallery entry written above.
                        xml.WriteElementString("category", dr["GalleryID"].ToString());
                        if (settings.ShowMediaDescription == "True" || settings.LightboxDescription == "True")
                        {
                            // {separator} is turned into "<br />" before HtmlEncode, so the break
                            // tag itself is encoded in the output text.
                            xml.WriteElementString("contactDetails", HttpContext.Current.Server.HtmlEncode(dr["Description"].ToString().Replace("{separator}", "<br />")));
                        }
                        // Either the media-title or the lightbox-title flag is enough to write the
                        // title.
                        if (settings.ShowMediaTitle == "True" || settings.LightboxTitle == "True")
                        {
                            xml.WriteElementString("linkURL", dr["ImageTitle"].ToString().Replace("{separator}", "<br />"));
                        }
                        xml.WriteElementString("portfolioType", dr["MediaType"].ToString());
                        // A GiveUrl longer than 10 characters is used as the alternate link;
                        // shorter or empty values fall back to the media location built above.
                        if (dr["GiveUrl"].ToString().Length > 10)
                        {
                            xml.WriteElementString("LinkAlt", dr["GiveUrl"].ToString());
                        }
                        else
                        {
                            xml.WriteElementString("LinkAlt", drImageLocation);
                        }
                        xml.WriteElementString("linkReal", linkRealPath);
                        // video_id also carries the gallery id, the same value as the category
                        // element.
                        xml.WriteElementString("video_id", dr["GalleryID"].ToString());

                        if (settings.DisplayNestedGalleries == "True")
                        {
                            string[] linkParams = new string[2];
                            linkParams[0] = "gal=" + dr["GalleryID"].ToString();
                            linkParams[1] = "itemsPage=" + moduleID.ToString();
                            // The link targets the current page with gal=<gallery id> and
                            // itemsPage=<module id>; the second part is left empty when galleries
                            // are not nested.
                            string pathToLink = Globals.NavigateURL("", linkParams);
                            xml.WriteElementString("NGLink", pathToLink);
                        }
                        else
                        {
                            xml.WriteElementString("NGLink", "");
                        }
                        xml.WriteEndElement();
                    }
                    // Closes the gallery element; the root is closed only after the category
                    // datasets are released.
                    xml.WriteEndElement();

                    dsCatGalleries.Dispose();


                    xml.WriteEndElement();
                    xml.WriteEndDocument();
                    // Flush must precede Close so that everything buffered reaches Response.Output
                    // before the writer is closed.
                    xml.Flush();
                    xml.Close();

                    dataset.Dispose();
                }
            }
        }

        /// <summary>
        /// Rewrites jpeg names to jpg. The lowercase test is case-sensitive and Replace changes
        /// every "jpeg" in the path, e.g. "/jpeg/a.jpeg" gives "/jpg/a.jpg"; ".JPEG" gives ".jpg";
        /// mixed case such as ".Jpeg" is returned unchanged.
        /// </summary>
        private static string FixJpegExtension(string path)
        {
            if (path.EndsWith("jpeg"))
            {
                path = path.Replace("jpeg", "jpg");
            }
            if (path.EndsWith(".JPEG"))
            {
                path = path.Replace(".JPEG", ".jpg");
            }
            return path;
        }

        /// <summary>
        /// Maps the virtual path to disk and, if the file exists, writes an imagePath element with
        /// "?v=" plus the cache version, e.g. "/x/a.jpg?v=7", so that a new version string gives a
        /// different URL; returns whether it wrote one.
        /// </summary>
        private static bool WriteThumbnailIfExists(XmlTextWriter xml, string thumbPath, string cacheVersion)
        {
            if (File.Exists(HttpContext.Current.Server.MapPath(thumbPath)))
            {
                xml.WriteElementString("imagePath", thumbPath + "?v=" + cacheVersion);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the settings used by the portfolioFancy request. Each key is the text of a direct
        /// child of the root, and every key except UseFlowPlayer is required: a missing or empty
        /// element throws, because SelectSingleNode or ChildNodes[0] yields null.
        /// </summary>
        private static SSSettings GetPortfolioSettingsFromXML(XmlDocument xDoc)
        {
            SSSettings settings = new SSSettings();
            XmlNode xRoot = xDoc.DocumentElement;

            settings.GalleryID = xRoot.SelectSingleNode("GalleryID").ChildNodes[0].Value.ToString();
            settings.DisplayType = xRoot.SelectSingleNode("DisplayType").ChildNodes[0].Value.ToString();
            settings.LightboxType = xRoot.SelectSingleNode("LightboxType").ChildNodes[0].Value.ToString();
            settings.LightboxPadding = xRoot.SelectSingleNode("LightboxPadding").ChildNodes[0].Value.ToString();
            settings.LightboxOpacity = xRoot.SelectSingleNode("LightboxOpacity").ChildNodes[0].Value.ToString();
            settings.LightboxTitle = xRoot.SelectSingleNode("LightboxTitle").ChildNodes[0].Value.ToString().ToLower();
            // Opacity is stored as a percentage and converted to a fraction, e.g. "80" gives 0.8;
            // under a culture with a comma decimal separator the text "0,8" is changed to "0.8".
            decimal temp = Convert.ToDecimal(settings.LightboxOpacity);
            temp /= 100;
            settings.LightboxOpacity = temp.ToString();
            if (settings.LightboxOpacity.Contains(","))
            {
                settings.LightboxOpacity = settings.LightboxOpacity.Replace(",", ".");
            }

            try
            {
                // UseFlowPlayer is the one optional key here; a missing or empty element throws
                // inside the try and the value falls back to "False".
                settings.UseFlowPlayer = xRoot.SelectSingleNode("UseFlowPlayer").ChildNodes[0].Value.ToString();
            }
            catch
            {
                settings.UseFlowPlayer = "False";
            }
            settings.IntegrateBlog = xRoot.SelectSingleNode("IntegrateBlog").ChildNodes[0].Value.ToString();
            settings.SSImageHeight = xRoot.SelectSingleNode("SSImageHeight").ChildNodes[0].Value.ToString();
            settings.SSImageWidth = xRoot.SelectSingleNode("SSImageWidth").ChildNodes[0].Value.ToString();
            // Parsing the height throws on non-numeric text, so the settings file must hold an
            // integer SSImageHeight.
            int SSMaxHeight = int.Parse(settings.SSImageHeight);
            SSMaxHeight = SSMaxHeight / 2;

            settings.SSAutoSlide = xRoot.SelectSingleNode("SSAutoSlide").ChildNodes[0].Value.ToString();
            settings.SSAutoSlidePause = xRoot.SelectSingleNode("SSAutoSlidePause").ChildNodes[0].Value.ToString();
            settings.SSAutoSlideRandom = xRoot.SelectSingleNode("SSAutoSlideRandom").ChildNodes[0].Value.ToString();
            settings.SliderTransition = xRoot.SelectSingleNode("SliderTransition").ChildNodes[0].Value.ToString();
            settings.SSAutoStartRandom = xRoot.SelectSingleNode("SSAutoStartRandom").ChildNodes[0].Value.ToString();
            settings.SSCSSFile = xRoot.SelectSingleNode("SSCSSFile").ChildNodes[0].Value.ToString();
            settings.ShowMediaTitle = xRoot.SelectSingleNode("ShowMediaTitle").ChildNodes[0].Value.ToString();
            settings.ShowMediaDescription = xRoot.SelectSingleNode("ShowMediaDescription").ChildNodes[0].Value.ToString();
            settings.LightboxDescription = xRoot.SelectSingleNode("LightboxDescription").ChildNodes[0].Value.ToString();
            // LightboxTitle is read a second time here without ToLower, and this value replaces
            // the lowercased one set above.
            settings.LightboxTitle = xRoot.SelectSingleNode("LightboxTitle").ChildNodes[0].Value.ToString();
            settings.PagingVisible = xRoot.SelectSingleNode("PagingVisible").ChildNodes[0].Value.ToString();
            settings.SSTNProportionally = xRoot.SelectSingleNode("SSTNProportionally").ChildNodes[0].Value.ToString();
            settings.OpenMediaUrl = xRoot.SelectSingleNode("OpenMediaUrl").ChildNodes[0].Value.ToString();
            settings.NewWindow = xRoot.SelectSingleNode("NewWindow").ChildNodes[0].Value.ToString();

            settings.TooltipPosition = xRoot.SelectSingleNode("TooltipPosition").ChildNodes[0].Value.ToString();
            settings.TargetPosition = xRoot.SelectSingleNode("TargetPosition").ChildNodes[0].Value.ToString();
            settings.ShowEffect = xRoot.SelectSingleNode("ShowEffect").ChildNodes[0].Value.ToString();
            settings.ShowEffectDuration = xRoot.SelectSingleNode("ShowEffectDuration").ChildNodes[0].Value.ToString();
            settings.HideEffect = xRoot.SelectSingleNode("HideEffect").ChildNodes[0].Value.ToString();
            settings.HideEffectDuration = xRoot.SelectSingleNode("HideEffectDuration").ChildNodes[0].Value.ToString();
            settings.TooltipBorder = xRoot.SelectSingleNode("TooltipBorder").ChildNodes[0].Value.ToString();
            settings.TooltipRadius = xRoot.SelectSingleNode("TooltipRadius").ChildNodes[0].Value.ToString();
            settings.TooltipTheme = xRoot.SelectSingleNode("TooltipTheme").ChildNodes[0].Value.ToString();
            settings.ShowToolTips = xRoot.SelectSingleNode("ShowToolTips").ChildNodes[0].Value.ToString();
            settings.VGSkin = xRoot.SelectSingleNode("VGSkin").ChildNodes[0].Value.ToString();
            settings.InfoButton = xRoot.SelectSingleNode("InfoButton").ChildNodes[0].Value.ToString();
            settings.AllowFullscren = xRoot.SelectSingleNode("AllowFullscren").ChildNodes[0].Value.ToString();
            settings.PlayOnLoad = xRoot.SelectSingleNode("PlayOnLoad").ChildNodes[0].Value.ToString();
            settings.AudioPlayOnLoad = xRoot.SelectSingleNode("AudioPlayOnLoad").ChildNodes[0].Value.ToString();
            settings.MediaSorting = xRoot.SelectSingleNode("MediaSorting").ChildNodes[0].Value.ToString();
            settings.MediaSortingAscType = xRoot.SelectSingleNode("MediaSortingAscType").ChildNodes[0].Value.ToString();

            return settings;
        }

        /// <summary>
        /// Reads settings for the trsPortfolio, praPortfolio and sldPortfolio requests: the first
        /// block of keys is required and throws when missing, while the try blocks below supply
        /// defaults for optional keys.
        /// </summary>
        private static SSSettings GetPortfolioSettingsFromXMLFancy(XmlDocument xDoc)
        {
            SSSettings settings = new SSSettings();
            XmlNode xRoot = xDoc.DocumentElement;

            settings.GalleryID = xRoot.SelectSingleNode("GalleryID").ChildNodes[0].Value.ToString();
            settings.TGImageHeight = xRoot.SelectSingleNode("TGImageHeight").ChildNodes[0].Value.ToString();
            settings.TGImageWidth = xRoot.SelectSingleNode("TGImageWidth").ChildNodes[0].Value.ToString();
            settings.TGItemsPerPage = xRoot.SelectSingleNode("TGItemsPerPage").ChildNodes[0].Value.ToString();
            settings.TGCSSFile = xRoot.SelectSingleNode("TGCSSFile").ChildNodes[0].Value.ToString();
            settings.SmartCrop = xRoot.SelectSingleNode("SmartCrop").ChildNodes[0].Value.ToString();
            settings.TGSmartResize = xRoot.SelectSingleNode("TGSmartResize").ChildNodes[0].Value.ToString();
            settings.ShowMediaTitle = xRoot.SelectSingleNode("ShowMediaTitle").ChildNodes[0].Value.ToString();
            settings.ShowMediaDescription = xRoot.SelectSingleNode("ShowMediaDescription").ChildNodes[0].Value.ToString();
            settings.VGSkin = xRoot.SelectSingleNode("VGSkin").ChildNodes[0].Value.ToString();
            settings.InfoButton = xRoot.SelectSingleNode("InfoButton").ChildNodes[0].Value.ToString();
            settings.AllowFullscren = xRoot.SelectSingleNode("AllowFullscren").ChildNodes[0].Value.ToString();
            settings.LightboxDescription = xRoot.SelectSingleNode("LightboxDescription").ChildNodes[0].Value.ToString();
            settings.LightboxTitle = xRoot.SelectSingleNode("LightboxTitle").ChildNodes[0].Value.ToString();
            settings.PlayOnLoad = xRoot.SelectSingleNode("PlayOnLoad").ChildNodes[0].Value.ToString();
            settings.AudioPlayOnLoad = xRoot.SelectSingleNode("AudioPlayOnLoad").ChildNodes[0].Value.ToString();
            settings.OpenMediaUrl = xRoot.SelectSingleNode("OpenMediaUrl").ChildNodes[0].Value.ToString();
            settings.NewWindow = xRoot.SelectSingleNode("NewWindow").ChildNodes[0].Value.ToString();
            settings.OverlayGallery = xRoot.SelectSingleNode("OverlayGallery").ChildNodes[0].Value.ToString();
            settings.LightBoxSSAP = xRoot.SelectSingleNode("LightBoxSSAP").ChildNodes[0].Value.ToString();
            settings.LightboxAnimationSpeed = xRoot.SelectSingleNode("LightboxAnimationSpeed").ChildNodes[0].Value.ToString();
            settings.DisplayNestedGalleries = xRoot.SelectSingleNode("DisplayNestedGalleries").ChildNodes[0].Value.ToString();
            settings.NGShowName = xRoot.SelectSingleNode("NGShowName").ChildNodes[0].Value.ToString();
            settings.NGShowdescription = xRoot.SelectSingleNode("NGShowdescription").ChildNodes[0].Value.ToString();
            settings.NGThumbHeight = xRoot.SelectSingleNode("NGThumbHeight").ChildNodes[0].Value.ToString();
            settings.NGThumbWidth = xRoot.SelectSingleNode("NGThumbWidth").ChildNodes[0].Value.ToString();
            settings.NGColumns = xRoot.SelectSingleNode("NGColumns").ChildNodes[0].Value.ToString();
            settings.NGGalleriesToShow = xRoot.SelectSingleNode("NGGalleriesToShow").ChildNodes[0].Value.ToString();
            settings.NGShowAllGalleries = xRoot.SelectSingleNode("NGShowAllGalleries").ChildNodes[0].Value.ToString();
            settings.NGGalResizeProportionally = xRoot.SelectSingleNode("NGGalResizeProportionally").ChildNodes[0].Value.ToString();
            settings.SSTNProportionally = xRoot.SelectSingleNode("SSTNProportionally").ChildNodes[0].Value.ToString();
            settings.SSAutoSlide = xRoot.SelectSingleNode("SSAutoSlide").ChildNodes[0].Value.ToString();
            settings.DisplayControl = xRoot.SelectSingleNode("DisplayControl").ChildNodes[0].Value.ToString();
            settings.LightBoxSlideShowInterval = xRoot.SelectSingleNode("LightBoxSlideShowInterval").ChildNodes[0].Value.ToString();
            // The XML key NGCategoryID is stored in NGCategoryItems, which ProcessRequest later
            // overwrites with the looked-up category id.
            settings.NGCategoryItems = xRoot.SelectSingleNode("NGCategoryID").ChildNodes[0].Value.ToString();


            try
            {
                settings.DisplayControl = xRoot.SelectSingleNode("DisplayControl").ChildNodes[0].Value.ToString();
            }
            catch
            {
                settings.DisplayControl = "True";
            }

            try
            {
                settings.UseFlowPlayer = xRoot.SelectSingleNode("UseFlowPlayer").ChildNodes[0].Value.ToString();
            }
            catch
            {
                settings.UseFlowPlayer = "False";
            }

            try
            {
                settings.ShowToolTips = xRoot.SelectSingleNode("ShowToolTips").ChildNodes[0].Value.ToString();
            }
            catch
            {
                settings.ShowToolTips = "True";
            }

            try
            {

                // The nine tooltip keys are read together, so if any one is missing or empty all
                // nine fall back to the defaults in the catch, including keys that were read
                // already.
                settings.TooltipPosition = xRoot.SelectSingleNode("TooltipPosition").ChildNodes[0].Value.ToString();
                settings.TargetPosition = xRoot.SelectSingleNode("TargetPosition").ChildNodes[0].Value.ToString();
                settings.ShowEffect = xRoot.SelectSingleNode("ShowEffect").ChildNodes[0].Value.ToString();
                settings.ShowEffectDuration = xRoot.SelectSingleNode("ShowEffectDuration").ChildNodes[0].Value.ToString();
                settings.HideEffect = xRoot.SelectSingleNode("HideEffect").ChildNodes[0].Value.ToString();
                settings.HideEffectDuration = xRoot.SelectSingleNode("HideEffectDuration").ChildNodes[0].Value.ToString();
                settings.TooltipBorder = xRoot.SelectSingleNode("TooltipBorder").ChildNodes[0].Value.ToString();
                settings.TooltipRadius = xRoot.SelectSingleNode("TooltipRadius").ChildNodes[0].Value.ToString();
                settings.TooltipTheme = xRoot.SelectSingleNode("TooltipTheme").ChildNodes[0].Value.ToString();

            }
            catch
            {
                settings.TooltipPosition = "top left";
                settings.TargetPosition = "bottom right";
                settings.ShowEffect = "slide";
                settings.ShowEffectDuration = "700";
                settings.HideEffect = "slide";
                settings.HideEffectDuration = "700";
                settings.TooltipBorder = "1px solid #666666";
                settings.TooltipRadius = "5px";
                settings.TooltipTheme = "Dark-small-curved";
            }

            try
            {
                // Sorting defaults to SortingPosition ascending when these keys are absent; both
                // values are passed to the media query.
                settings.MediaSorting = xRoot.SelectSingleNode("MediaSorting").ChildNodes[0].Value.ToString();
            }
            catch (Exception)
            {

                settings.MediaSorting = "SortingPosition";
            }

            try
            {
                settings.MediaSortingAscType = xRoot.SelectSingleNode("MediaSortingAscType").ChildNodes[0].Value.ToString();
            }
            catch (Exception)
            {

                settings.MediaSortingAscType = "ASC";
            }

            try
            {
                // The settings property PortfolioMenuType is read from the XML key
                // TGMenuDisplayType, and the next three keys also use TG-prefixed names.
                settings.PortfolioMenuType = xRoot.SelectSingleNode("TGMenuDisplayType").ChildNodes[0].Value.ToString();
            }
            catch (Exception)
            {

                settings.PortfolioMenuType = "Arrows";
            }

            try
            {
                settings.PortfolioShowArrows = xRoot.SelectSingleNode("TGShowArrowsInSlider").ChildNodes[0].Value.ToString();
            }
            catch (Exception)
            {

                settings.PortfolioShowArrows = "True";
            }

            try
            {
                settings.PortfolioAutoHideArrows = xRoot.SelectSingleNode("TGAutohideArrowsInSlider").ChildNodes[0].Value.ToString();
            }
            catch (Exception)
            {

                settings.PortfolioAutoHideArrows = "True";
            }

            try
            {
                settings.PortfolioDisplayTitle = xRoot.SelectSingleNode("TGDisplayTitle").ChildNodes[0].Value.ToString();
            }
            catch (Exception)
            {

                // A missing display-title key gives an empty string rather than a True or False
                // flag.
                settings.PortfolioDisplayTitle = "";
            }

            return settings;
        }

        /// <summary>
        /// Builds the embed size suffix for a player URL from the width and height found in the
        /// embed code. FlowPlayer adds 5 to each side, other players add 10 to the width and 30 to
        /// the height, e.g. 640x360 gives embedWidth=650&amp;embedHeight=390 for a non-FlowPlayer
        /// URL.
        /// </summary>
        protected string RepNames(string embedCode, bool isFlowPlayer)
        {
            string retVal = "";

            string embedHeight = MediaDataManipulation.GetVideoHeight(embedCode);
            string embedWidth = MediaDataManipulation.GetVideoWidth(embedCode);

            // int.Parse throws if either extracted dimension is not an integer, so each video row
            // needs a size that can be parsed.
            int newEmbedWidth = int.Parse(embedWidth) + 5;
            int newEmbedHeight = int.Parse(embedHeight) + 5;

            if (isFlowPlayer == true)
            {
                newEmbedWidth = int.Parse(embedWidth) + 5;
                newEmbedHeight = int.Parse(embedHeight) + 5; ;
            }
            else
            {
                newEmbedWidth = int.Parse(embedWidth) + 10;
                newEmbedHeight = int.Parse(embedHeight) + 30; ;
            }

            // The suffix starts with "&" because it is appended directly after the player options
            // on the URL.
            retVal = "&scrolling='no'&autoscroll=no&embedWidth=" + newEmbedWidth.ToString() +
                "&embedHeight=" + newEmbedHeight.ToString();

            return retVal;
        }

        /// <summary>
        /// false makes ASP.NET create a new handler instance for every request rather than reuse
        /// one.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

    }
}
