/*
 * Posts journal entries that link to a gallery's media, with one method for images and one for
 * videos. Each keeps the request's language value only when it names a specific .NET culture other
 * than the portal default, then builds a JournalItem for either the user's profile or a social
 * group. It looks up the configured details module to choose the target tab and module, builds
 * path segments for a link, and writes a localized summary containing a NavigateURL link. Finally
 * it derives a one-letter security set from the gallery's sharing rows and saves the item through
 * the DotNetNuke journal controller.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Modules;
using System.Data;
using System.Data.SqlClient;
using System.Web.Security;
using System.Globalization;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Journal;
using DotNetNuke.Services.Localization;
using DotNetNuke.Framework;
using DotNetNuke.Web.Client.ClientResourceManagement;
using DotNetNuke.Services.Scheduling;
using System.Drawing.Imaging;

namespace LanraVex.Modules.LanraVexGallery
{
    public class JournalControler
    {

        /// <summary>
        /// Needs a live HttpContext.Current because it reads the request. GroupID 0 posts to the
        /// user's own profile, while any other value posts to that social group and switches the
        /// target module to ModuleToOpenGroupDetails.
        /// </summary>
        public static void PostImageInfoToJournal(PortalSettings portalSettings, int ModuleId, int TabId, int UserId,int ModuleToOpenDetails, int ModuleToOpenGroupDetails, int numberOfMedia,
                             string journalImageLink, int GroupID, int mediaID, int galleryID, string GalleryName, Boolean isGravity)
        {
            var appPath = HttpContext.Current.Request.ApplicationPath;
            // For an application at the site root ApplicationPath is "/" (length 1), so nothing is
            // added; "/site" becomes "/site/".
            if (appPath.Length > 1)
                appPath += "/";
            string culture = string.Empty;
            string canonLink = "";
            if ((HttpContext.Current.Request["language"] != null) && (HttpContext.Current.Request["language"] != portalSettings.DefaultLanguage))
            {
                var cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures);
                // Only specific culture names pass, so "de-DE" is kept but a neutral "de" is not,
                // and culture then stays empty.
                if (cultures.Any(c => c.Name == HttpContext.Current.Request["language"].ToString()))
                {
                    culture = HttpContext.Current.Request["language"];
                    canonLink = appPath + "default.aspx?language=" + culture + "#!/Photo/";
                }
                else
                {
                    canonLink = appPath + "default.aspx#!/Photo/";
                }
            }
            else
            {
                canonLink = appPath + "default.aspx#!/Photo/";
            }

            JournalItem journalItem = new JournalItem();
            journalItem.PortalId = portalSettings.PortalId;
            journalItem.UserId = UserId;
            if (GroupID == 0) //user media
            {
                journalItem.ProfileId = UserId;
            }
            else
            {
                journalItem.SocialGroupId = GroupID;
            }
            
            // The title, item title and description all use the same localized string.
            journalItem.Title = Localization.GetString("PhotosPostedOnJournal", Resources.SharedResources.ResourceFile);
           
            ItemData idata = new ItemData();
            idata.Title = Localization.GetString("PhotosPostedOnJournal", Resources.SharedResources.ResourceFile);
            idata.Url = journalImageLink;
            idata.Description = Localization.GetString("PhotosPostedOnJournal", Resources.SharedResources.ResourceFile);
            journalItem.ItemData = idata;
            journalItem.ItemData.Url = journalImageLink;
            // The same link serves as both the item URL and its preview image URL.
            journalItem.ItemData.ImageUrl = journalImageLink;
            journalItem.DateCreated = System.DateTime.Now;
            var tabIDToCallFor = TabId;
            var moduleIDToCallFor = ModuleId;
            string url = "";
            if (GroupID == 0)
            {
                ModuleInfo modinfo = new ModuleInfo();
                var ctl = new ModuleController();
                modinfo = ctl.GetModule(ModuleToOpenDetails);
                // If the configured details module exists, the link targets it and its tab;
                // otherwise it falls back to the ModuleId and TabId passed in.
                if (modinfo != null)
                {
                    moduleIDToCallFor = ModuleToOpenDetails;
                    tabIDToCallFor = modinfo.TabID;
                }
                

                if (isGravity)
                {
                    // A non-zero mediaID links to one media item, and zero links to the whole
                    // gallery. For example, UserId 7, module 45 and mediaID 12 give
                    // "userid/7/mid/45/mediatid/12".
                    if (mediaID != 0)
                    {
                        url = "userid/" + UserId.ToString() + "/mid/" + moduleIDToCallFor + "/mediatid/" + mediaID;
                    }
                    else
                    {
                        url = "userid/" + UserId.ToString() + "/mid/" + moduleIDToCallFor + "/galleryID/" + galleryID;
                    }
                    
                }
                else
                {
                     url = "userid/" + UserId.ToString() + "/gid/" + galleryID + "/mid/" + moduleIDToCallFor + "/eDNNg/5";
                }
                
            }
            else
            {
                ModuleInfo modinfo = new ModuleInfo();
                var ctl = new ModuleController();
                modinfo = ctl.GetModule(ModuleToOpenGroupDetails);
                if (modinfo != null)
                {
                    moduleIDToCallFor = ModuleToOpenGroupDetails;
                    tabIDToCallFor = modinfo.TabID;
                    
                }
                


                 if (isGravity)
                 {
                     if (mediaID != 0)
                     {
                         // Same path shapes as the profile case, but the group ID goes into the
                         // "userid" segment.
                         url = "userid/" + GroupID.ToString() + "/mid/" + moduleIDToCallFor + "/mediatid/" + mediaID;
                     }
                     else
                     {
                         url = "userid/" + GroupID.ToString() + "/mid/" + moduleIDToCallFor + "/galleryID/" + galleryID;
                     }
                    
                 }
                 else
                 {
                     url = "userid/" + GroupID.ToString() + "/gid/" + galleryID + "/mid/" + moduleIDToCallFor + "/eDNNg/5";
                 }
            }

            // Breaks the path into segments, e.g. "userid/7/mid/45" becomes
            // ["userid","7","mid","45"], which are passed to NavigateURL as its extra parameters.
            string[] result = url.Split("/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            string securitySet;
            // With no kept culture the plain overload is used; otherwise the overload that takes
            // the portal settings and culture builds a language-specific link.
            if (string.IsNullOrEmpty(culture) || culture == portalSettings.DefaultLanguage)
            {
                // The format string gets the media count as {0} and the HTML-encoded gallery name
                // as {1}. The URL is followed by a literal "/> and "</a>", so the localized
                // strings must supply the rest of the anchor markup around it.
                journalItem.Summary += " " + String.Format(Localization.GetString("addmediaposted", Resources.SharedResources.ResourceFile), numberOfMedia.ToString(), HttpUtility.HtmlEncode(GalleryName)) + " " +
                                            DotNetNuke.Common.Globals.NavigateURL(tabIDToCallFor, "", result) + @"""/>" + Localization.GetString("addmediaposted2", Resources.SharedResources.ResourceFile) + "</a>";
            }
            else
            {
                journalItem.Summary += " " + String.Format(Localization.GetString("addmediaposted", Resources.SharedResources.ResourceFile), numberOfMedia.ToString(), HttpUtility.HtmlEncode(GalleryName)) + " " +
                                            DotNetNuke.Common.Globals.NavigateURL(tabIDToCallFor, false, portalSettings, "", culture, result) + @"""/>" + Localization.GetString("addmediaposted2", Resources.SharedResources.ResourceFile) + "</a>";
            }
            journalItem.Body += "";
            journalItem.JournalTypeId = 3;
            securitySet = "";
            // Each sharing row contributes at most one letter, checked in the order E, F, O, G.
            // The collected letters are then reduced to one by the same order. For example, rows
            // containing "F" and "G" give "FG", which becomes "F". No rows, or rows matching no
            // letter, give "E".
            DataSet sharingData = DataAcess.SelectGallerySharing(galleryID);
            if (sharingData.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow row in sharingData.Tables[0].Rows)
                {
                    if (row["DisplayName"].ToString().Contains("E"))
                    {
                        securitySet += "E";
                    }
                    else if (row["DisplayName"].ToString().Contains("F"))
                    {
                        securitySet += "F";
                    }
                    else if (row["DisplayName"].ToString().Contains("O"))
                    {
                        securitySet += "O";
                    }
                    else if (row["DisplayName"].ToString().Contains("G"))
                    {
                        securitySet += "G";
                    }
                }
                if (securitySet.Contains("E"))
                {
                    securitySet = "E";
                }
                else if (securitySet.Contains("F"))
                {
                    securitySet = "F";
                }
                else if (securitySet.Contains("O"))
                {
                    securitySet = "O";
                }
                else if (securitySet.Contains("G"))
                {
                    securitySet = "G";
                }
                else
                {
                    securitySet = "E";
                }
            }
            else
            {
                securitySet = "E";
            }
            // The sharing data is only needed to compute securitySet, so it is released before the
            // save.
            sharingData.Dispose();
            journalItem.SecuritySet = securitySet;
            // The item is saved with the caller's TabId, even when the link points at a different
            // tab.
            DotNetNuke.Framework.ServiceLocator<DotNetNuke.Services.Journal.IJournalController, DotNetNuke.Services.Journal.JournalController>.Instance.SaveJournalItem(journalItem, TabId);

        }

        /// <summary>
        /// Same flow as PostImageInfoToJournal, but it takes no media count and sets no title or
        /// description on the item. In gravity mode the link always uses PictureID, with no
        /// gallery-level fallback.
        /// </summary>
        public static void PostVideoInfoToJournal(PortalSettings portalSettings, int ModuleId, int TabId, int UserId, int ModuleToOpenDetails, int ModuleToOpenGroupDetails,
                            string journalImageLink, int GroupID, int PictureID, int GalleryID, string GalleryName, Boolean isGravity)
        {

            var appPath = HttpContext.Current.Request.ApplicationPath;
            if (appPath.Length > 1)
                appPath += "/";
            string culture = string.Empty;
            string canonLink = "";
            if ((HttpContext.Current.Request["language"] != null) && (HttpContext.Current.Request["language"] != portalSettings.DefaultLanguage))
            {
                var cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures);
                if (cultures.Any(c => c.Name == HttpContext.Current.Request["language"].ToString()))
                {
                    culture = HttpContext.Current.Request["language"];
                    canonLink = appPath + "default.aspx?language=" + culture + "#!/Photo/";
                }
                else
                {
                    canonLink = appPath + "default.aspx#!/Photo/";
                }
            }
            else
            {
                canonLink = appPath + "default.aspx#!/Photo/";
            }
            
            JournalItem journalItem = new JournalItem();
            journalItem.PortalId = portalSettings.PortalId;
            journalItem.UserId = UserId;
            if (GroupID == 0) //user media
            {
                journalItem.ProfileId = UserId;
            }
            else
            {
                // Unlike the image method, group posts here also record the user as the profile.
                journalItem.ProfileId = UserId;
                journalItem.SocialGroupId = GroupID;
            }
            
            ItemData idata = new ItemData();
            idata.Url = journalImageLink;
            journalItem.ItemData = idata;
            journalItem.DateCreated = System.DateTime.Now;
            var tabIDToCallFor = TabId;
            var moduleIDToCallFor = ModuleId;
            journalItem.ItemData.Url = journalImageLink;
            journalItem.ItemData.ImageUrl = journalImageLink;

            string url = "";
            if (GroupID == 0)
            {
                DotNetNuke.Entities.Modules.ModuleController ctl = new DotNetNuke.Entities.Modules.ModuleController();
                DotNetNuke.Entities.Modules.ModuleInfo modinfo = new DotNetNuke.Entities.Modules.ModuleInfo();
                modinfo = ctl.GetModule(ModuleToOpenDetails);
                if (modinfo != null)
                {
                    moduleIDToCallFor = ModuleToOpenDetails;
                    tabIDToCallFor = modinfo.TabID;
                }

                // PictureID is used even when it is zero, so there is no switch to a gallery link.
                if (isGravity)
                {
                    url = "userid/" + UserId.ToString() + "/mid/" + moduleIDToCallFor + "/mediatid/" + PictureID;
                }
                else
                {
                    url = "userid/" + UserId.ToString() + "/gid/" + GalleryID + "/mid/" + moduleIDToCallFor + "/eDNNg/5";
                }
                
            }
            else
            {
                DotNetNuke.Entities.Modules.ModuleController ctl = new DotNetNuke.Entities.Modules.ModuleController();
                DotNetNuke.Entities.Modules.ModuleInfo modinfo = new DotNetNuke.Entities.Modules.ModuleInfo();
                modinfo = ctl.GetModule(ModuleToOpenGroupDetails);
                if (modinfo != null)
                {
                    moduleIDToCallFor = ModuleToOpenGroupDetails;
                    tabIDToCallFor = modinfo.TabID;
                }
                

                if (isGravity)
                {
                    url = "userid/" + GroupID.ToString() + "/mid/" + moduleIDToCallFor + "/mediatid/" + PictureID;
                }
                else
                {
                    url = "userid/" + GroupID.ToString() + "/gid/" + GalleryID + "/mid/" + moduleIDToCallFor + "/eDNNg/5";
                }
            }
            
            string[] result = url.Split("/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            string securitySet;
            if (string.IsNullOrEmpty(culture) || culture == portalSettings.DefaultLanguage)
            {
                // This format string receives only the HTML-encoded gallery name, as {0}. The
                // anchor closing follows the same pattern as in the image method.
                journalItem.Summary += " " + String.Format(Localization.GetString("addmediaposted1", Resources.SharedResources.ResourceFile), HttpUtility.HtmlEncode(GalleryName)) + " " +
                                           DotNetNuke.Common.Globals.NavigateURL(tabIDToCallFor, "", result) + @"""/>" + Localization.GetString("addmediaposted2", Resources.SharedResources.ResourceFile) + "</a>";
            }
            else
            {
                journalItem.Summary += " " + String.Format(Localization.GetString("addmediaposted1", Resources.SharedResources.ResourceFile), HttpUtility.HtmlEncode(GalleryName)) + " " +
                                           DotNetNuke.Common.Globals.NavigateURL(tabIDToCallFor, false, portalSettings, "", culture, result) + @"""/>" + Localization.GetString("addmediaposted2", Resources.SharedResources.ResourceFile) + "</a>";
            }
            journalItem.Body += "";
            journalItem.JournalTypeId = 3;
            DataSet sharingData = DataAcess.SelectGallerySharing(GalleryID);
            // Starts at "E", and the first row that contains any of E, F, O or G decides the
            // result and ends the loop. Rows without those letters are skipped. So rows "G" then
            // "E" give "G" here, whereas the image method would give "E".
            string sharingSecuritySet = "E";
            foreach (DataRow row in sharingData.Tables[0].Rows)
            {
                if (row["DisplayName"].ToString().Contains("E"))
                {
                    break;
                }
                else if (row["DisplayName"].ToString().Contains("F"))
                {
                    sharingSecuritySet = "F";
                    break;
                }
                else if (row["DisplayName"].ToString().Contains("O"))
                {
                    sharingSecuritySet = "O";
                    break;
                }
                else if (row["DisplayName"].ToString().Contains("G"))
                {
                    sharingSecuritySet = "G";
                    break;
                }
            }

            sharingData.Dispose();
            // The journal item receives the letter chosen by the loop, or "E" when no row matched.
            securitySet = sharingSecuritySet;
            journalItem.SecuritySet = securitySet;
            DotNetNuke.Framework.ServiceLocator<DotNetNuke.Services.Journal.IJournalController, DotNetNuke.Services.Journal.JournalController>.Instance.SaveJournalItem(journalItem, TabId);

        }

    }
}
