/*
 * Builds search index entries for a gallery module, upgrades its stored settings once for one
 * version, and exports and imports its configuration as XML. Each entry point works with one of
 * three storage layouts: GravityGallery settings are tried first, then PortfolioPro settings, then
 * per-gallery rows plus a settings file on disk. A layout counts as present only when its settings
 * lookup returns a nonzero ModuleID. Export writes a LanraVexGallery document, and import picks
 * its branch from whichever child of GalleryData has content. Gallery and category links, role
 * permissions and thumbnails are only restored when the GUID in the document matches the current
 * portal's GUID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Web.Hosting;
using System.Web;
using System.Xml;
using System.IO;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Search;
using System.Xml.Serialization;

namespace LanraVex.Modules.LanraVexGallery
{

    #region ISearchable and IPortable Implementations existing under LanraVex Gallery

    /// <summary>
    /// Implements the framework's upgrade, search and portability contracts. The class holds no
    /// fields, so every call works only from its arguments and what it loads from the database, the
    /// portal context or disk.
    /// </summary>
    public class LanraVexGalleryController : IUpgradeable, ISearchable, IPortable
    {


        #region Constructors

        /// <summary>
        /// There is no state to set up, so the constructor is empty.
        /// </summary>
        public LanraVexGalleryController()
        { }

        #endregion Constructors


        #region Update


        /// <summary>
        /// Acts only when the passed version string is exactly "06" and RunUpdateCheck returns true
        /// for it. Any other version returns straight away with the same empty result, so calling
        /// it repeatedly for other versions has no effect.
        /// </summary>
        public string UpgradeModule(string Version)
        {
            if (Version == "06") { 
                // RunUpdateCheck decides whether the work below runs at all. SaveFinisheadUpdate
                // is called at the end of this block, so the same gate is expected to be passed
                // only once.
                if (LanraVex.Modules.LanraVexGallery.DataAcess.RunUpdateCheck(Version) == true)
                {
                    // Any exception from the settings insert is swallowed. The update is then
                    // still passed to SaveFinisheadUpdate below, even if the insert itself failed.
                    try
                    {
                        LanraVex.Modules.LanraVexGallery.DataAcess.InsertUpdateSettingsData(8, "Default");
                    }
                    catch
                    { 
                    }                    
                    // Runs after the insert attempt whatever its outcome, because the empty catch
                    // above lets control fall through to here.
                    LanraVex.Modules.LanraVexGallery.DataAcess.SaveFinisheadUpdate(Version);
                }

            }
           
            return "";
        }

        #region Search Implementation

        /// <summary>
        /// Explicit interface implementation, so it is reachable only through ISearchable. It
        /// returns one SearchItemInfo per media item in the default language, plus one per item for
        /// each other portal language. Keys have the form PictureID:ModuleID, with ":language"
        /// added for translations, so translated entries never share a key with the
        /// default-language entry. An empty collection comes back when none of the three layouts
        /// yields any rows.
        /// </summary>
        DotNetNuke.Services.Search.SearchItemInfoCollection DotNetNuke.Entities.Modules.ISearchable.GetSearchItems(DotNetNuke.Entities.Modules.ModuleInfo ModInfo)
        {
            // Every branch below adds to this one collection, and the method returns it at the
            // end.
            SearchItemInfoCollection searchItems = new SearchItemInfoCollection();
            int portalId = ModInfo.PortalID;
            int moduleid = ModInfo.ModuleID;

            // GravityGallery layout check. A ModuleID of 0 in the loaded settings means this
            // module has no Gravity settings, which sends control to the PortfolioPro and legacy
            // branches in the else part.
            GravityGallerySettings lbsetting = GravityGalleryDataDB.LoadSettings(moduleid);
            if (lbsetting.ModuleID != 0)
            {
                List<GalleryMedia> resultMedia;
                lbsetting.NumberOfItemsListItemsPerPage = Int32.MaxValue;
                // The empty language argument loads the default-language media. The loop over the
                // languages table further down makes the same call with each other language's
                // short name, and passes the same thumbnail, sort and comment settings.
                resultMedia = GravityGalleryDataDB.LoadMediaByModuleIDWithoutPermissions(portalId, moduleid, lbsetting.ItemsListThumbnailWidth, lbsetting.ItemsListThumbnailHeight, lbsetting.Resizing, "", lbsetting.CategoryDisplayAllGalleries, lbsetting.ItemsListNumberOfCommentsToDisplay, lbsetting.ListItemsSorting, lbsetting.ListItemsSortingDirection);

                foreach (GalleryMedia media in resultMedia)
                {
                    // add the search item
                    string descriptionSerch = HttpUtility.HtmlDecode(media.Description);
                    // The HTML is decoded first, so encoded markup such as "&lt;b&gt;" becomes a
                    // real tag and is then removed. The lazy pattern removes each span from "<" to
                    // the nearest ">", even across newlines. For example, "<b>Sun</b>set" becomes
                    // "Sunset".
                    descriptionSerch = System.Text.RegularExpressions.Regex.Replace(descriptionSerch, @"<(.|\n)*?>", string.Empty); // strip html tags
                    // Only the platform newline sequence is replaced with a space; a lone
                    // line-feed that is not part of that sequence stays in the text.
                    descriptionSerch = descriptionSerch.Replace(Environment.NewLine, " ");

                    //titlu
                    string titleSerch = media.Title;
                    // An item without a title falls back to its gallery name. The translated loop
                    // below falls back to the module title instead.
                    if (String.IsNullOrEmpty(titleSerch))
                    {
                        titleSerch = media.GalleryName;
                    }


                    // url
                    string sLink = "/Default.aspx?tabid=" + ModInfo.TabID.ToString() + "&LBImageID=" + media.PictureID.ToString();


                    //adaugam titlu
                    SearchItemInfo srcItem = new SearchItemInfo(titleSerch, titleSerch + " " + descriptionSerch, media.UploaderUserID, media.DateUploaded, moduleid, media.PictureID.ToString() + ":" + moduleid.ToString(), " " + titleSerch + " " + descriptionSerch + " ", sLink, -1);
                    // The item just built has title + description as its description, the uploader
                    // as author, and key PictureID:ModuleID (for example "120:410"). Its content
                    // is padded with a space at each end.
                    searchItems.Add(srcItem);
                }


                //now get all media from gallery for all languages that are not default
                DataSet dsLanguages = new DataSet();
                // The using block disposes the connection. The adapter opens and closes the
                // connection itself during Fill, because it is handed the connection closed.
                using (SqlConnection con = ConnectionManager.GetDBConnection())
                {
                    // The table name is prefixed with the installation's object qualifier, and the
                    // portal id is bound as a parameter, not joined into the SQL text.
                    SqlCommand cmd = new SqlCommand("SELECT * FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Languages where PortalId=@PortalId", con);
                    cmd.Parameters.Add("@PortalId",System.Data.SqlDbType.Int).Value=portalId;
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    // Fill stores the rows under the table name "Type". The code below reads them
                    // back by position as Tables[0].
                    da.Fill(dsLanguages, "Type");
                }


                // When the portal has no rows in the languages table, only the default-language
                // items collected above are returned.
                if (dsLanguages.Tables.Count > 0 && dsLanguages.Tables[0].Rows.Count > 0)
                {
                    //get default language
                    DotNetNuke.Entities.Portals.PortalInfo mypd = new DotNetNuke.Entities.Portals.PortalController().GetPortal(portalId);

                    foreach (DataRow dr in dsLanguages.Tables[0].Rows)
                    {
                        // This is an exact, case-sensitive string comparison with the portal's
                        // default language. A row whose short name equals it is skipped, because
                        // the loop above already indexed that language.
                        if (dr["LanguageShortName"].ToString() != mypd.DefaultLanguage)
                        {
                            // get the data for the gallery in that language
                            List<GalleryMedia> resultMediaL;
                            // The same load as the default-language call, except that the language
                            // short name from the current row is passed.
                            resultMediaL = GravityGalleryDataDB.LoadMediaByModuleIDWithoutPermissions(portalId, moduleid, lbsetting.ItemsListThumbnailWidth, lbsetting.ItemsListThumbnailHeight, lbsetting.Resizing, dr["LanguageShortName"].ToString(), lbsetting.CategoryDisplayAllGalleries, lbsetting.ItemsListNumberOfCommentsToDisplay, lbsetting.ListItemsSorting, lbsetting.ListItemsSortingDirection);
                            foreach (GalleryMedia media in resultMediaL)
                            {
                                // add the search item
                                string descriptionSerch = HttpUtility.HtmlDecode(media.Description);
                                descriptionSerch = System.Text.RegularExpressions.Regex.Replace(descriptionSerch, @"<(.|\n)*?>", string.Empty); // strip html tags
                                descriptionSerch = descriptionSerch.Replace(Environment.NewLine, " ");

                                //titlu
                                string titleSerch = media.Title;
                                if (String.IsNullOrEmpty(titleSerch))
                                {
                                    // For translated items, an empty title falls back to the
                                    // module title, not the gallery name.
                                    titleSerch = ModInfo.ModuleTitle;
                                }


                                // url
                                string sLink = "/Default.aspx?tabid=" + ModInfo.TabID.ToString() + "&LBImageID=" + media.PictureID.ToString();


                                //adaugam titlu
                                SearchItemInfo srcItem = new SearchItemInfo(titleSerch, titleSerch + " " + descriptionSerch, media.UploaderUserID, media.DateUploaded, moduleid, media.PictureID.ToString() + ":" + moduleid.ToString() + ":" +  dr["LanguageShortName"].ToString(), " " + titleSerch + " " + descriptionSerch + " ", sLink, -1);
                                Random randomHitems = new Random(media.PictureID);
                                // The key of each translated item carries the language as a third
                                // part. For example, "120:410:de-DE" sits beside "120:410" from
                                // the default loop.
                                searchItems.Add(srcItem);
                            }
                        }
                    }
                }
               

            }
            else
            {

                // PortfolioPro layout check, used only when no Gravity settings exist. The same
                // zero-ModuleID convention applies.
                PortfolioProController objP = new PortfolioProController();
                PortfolioProSettings PPsettings = objP.LoadSettings(portalId, moduleid);

                if (PPsettings.ModuleID != 0)
                {
                    List<GalleryMedia> resultMedia = new List<GalleryMedia>();
                    List<GalleryInfo> resulttt = new List<GalleryInfo>();
                    // With nested galleries, media are loaded through the nested-gallery lookup by
                    // category. Otherwise they come from the single configured GalleryID. The sort
                    // argument is the field and direction joined by a space, for example "Title"
                    // and "ASC" give "Title ASC".
                    if (PPsettings.DisplayNestedGalleries == true)
                    {
                        resultMedia = objP.LoadMediaByNestedGaleries(portalId, moduleid, "", PPsettings.MediaSorting + " " + PPsettings.MediaSortingAscType, 1, 10000, PPsettings.DisplayAllNestedGalleries, PPsettings.CategoryID);
                    }
                    else
                    {
                        resultMedia = objP.LoadMediaByGalleryID(portalId, PPsettings.GalleryID, "", PPsettings.MediaSorting + " " + PPsettings.MediaSortingAscType, 1, 10000);
                    }

                    // Any exception while building these items is swallowed. Items added before
                    // the failure stay in the collection and are returned.
                    try
                    {

                        foreach (GalleryMedia media in resultMedia)
                        {
                            // add the search item
                            string descriptionserch = HttpUtility.HtmlDecode(media.Description);
                            descriptionserch = System.Text.RegularExpressions.Regex.Replace(descriptionserch, @"<(.|\n)*?>", string.Empty); // strip html tags
                            descriptionserch = descriptionserch.Replace(Environment.NewLine, " ");

                            //titlu
                            string titleserch = media.Title;
                            if (String.IsNullOrEmpty(titleserch))
                            {
                                titleserch = media.GalleryName;
                            }


                            // url
                            string sLink = "/Default.aspx?LBImageID=" + media.PictureID.ToString();


                            //adaugam titlul
                            SearchItemInfo srcItem = new SearchItemInfo(titleserch, titleserch + " " + descriptionserch, media.UploaderUserID, media.DateUploaded, moduleid, media.PictureID.ToString() + ":" + moduleid.ToString(), " " + titleserch + " " + descriptionserch + " ", sLink, -1);
                            searchItems.Add(srcItem);
                        }
                    }
                    catch { }

                }
                else
                {
                    //do the old search
                    DataSet ds = DataAcess.GetModuleGalleryInfo(moduleid);
                    //first get the default language
                    DotNetNuke.Entities.Portals.PortalInfo myPortalInfo = new DotNetNuke.Entities.Portals.PortalController().GetPortal(portalId);

                    //now get the installed languages
                    DataSet dslanguagesOld = new DataSet();
                    // Legacy layout: the galleries come from GetModuleGalleryInfo, and the
                    // portal's languages are read the same way as in the Gravity branch. Both are
                    // used in the nested loops below.
                    using (SqlConnection con = ConnectionManager.GetDBConnection())
                    {
                        SqlCommand cmd = new SqlCommand("SELECT * FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Languages where PortalId=@PortalId", con);
                        cmd.Parameters.Add("@PortalId", System.Data.SqlDbType.Int).Value = portalId;
                        SqlDataAdapter da = new SqlDataAdapter(cmd);
                        da.Fill(dslanguagesOld, "Type");
                    }
                    //walk through the galleries


                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        // Gallery rows are read by position: column 1 holds the gallery id passed
                        // here, and column 2 holds the display type name that chooses the link
                        // format below.
                        DataSet dsitems = DataAcess.GetGallerySerchDataByGalleryID(Convert.ToInt32(dr.ItemArray[1]));
                        //get gallery items
                        foreach (DataRow drw in dsitems.Tables[0].Rows)
                        {
                            // Item rows are read by position as well: 0 is the item id, 1 the
                            // title, 2 the description, 3 the uploader id and 5 the upload date.
                            string descriptionserch = HttpUtility.HtmlDecode(drw.ItemArray[2].ToString());
                            descriptionserch = System.Text.RegularExpressions.Regex.Replace(descriptionserch, @"<(.|\n)*?>", string.Empty); // strip html tags
                            descriptionserch = descriptionserch.Replace(Environment.NewLine, " ");
                            //titlu
                            string titleserch = drw.ItemArray[1].ToString();
                            // An empty title falls back to the module title.
                            if (titleserch == "")
                            {
                                titleserch = ModInfo.ModuleTitle;
                            }
                            //url
                            DateTime datapostat = DateTime.UtcNow;
                            // If the date column cannot be converted (for example it holds DBNull
                            // or an unparsable value), the error is swallowed and the item keeps
                            // the current UTC time as its date.
                            try
                            {
                                datapostat = Convert.ToDateTime(drw.ItemArray[5]);
                            }
                            catch
                            {
                            }


                            // The link stays empty for any display type that none of the three
                            // lists below names.
                            string sLink = "";

                            // These display types get a link to the page and module only, with no
                            // item id.
                            if (dr.ItemArray[2].ToString() == "DisplayTypeChameleon" || dr.ItemArray[2].ToString() == "Portfolio" || dr.ItemArray[2].ToString() == "LightBox" || dr.ItemArray[2].ToString() == "AudioGallery" || dr.ItemArray[2].ToString() == "ImageViewer" || dr.ItemArray[2].ToString() == "ImageViewer" || dr.ItemArray[2].ToString() == "SlideShowWithThumbnails" || dr.ItemArray[2].ToString() == "SlideShow")
                            {
                                sLink = @"/Default.aspx?tabid=" + ModInfo.TabID.ToString() + @"&ModuleID=" + moduleid.ToString();
                            }
                            else if (dr.ItemArray[2].ToString() == "SlideShow3" || dr.ItemArray[2].ToString() == "SlideShow2")
                            {
                                // For SlideShow2 and SlideShow3 the item id goes into the Photo
                                // parameter.
                                sLink = "/Default.aspx?tabid=" + ModInfo.TabID.ToString() + "&ModuleID=" + moduleid.ToString() + "&Photo=" + drw.ItemArray[0].ToString() + "&ModuleID=" + moduleid.ToString();
                            }
                            else if (dr.ItemArray[2].ToString() == "FullScreenSlideShow" || dr.ItemArray[2].ToString() == "ImageSlider" || dr.ItemArray[2].ToString() == "FilmStrip" || dr.ItemArray[2].ToString() == "AudioSlideShow" || dr.ItemArray[2].ToString() == "VideoGallery")
                            {
                                // These display types also link only to the page and module, the
                                // same as the first group.
                                sLink = @"/Default.aspx?tabid=" + ModInfo.TabID.ToString() + @"&ModuleID=" + moduleid.ToString();
                            }

                            //adaugam titlul
                            SearchItemInfo SrcItem = new SearchItemInfo(titleserch, titleserch + " " + descriptionserch, Convert.ToInt32(drw.ItemArray[3].ToString()), datapostat, ModInfo.ModuleID, drw.ItemArray[0].ToString() + ":" + moduleid.ToString(), " " + titleserch + " " + descriptionserch + " ", sLink, -1);
                            // The uploader column is converted with Convert.ToInt32 on its string.
                            // A non-numeric value throws here, and nothing in this legacy path
                            // catches it, so the exception leaves GetSearchItems.
                            searchItems.Add(SrcItem);


                        }
                        // Each gallery's item set is disposed as soon as its rows have been
                        // indexed, before the translations for that gallery are loaded.
                        dsitems.Dispose();


                        //now get the data for all translated galleries

                        if (dslanguagesOld.Tables.Count > 0 && dslanguagesOld.Tables[0].Rows.Count > 0)
                        {
                            // For every gallery, each non-default language triggers one more
                            // query. A gallery in a portal with three non-default languages is
                            // therefore queried four times in total.
                            foreach (DataRow drLanguage in dslanguagesOld.Tables[0].Rows)
                            {
                                // The same exact comparison with the default language as in the
                                // Gravity branch decides which languages are loaded again.
                                if (drLanguage["LanguageShortName"].ToString() != myPortalInfo.DefaultLanguage)
                                {
                                    //get the gallery items
                                    DataSet dsitemstanslated = DataAcess.GetGallerySerchDataByGalleryIDAndLanguage(Convert.ToInt32(dr.ItemArray[1]), drLanguage["LanguageShortName"].ToString());
                                    // Translated rows use the same column positions as the default
                                    // rows above.
                                    foreach (DataRow drw in dsitemstanslated.Tables[0].Rows)
                                    {
                                        string descriptionserch = HttpUtility.HtmlDecode(drw.ItemArray[2].ToString());
                                        descriptionserch = System.Text.RegularExpressions.Regex.Replace(descriptionserch, @"<(.|\n)*?>", string.Empty); // strip html tags
                                        descriptionserch = descriptionserch.Replace(Environment.NewLine, " ");
                                        //titlu
                                        string titleserch = drw.ItemArray[1].ToString();
                                        if (titleserch == "")
                                        {
                                            titleserch = ModInfo.ModuleTitle;
                                        }
                                        //url
                                        DateTime datapostat = DateTime.UtcNow;
                                        try
                                        {
                                            // A conversion failure keeps the current UTC time, the
                                            // same as for default-language rows.
                                            datapostat = Convert.ToDateTime(drw.ItemArray[5]);
                                        }
                                        catch
                                        {
                                        }


                                        string sLink = "";

                                        if (dr.ItemArray[2].ToString() == "DisplayTypeChameleon" || dr.ItemArray[2].ToString() == "Portfolio" || dr.ItemArray[2].ToString() == "LightBox" || dr.ItemArray[2].ToString() == "AudioGallery" || dr.ItemArray[2].ToString() == "ImageViewer" || dr.ItemArray[2].ToString() == "ImageViewer" || dr.ItemArray[2].ToString() == "SlideShowWithThumbnails" || dr.ItemArray[2].ToString() == "SlideShow")
                                        {
                                            sLink = @"/Default.aspx?tabid=" + ModInfo.TabID.ToString() + @"&ModuleID=" + moduleid.ToString();
                                        }
                                        else if (dr.ItemArray[2].ToString() == "SlideShow3" || dr.ItemArray[2].ToString() == "SlideShow2")
                                        {
                                            // SlideShow2 and SlideShow3 again get the item id as
                                            // the Photo parameter, matching the default-language
                                            // links.
                                            sLink = @"/Default.aspx?tabid=" + ModInfo.TabID.ToString() + "&ModuleID=" + moduleid.ToString() + "&Photo=" + drw.ItemArray[0].ToString() + "&ModuleID=" + moduleid.ToString();
                                        }
                                        else if (dr.ItemArray[2].ToString() == "FullScreenSlideShow" || dr.ItemArray[2].ToString() == "ImageSlider" || dr.ItemArray[2].ToString() == "FilmStrip" || dr.ItemArray[2].ToString() == "AudioSlideShow" || dr.ItemArray[2].ToString() == "VideoGallery")
                                        {
                                            sLink = @"/Default.aspx?tabid=" + ModInfo.TabID.ToString() + @"&ModuleID=" + moduleid.ToString();
                                        }

                                        //adaugam titlul
                                        SearchItemInfo SrcItem = new SearchItemInfo(titleserch, titleserch + " " + descriptionserch, Convert.ToInt32(drw.ItemArray[3].ToString()), datapostat, ModInfo.ModuleID, drw.ItemArray[0].ToString() + ":" + moduleid.ToString() + ":" + drLanguage["LanguageShortName"].ToString(), " " + titleserch + " " + descriptionserch + " ", sLink, -1);
                                        // The language short name is appended to the key, so each
                                        // translation is a separate search entry for the same
                                        // item.
                                        searchItems.Add(SrcItem);


                                    }
                                    // The translated set is disposed once its rows are indexed,
                                    // inside the loop over languages.
                                    dsitemstanslated.Dispose();
                                }
                            }
                        }
                    }
                    // The gallery list is disposed only after every gallery and every translation
                    // has been processed.
                    ds.Dispose();
                }
            }




            //return the search items
            return searchItems;
        }

        #endregion


        #region PORTABILITY



        /// <summary>
        /// Returns the module's configuration as an XML string whose root is LanraVexGallery. It
        /// picks the Gravity layout when Gravity settings exist, then PortfolioPro, and otherwise
        /// the settings file on disk. ImportModule chooses its branch from which child of
        /// GalleryData is present: ModuleSettings, GallerySettings, or GalleryData's own text for
        /// the file-based layout.
        /// </summary>
        public string ExportModule(int ModuleID)
        {
            // The current portal's settings supply the portal id and the GUID. The GUID is written
            // into the document so that import can tell whether it runs in the same portal.
            PortalSettings settings = PortalController.GetCurrentPortalSettings();
            StringBuilder sb = new StringBuilder();
            

            //new gallery database driven
            GravityGalleryController gController=new GravityGalleryController();
            GravityGallerySettings gSettings=gController.LoadSettings(ModuleID);
            // A nonzero ModuleID means Gravity settings exist for this module, so the whole
            // document is built from them.
            if (gSettings.ModuleID != 0)
            {
                // The preset builder returns its own StringBuilder, which replaces the empty one.
                // Everything below edits or extends that builder.
                sb = GravityPresetController.CreateGravityPresetXML(settings, gSettings);
                // ImportModule reads <LanraVexGallery><GalleryData>, the settings under ModuleSettings and ModuleSMBSettings,
                // the galleries and categories under GalleriesData, and the portal GUID under <LanraVexGallery><RolesAndPermissionsData>.
                string clicableGalleries = "|";
                // The galleries are joined into a pipe-delimited list that starts and ends with
                // "|". For example, galleries 3 and 7 give "|3|7|", and no galleries leave just
                // "|". Import splits on "|" and drops the empty parts.
                foreach (DataRow rd in DataAcess.GetModuleGalleries(ModuleID).Tables[0].Rows)
                {
                    clicableGalleries = clicableGalleries + rd["GalleryID"].ToString() + "|";
                }
                string clicableCategories = "|";
                foreach (DataRow rd in DataAcess.GetModuleCategories(ModuleID).Tables[0].Rows)
                {
                    clicableCategories = clicableCategories + rd["CategoryID"].ToString() + "|";
                }
                // The wrapper is inserted at the start. Then every tag text ending in
                // "GravityGallerySettings>" or "SmbSettings>" is renamed, both opening and closing
                // tags, so "<GravityGallerySettings>" becomes "<ModuleSettings>" and
                // "</SmbSettings>" becomes "</ModuleSMBSettings>".
                sb.Insert(0, "<LanraVexGallery><GalleryData>").Replace("GravityGallerySettings>", "ModuleSettings>").Replace("SmbSettings>", "ModuleSMBSettings>").Append("<GalleriesData><ClicableGalleries>" + clicableGalleries + "</ClicableGalleries>");
                sb.Append("<ClicableCategories>" + clicableCategories + "</ClicableCategories></GalleriesData></GalleryData>");
                // The root element is closed here, so this branch skips the shared closing append
                // at the end of the else part.
                sb.Append("<RolesAndPermissionsData><NewPortalGUID>" + settings.GUID + "</NewPortalGUID></RolesAndPermissionsData></LanraVexGallery>");
            }
            else
            {
                PortfolioProController pController = new PortfolioProController();
                // PortfolioPro settings are looked up by portal and module, and only used when no
                // Gravity settings were found.
                PortfolioProSettings pSettings = pController.LoadSettings(settings.PortalId, ModuleID);

                if (pSettings.ModuleID != 0) /// only if the preset is a database driven one, else it is a XML driven one
                {
                    sb.Append("<LanraVexGallery>");
                    sb.Append("<GalleryData>");
                    sb.Append("<GallerySettings>");

                    //module settings
                    XmlSerializer serializer = new XmlSerializer(typeof(PortfolioProSettings));
                    // The serialized settings, with their own XML declaration, go in as escaped
                    // text, which the import parses as a document of its own.
                    StringWriter writer = new StringWriter();

                    // Escape turns the markup characters into entities. On import, reading
                    // InnerText of GallerySettings gives back the original markup, which is then
                    // loaded as a separate XmlDocument.
                    serializer.Serialize(writer, pSettings);
                    sb.Append(System.Security.SecurityElement.Escape(writer.ToString()));
                    sb.Append("</GallerySettings>");

                    /// export clickkable galleries
                    sb.Append("<GalleriesData>");
                    // Gallery links are exported only for nested-gallery modules. Otherwise
                    // GalleriesData is written empty.
                    if (pSettings.DisplayNestedGalleries == true)
                    {
                        DataSet clicableGalleries = DataAcess.GetModuleGalleries(ModuleID);
                        string ClicableGalleries = "|";
                        foreach (DataRow rd in clicableGalleries.Tables[0].Rows)
                        {
                            ClicableGalleries = ClicableGalleries + rd["GalleryID"].ToString() + "|";
                        }
                        sb.Append("<ClicableGalleries>" + ClicableGalleries + "</ClicableGalleries>");
                    }
                    sb.Append("</GalleriesData></GalleryData>");

                    /// export roles and permissions
                    sb.Append("<RolesAndPermissionsData>");
                    // The viewer-control settings value is appended without escaping, so whatever
                    // it returns becomes the raw content of RolesPermissions.
                    sb.Append("<RolesPermissions>" + DataAcess.SelectSettingViewerControl(settings.PortalId, ModuleID) + "</RolesPermissions>");
                    sb.Append("<NewPortalGUID>" + settings.GUID + "</NewPortalGUID>");
                    sb.Append("</RolesAndPermissionsData>");
                    /// end export roles and permissions
                }
                else
                {
                    // File-based layout: the settings live in a per-module XML file, not in the
                    // database.
                    sb.Append("<LanraVexGallery>");
                    //module settings
                    XmlDocument doc = new XmlDocument();
                    // The virtual path includes the module id, for example
                    // "/ModuleData/410/GallerySettings.xml", and MapPath turns it into the
                    // physical file path.
                    string modfolder = @"/ModuleData/" + ModuleID.ToString() + @"/GallerySettings.xml";
                    string oFilePath = System.Web.Hosting.HostingEnvironment.MapPath(modfolder);

                    // When the file is missing, no GalleryData element is written. Only the roles
                    // and GUID data below go into the document.
                    if (File.Exists(oFilePath))
                    {
                        sb.Append("<GalleryData>");
                        SSSettings o = new SSSettings();

                        XmlSerializer reader = new XmlSerializer(typeof(SSSettings));
                        using (TextReader tr = new StreamReader(oFilePath))
                        {
                            // The file is deserialized into SSSettings and serialized again. The
                            // exported text therefore holds only the members SSSettings
                            // serializes, not the file's raw contents.
                            o = (SSSettings)reader.Deserialize(tr);
                        }

                        XmlSerializer serializer = new XmlSerializer(typeof(SSSettings));
                        StringWriter writer = new StringWriter();

                        serializer.Serialize(writer, o);
                        // The escaped settings document becomes GalleryData's own text. Import's
                        // file-based branch deserializes GalleryData's InnerText directly.
                        sb.Append(System.Security.SecurityElement.Escape(writer.ToString()));
                        sb.Append("</GalleryData>");


                        /// export smb settings
                        if (o.LightboxSelection == "LightBoxGallery")
                        {
                            // SMB settings are only exported when the lightbox selection is
                            // exactly "LightBoxGallery".
                            SmbSettings ssbsetting = SocialMediaBoxController.GetSmbSettings(settings.PortalId, ModuleID);
                            sb.Append("<ModuleSMBSettings>");

                            XmlSerializer serializer2 = new XmlSerializer(typeof(SmbSettings));
                            StringWriter writer2 = new StringWriter();

                            serializer2.Serialize(writer2, ssbsetting);
                            sb.Append(System.Security.SecurityElement.Escape(writer2.ToString()));
                            sb.Append("</ModuleSMBSettings>");

                            /// export roles and permissions
                            sb.Append("<RolesPermisions>");
                            DataSet ds = PermissionsDB.GetRolePermissionsSettings(settings.PortalId, ModuleID);
                            StringWriter writer3 = new StringWriter();
                            // WriteXml writes the role rows as plain markup, without escaping, so
                            // they appear as child elements.
                            ds.WriteXml(writer3);
                            sb.Append(writer3.ToString());
                            sb.Append("</RolesPermisions>");
                            /// end export roles and permissions
                            
                            writer3.Close();
                            // The two writers created in this block are closed and disposed once
                            // their text has been appended.
                            writer3.Dispose();
                            writer2.Close();
                            writer2.Dispose();
                        }


                        // export settings
                        GalleryModuleSettings gs = DataAcess.GetGalleryModuleSettings(ModuleID);
                        // A ModuleID of 0 means there are no extended module settings. Then
                        // neither ModuleExportSettings nor ModuleExportGalleriesDisplay is
                        // written.
                        if (gs.ModuleID != 0)
                        {
                            sb.Append("<ModuleExportSettings>");
                            XmlSerializer serializer3 = new XmlSerializer(typeof(GalleryModuleSettings));
                            StringWriter writer4 = new StringWriter();

                            serializer3.Serialize(writer4, gs);
                            sb.Append(System.Security.SecurityElement.Escape(writer4.ToString()));
                            sb.Append("</ModuleExportSettings>");

                            //galleryes clicable
                            sb.Append("<ModuleExportGalleriesDisplay>");
                            // The module's categories are written as DataSet XML and then escaped.
                            // Import reads the InnerText of ModuleExportGalleriesDisplay back
                            // through DataSet.ReadXml.
                            DataSet dscat2 = DataAcess.GetModuleCategories(ModuleID);
                            StringWriter writer5 = new StringWriter();
                            dscat2.WriteXml(writer5);
                            sb.Append(System.Security.SecurityElement.Escape(writer5.ToString()));
                            sb.Append("</ModuleExportGalleriesDisplay>");
                        }
                    }

                    // The roles and the portal GUID are written whether or not the settings file
                    // existed, so import can always compare GUIDs.
                    sb.Append("<RolesAndPermissionsData>");
                    sb.Append("<RolesPermissions>" + DataAcess.SelectSettingViewerControl(settings.PortalId, ModuleID) + "</RolesPermissions>");
                    sb.Append("<NewPortalGUID>" + settings.GUID + "</NewPortalGUID>");
                    sb.Append("</RolesAndPermissionsData>");
                }

                // Closes the root for both the PortfolioPro and file-based branches. The Gravity
                // branch closed its own root above.
                sb.Append("</LanraVexGallery>");
            }


            // Any exception from the loads or serializers above is not caught here, so it
            // propagates to the caller.
            return sb.ToString();
        }

        /// <summary>
        /// Restores settings into the target module from the XML made by ExportModule. Every
        /// exception inside the outer try is caught and logged, so work already done before a
        /// failure (saved settings, deleted links) stays in place. Gallery and category links,
        /// permissions and thumbnails are only restored when the document comes from the same
        /// portal.
        /// </summary>
        public void ImportModule(int ModuleID, string Content, string Version, int UserID)
        {
            // The portal settings supply the GUID for the same-portal check, the home directory
            // for thumbnails, and the context for the error log.
            PortalSettings settings = PortalController.GetCurrentPortalSettings();

            try
            {
                ModuleController mController = new ModuleController();
                // Null.NullInteger is passed as the tab id. If no module is found, nothing is
                // imported and no error is logged.
                ModuleInfo mInfo = mController.GetModule(ModuleID, Null.NullInteger);
                if (mInfo != null)
                {
                    // GetContent returns the node named "LanraVexGallery" from the content. Every
                    // lookup below is relative to it.
                    XmlNode xmlGallery = Globals.GetContent(Content, "LanraVexGallery");

                    //xmlnode gallerydata
                    XmlNode xmlData = xmlGallery.SelectSingleNode("GalleryData");
                    // The flag becomes true only when the GUID element exists, has content and
                    // equals the current portal's GUID, for example when a module is exported and
                    // imported within one portal. A missing or empty element leaves it false.
                    bool portalIsSameAsDefaultNode = false;
                    try
                    {
                        // HasChildNodes is true when the element holds text. An empty
                        // NewPortalGUID element therefore counts as missing.
                        if (xmlGallery.SelectSingleNode("RolesAndPermissionsData/NewPortalGUID") != null && xmlGallery.SelectSingleNode("RolesAndPermissionsData/NewPortalGUID").HasChildNodes)
                        {
                            // Export wrote the GUID through string concatenation, which uses
                            // ToString, so a same-portal round trip compares two strings in the
                            // same format.
                            if (settings.GUID.ToString() == xmlGallery.SelectSingleNode("RolesAndPermissionsData/NewPortalGUID").InnerText)
                            {
                                portalIsSameAsDefaultNode = true;
                            }
                        }
                        else
                        {
                            portalIsSameAsDefaultNode = false;
                        }
                    }
                    catch
                    {
                    }

                    /// database driven presets
                    if (xmlData.SelectSingleNode("ModuleSettings") != null && xmlData.SelectSingleNode("ModuleSettings").HasChildNodes)
                    {
                        // Gravity branch, chosen when ModuleSettings has content. Export produced
                        // that element by renaming the Gravity settings tag.
                        XmlNode mySettingsNode = xmlData.SelectSingleNode("ModuleSettings");
                        GravityGalleryController gController = new GravityGalleryController();
                        GravityGallerySettings gSettings = new GravityGallerySettings();

                        //populate settings
                        gSettings = (GravityGallerySettings)DataAcess.FillObjectFromXML(gSettings, mySettingsNode);
                        
                        //change some default settings for portability
                        if (portalIsSameAsDefaultNode == true)
                        {
                            // Importing into the same portal marks the settings as not imported.
                            // Any other portal sets the flag to true in the else branch.
                            gSettings.ImportedModule = false;
                        }
                        else
                        {
                            gSettings.ImportedModule = true;
                        }


                        gSettings.ModuleID = ModuleID;
                        // The target module's id and portal replace the exported ones. The
                        // module's existing category and gallery links are then deleted before
                        // saving, so only links restored below (same portal only) remain.
                        gSettings.PortalID = mInfo.PortalID;
                        //remove clicable galleries
                        gController.DeleteModuleCategories(ModuleID);

                        //remove attached galleries
                        gController.DeleteModuleGalleries(ModuleID);

                        //save settings
                        gController.SaveSetting(gSettings);

                        /// export smb settings
                        if (gSettings.LightboxType == LightBoxType.SocialMediaBox)
                        {
                            // SMB settings are read from GalleryData only when the lightbox type
                            // is SocialMediaBox, and are saved under the target module id.
                            XmlNode myMSMBsettings = xmlData.SelectSingleNode("ModuleSMBSettings");
                            SmbSettings mySmbsettings = new SmbSettings();
                            mySmbsettings = (SmbSettings)DataAcess.FillObjectFromXML(mySmbsettings, myMSMBsettings);
                            mySmbsettings.ModuleID = ModuleID;
                            // The target module id is set just before saving, so the exported
                            // module id is not kept.
                            SocialMediaBoxController.InsertUpdateSMBSettings(mySmbsettings);
                        }

                        /// export roles and permissions
                        if (portalIsSameAsDefaultNode == true)
                        {
                            gSettings.ImportedModule = false;

                            /// copy clicable galleries
                            if (xmlData.SelectSingleNode("GalleriesData/ClicableGalleries") != null && xmlData.SelectSingleNode("GalleriesData/ClicableGalleries").HasChildNodes)
                            {
                                // The pipe-delimited list from export, for example "|3|7|", splits
                                // into "3" and "7". RemoveEmptyEntries drops the empty ends.
                                string clGalleries = xmlData.SelectSingleNode("GalleriesData/ClicableGalleries").InnerText;

                                // The separator string becomes a one-character array, so the split
                                // runs on "|" alone.
                                string[] splittedGalleries = clGalleries.Split('|'.ToString().ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                                foreach (string s in splittedGalleries)
                                {
                                    try
                                    {
                                        // Each id is saved separately. A non-numeric id or a
                                        // failed save is skipped without stopping the rest.
                                        gController.SaveModuleGallery(ModuleID, Convert.ToInt32(s));
                                    }
                                    catch
                                    {
                                    }
                                }
                            }

                            /// copy clicable categories
                            if (xmlData.SelectSingleNode("GalleriesData/ClicableCategories") != null && xmlData.SelectSingleNode("GalleriesData/ClicableCategories").HasChildNodes)
                            {
                                string clCategories = xmlData.SelectSingleNode("GalleriesData/ClicableCategories").InnerText;

                                // The categories are split the same way as the galleries above.
                                string[] splittedCategories = clCategories.Split('|'.ToString().ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                foreach (string s in splittedCategories)
                                {
                                    try
                                    {
                                        // Categories are saved one by one, and failures are
                                        // swallowed the same way as for galleries.
                                        gController.SaveModuleCategory(ModuleID, Convert.ToInt32(s));
                                    }
                                    catch
                                    {
                                    }
                                }

                            }


                            // copy roles
                            DataSet dsR = new DataSet();
                            XmlNode myRolesNode = xmlData.SelectSingleNode("RolesAndPermissionsData/RolesPermissions");
                            StringReader rolesReader = new StringReader(myRolesNode.InnerXml);
                            // DataSet.ReadXml builds the tables from the node's inner markup. The
                            // rows are then read from Tables[0].
                            dsR.ReadXml(rolesReader);
                            rolesReader.Close();
                            rolesReader.Dispose();
                            foreach (DataRow dr in dsR.Tables[0].Rows)
                            {
                                int nr = 0;
                                // A numeric RoleId is used as it is. Otherwise, only a row named
                                // "All Users" is imported, under role id -1. Any other non-numeric
                                // row is ignored.
                                if (int.TryParse(dr["RoleId"].ToString(), out nr))
                                {
                                    try
                                    {
                                        // The ten permission columns are converted one by one with
                                        // ConvertToBoolean and passed in this fixed order. A
                                        // failure for one role is swallowed, and the loop goes on.
                                        PermissionsDB.InsertUpdateRolesPermisionSettings(nr, ModuleID, DataAcess.ConvertToBoolean(dr["ViewImages"].ToString()), DataAcess.ConvertToBoolean(dr["Download"].ToString()), DataAcess.ConvertToBoolean(dr["UploadImages"].ToString()), DataAcess.ConvertToBoolean(dr["ViewOtherUploadedImages"].ToString()), DataAcess.ConvertToBoolean(dr["DeleteImages"].ToString()), DataAcess.ConvertToBoolean(dr["DeleteOtherUploadedImages"].ToString()), DataAcess.ConvertToBoolean(dr["Comment"].ToString()), DataAcess.ConvertToBoolean(dr["DeleteOtherComments"].ToString()), DataAcess.ConvertToBoolean(dr["AddInRating"].ToString()), DataAcess.ConvertToBoolean(dr["EditImages"].ToString()));
                                    }
                                    catch
                                    {
                                    }
                                }
                                else if (dr["RoleName"].ToString() == "All Users")
                                {
                                    try
                                    {
                                        // The "All Users" row uses the same ten columns as a
                                        // numbered role, stored under role id -1.
                                        PermissionsDB.InsertUpdateRolesPermisionSettings(-1, ModuleID, DataAcess.ConvertToBoolean(dr["ViewImages"].ToString()), DataAcess.ConvertToBoolean(dr["Download"].ToString()), DataAcess.ConvertToBoolean(dr["UploadImages"].ToString()), DataAcess.ConvertToBoolean(dr["ViewOtherUploadedImages"].ToString()), DataAcess.ConvertToBoolean(dr["DeleteImages"].ToString()), DataAcess.ConvertToBoolean(dr["DeleteOtherUploadedImages"].ToString()), DataAcess.ConvertToBoolean(dr["Comment"].ToString()), DataAcess.ConvertToBoolean(dr["DeleteOtherComments"].ToString()), DataAcess.ConvertToBoolean(dr["AddInRating"].ToString()), DataAcess.ConvertToBoolean(dr["EditImages"].ToString()));
                                    }
                                    catch
                                    {
                                    }
                                }
                            }

                        }


                        /// export module extended settings
                        if (xmlGallery.SelectSingleNode("ModuleExportSettings") != null && xmlGallery.SelectSingleNode("ModuleExportSettings").HasChildNodes)
                        {
                            // ModuleExportSettings is read from the root element, not from
                            // GalleryData, and its InnerText is passed on unchanged.
                            DataAcess.InsertUpdateGallerySettings(ModuleID, xmlGallery.SelectSingleNode("ModuleExportSettings").InnerText);
                        }
                    }

                    ///xml driven modules 
                    else if (xmlData.SelectSingleNode("GallerySettings") != null && xmlData.SelectSingleNode("GallerySettings").HasChildNodes)
                    {
                        // PortfolioPro branch, chosen when GallerySettings has content. InnerText
                        // turns the escaped text from export back into markup.
                        string strserializer1 = xmlData.SelectSingleNode("GallerySettings").InnerText;
                        XmlDocument xmlsettings1 = new XmlDocument();
                        // With no resolver, LoadXml does not fetch external resources that the
                        // settings text refers to.
                        xmlsettings1.XmlResolver = null;
                        xmlsettings1.LoadXml(strserializer1);
                        XmlNode mySettingsNode = xmlsettings1.DocumentElement;

                        //populate settings
                        PortfolioProSettings mysetting = new PortfolioProSettings();
                        // The settings are filled from the root element of the parsed document.
                        DataAcess.FillObjectFromXML(mysetting, mySettingsNode);

                        //change some default settings for portability
                        mysetting.ModuleID = ModuleID;
                        // As in the Gravity branch, the target module and portal replace the
                        // exported ids. Existing gallery links are then deleted before the
                        // settings are saved.
                        mysetting.PortalID = mInfo.PortalID;

                        PortfolioProController pController = new PortfolioProController();
                        //remove clicable galleries
                        pController.DeleteModuleGalleries(ModuleID);

                        // Gallery links are restored only within the same portal, and only when
                        // nested galleries are shown without "all nested galleries".
                        if (portalIsSameAsDefaultNode == true)
                        {
                            if (mysetting.DisplayNestedGalleries == true && mysetting.DisplayAllNestedGalleries == false)
                            {
                                /// copy clicable galleries
                                if (xmlData.SelectSingleNode("GalleriesData/ClicableGalleries") != null && xmlData.SelectSingleNode("GalleriesData/ClicableGalleries").HasChildNodes)
                                {
                                    string clGalleries = xmlData.SelectSingleNode("GalleriesData/ClicableGalleries").InnerText;

                                    string[] splittedGalleries = clGalleries.Split('|'.ToString().ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                                    foreach (string s in splittedGalleries)
                                    {
                                        try
                                        {
                                            // Each gallery id is saved separately. Bad ids or
                                            // failed saves are skipped.
                                            pController.SaveModuleGallery(ModuleID, Convert.ToInt32(s));
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }

                            // Thumbnails are generated from the settings object before it is saved
                            // below. This happens only in the same portal.
                            ThumbnailsManager.CreatePortfolioProThumbnails(settings, ModuleID, mysetting, UserID);
                        }
                        else
                        {
                            // For another portal, the module is marked as imported. In the same
                            // portal, it keeps whatever ImportedModule value the XML carried.
                            mysetting.ImportedModule = true;
                        }

                        // The settings are saved after the links and thumbnails, so a failure
                        // above leaves the earlier settings for this module unchanged in storage.
                        pController.SaveSetting(mysetting);



                        /// export module extended settings
                        if (xmlGallery.SelectSingleNode("ModuleExportSettings") != null && xmlGallery.SelectSingleNode("ModuleExportSettings").HasChildNodes)
                        {
                            // The extended settings are stored the same way as in the Gravity
                            // branch.
                            DataAcess.InsertUpdateGallerySettings(ModuleID, xmlGallery.SelectSingleNode("ModuleExportSettings").InnerText);
                        }

                    }

                    ///classic driven presets
                    else
                    {

                        // File-based branch, used when neither ModuleSettings nor GallerySettings
                        // has content. GalleryData's own text is the escaped SSSettings document.
                        SSSettings mySettings = new SSSettings();
                        XmlSerializer serializer = new XmlSerializer(typeof(SSSettings));
                        // Deserialize throws on malformed or empty text, and the outer catch logs
                        // that failure.
                        using (TextReader reader = new StringReader(xmlData.InnerText))
                        {
                            mySettings = (SSSettings)serializer.Deserialize(reader);
                        }

                        //change some default settings for portability
                        if (portalIsSameAsDefaultNode == false)
                        {
                            // For another portal, the gallery id and the imported marker are
                            // cleared, so the source portal's gallery id is not carried over.
                            mySettings.GalleryID = "";
                            mySettings.ImportedModule = "";
                        }


                        /// here import settings

                        //use the same code the settings file uses to write a xml
                        XmlSerializer serializer1 = new System.Xml.Serialization.XmlSerializer(typeof(SSSettings));
                        StreamWriter writer = null;


                        // The settings go to the same per-module file that export reads, for
                        // example "/ModuleData/410/GallerySettings.xml", and any existing file is
                        // overwritten.
                        string ofilePath1 = System.Web.Hosting.HostingEnvironment.MapPath(@"/ModuleData/" + ModuleID.ToString() + @"/GallerySettings.xml");

                        // StreamWriter does not create missing folders. If the module's ModuleData
                        // folder does not exist, it throws, and the outer catch logs the error.
                        writer = new StreamWriter(ofilePath1);
                        serializer1.Serialize(writer, mySettings);
                        writer.Close();

                        // end import settings

                        //insert if db driven
                        //autoupdate
                        if (xmlGallery.SelectSingleNode("ModuleExportSettings") != null && xmlGallery.SelectSingleNode("ModuleExportSettings").HasChildNodes)
                        {
                            // The raw ModuleExportSettings text is stored here. The same node is
                            // parsed again further down and saved through
                            // InsertUpdateGalleryModuleSettings.
                            DataAcess.InsertUpdateGallerySettings(ModuleID, xmlGallery.SelectSingleNode("ModuleExportSettings").InnerText);
                        }

                        /// export smb settings
                        if (mySettings.LightboxSelection == "LightBoxGallery")
                        {

                            // For this layout, ModuleSMBSettings is read from the root element,
                            // where the file-based export writes it.
                            string strserializer1 = xmlGallery.SelectSingleNode("ModuleSMBSettings").InnerText;
                            XmlDocument xmlsettings1 = new XmlDocument();
                            xmlsettings1.XmlResolver = null;
                            xmlsettings1.LoadXml(strserializer1);
                            XmlNode mySettingsNode = xmlsettings1.DocumentElement;

                            //populate settings
                            SmbSettings mysetting = new SmbSettings();
                            DataAcess.FillObjectFromXML(mysetting, mySettingsNode);

                            //change some default settings for portability
                            mysetting.ModuleID = ModuleID;

                            // The SMB settings are saved under the target module id, whatever
                            // portal the document came from.
                            SocialMediaBoxController.InsertUpdateSMBSettings(mysetting);

                            if (portalIsSameAsDefaultNode == true)
                            {
                                // Roles are restored only within the same portal, by loading the
                                // RolesPermissions text into a DataSet.
                                DataSet dsR = new DataSet();
                                XmlNode roles = xmlGallery.SelectSingleNode("RolesAndPermissionsData/RolesPermissions");
                                StringReader sr = new StringReader(roles.InnerText);
                                dsR.ReadXml(sr);
                                sr.Close();
                                sr.Dispose();
                                foreach (DataRow dr in dsR.Tables[0].Rows)
                                {
                                    int nr = 0;
                                    // The rules match the Gravity branch: a numeric RoleId is used
                                    // as it is, and "All Users" maps to -1. Here, though, the last
                                    // three permissions are always saved as false, and exceptions
                                    // are not caught locally.
                                    if (int.TryParse(dr["RoleId"].ToString(), out nr))
                                    {
                                        PermissionsDB.InsertUpdateRolesPermisionSettings(nr, ModuleID, DataAcess.ConvertToBoolean(dr["ViewImages"].ToString()), DataAcess.ConvertToBoolean(dr["Download"].ToString()), DataAcess.ConvertToBoolean(dr["UploadImages"].ToString()), DataAcess.ConvertToBoolean(dr["ViewOtherUploadedImages"].ToString()), DataAcess.ConvertToBoolean(dr["DeleteImages"].ToString()), DataAcess.ConvertToBoolean(dr["DeleteOtherUploadedImages"].ToString()), DataAcess.ConvertToBoolean(dr["Comment"].ToString()), false, false, false);
                                    }
                                    else if (dr["RoleName"].ToString() == "All Users")
                                    {
                                        // "All Users" gets the same seven imported permissions as
                                        // a numbered role, plus the three fixed false values.
                                        PermissionsDB.InsertUpdateRolesPermisionSettings(-1, ModuleID, DataAcess.ConvertToBoolean(dr["ViewImages"].ToString()), DataAcess.ConvertToBoolean(dr["Download"].ToString()), DataAcess.ConvertToBoolean(dr["UploadImages"].ToString()), DataAcess.ConvertToBoolean(dr["ViewOtherUploadedImages"].ToString()), DataAcess.ConvertToBoolean(dr["DeleteImages"].ToString()), DataAcess.ConvertToBoolean(dr["DeleteOtherUploadedImages"].ToString()), DataAcess.ConvertToBoolean(dr["Comment"].ToString()), false, false, false);
                                    }

                                }
                            }
                        }


                        /// export module extended settings
                        if (xmlGallery.SelectSingleNode("ModuleExportSettings") != null && xmlGallery.SelectSingleNode("ModuleExportSettings").HasChildNodes)
                        {
                            // The extended settings text is parsed as a separate document, with
                            // external resources turned off like the other loads above.
                            string strserializer2 = xmlGallery.SelectSingleNode("ModuleExportSettings").InnerText;
                            XmlDocument xmlsettings2 = new XmlDocument();
                            xmlsettings2.XmlResolver = null;
                            xmlsettings2.LoadXml(strserializer2);
                            XmlNode mySettingsNode2 = xmlsettings2.DocumentElement;

                            //populate settings
                            GalleryModuleSettings mysetting = new GalleryModuleSettings();
                            DataAcess.FillObjectFromXML(mysetting, mySettingsNode2);

                            //change some default settings for portability
                            mysetting.ModuleID = ModuleID;
                            // The extended settings are saved under the target module id, whatever
                            // portal the document came from.
                            DataAcess.InsertUpdateGalleryModuleSettings(ModuleID, mysetting);

                            if (portalIsSameAsDefaultNode == true)
                            {
                                // Categories are restored only within the same portal, and only
                                // when export wrote ModuleExportGalleriesDisplay.
                                if (xmlGallery.SelectSingleNode("ModuleExportGalleriesDisplay") != null && xmlGallery.SelectSingleNode("ModuleExportGalleriesDisplay").HasChildNodes)
                                {
                                    DataSet dsR = new DataSet();
                                    XmlNode roles = xmlGallery.SelectSingleNode("ModuleExportGalleriesDisplay");
                                    StringReader sr = new StringReader(roles.InnerText);
                                    dsR.ReadXml(sr);
                                    sr.Close();
                                    sr.Dispose();
                                    // If the text held no table, no categories are inserted.
                                    if (dsR.Tables.Count > 0)
                                    {
                                        foreach (DataRow dr in dsR.Tables[0].Rows)
                                        {

                                            try
                                            {
                                                // Each CategoryId is inserted separately. Conversion
                                                // or insert failures are skipped.
                                                DataAcess.InsertModuleCategory(ModuleID, Convert.ToInt32(dr["CategoryId"]));
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        //recreate the thumbnails only on the default domain
                        if (portalIsSameAsDefaultNode == true)
                        {
                            // Thumbnails are rebuilt only in the same portal, with the generator
                            // chosen by display type. Display types that no case names get no
                            // thumbnail work.
                            switch (mySettings.DisplayType)
                            {
                                case DisplayType.DisplayTypeChameleon:
                                    // The layout counts as responsive for any value other than
                                    // "Fixed". The panel width and height are converted with
                                    // Convert.ToInt32, so a non-numeric value throws and is logged
                                    // by the outer catch.
                                    ThumbnailsManager.CreateChameleonThumbnails(settings, ModuleID, mySettings.FixedResponsiveLayoutTypeSelect != "Fixed", Convert.ToInt32(mySettings.ImapgePanelWidth), Convert.ToInt32(mySettings.ImapgePanelHeight), mySettings, UserID);
                                    break;
                                case DisplayType.FilmStrip:
                                case DisplayType.SlideShowWithThumbnails:
                                    // FilmStrip and SlideShowWithThumbnails fall through to the
                                    // same carousel generator.
                                    ThumbnailsManager.CreateCarouselThumbnails(settings, ModuleID, mySettings, UserID);
                                    break;
                                case DisplayType.ImageSlider:
                                    ThumbnailsManager.CreateImageSliderThumbnails(settings, ModuleID, mySettings, UserID);
                                    break;
                                case DisplayType.AudioGallery:
                                    ThumbnailsManager.CreateAudioGallery2Thumbnails(settings, ModuleID, mySettings, UserID);
                                    break;
                                case DisplayType.FirmImageRotator:
                                    // For this display type, old thumbnails and their stored data
                                    // are deleted and no new thumbnails are made.
                                    ThumbnailsManager.DeletePreviousThumbnails(settings.HomeDirectoryMapPath.ToString(), ModuleID, DisplayType.FirmImageRotator, settings, UserID);
                                    DataAcess.DeleteThumbsData(ModuleID);
                                    break;
                                case DisplayType.FullScreenSlideShow:
                                case DisplayType.VideoGallery:
                                    // FullScreenSlideShow and VideoGallery share the video gallery
                                    // generator.
                                    ThumbnailsManager.CreateVideoGalleryThumbnails(settings, ModuleID, mySettings, UserID);
                                    break;
                                case DisplayType.ArtSlideShow:
                                    // ArtSlideShow also only removes the previous thumbnails and
                                    // their stored data.
                                    ThumbnailsManager.DeletePreviousThumbnails(settings.HomeDirectoryMapPath.ToString(), ModuleID, DisplayType.ArtSlideShow, settings, UserID);
                                    DataAcess.DeleteThumbsData(ModuleID);
                                    break;
                                case DisplayType.AdvancedSlideShow:
                                    ThumbnailsManager.CreateAdvancedSlideShowThumbnails(settings, ModuleID, mySettings, UserID);
                                    break;
                                case DisplayType.SlideShow3:
                                    ThumbnailsManager.CreateSlideShow3Thumbnails(settings, ModuleID, mySettings, UserID);
                                    break;
                                case DisplayType.SlideShow2:
                                    ThumbnailsManager.CreateSlideShow2Thumbnails(settings, ModuleID, mySettings, UserID);
                                    break;
                                case DisplayType.SlideShowMediaNavigator:
                                    ThumbnailsManager.CreateSlideShowWithThumbnails(settings, ModuleID, mySettings, UserID);
                                    break;
                                case DisplayType.SlideShow:
                                    ThumbnailsManager.CreateSlideShowThumbnails(settings, ModuleID, mySettings, UserID);
                                    break;
                                case DisplayType.Portfolio:
                                    ThumbnailsManager.CreatePortfolioThumbnails(settings, ModuleID, mySettings, UserID);
                                    break;

                                case DisplayType.LightBox:
                                case DisplayType.ImageViewer:
                                    // LightBox and ImageViewer share one generator, which is
                                    // called with its extra flag set to true.
                                    ThumbnailsManager.CreateLightBoxThumbnails(settings, ModuleID, mySettings, UserID, true);
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the import is logged with this caption and code, and nothing is
                // rethrown, so the caller sees the import as finished.
                DataAcess.LogException(ex, "Gallery Import Error", 1, settings);
            }
        }


        #endregion

        #endregion

   }
  
    #endregion
}
