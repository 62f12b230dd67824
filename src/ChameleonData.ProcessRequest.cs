/*
 * Answers a request for a gallery module by loading that module's XML settings file, reading a
 * media list from the database and sending back JavaScript that assigns a JSON-shaped literal to
 * the variable FG1. ProcessRequest reads the settings into an SSSettings object, filling in
 * defaults where optional nodes are missing, and chooses a lightbox variant, switching to a touch
 * variant on mobile browsers. It then builds either one collection per nested gallery or a single
 * collection for the configured gallery. AppendChameleonItem writes one object per data row and
 * passes captions, titles and image paths to AppendMediaDetails. Each item ends with "},", so the
 * callers trim the last comma before they close the arrays.
 */
using System;
using System.Data;
using System.Web;
using System.Xml;
using DotNetNuke.Entities.Users;
using System.Linq;
using DotNetNuke.Common;
using System.IO;
using DotNetNuke.Entities.Controllers;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Portals;
using System.Text;
using DotNetNuke.Entities.Host;
using System.Xml.XPath;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace LanraVex.Modules.LanraVexGallery
{
    public partial class ChameleonData : IHttpHandler
    {
      
        /// <summary>
        /// Builds the response in a StringBuilder and writes it at the very end, whatever happened.
        /// The early fallbacks (no user, no portal settings, no media rows) write straight to
        /// Response.Output instead, so for those paths the script text stays empty.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            var script = new StringBuilder();
            try
            {
				// The user comes from the request's Items collection. Without one, only the
				// "Items: 0" text is sent and no FG1 variable is defined.
				DotNetNuke.Entities.Users.UserInfo _user = ((DotNetNuke.Entities.Users.UserInfo)(context.Items["UserInfo"]));
			
				if ((_user != null))
                {
						
						// A null PortalSettings skips all gallery work and sends the empty FG1
						// literal.
						PortalSettings ps = (PortalSettings)context.Items["PortalSettings"];

						XmlDocument xmldoc = new XmlDocument();
						// With no resolver, loading the settings file does not fetch external DTDs
						// or entities.
						xmldoc.XmlResolver = null;
						SSSettings oSSS = new SSSettings();
						// Convert.ToInt32 turns a missing parameter (null) into 0, but a
						// non-numeric value throws FormatException, which ends in the outer catch.
						int imeid = Convert.ToInt32(context.Request[DNNGalleryConstants.ParamIDitemid]);
						string URLParams = context.Request[DNNGalleryConstants.ParamUserparams];
						int portalId = Convert.ToInt32(context.Request[DNNGalleryConstants.ParamHiddenPortalId]);
						string cultureCode = context.Request[DNNGalleryConstants.ParamHiddenCulture];
						int TabId = Convert.ToInt32(context.Request[DNNGalleryConstants.ParamHiddenTabId]);
						// ApplicationPath is "/" for a site at the root and "/name" for a virtual
						// directory.
						string PortalHomeDirectory = context.Request.ApplicationPath;
						bool preResize = false;
						bool EnableWebP = false;
						if ((ps != null))
                        {
						
							string HomeDir = ps.HomeDirectory;
							// Only a virtual-directory path gets a trailing slash, so both forms
							// end in one: "/" stays "/" and "/site" becomes "/site/", giving for
							// example "/site/RawGalleries/42/config.config".
							if (PortalHomeDirectory.Length > 1)
                            {
								PortalHomeDirectory = PortalHomeDirectory + "/";
							}
							string rawgalpath = PortalHomeDirectory + "RawGalleries/" + imeid.ToString() + "/config.config";
							// When the file is missing, xmldoc stays empty and root below is null.
							// The first SelectSingleNode call then throws, and the outer catch
							// writes the error text.
							if (System.IO.File.Exists(System.Web.HttpContext.Current.Server.MapPath(rawgalpath)))
                            {
								xmldoc.Load(System.Web.HttpContext.Current.Server.MapPath(rawgalpath));
							}
							
							//Check for WebP
							if ((context.Request[DNNGalleryConstants.ParameterResponsive3Query] == "1"))
                            {
								EnableWebP = true;
							}
							
							XmlNode root = xmldoc.DocumentElement;
							// These six nodes are required: a missing node or an empty node
							// throws, and the whole request ends in the outer catch.
							oSSS.GalleryID = root.SelectSingleNode("GalleryID").ChildNodes[0].Value.ToString();
							oSSS.DisplayNestedGalleries = root.SelectSingleNode("DisplayGalleries").ChildNodes[0].Value.ToString();
							oSSS.RandomizeMedia = root.SelectSingleNode("rndom").ChildNodes[0].Value.ToString();
							oSSS.MediaSorting = root.SelectSingleNode("msort").ChildNodes[0].Value.ToString();
							oSSS.MediaSortingAscType = root.SelectSingleNode("msorttype").ChildNodes[0].Value.ToString();
							oSSS.VideoPlayPlace = root.SelectSingleNode("VideoPlayPlace").ChildNodes[0].Value.ToString();
							// The five reads share one try. If any node is missing, all five take
							// the defaults, including values that had already been read.
							try
                            {
								oSSS.ImapgePanelWidth = root.SelectSingleNode("ImapgePanelWidth").ChildNodes[0].Value.ToString();
								oSSS.ImapgePanelHeight = root.SelectSingleNode("ImapgePanelHeight").ChildNodes[0].Value.ToString();
								oSSS.VGSkin = root.SelectSingleNode("SkinSelectVG").ChildNodes[0].Value.ToString();
								oSSS.PlayOnLoad = root.SelectSingleNode("VGPlayOnLoad").ChildNodes[0].Value.ToString();
								oSSS.UseFlowPlayer = root.SelectSingleNode("UseFlowPlayer").ChildNodes[0].Value.ToString();
							}
							catch
                            {
								oSSS.ImapgePanelWidth = "400";
								oSSS.ImapgePanelHeight = "400";
								oSSS.VGSkin = "minimalist.css";
								oSSS.PlayOnLoad = "False";
								oSSS.UseFlowPlayer = "False";
							}
							try
                            {
								oSSS.NestedSorting = root.SelectSingleNode("NGsort").ChildNodes[0].Value.ToString();
								oSSS.NestedSortingAscType = root.SelectSingleNode("NGsorttype").ChildNodes[0].Value.ToString();
							}
							catch (Exception)
                            {
								oSSS.NestedSorting = "cdesc";
								oSSS.NestedSortingAscType = "DESC";
							}
							
							// Only the exact text "True" maps to "on". Any other value, including
							// "true", gives "off".
							if ((oSSS.PlayOnLoad == "True"))
                            {
								oSSS.PlayOnLoad = "on";
							}
							else
                            {
								oSSS.PlayOnLoad = "off";
							}
							
							try
                            {
								oSSS.AudioPlayPlace = root.SelectSingleNode("AudioPlayPlace").ChildNodes[0].Value.ToString();
								oSSS.AudioPlayOnLoad = root.SelectSingleNode("AudioPlayOnLoad").ChildNodes[0].Value.ToString();
							}
							catch (Exception)
                            {
								oSSS.AudioPlayPlace = "gallery";
								oSSS.AudioPlayOnLoad = "False";
							}
							
							try
                            {
								oSSS.Qtip2Show = root.SelectSingleNode("Qtip2Show").ChildNodes[0].Value.ToString();
								oSSS.Qtip2ShowTitle = root.SelectSingleNode("_Qtip2ShowTitle").ChildNodes[0].Value.ToString();
								oSSS.Qtip2ShowDescription = root.SelectSingleNode("_Qtip2ShowDescription").ChildNodes[0].Value.ToString();
							}
							catch
                            {
								oSSS.Qtip2Show = "False";
								oSSS.Qtip2ShowTitle = "False";
								oSSS.Qtip2ShowDescription = "False";
								
							}
							try
                            {
								
								oSSS.VideoPlayerScaling = root.SelectSingleNode("VideoPlayerScaling").ChildNodes[0].Value.ToString();
							}
							catch (Exception)
                            {
								oSSS.VideoPlayerScaling = "Scale";
							}
							// Unlike the try/catch blocks above, this check also accepts a node
							// that is present but empty, and it falls back to the default then.
							if((root.SelectSingleNode("LightboxSelection") != null) && (root.SelectSingleNode("LightboxSelection").HasChildNodes))
                            {
								oSSS.LightboxSelection = root.SelectSingleNode("LightboxSelection").ChildNodes[0].Value.ToString();
							}
							else
                            {
							    oSSS.LightboxSelection = "110_smoothbox";
							}
							// Only the two smoothbox variants are replaced on mobile. The
							// framework's device flag is checked first, and the user-agent regex
							// runs only when that flag says desktop and an agent string exists.
							if(oSSS.LightboxSelection == "110_smoothbox" || oSSS.LightboxSelection == "low_res_smoothbox")
                            {
							    bool _isMobile = context.Request.Browser.IsMobileDevice;
							    if(!_isMobile && !string.IsNullOrEmpty(context.Request.UserAgent))
                                {
							        // Matches common mobile browser and device tokens anywhere in
							        // the user agent, ignoring case.
							        _isMobile = new System.Text.RegularExpressions.Regex(@"android.+mobile|avantgo|bada\/|blackberry|blazer|compal|elaine|fennec|hiptop|iemobile|ip(hone|od)|iris|kindle|lge |maemo|midp|mmp|netfront|opera m(ob|in)i|palm( os)?|phone|p(ixi|re)\/|plucker|pocket|psp|series(4|6)0|symbian|treo|up\.(browser|link)|vodafone|wap|windows (ce|phone)|xda|xiino", RegexOptions.IgnoreCase|RegexOptions.Multiline|RegexOptions.Compiled).IsMatch(context.Request.UserAgent);
							    }
							    if(_isMobile)
                                {
							        oSSS.LightboxSelection = "touch_smoothbox";
							    }
							}
							if((root.SelectSingleNode("FixedResponsiveLayoutTypeSelect") != null) && (root.SelectSingleNode("FixedResponsiveLayoutTypeSelect").HasChildNodes))
                            {
								// Lower-cased here, so later comparisons see "true" and "false"
								// whatever case the file uses.
								oSSS.FixedResponsiveLayoutTypeSelect = root.SelectSingleNode("FixedResponsiveLayoutTypeSelect").ChildNodes[0].Value.ToString().ToLower();
							}
							else
                            {
							    oSSS.FixedResponsiveLayoutTypeSelect = "true";
							}
							if((root.SelectSingleNode("ChameleonResponsiveImageWidth") != null) && (root.SelectSingleNode("ChameleonResponsiveImageWidth").HasChildNodes))
                            {
								oSSS.ChameleonResponsiveImageWidth = root.SelectSingleNode("ChameleonResponsiveImageWidth").ChildNodes[0].Value.ToString().ToLower();
							}
							else
                            {
							    oSSS.ChameleonResponsiveImageWidth = "100";
							}
							if((root.SelectSingleNode("InitialVolume") != null) && (root.SelectSingleNode("InitialVolume").HasChildNodes))
                            {
								oSSS.InitialVolume = root.SelectSingleNode("InitialVolume").ChildNodes[0].Value.ToString();
							}
							else
                            {
							    oSSS.InitialVolume = "2";
							}
							
							// preResize stays false unless this node has a value. It decides
							// whether AppendMediaDetails puts the item id in front of the
							// SourceUrl file name.
							if((root.SelectSingleNode("VideosStartClicked") != null) && (root.SelectSingleNode("VideosStartClicked").HasChildNodes))
                            {
								preResize = DataAcess.ConvertToBoolean(root.SelectSingleNode("VideosStartClicked").ChildNodes[0].Value.ToString());
							}
							
							// SocialMediaBox Chameleon
							SocialMediaBoxController doSMB = null;
							string smbUserLimits = "";
							int smb_i = 0;
							SmbItemInitOptions smbOptions = new SmbItemInitOptions();
							// Made of the scheme, "://" and the host with its port, with no path.
							// It is passed to the thumbnail and social-media helpers.
							string AbsoluteURL = HttpContext.Current.Request.Url.Scheme + Uri.SchemeDelimiter + HttpContext.Current.Request.Url.Authority;
							bool FriendlyURLsEnabled = false;
							// The full social-media controller is created only for
							// "110_smoothbox", which on mobile has already been replaced above.
							// Otherwise doSMB stays null, and AppendChameleonItem uses it only
							// under the same selection.
							if(oSSS.LightboxSelection == "110_smoothbox")
                            {					    
							    string appPath = HttpContext.Current.Request.ApplicationPath;
							    doSMB = new SocialMediaBoxController((appPath + ((appPath.Length == 1) ? String.Empty : "/")), AbsoluteURL);
							    string _soc_settings_file = PortalHomeDirectory + "RawGalleries/socialmedia.config";
							    // Passes an admin flag that is true for superusers and for members
							    // of the portal's administrator role. URLParams is sent on unless
							    // it equals the neutral culture code, in which case an empty
							    // string is sent.
							    doSMB.loadSettingsAndPermissions(portalId, imeid, _user.UserID, (_user.IsSuperUser || _user.IsInRole(ps.AdministratorRoleName)), ((URLParams != DNNGalleryConstants.CultureCodeNeutral) ? URLParams : ""), _soc_settings_file);
							    doSMB.pageURL = context.Request.Url.AbsoluteUri;
							    
							    smbOptions.moduleID = imeid;
							    smbOptions.portalID = portalId;
							    smbOptions.tabID = TabId;
							    smbOptions.userIDVisitor = _user.UserID;
							    smbUserLimits = GetCurrentPageQueryStrings(context, imeid);
							    FriendlyURLsEnabled = Host.UseFriendlyUrls;
							}
							// Convert.ToBoolean accepts only "True" or "False" (in any case).
							// Other text throws FormatException. The value is used only for the
							// single-gallery query.
							bool ranDom = Convert.ToBoolean(oSSS.RandomizeMedia);
							oSSS.NGShowAllGalleries = root.SelectSingleNode("ShowAllNGaleleries").ChildNodes[0].Value.ToString();
							
							SmbLiteSettings smbLiteChamelSett = null;
							if(oSSS.LightboxSelection == "low_res_smoothbox" || oSSS.LightboxSelection == "touch_smoothbox")
                            {
							    // The lite settings are loaded only for the two lighter variants.
							    // For every other choice they stay null.
							    smbLiteChamelSett = SmbLiteSettingsDataDB.GetSmbLiteSettings(portalId, imeid);
							}					

							JsonSerializerSettings SmbJSONsettings = new JsonSerializerSettings();
							// Null properties are left out of each serialized lite item, not
							// written as null.
							SmbJSONsettings.NullValueHandling = NullValueHandling.Ignore;
							
							//This is for gallery of galeries
							if (oSSS.DisplayNestedGalleries == "True")
                            {
								oSSS.NGGalleriesToShow = root.SelectSingleNode("NGGalleriesToShow").ChildNodes[0].Value.ToString();

								// When all galleries are shown, the configured list is rebuilt
								// from the category of the current gallery, in the nested sort
								// order. For example, ids 5 and 9 give "|5|9|".
								if (oSSS.NGShowAllGalleries == "True")
                                {
									int _catId = DataAcess.SelectCategoryId(portalId,Convert.ToInt32(oSSS.GalleryID));
									DataSet _galsToRAshow = DataAcess.GetCatGalleriesWithSorting(_catId,oSSS.NestedSorting, oSSS.NestedSortingAscType);
									oSSS.NGGalleriesToShow = "|";
									foreach (DataRow _dr in _galsToRAshow.Tables[0].Rows)
                                    {
										// Takes the first column of each row as the gallery id.
										oSSS.NGGalleriesToShow = oSSS.NGGalleriesToShow + _dr[0].ToString() + "|";
									}
									_galsToRAshow.Dispose();
								}
								
								bool isGoGscroll = true;
								script.Append("var FG1 = {\"GalleryArray\": {\"CollectionArray\": [");
								// RemoveEmptyEntries drops the empty pieces around the outer
								// pipes: "|5|9|" gives ["5","9"].
								string[] _galeriesArr = oSSS.NGGalleriesToShow.Split("|".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);

								//Lets Get Items
								string _arr = "";

								foreach(string galid in _galeriesArr)
                                {
									int galleryNumber;
									// A failed parse leaves galleryNumber at 0, so a non-numeric
									// entry becomes 0 rather than throwing.
									int.TryParse(galid, out galleryNumber);
									// Builds "5, 9, " for that example. The next line cuts the
									// final ", " to give "5, 9".
									_arr = _arr + galleryNumber.ToString() + ", ";
								}
								// If the list has no ids, _arr is empty, Substring throws, and the
								// outer catch writes the error text.
								_arr = _arr.Substring(0,_arr.Length - 2);
								// One query returns the media of all listed galleries. The loop
								// below opens a new gallery entry whenever GalleryId changes, so
								// rows of one gallery must come together. An id that comes back
								// later opens a second entry.
								DataSet galleryImages = DataAcess.GetChameleonImagesFromGallerySorting(ps.PortalId,imeid,_arr, false,"%",oSSS.MediaSorting,oSSS.MediaSortingAscType, _user.UserID, URLParams);
								int curGalId = 0;

								foreach (DataRow dr in galleryImages.Tables[0].Rows)
                                {
									string _curGalTitle = dr["GalleryTitle"].ToString();

									//start a new gallery?
									if((curGalId != Convert.ToInt32(dr["GalleryId"])) && (curGalId != 0))
                                    {
										script.Length -= 1;
										script.Append(@"]},");
									}
									if((curGalId != Convert.ToInt32(dr["GalleryId"])))
                                    {
										// Nested entries use the key "id", while the
										// single-gallery form below uses "BarePostID".
										script.Append("{\"id\":\"" + dr["GalleryId"].ToString() + "\", \"Title\":" + EncodeJsString(_curGalTitle) + ",");
										string _curGalInfo = dr["GalleryDescription"].ToString();
										script.Append("\"Description\":");
										script.Append(EncodeJsString(_curGalInfo));
										script.Append(",");
										script.Append("\"ImagesCollection\": [");
										curGalId = Convert.ToInt32(dr["GalleryId"]);
									}
									// nestedGallery is true here and false in the single-gallery
									// loop. It changes how embedded video HTML is handled in
									// AppendChameleonItem.
									AppendChameleonItem(script, dr, isGoGscroll, true, oSSS, imeid, portalId, TabId, _user.UserID, PortalHomeDirectory, HomeDir, cultureCode, preResize, EnableWebP, AbsoluteURL, doSMB, smbOptions, smbUserLimits, ref smb_i, FriendlyURLsEnabled, smbLiteChamelSett, SmbJSONsettings);
								}
								// Removes the trailing comma of the last item, then closes
								// ImagesCollection, the gallery object, CollectionArray,
								// GalleryArray and FG1.
								script.Length -= 1;
								script.Append("]}]}}");
								// The DataSets are disposed once their rows have been written.
								galleryImages.Dispose();
							}
							else
                            {
								//Lest Pack Items File
							    DataSet TitleDescDS = DataAcess.SelectLocalizedGalleryTitleDescription(ps.PortalId, Convert.ToInt32(oSSS.GalleryID), URLParams);								
								// Only this path applies the randomize flag. The nested query uses
								// the sorting settings alone.
								DataSet myDS = DataAcess.GetLocalizedMediaWithPermissions(ps.PortalId,Convert.ToInt32(oSSS.GalleryID), ranDom, oSSS.MediaSorting, oSSS.MediaSortingAscType, URLParams, _user.UserID);
								// With no rows nothing is appended to the script, and the empty FG1
								// literal is written instead.
								if ((myDS.Tables[0].Rows.Count > 0))
                                {
									bool isGoGscroll = true;
									script.Append("var FG1 = {\"GalleryArray\": {\"CollectionArray\": [{\"BarePostID\":\"");
									// Title and description come from the first row, columns 0 and
									// 1, of the localized lookup. If that lookup has no rows, the
									// indexer throws, and the error goes to the outer catch.
									script.Append(oSSS.GalleryID + "\", \"Title\":" + EncodeJsString(TitleDescDS.Tables[0].Rows[0].ItemArray[0].ToString()));
									script.Append(",");
									script.Append("\"Description\":");
									script.Append(EncodeJsString(TitleDescDS.Tables[0].Rows[0].ItemArray[1].ToString()));
									script.Append(",");
									
									script.Append("\"ImagesCollection\": [");
									foreach (DataRow dr in myDS.Tables[0].Rows)
                                    {
										AppendChameleonItem(script, dr, isGoGscroll, false, oSSS, imeid, portalId, TabId, _user.UserID, PortalHomeDirectory, HomeDir, cultureCode, preResize, EnableWebP, AbsoluteURL, doSMB, smbOptions, smbUserLimits, ref smb_i, FriendlyURLsEnabled, smbLiteChamelSett, SmbJSONsettings);
									}
									// Safe to trim here because at least one item, ending in "},",
									// was appended.
									script.Length -= 1;
									script.Append("]}]}}");
								}
								else
                                {
									context.Response.Output.WriteLine("var FG1 = {\"GalleryArray\": {\"CollectionArray\":[]}}");
								}
							}							
						}
						else
                        {
							context.Response.Output.WriteLine("var FG1 = {\"GalleryArray\": {\"CollectionArray\":[]}}");
						}
				}
				else
                {
					context.Response.Output.WriteLine("Items: 0" + "<br/>" + "<hr/>" + "");
				}
            }
            catch (Exception ex)
            {
                // The error text is written before the script. The script may then hold a partly built,
                // unterminated FG1 that follows it.
                context.Response.Output.WriteLine("" + ex.Message + " " + ex.InnerException + " " + ex.Source + " " + ex.StackTrace);
            }
            // Runs after the try/catch on every path, so even error text is sent with the
            // JavaScript content type.
            System.Web.HttpContext.Current.Response.ContentType = DNNGalleryConstants.ApplicationJs;
			System.Web.HttpContext.Current.Response.Write(script.ToString());
        }

        /// <summary>
        /// Writes one item object, from "{" to "},", for a data row. The media type decides whether
        /// URL, thumb and the embed fields are filled. All branches then call AppendMediaDetails,
        /// add thumbSm, and add social-media data for the chosen lightbox. smb_i is passed by
        /// reference, so the item index keeps counting across every gallery in one response.
        /// </summary>
        private void AppendChameleonItem(StringBuilder script, DataRow dr, bool isGoGscroll, bool nestedGallery, SSSettings oSSS, int imeid, int portalId, int TabId, int userId, string PortalHomeDirectory, string HomeDir, string cultureCode, bool preResize, bool EnableWebP, string AbsoluteURL, SocialMediaBoxController doSMB, SmbItemInitOptions smbOptions, string smbUserLimits, ref int smb_i, bool FriendlyURLsEnabled, SmbLiteSettings smbLiteChamelSett, JsonSerializerSettings SmbJSONsettings)
        {
            script.Append("{\"id\":\"" + dr["Id"].ToString() + "\",");
            string mediaType = dr["MediaType"].ToString();

            // For images, URL is the SubDir column as stored, and the file name is its last path
            // segment.
            if (mediaType == DNNGalleryConstants.MediaTypeImage)
            {
                script.Append("\"URL\":");
                script.Append(EncodeJsString(dr["SubDir"].ToString()));
                script.Append(",");
                script.Append("\"thumb\":");
                script.Append(EncodeJsString(GetImageDownURL(dr["Thumb"], dr["SubDir"], AbsoluteURL)));
                script.Append(",");
                string imageFileName = GetMediaFileName(dr["SubDir"]);
                script.Append("");
                // Only images pass checkCulture as true. Every other media type always gets a
                // SourceUrl under the resized-images folder.
                AppendMediaDetails(script, dr, imageFileName, true, cultureCode, oSSS, HomeDir, imeid, preResize, EnableWebP);
            }
            else if (mediaType == "")
            {
                if (oSSS.VideoPlayPlace == "")
                {
                    script.Append("");
                    string vimeoUrl = FixVimeo(dr[""], GetLightBoxSize(dr[""], dr["SubDir"]));
                    script.Append("\"URL\":");
                    script.Append(EncodeJsString(vimeoUrl));
                    script.Append(",");
                }
                else
                {
                    script.Append("");
                    string embedHtml = SetupEmbedVideo(dr["SubDir"].ToString(), oSSS.ImapgePanelWidth, oSSS.ImapgePanelHeight, oSSS.FixedResponsiveLayoutTypeSelect, dr[""].ToString(), oSSS.InitialVolume);
                    string srcValue = embedHtml;
                    if (embedHtml.Contains("") || (nestedGallery && embedHtml.Contains("")))
                    {
                        try
                        {
                            int insertAt = srcValue.IndexOf("") + 5;
                            srcValue = srcValue.Substring(srcValue.IndexOf("") + 5);
                            srcValue = srcValue.Substring(0, srcValue.IndexOf(","));
                            if (srcValue.Contains(""))
                            {
                                insertAt = insertAt + srcValue.IndexOf("") + 1;
                                embedHtml = embedHtml.Insert(insertAt, "");
                            }
                            else
                            {
                                insertAt += srcValue.Length;
                                embedHtml = embedHtml.Insert(insertAt, "");
                            }
                            if (embedHtml.Contains(""))
                            {
                                insertAt = embedHtml.IndexOf("") - 1;
                                embedHtml = embedHtml.Insert(insertAt, "");
                            }
                        }
                        catch (Exception)
                        {
                            embedHtml = srcValue;
                        }
                    }
                    try
                    {
                        if (embedHtml.Contains(""))
                        {
                            int playerAt = embedHtml.IndexOf("") + 6;
                            embedHtml = embedHtml.Insert(playerAt, "");
                        }
                    }
                    catch
                    {
                        embedHtml = srcValue;
                    }
                    script.Append("");
                    // On a request that is not https, each occurrence of the ExternalTubeHTTPS
                    // constant in the encoded embed is replaced with the current scheme and "://".
                    if (HttpContext.Current.Request.Url.Scheme != "https")
                    {
                        script.Append(EncodeJsString(embedHtml).Replace(DNNGalleryConstants.ExternalTubeHTTPS, HttpContext.Current.Request.Url.Scheme + Uri.SchemeDelimiter));
                    }
                    else
                    {
                        script.Append(EncodeJsString(embedHtml));
                    }
                    script.Append("");
                }
                // Non-image media take their file name from the FileName column, not from SubDir.
                AppendMediaDetails(script, dr, GetMediaFileName(dr["FileName"]), false, cultureCode, oSSS, HomeDir, imeid, preResize, EnableWebP);
            }
            else if (mediaType == "")
            {
                script.Append("");
                if (oSSS.AudioPlayPlace == "gallery")
                {
                    script.Append("\"URL\":");
                    script.Append(EncodeJsString(PortalHomeDirectory + "" + dr["SubDir"].ToString() + "").Replace("", "/"));
                    script.Append(",");
                }
                else
                {
                    script.Append("");
                    // Convert.ToInt32 on the panel width throws for non-numeric text. The default
                    // "400" parses.
                    script.Append(EncodeJsString(embedAudioFile(dr["SubDir"].ToString(), oSSS.AudioPlayOnLoad.ToLower(), imeid.ToString(), dr["Id"].ToString(), Convert.ToInt32(oSSS.ImapgePanelWidth), oSSS.FixedResponsiveLayoutTypeSelect)));
                    script.Append("");
                }
                script.Append("\"thumb\":");
                script.Append(EncodeJsString(GetImageDownURL("", dr["SubDir"], AbsoluteURL)));
                script.Append(",");
                AppendMediaDetails(script, dr, GetMediaFileName(dr["FileName"]), false, cultureCode, oSSS, HomeDir, imeid, preResize, EnableWebP);
            }
            else if (mediaType == "")
            {
                string videoUrl = dr["SubDir"].ToString();
                if (videoUrl.Contains(""))
                {
                    videoUrl = videoUrl.Substring(0, videoUrl.IndexOf(""));
                }
                script.Append("");
                if (oSSS.VideoPlayPlace == "")
                {
                    script.Append("\"URL\":");
                    if (dr[""].ToString() == "")
                    {
                        script.Append(EncodeJsString(videoUrl));
                    }
                    else if (oSSS.UseFlowPlayer == "False")
                    {
                        script.Append(EncodeJsString("" + RepVidNames(dr["MediaType"], dr["SubDir"]) + "" + oSSS.VGSkin + "" + oSSS.PlayOnLoad + "" + RepNames(dr["MediaType"], dr[""], true)));
                    }
                    else
                    {
                        script.Append(EncodeJsString("" + RepVidNames(dr["MediaType"], dr["SubDir"]) + "" + oSSS.VGSkin + "" + oSSS.PlayOnLoad + "" + RepNames(dr["MediaType"], dr[""], false)));
                    }
                    script.Append(",");
                }
                else if (oSSS.UseFlowPlayer == "True")
                {
                    script.Append("");
                    script.Append("");
                    script.Append(EncodeJsString(videoUrl));
                    script.Append("");
                }
                else
                {
                    script.Append("");
                    script.Append(EncodeJsString(embedVideoFile(dr["SubDir"].ToString(), oSSS.PlayOnLoad, imeid.ToString(), dr["Id"].ToString(), oSSS.ImapgePanelWidth, oSSS.ImapgePanelHeight, oSSS.VGSkin, PortalHomeDirectory, oSSS.FixedResponsiveLayoutTypeSelect, oSSS.ChameleonResponsiveImageWidth, oSSS.InitialVolume)));
                    script.Append("");
                }
                script.Append("\"thumb\":");
                script.Append(EncodeJsString(GetImageDownURL("", videoUrl, AbsoluteURL)));
                script.Append(",");
                AppendMediaDetails(script, dr, GetMediaFileName(dr["FileName"]), false, cultureCode, oSSS, HomeDir, imeid, preResize, EnableWebP);
            }

            // The stored small thumbnail is used only for images whose ThumbSm value is longer
            // than 6 characters. Every other item uses SubDir, rewritten for non-https requests
            // the same way as embed HTML.
            if (isGoGscroll && (dr["ThumbSm"].ToString().Length > 6) && (mediaType == DNNGalleryConstants.MediaTypeImage))
            {
                script.Append("\"thumbSm\":" + EncodeJsString(dr["ThumbSm"].ToString()) + ",");
            }
            else if (HttpContext.Current.Request.Url.Scheme != "https")
            {
                script.Append("\"thumbSm\":" + EncodeJsString(dr["SubDir"].ToString().Replace(DNNGalleryConstants.ExternalTubeHTTPS, HttpContext.Current.Request.Url.Scheme + Uri.SchemeDelimiter)) + ",");
            }
            else
            {
                script.Append("\"thumbSm\":" + EncodeJsString(dr["SubDir"].ToString()) + ",");
            }

            if (oSSS.LightboxSelection == "110_smoothbox")
            {
                // The current index is passed by value and raised afterwards, so items get 0, 1, 2
                // and so on in output order.
                string smbItemHtml = GetSocialMediaItemHtml(imeid, portalId, TabId, PortalHomeDirectory, doSMB, smbOptions, smbUserLimits, smb_i, dr, FriendlyURLsEnabled, AbsoluteURL);
                script.Append("\"SocialMediaAditional\":" + smbItemHtml);
                smb_i++;
            }
            else if (oSSS.LightboxSelection == "low_res_smoothbox" || oSSS.LightboxSelection == "touch_smoothbox")
            {
                // The row is turned into a GalleryMedia and then into a lite item, which is
                // serialized as compact JSON with null properties left out.
                SocialMediaBox.Light.Item smbLightItem = GravityHtmlOutput.GenerateSmbLightItem(GalleryMedia.MediaFromDataRow(dr, userId, 0, portalId, false), smbLiteChamelSett, smbUserLimits, FriendlyURLsEnabled, portalId, TabId, imeid, false);
                script.Append("" + JsonConvert.SerializeObject(smbLightItem, Newtonsoft.Json.Formatting.None, SmbJSONsettings));
                smb_i++;
            }
            // Every item ends with this comma, so the callers always remove one character before
            // closing an array.
            script.Append("},");
        }

        //Add the links
        private void AppendMediaDetails(StringBuilder script, DataRow dr, string fileName, bool checkCulture, string cultureCode, SSSettings oSSS, string HomeDir, int imeid, bool preResize, bool EnableWebP)
        {
            string caption = dr["Caption"].ToString();
            if (caption.Length > 0 && caption != "")
            {
                script.Append("\"caption\":");
                script.Append(EncodeJsString("" + caption + ""));
                script.Append(",");
            }
            string title = dr["Description"].ToString();
            script.Append("\"title\":");
            script.Append(EncodeJsString(title));
            script.Append(",");

            // Resized copies sit in a folder per module, for example HomeDir +
            // "GalleriesResizedImages/42/" when imeid is 42.
            string resizedFolder = HomeDir + "GalleriesResizedImages/" + imeid.ToString() + "/";
            // When preResize is on, the item id goes in front of the file name in SourceUrl.
            string itemPrefix = preResize ? dr["Id"].ToString() : "";
            script.Append("\"SourceUrl\":");
            // Images for a specific culture use SubDir as stored. All other items point into the
            // resized folder, with the extension changed to ".webp" when WebP is on.
            if (!checkCulture || cultureCode == DNNGalleryConstants.CultureCodeNeutral)
            {
                if (EnableWebP)
                {
                    script.Append(EncodeJsString(resizedFolder + itemPrefix + "" + System.IO.Path.GetFileNameWithoutExtension(fileName) + ".webp"));
                }
                else
                {
                    script.Append(EncodeJsString(resizedFolder + itemPrefix + "" + fileName));
                }
            }
            else
            {
                script.Append(EncodeJsString(dr["SubDir"].ToString()));
            }
            script.Append(",");

            // Unlike SourceUrl, LightBoxFile checks the disk. If "a.jpg" does not exist in the
            // resized folder for item 7, the name becomes "7a.jpg", or "7a.webp" with WebP. The
            // changed name is used only from here on.
            if (!System.IO.File.Exists(HttpContext.Current.Server.MapPath(resizedFolder + fileName)))
            {
                fileName = dr["Id"].ToString() + fileName;
            }
            script.Append("\"LightBoxFile\":");
            if (EnableWebP)
            {
                script.Append(EncodeJsString(resizedFolder + System.IO.Path.GetFileNameWithoutExtension(fileName) + ".webp"));
            }
            else
            {
                script.Append(EncodeJsString(resizedFolder + fileName));
            }
            script.Append(",");

            // The tooltip block is written only when Qtip2Show is "True". Its two flags decide
            // whether the title, the description or both go into it, and it always ends with "},".
            if (oSSS.Qtip2Show == "True")
            {
                script.Append("");
                if (oSSS.Qtip2ShowTitle == "True")
                {
                    if (title == "")
                    {
                        title = "";
                    }
                    script.Append("\"title\":" + EncodeJsString(title) + ",");
                }
                if (oSSS.Qtip2ShowDescription == "True")
                {
                    if (oSSS.Qtip2ShowTitle == "True")
                    {
                        script.Append("");
                    }
                    if (caption == "")
                    {
                        caption = "";
                    }
                    caption = Regex.Replace(caption, "", string.Empty);
                    script.Append("\"description\":" + EncodeJsString(caption) + ",");
                }
                script.Append("},");
            }

            // alt is written only when the title is not empty.
            if (title.Length > 0)
            {
                script.Append("\"alt\":");
                script.Append(EncodeJsString(title));
                script.Append(",");
            }
            else
            {
                script.Append("");
            }
        }

        /// <summary>
        /// Returns the text after the last "/". With no slash, LastIndexOf gives -1, so the whole
        /// string comes back. For example, "gal/x/photo.jpg" gives "photo.jpg", and a DBNull column
        /// gives an empty name.
        /// </summary>
        private static string GetMediaFileName(object path)
        {
            string fileName = path.ToString();
            fileName = fileName.Substring(fileName.LastIndexOf("/") + 1);
            return fileName;
        }
    }
}
