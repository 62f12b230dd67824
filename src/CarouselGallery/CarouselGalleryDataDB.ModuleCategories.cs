/*
 * Reads gallery categories for a module or a portal from SQL Server and maps the rows into
 * CategoryInfo objects. Each method gets a connection from ConnectionManager, puts the object
 * qualifier in front of every table name and binds its inputs as SQL parameters. The paged loader
 * sends one batch with two statements. The first returns one page of categories with a thumbnail
 * media row, whose journal likes are then read through JournalController. The second counts every
 * matching category. The other methods return a plain category list or a count of modules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using DotNetNuke.Services.Journal;
using DotNetNuke.Security.Roles;
using DotNetNuke.Framework;



namespace LanraVex.Modules.LanraVexGallery.CarouselGallery
{
    /// <summary>
    /// LanraVex Gallery
    /// <para>Description: Carousel Gallery Data Provider. This class provide data persistance for Carousel gallery</para>
    /// </summary>
    public partial class CarouselGalleryDataDB : IRequiresSessionState
    {
        /// <summary>
        /// Returns one page of categories and the total number of categories. Page is 1-based. For
        /// example, Page 3 with PageSize 10 asks for rows 21 to 30. Page 0 gives the range -9 to 0,
        /// so no category comes back, although the total is still counted. The three DNN id and
        /// flag inputs decide which JOIN and WHERE clauses are spliced into the SQL text, so the
        /// same call can build different queries.
        /// </summary>
        public static CategoryInfoPaggingResults LoadModuleCategoriesWithInfoAndPaging(int PortalID, int ModuleID, GravityGallerySettings ggs, string localeCode, int Page, int PageSize, bool AllGalleries, int UserID, int userDNNID, int groupDNNID, bool allowToUpload)
        {
            // The qualifier is placed in front of every table name in the SQL below, so it must
            // match the prefix used by the DNN install.
            var inner = ConnectionManager.GetObjectQualifier();
            var rowFrom = ((Page - 1) * PageSize) + 1;
            var rowTo = (Page) * PageSize;
            var totalCount = 0;
            var r = new List<CategoryInfo>();
            string mediatype = string.Empty;
            string whereMediaType = string.Empty;

            // A media-type clause is built only when at least one of images, videos or audio is
            // hidden. When all three are shown, the string stays empty and no media filter is
            // added. Video and audio both match 'external' media. Audio narrows this further to
            // SoundCloud embed URLs, so showing videos also lets SoundCloud items through.
            if (!ggs.ShowImages || !ggs.ShowVideos || !ggs.ShowAudio)
            {
                if (ggs.ShowImages)
                    mediatype += "gm.MediaType = 'image' ";

                if (ggs.ShowVideos)
                {
                    if (!string.IsNullOrEmpty(mediatype))
                        mediatype += " or ";

                    mediatype += "gm.MediaType = 'external' ";
                }

                if (ggs.ShowAudio)
                {
                    if (!string.IsNullOrEmpty(mediatype))
                        mediatype += " or ";

                    mediatype += "(gm.MediaType = 'external' and gm.ShortEmbedUrl LIKE '%soundcloud.com%')";
                }

                // The OR terms are wrapped in parentheses so they don't bind with the AND
                // conditions around them. For example, images and audio shown with videos hidden
                // gives "and (gm.MediaType = 'image'  or (gm.MediaType = 'external' and ...))".
                // When every kind is hidden, "and 1 = 0" removes every thumbnail row.
                mediatype = string.IsNullOrEmpty(mediatype) ? "and 1 = 0" : "and (" + mediatype + ")";
            }

            using (var cn = ConnectionManager.GetDBConnection())
            {
                // The inner query numbers categories with ROW_NUMBER. The ORDER BY column and
                // direction are the names of the two settings enum members pasted in as SQL text,
                // so those names must be valid column names and ASC/DESC keywords. Unless
                // allowToUpload is set, only categories with at least one gallery link are kept.
                // ggg2 counts public galleries that are inside their publish window for each
                // category, in the given locale or 'XXX'. The second statement repeats the module,
                // locale, upload and group filters without paging to get the total.
                using (var cmd = new SqlCommand(@"(

SELECT 
CategoryID, Title, Description,
ggg2.GalleriesToDisplay,
(SELECT TOP(1) [PictureID]
      ,[UploaderUserID]
      ,[FileName]
      ,[Title]
      ,[Description]
	  , ThumbUrl
      ,[MediaType]
      ,[ShortEmbedUrl]
      ,[ViewerThumb]
      ,[Info]
      ,[StartupImage]
      , HiResVersion
      ,[JournalId]
      ,[RatingCount]
      ,[RatingValue]
      ,[DateUploaded]
      ,[ThumbCreated]
  from
" + inner + @"gg_settings s
  join " + inner + @"gg_CategoryGalleries cg
   on s.CategoryGalleriesToCover LIKE '%' + cast(cg.GalleryId as nvarchar(50)) + '%' 
   join " + inner + @"gg_Gallery gal
    on cg.GalleryId = gal.GalleryID
	join " + inner + @"gg_GalleryMedia gm
     on gal.GalleryID = gm.GalleryId
   " + (groupDNNID > 0 ? " JOIN " + inner + @"gg_GalleryGroup gg ON s.GalleryId = gg.GalleryId " : "") + @"   
     where s.ModuleId = @ModuleID
   AND (s.PublishDate is null OR s.PublishDate<= @EffectiveDate)
   AND (s.ExpireDate is null OR s.ExpireDate > @EffectiveDate)
   AND (s.GalleryType = 'Public'  " + (groupDNNID > 0 ? " or gg.GroupId = @GroupDNNID" : "") + @") 
    " + mediatype + @"
" + (groupDNNID > 0 ? " and gg.GroupId = @GroupDNNID" : "") + (userDNNID > 0 ? " and gm.UploaderUserId = @UserDNNID" : "") + @" 
" + (ggs.LoadMediaByUserId ? " and gm.UploaderUserID = @UserID" : "")

   + @"
  order by
  CASE WHEN @Resizing = 0 THEN GalleryMediaID END, CASE WHEN @Resizing <> 0 THEN NEWID() END

  --added NewID() order to be able to randomize when Size or Crop
  ) as ThumbInfo
  FROM (
    SELECT ROW_NUMBER() OVER(" + "order by " + System.Enum.GetName(typeof(CategoryItemsSortingTypes), ggs.CategoryItemsSorting) + " " + System.Enum.GetName(typeof(SortingDirectionTypes), ggs.CategoryItemsSortingDirection) + @") AS RowNum, CategoryID, Title, Description, GalleriesToDisplay FROM " + inner + @"gg_Category gc " + (groupDNNID > 0 ? "JOIN " + inner + @"gg_CategoryGroup cg ON gc.CategoryID = cg.CategoryId " : "") +  @" WHERE (ModuleId = @ModuleID and Locale = @localeCode " + (groupDNNID > 0 ? "and cg.GroupId = @GroupDNNID" : "") + @") 
" + (allowToUpload ? "" : "and gc.CategoryID in (SELECT distinct CategoryID FROM " + inner + @"gg_CategoryGalleries)") + @" 

) as temp1
 LEFT OUTER JOIN " + inner + @"gg_GalleryGroup gg2 ON temp1.CategoryID = gg2.CategoryId 

LEFT OUTER JOIN (SELECT CategoryID, COUNT(g.GalleryID) as GalleriesToDisplay, " + inner + @"gg_settings.RefreshTime FROM " + inner + @"gg_CategoryGalleries cg join " + inner + @"gg_Gallery g on cg.GalleryId = g.GalleryID join " + inner + @"gg_settings on " + inner + @"gg_settings.ModuleID = @ModuleID WHERE g.ModuleId = @ModuleID and (g.Locale = @localeCode or g.Locale = 'XXX') AND (" + inner + @"gg_settings.PublishDate is null OR " + inner + @"gg_settings.PublishDate<= @EffectiveDate) AND (" + inner + @"gg_settings.ExpireDate is null OR " + inner + @"gg_settings.ExpireDate > @EffectiveDate) and GalleryType = 'Public' group by CategoryID, RefreshTime) as ggg2 ON temp1.CategoryID = ggg2.CategoryID


WHERE RowNum between @RowFrom and @RowTo " + (groupDNNID > 0 ? " and gg2.GroupId = @GroupDNNID" : "") + @";

with cte as (select distinct CategoryID from " + inner + @"gg_Category where ModuleId = @ModuleID and Locale = @localeCode " + (allowToUpload ? "" : "AND CategoryID IN(SELECT distinct CategoryID FROM " + inner + @"gg_CategoryGalleries) ") + (groupDNNID > 0 ? " and CategoryID IN (SELECT distinct CategoryId FROM " + inner + @"gg_CategoryGroup WHERE GroupId = @GroupDNNID)" : "") + @"
),

cfirst as (select g.ThumbUrl as FirstVideoThumb from
(
select *,  row_number() over (partition by CategoryId order by CategoryId) as randNo FROM " + inner + @"gg_CategoryGalleries
) as rs
inner join
" + inner + @"gg_Gallery g
on rs.GalleryId = g.GalleryId 
inner join " + inner + @"gg_GalleryMedia gm
ON rs.GalleryId = gm.GalleryId

where randNo=1)
select count(cte.CategoryID) as TotalNumberOfCategoriesToDisplay from cte;

", cn))
                {

                    // Every parameter is added whatever clauses were spliced in. @GroupDNNID and
                    // @UserDNNID are referenced only when their id is above 0.
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                    cmd.Parameters.Add("@ThumbWidth", SqlDbType.Int).Value = ggs.CategoryThumbnailWidth;
                    cmd.Parameters.Add("@ThumbHeight", SqlDbType.Int).Value = ggs.CategoryThumbnailHeight;
                    cmd.Parameters.Add("@Resizing", SqlDbType.Int).Value = ggs.Resizing;                    
                    cmd.Parameters.Add("@localeCode", SqlDbType.NVarChar, 20).Value = localeCode;
                    cmd.Parameters.Add("@RowFrom", SqlDbType.Int).Value = rowFrom;
                    cmd.Parameters.Add("@RowTo", SqlDbType.Int).Value = rowTo;
                    cmd.Parameters.Add("@AllGalleries", SqlDbType.Bit).Value = AllGalleries;
                    cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                    cmd.Parameters.Add("@UserDNNID", SqlDbType.Int).Value = userDNNID;
                    cmd.Parameters.Add("@GroupDNNID", SqlDbType.Int).Value = groupDNNID;
                    // Publish and expire dates are compared with the current UTC time. A row
                    // counts from its PublishDate (inclusive) up to its ExpireDate (exclusive),
                    // and a null at either end leaves that side open.
                    cmd.Parameters.Add("@EffectiveDate", SqlDbType.DateTime).Value = DateTime.UtcNow;

                    // The first result set holds the page rows. The count is read after NextResult
                    // further down, so the page rows must be read first.
                    var dr = cmd.ExecuteReader();

                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            var ci = new CategoryInfo();

                            ci.CategoryID = (int)dr["CategoryID"];
                            ci.Title = (string)dr["Title"];
                            ci.Description = (string)dr["Description"];
                            ci.GalleriesToDisplay = (int)dr["GalleriesToDisplay"];
                            

                            // A UserID of -1 is treated as no user. Any other user can edit once
                            // the row carries an uploader id, and the code does not compare that
                            // id with UserID.
                            if (UserID != -1 && dr["UploaderUserId"] != DBNull.Value)
                            {
                                ci.CanUserEdit = true;
                            }
                                                

                            var gps = new GalleryMedia();

                            // A null PictureID means the category has no thumbnail media row, and
                            // the else branch puts in a placeholder.
                            if (dr["PictureID"] != DBNull.Value)
                            {
                                gps.PictureID = (int)dr["PictureID"];


                                // UploaderUserID, FileName, ThumbUrl and MediaType are cast with
                                // no DBNull check, so a row with a PictureID must have values in
                                // all four. Otherwise the cast throws InvalidCastException.
                                gps.UploaderUserID = (int)dr["UploaderUserID"];
                                gps.FileName = (string)dr["FileName"];

                                if (dr["Title"] != DBNull.Value)
                                {
                                    gps.Title = (string)dr["Title"];
                                }

                                if (dr["Description"] != DBNull.Value)
                                {
                                    gps.Description = (string)dr["Description"];
                                }

                                gps.ThumbUrl = (string)dr["ThumbUrl"];
                                gps.MediaType = (string)dr["MediaType"];

                                if (dr["ShortEmbedUrl"] != DBNull.Value)
                                {
                                    gps.ShortEmbedUrl = (string)dr["ShortEmbedUrl"];
                                }


                                if (dr["ViewerThumb"] != DBNull.Value)
                                {
                                    gps.ViewerThumb = (string)dr["ViewerThumb"];
                                }

                                if (dr["Info"] != DBNull.Value)
                                {
                                    gps.Info = (string)dr["Info"];
                                }

                                if (dr["StartupImage"] != DBNull.Value)
                                {
                                    gps.StartupImage = (string)dr["StartupImage"];
                                }
                                if (dr["HiResVersion"] != DBNull.Value)
                                {
                                    gps.HiResVersion = (string)dr["HiResVersion"];
                                }
                                if (dr["JournalId"] != DBNull.Value)
                                {
                                    gps.JournalId = (int)dr["JournalId"];
                                }

                                if (dr["RatingCount"] != DBNull.Value)
                                {
                                    gps.RatingCount = (int)dr["RatingCount"];
                                }

                                if (dr["RatingValue"] != DBNull.Value)
                                {
                                    gps.RatingValue = (decimal)dr["RatingValue"];
                                }

                                if (dr["DateUploaded"] != DBNull.Value)
                                {
                                    gps.DateUploaded = (DateTime)(dr["DateUploaded"]);
                                }



                                // Only whether ThumbCreated is null matters here. Any non-null
                                // value, whatever it is, counts as created.
                                if (dr["ThumbCreated"] != DBNull.Value)
                                {
                                    gps.ThumbCreated = true;
                                }
                                else
                                {
                                    gps.ThumbCreated = false;
                                }

                                // JournalId is nullable and stays null unless the column had a
                                // value, so the journal is queried only for media that is linked
                                // to a journal item.
                                if (gps.JournalId != null)
                                {
                                    var ji = JournalController.Instance.GetJournalItem(PortalID, UserID, gps.JournalId.Value);

                                    if (ji != null && ji.JournalXML != null)
                                    {
                                        // Each "Like" child of the journal XML root counts as one
                                        // like. For example, Like nodes with uid 5, 9 and 12 and a
                                        // UserID of 9 give NumberOfJournalLikes 3 and
                                        // LikedByThisUserInJournal true. Every Like node needs an
                                        // integer uid attribute. A missing one throws
                                        // NullReferenceException and a non-numeric one throws
                                        // FormatException.
                                        var xnl = ji.JournalXML.DocumentElement.SelectNodes("Like");

                                        if (xnl != null)
                                        {
                                            gps.NumberOfJournalLikes = xnl.Count;


                                            foreach (XmlNode xn in xnl)
                                            {

                                                if (Convert.ToInt32(xn.Attributes["uid"].Value.ToString()) == UserID)
                                                {
                                                    gps.LikedByThisUserInJournal = true;
                                                }

                                            }
                                        }

                                    }
                                }
                            }
                            else
                            {
                                // The placeholder tells the caller to show "no-image.jpg" as an
                                // image for a category that has no media.
                                gps.PictureID = 0;
                                gps.FileName = "no-image.jpg";
                                gps.MediaType = "image";
                            }
                            
                            ci.CatetoryImage = gps;
                            r.Add(ci);
                        } //end while           
                    }

                    // The total is read from the second result set. If it returns no row, it
                    // stays 0.
                    if (dr.NextResult() && dr.Read())
                    {
                        // This total covers all pages. For example, 23 matching categories with
                        // PageSize 10 give 23 here and at most 10 entries in the list.
                        totalCount = (int)dr["TotalNumberOfCategoriesToDisplay"];
                    }

                } // end cmd

            } //end cn

            // When the reader returns no rows, the result holds an empty list and a count of 0
            // rather than null.
            var res = new CategoryInfoPaggingResults();
            res.CategoryInfoList = r;
            res.TotalNumberOfCategoriesToDisplay = totalCount;
            return res;
        }


        /// <summary>
        /// Returns every category of one module in the given locale, ordered by CategoryID, with no
        /// paging or media. If none match, the list is empty. Description is cast without a DBNull
        /// check, so a null description throws InvalidCastException.
        /// </summary>
        public static List<CategoryInfo> LoadModuleCategories(int ModuleID, string localeCode)
        {
            var inner = ConnectionManager.GetObjectQualifier();
            var r = new List<CategoryInfo>();

            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(@"SELECT CategoryID, Title, Description FROM " + inner + @"gg_Category WHERE (ModuleId = @ModuleID and Locale = @localeCode)
ORDER BY CategoryID ASC", cn))
                {
                    cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                    cmd.Parameters.Add("@localeCode", SqlDbType.NVarChar, 20).Value = localeCode;
                    var dr = cmd.ExecuteReader();

                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            var ci = new CategoryInfo();

                            ci.CategoryID = (int)dr["CategoryID"];
                            ci.Title = (string)dr["Title"];
                            ci.Description = (string)dr["Description"];

                            r.Add(ci);
                        } //end while           
                    }

                } // end cmd

            } //end cn

            return r;
        }



        /// <summary>
        /// Returns modules, not categories, shaped as CategoryInfo. ModuleID fills CategoryID, and
        /// ModuleTitle fills both Title and Description. Only modules with their own view
        /// permissions (InheritViewPermissions=0) and a non-empty title that have a category in the
        /// locale are kept. The join has no DISTINCT, so a module appears once for each of its
        /// matching category rows.
        /// </summary>
        public static List<CategoryInfo> LoadPortalCategories(int PortalID, string localeCode)
        {
            var inner = ConnectionManager.GetObjectQualifier();
            var r = new List<CategoryInfo>();

            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(@"select m.ModuleID as CategoryID, m.ModuleTitle as Title, m.ModuleTitle as Description from " + inner + @"Modules m join " + inner + @"gg_Category c ON m.ModuleID=c.ModuleID WHERE m.PortalID = @PortalID and InheritViewPermissions=0 AND ModuleTitle<>'' AND Locale = @localeCode
ORDER BY m.ModuleID ASC", cn))
                {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    cmd.Parameters.Add("@localeCode", SqlDbType.NVarChar, 20).Value = localeCode;
                    var dr = cmd.ExecuteReader();

                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            var ci = new CategoryInfo();

                            ci.CategoryID = (int)dr["CategoryID"];
                            ci.Title = (string)dr["Title"];
                            ci.Description = (string)dr["Description"];

                            r.Add(ci);
                        } //end while           
                    }

                } // end cmd

            } //end cn

            return r;
        }


        /// <summary>
        /// Counts distinct modules that have categories in the portal, across all locales. The
        /// result can be lower than the number of rows LoadPortalCategories returns, because that
        /// method repeats a module for each of its categories. A null or DBNull scalar leaves the
        /// result at 0.
        /// </summary>
        public static int GetPortalCategoriesCount(int PortalID)
        {
            var inner = ConnectionManager.GetObjectQualifier();
            var r = 0;

            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(@"SELECT count(distinct ModuleID) FROM " + inner + @"gg_Category WHERE PortalID = @PortalID", cn))
                {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;

                    var scalar = cmd.ExecuteScalar();

                    if (scalar != null && scalar != DBNull.Value)
                    {
                        r = Convert.ToInt32(scalar);
                    }
                } // end cmd

            } //end cn

            return r;
        }
    }
}
