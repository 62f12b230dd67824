using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace LanraVex.Modules.LanraVexGallery 
{
    /// <summary>
    /// Data access for picture-import feeds. Settings live in the LanraVexnews_Rss_Imports table
    /// and items already taken in live in LanraVexnews_Rss_ImportedFeeds. Every table name gets the
    /// portal's object qualifier as a prefix, so the SQL follows whatever prefix the installation
    /// uses.
    /// </summary>
    public class RSSImportController
    {
        /// <summary>
        /// Reports whether a feed item was already imported for this portal and feed. The same
        /// value is checked against the link, the enclosure URL and the media thumbnail URL, so an
        /// item that was first recorded under any one of them counts as a match.
        /// </summary>
        public static bool CheckIfImportedFeedExists(int PortalID, int RSSID, string CheckData)
        {
            bool IFeedExist = false;

            // Each method opens its own connection from ConnectionManager, and the using block
            // closes it even when the query throws.
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // create the query command
                // define our sql command string and command object
                string strSQL = "SELECT COUNT(*) " +
                    "FROM [dbo].[" + ConnectionManager.GetObjectQualifier() + "LanraVexnews_Rss_ImportedFeeds] " +
                    "WHERE [PortalID] = @PortalID AND [RSSID] = @RSSID AND ([LinkID] = @CheckData  OR [EnclosureURL] = @CheckData OR [MediaThumbnailURL] = @CheckData OR [CheckData] = @CheckData )";


                SqlCommand cmd = new SqlCommand(strSQL, conn);

                // create query parameters
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("@RSSID", SqlDbType.Int).Value = RSSID;
                // The 1000-character size matches the other URL parameters in this class. Longer
                // values are truncated to that length before they are compared.
                cmd.Parameters.Add("@CheckData", SqlDbType.NVarChar, 1000).Value = CheckData;


                // COUNT(*) comes back as an int. The result is true when at least one row
                // matches, so only zero matches gives false.
                IFeedExist = ((int)cmd.ExecuteScalar() > 0);
                cmd.Dispose();
            }
            return IFeedExist;
        }

        /// <summary>
        /// Records one imported item against the gallery picture it produced. This is the row that
        /// CheckIfImportedFeedExists later finds, so each item should be stored only once per feed.
        /// </summary>
        public static void AddFeedMedia(int RSSID, int PictureID, int PortalID, string CheckType, string CheckData, string FeedType)
        {
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // create the query command
                // define our sql command string and command object
                string strSQL = "INSERT INTO  [dbo].[" + ConnectionManager.GetObjectQualifier() + "LanraVexnews_Rss_ImportedFeeds] " +
                    "([RSSID], [PortalID] ,[PictureID]  ,[CheckType] ,[CheckData] ,[FeedType]) " +
                    "VALUES (@RSSID, @PortalID, @PictureID, @CheckType, @CheckData, @FeedType)";

                SqlCommand cmd = new SqlCommand(strSQL, conn);

                // create query parameters
                cmd.Parameters.Add("@RSSID", SqlDbType.Int).Value = RSSID;
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                // The size limits here are 5, 1000 and 10 characters. Longer values for the check
                // type, check data or feed type are cut to these lengths.
                cmd.Parameters.Add("@CheckType", SqlDbType.NVarChar, 5).Value = CheckType;
                cmd.Parameters.Add("@CheckData", SqlDbType.NVarChar, 1000).Value = CheckData;
                cmd.Parameters.Add("@FeedType", SqlDbType.NVarChar, 10).Value = FeedType;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Returns every feed marked active, from all portals, in a table named "Feeds".
        /// </summary>
        public static DataSet GetAllActiveRSSFeeds()
        {
            DataSet DS = new DataSet();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // create the query command
                // define our sql command string and command object
                string strSQL = "SELECT * FROM [dbo].[" + ConnectionManager.GetObjectQualifier() +
                    "LanraVexnews_Rss_Imports] WHERE [Active] = 1";

                SqlCommand cmd = new SqlCommand(strSQL, conn);

                // run the command using an adapter
                SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                adapter.Fill(DS, "Feeds");
                cmd.Dispose();
            }
            return DS;
        }
        /// <summary>
        /// Returns all feeds of one portal, active or not, in a table named "Feeds".
        /// </summary>
        public static DataSet GetAllRSSFeedsInPortal(int PortalID)
        {
            DataSet DS = new DataSet();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // create the query command
                // define our sql command string and command object
                string strSQL = "SELECT * FROM [dbo].[" + ConnectionManager.GetObjectQualifier() +
                    "LanraVexnews_Rss_Imports] WHERE [PortalID] = @PortalID";

                SqlCommand cmd = new SqlCommand(strSQL, conn);
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;

                // run the command using an adapter
                SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                adapter.Fill(DS, "Feeds");
                cmd.Dispose();
            }
            return DS;
        }
        /// <summary>
        /// Deletes only the feed settings row. Rows recorded for its imported items are not touched
        /// here.
        /// </summary>
        public static void DeleteRSSFeed(int RSSID)
        {
            // create the object connection
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // define our sql command string and command object
                string strSQL = "DELETE FROM [dbo].[" + ConnectionManager.GetObjectQualifier() +
                    "LanraVexnews_Rss_Imports] WHERE [RSSID] = @RSSID";

                SqlCommand cmd = new SqlCommand(strSQL, conn);

                // create query parameters
                cmd.Parameters.Add("@RSSID", SqlDbType.Int).Value = RSSID;

                // run the command
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
        }
        /// <summary>
        /// Finds the scheduler entry by the full type name of the import task. The result is null
        /// when no such entry exists or its value does not parse.
        /// </summary>
        public static Nullable<int> GetRSSImportScheduleID()
        {
            Nullable<int> ScheduleID = null;
            using (SqlConnection cn = ConnectionManager.GetDBConnection())
            {

                // create the query command
                string strSP = "SELECT [ScheduleID] FROM dbo.[" + ConnectionManager.GetObjectQualifier() + 
                    "Schedule] WHERE [TypeFullName] = 'LanraVex.Modules.LanraVexGallery.RSSFeedImportSchedule'";

                // define our sql command string and command object
                SqlCommand cmd = new SqlCommand(strSP, cn);

                // Execute and get a SqlDataReader object               
                SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleRow);

                // With SingleRow at most one row is read, so when several entries share the type
                // name the first one returned wins.
                if (dr.HasRows)
                {
                    int i = 0;

                    while (dr.Read())
                    {
                        if (Int32.TryParse(Convert.ToString(dr["ScheduleID"]), out i))
                        {
                            ScheduleID = i;
                        }
                    }
                    // close our datareader
                    dr.Close();
                }
                cmd.Dispose();
            }
            return ScheduleID;
        }
        /// <summary>
        /// Inserts or updates a feed through the ADDUPDATE procedure and returns the RSSID that the
        /// batch selects. Any exception is swallowed and 0 is returned, so callers must treat 0 as
        /// failure.
        /// </summary>
        public static int AddUpdateNewRSSFeedImport(RssFeedImportSettings RSSSettings)
        {
            int RSSID = 0;
            string qualifier = ConnectionManager.GetObjectQualifier();

            try
            {
                // create the object connection
                using (SqlConnection conn = ConnectionManager.GetDBConnection())
                {
                    // define our sql command string and command object
                    string strSP = "EXEC	dbo."+qualifier+
                        "LanraVexnews_Rss_Imports_ADDUPDATE @RssID OUTPUT ,@PortalID ,@UserID ,@RSSFeedURL ,@CategoryID ,@GalleryID ,@Active" +
                        " ,@PortalHomeDir,@UseTitle,@UseDescription,@LimitNumberOfImages,@RSSType,@SummaryLimit,@ModuleID" +
                        " ,@ImportYouTubeStats,@DownloadEnclosureMedia,@ImportOriginalUrl	SELECT @RssID as N'RssID'";

                    SqlCommand cmd = new SqlCommand(strSP, conn);

                    // create query parameters
                    cmd.Parameters.Add("@RssID", SqlDbType.Int).Value = RSSSettings.RSSID;
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = RSSSettings.PortalID;
                    cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = RSSSettings.UserID;
                    cmd.Parameters.Add("@RSSFeedURL", SqlDbType.NVarChar, 1000).Value = RSSSettings.RSSURL;
                    cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = RSSSettings.CategoryID;
                    cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = RSSSettings.GalleryID;
                    cmd.Parameters.Add("@Active", SqlDbType.Bit).Value = RSSSettings.Active;
                    cmd.Parameters.Add("@PortalHomeDir", SqlDbType.NVarChar, 1000).Value = RSSSettings.PortalHomeDir;
                    cmd.Parameters.Add("@UseTitle", SqlDbType.Bit).Value = RSSSettings.UseTitle;
                    cmd.Parameters.Add("@UseDescription", SqlDbType.Bit).Value = RSSSettings.UseDescription;
                    cmd.Parameters.Add("@LimitNumberOfImages", SqlDbType.Int).Value = RSSSettings.LimitNumberOfImages;
                    cmd.Parameters.Add("@RSSType", SqlDbType.NVarChar, 20).Value = RSSSettings.RSSType;
                    cmd.Parameters.Add("@SummaryLimit", SqlDbType.Int).Value = RSSSettings.SummaryLimit;
                    cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = RSSSettings.ModuleID;
                    cmd.Parameters.Add("@ImportYouTubeStats", SqlDbType.Bit).Value = RSSSettings.ImportYouTubeStats;
                    cmd.Parameters.Add("@DownloadEnclosureMedia", SqlDbType.Bit).Value = RSSSettings.DownloadEnclosureMedia;
                    cmd.Parameters.Add("@ImportOriginalUrl", SqlDbType.Bit).Value = RSSSettings.ImportOriginalUrl;


                    // create a sql adapter
                    object obj = cmd.ExecuteScalar();
                    
                    // Convert.ToInt32 turns a DBNull result into 0, which is the same value
                    // returned on failure.
                    RSSID = Convert.ToInt32(obj);
                    cmd.Dispose();

                }
            }
            catch (Exception)
            {
                return 0;
            }

            return RSSID;
        }
        /// <summary>
        /// Loads one feed's settings. An unknown RSSID gives a settings object left at its
        /// defaults, so its RSSID stays at whatever the constructor sets.
        /// </summary>
        public static RssFeedImportSettings LoadRssFeedImportSettings(int RSSID)
        {
            string objectQualifier = ConnectionManager.GetObjectQualifier();

            // create a new RSSImportSettings object
            RssFeedImportSettings RssSettings = new RssFeedImportSettings();

            // create the object connection
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {

                // create the query command
                string strSP = "SELECT * FROM [dbo].[" + objectQualifier + "LanraVexnews_Rss_Imports] WHERE [RSSID] = @RSSID";

                // define our sql command string and command object
                SqlCommand cmd = new SqlCommand(strSP, conn);

                // create query parameters
                cmd.Parameters.Add("@RSSID", SqlDbType.Int).Value = RSSID;

                // Execute and get a SqlDataReader object               
                SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleRow);

                // The direct casts need the columns to be non-null and of the matching SQL type. A
                // NULL in an int or bit column throws here. The string columns go through
                // Convert.ToString, which gives an empty string for NULL.
                if (dr.HasRows)
                {
                    // iterate it, note: as per the name, and the settings of this specific data reader
                    // we only have a single dataset
                    while (dr.Read())
                    {
                        // load the settings object with the values from the data reader    
                        RssSettings.RSSID = (int)dr["RSSID"];
                        RssSettings.PortalID = (int)dr["PortalID"];
                        RssSettings.UserID = (int)dr["UserID"];
                        RssSettings.RSSURL = Convert.ToString(dr["RSSFeedURL"]);
                        RssSettings.CategoryID = (int)dr["CategoryID"];
                        RssSettings.GalleryID = (int)dr["GalleryID"];
                        RssSettings.Active = (bool)dr["Active"];
                        RssSettings.PortalHomeDir = Convert.ToString(dr["PortalHomeDir"]);
                        RssSettings.UseTitle = (bool)dr["UseTitle"];
                        RssSettings.UseDescription = (bool)dr["UseDescription"];
                        RssSettings.LimitNumberOfImages = (int)dr["LimitNumberOfImages"];
                        RssSettings.RSSType = Convert.ToString(dr["RSSType"]);
                        RssSettings.SummaryLimit = (int)dr["SummaryLimit"];
                        RssSettings.ImportYouTubeStats = (bool)dr["ImportYouTubeStats"];
                        RssSettings.DownloadEnclosureMedia = (bool)dr["DownloadEnclosureMedia"];
                        RssSettings.ImportOriginalUrl = (bool)dr["ImportOriginalUrl"];
                    }
                }

                cmd.Dispose();
            }
            return RssSettings;
        }


        /// <summary>
        /// The inner join drops imported rows whose picture no longer appears in the pictures view.
        /// The result is a table named "Media".
        /// </summary>
        public static DataSet GetAllRSSFeedMedia(int RSSID)
        {
            DataSet DS = new DataSet();
            string objectQualifier = ConnectionManager.GetObjectQualifier();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // create the query command
                // define our sql command string and command object
                string strSP = "SELECT F.*, P.[Description], P.[LayoutTitle] FROM [dbo].[" + objectQualifier + "LanraVexnews_Rss_ImportedFeeds] as F " +
                    "INNER JOIN [dbo].[" + objectQualifier + "LanraVexnews_Gallery_Pictures_View] as P " +
                    "ON F.[PictureID] = P.[PictureID]  WHERE F.[RSSID] = @RSSID";


                SqlCommand cmd = new SqlCommand(strSP, conn);

                // create query parameters
                cmd.Parameters.Add("@RSSID", SqlDbType.Int).Value = RSSID;

                // create a sql adapter
                SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                adapter.Fill(DS, "Media");
                cmd.Dispose();

            }
            return DS;
        }

        /// <summary>
        /// Same as GetAllRSSFeedMedia, but with rows ordered by DateAdded and numbered from 1 in
        /// that order. For example, the earliest import gets RowNumber 1.
        /// </summary>
        public static DataSet GetAllRSSFeedMediaWithRowNumber(int RSSID)
        {
            DataSet DS = new DataSet();
            string objectQualifier = ConnectionManager.GetObjectQualifier();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // create the query command
                // define our sql command string and command object
                string strSP = "SELECT F.*, ROW_NUMBER() OVER(ORDER BY DateAdded) AS RowNumber,  P.[Description], P.[LayoutTitle] FROM [dbo].[" + objectQualifier + "LanraVexnews_Rss_ImportedFeeds] as F " +
                    "INNER JOIN [dbo].[" + objectQualifier + "LanraVexnews_Gallery_Pictures_View] as P " +
                    "ON F.[PictureID] = P.[PictureID]  WHERE F.[RSSID] = @RSSID ORDER BY [DateAdded]";


                SqlCommand cmd = new SqlCommand(strSP, conn);

                // create query parameters
                cmd.Parameters.Add("@RSSID", SqlDbType.Int).Value = RSSID;

                // create a sql adapter
                SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                adapter.Fill(DS, "Media");
                cmd.Dispose();

            }
            return DS;
        }
    }
}
