/*
 * Static data-access helpers on the partial DataAcess class that run single SQL statements or
 * short batches against the gallery tables for pictures, galleries and categories. Each method
 * builds its command text by putting the object qualifier from ConnectionManager in front of every
 * table name. It binds values as typed parameters and runs the command on a connection from
 * ConnectionManager.GetDBConnection inside a using block. Each method then returns a scalar, a row
 * count or nothing. Three swap methods exchange a row's position with its nearest neighbour in the
 * same gallery, category or portal, and the rest update item fields or read counts and single
 * columns. Only SelectCategoryId keeps state between calls, through the DotNetNuke data cache.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using DotNetNuke.Common.Utilities;
using LanraVex.Modules.LanraVexGallery;

namespace LanraVex.Modules.LanraVexGallery
{
    public partial class DataAcess
    {
        //It deletes all reports for a specific picture
        public static void ClearMediaReports(int PictureID)
        {
            // The qualifier is joined into the SQL text rather than bound, because SQL Server
            // parameters can carry values but not table names.
            string q = ConnectionManager.GetObjectQualifier();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // Removes every report row for the picture in one statement; if no rows match,
                // nothing changes and no error is raised.
                SqlCommand cmd = new SqlCommand("DELETE FROM " + q + "LanraVexGallerymediareports Where PictureID=@PictureID", conn);
                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                // ExecuteScalar still runs the DELETE, but a DELETE returns no result set, so its
                // return value is not used here.
                cmd.ExecuteScalar();
                cmd.Dispose();
            }
        }

        // EXchange pictures positions in gallery based on the comand type (up or down)
        public static void ExchangeGalleryPicturePositions(int PictureID, int ComandType)
        {
            // The same qualifier is joined into every table name in the batch below, so all reads
            // and writes use one prefix.
            string q = ConnectionManager.GetObjectQualifier();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // Swaps the position of this picture with its nearest neighbour in the same
                // gallery. @CommandType 1 looks at lower positions and any other value looks at
                // higher ones. The up branch takes the largest position below the current one and
                // the down branch takes the smallest position above it, so gaps between positions
                // are skipped.
                SqlCommand cmd = new SqlCommand(
                    "DECLARE @ParameterA int, @ParameterB int, @PictureIDB int " +
                    "IF  @CommandType=1 " +
                         "SET @ParameterB = (SELECT MAX(Position) FROM " + q + "LanraVexGalleryPictures WHERE Position<(SELECT Position FROM " + q + "LanraVexGalleryPictures Where PictureID =@PictureID) AND  GalleryID=(SELECT GalleryID FROM " + q + "LanraVexGalleryPictures Where PictureID =@PictureID))" +
                          "ELSE " +
                          "SET @ParameterB = (SELECT MIN(Position) FROM " + q + "LanraVexGalleryPictures WHERE Position>(SELECT Position FROM " + q + "LanraVexGalleryPictures Where PictureID =@PictureID) AND  GalleryID=(SELECT GalleryID FROM " + q + "LanraVexGalleryPictures Where PictureID =@PictureID))" +
                          "SET @ParameterA = (SELECT TOP 1 Position FROM " + q + "LanraVexGalleryPictures Where PictureID = @PictureID)" +
                          "SET @PictureIDB = (SELECT PictureID FROM " + q + "LanraVexGalleryPictures WHERE Position = @ParameterB AND GalleryID=(SELECT GalleryID FROM " + q + "LanraVexGalleryPictures Where PictureID =@PictureID)) " +
                          "UPDATE " + q + "LanraVexGallery_Items SET Position = @ParameterB  WHERE PictureID = @PictureID " +
                          "UPDATE " + q + "LanraVexGallery_Items SET Position = @ParameterA  WHERE PictureID = @PictureIDB"
                    , conn);

                // @PictureID is read by several subqueries in the batch, so one bound value fixes
                // both the picture and its gallery. Example with positions 2, 5 and 9 in one
                // gallery: moving the picture at 5 with type 1 gives @ParameterB = 2 and
                // @ParameterA = 5, so it takes 2 and the picture that had 2 takes 5.
                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                // Only the value 1 selects the lower-neighbour branch, and any other integer
                // selects the higher one.
                cmd.Parameters.Add("@CommandType", SqlDbType.Int).Value = ComandType;
                // The SET of @PictureIDB expects exactly one picture at @ParameterB in the
                // gallery, so positions are assumed to be unique per gallery; SQL Server raises an
                // error if that subquery returns more than one row.
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
        }

        // EXchange galleries positions in category based on the comand type (up or down)
        public static void ExchangeGalleryPositions(int GalleryID, int ComandType)
        {
            string q = ConnectionManager.GetObjectQualifier();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // Same neighbour swap as the picture version, but on the gallery index, limited to
                // galleries sharing the moved gallery's CategoryID. Type 1 takes the largest
                // Position below the current one and any other value takes the smallest above it.
                // The moved gallery gets the neighbour's Position and the neighbour gets the old
                // one.
                SqlCommand cmd = new SqlCommand(
                    "DECLARE @ParameterA int, @ParameterB int, @GalleryIDB int " +
                    "IF  @CommandType=1 " +
                         "SET @ParameterB = (SELECT MAX(Position) FROM " + q + "LanraVexGalleryIndex WHERE Position<(SELECT Position FROM " + q + "LanraVexGalleryIndex Where GalleryID = @GalleryID) AND  CategoryID = (SELECT CategoryID FROM " + q + "LanraVexGalleryIndex Where GalleryID = @GalleryID))" +
                          "ELSE " +
                          "SET @ParameterB = (SELECT MIN(Position) FROM " + q + "LanraVexGalleryIndex WHERE Position>(SELECT Position FROM " + q + "LanraVexGalleryIndex Where GalleryID = @GalleryID) AND  CategoryID = (SELECT CategoryID FROM " + q + "LanraVexGalleryIndex Where GalleryID = @GalleryID))" +
                          "SET @ParameterA = (SELECT TOP 1 Position FROM " + q + "LanraVexGalleryIndex Where GalleryID = @GalleryID)" +
                          "SET @GalleryIDB = (SELECT GalleryID FROM " + q + "LanraVexGalleryIndex WHERE Position = @ParameterB AND CategoryID = (SELECT CategoryID FROM " + q + "LanraVexGalleryIndex Where GalleryID = @GalleryID)) " +
                          "UPDATE " + q + "LanraVexGalleryIndex SET Position = @ParameterB  WHERE GalleryID = @GalleryID " +
                          "UPDATE " + q + "LanraVexGalleryIndex SET Position = @ParameterA  WHERE GalleryID = @GalleryIDB"
                    , conn);

                // One bound GalleryID drives every subquery, including the lookup of the category
                // that limits the search.
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                cmd.Parameters.Add("@CommandType", SqlDbType.Int).Value = ComandType;
                // The two UPDATEs run in order within one batch. @ParameterA is captured before
                // the first UPDATE, so the neighbour still receives the moved gallery's original
                // Position.
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
        }

        // EXchange categories positions based on the comand type (up or down)
        public static void ExchangeCategoryPositions(int CategoryID, int ComandType)
        {
            string q = ConnectionManager.GetObjectQualifier();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // Swaps CategoryPosition between this category and its nearest neighbour among
                // categories of the same PortalID. With positions 1, 3 and 4 and type 2 on the
                // category at 3, the smallest higher value is 4, so the two categories end at 4
                // and 3.
                SqlCommand cmd = new SqlCommand(
                    "DECLARE @ParameterA int, @ParameterB int, @CategoryIDB int " +
                    "IF  @CommandType=1 " +
                         "SET @ParameterB = (SELECT MAX(CategoryPosition) FROM " + q + "LanraVexGalleryCategory WHERE CategoryPosition<(SELECT CategoryPosition FROM " + q + "LanraVexGalleryCategory Where CategoryID = @CategoryID) AND  PortalID = (SELECT PortalID FROM " + q + "LanraVexGalleryCategory Where CategoryID = @CategoryID))" +
                          "ELSE " +
                          "SET @ParameterB = (SELECT MIN(CategoryPosition) FROM " + q + "LanraVexGalleryCategory WHERE CategoryPosition>(SELECT CategoryPosition FROM " + q + "LanraVexGalleryCategory Where CategoryID = @CategoryID) AND  PortalID = (SELECT PortalID FROM " + q + "LanraVexGalleryCategory Where CategoryID = @CategoryID))" +
                          "SET @ParameterA = (SELECT TOP 1 CategoryPosition FROM " + q + "LanraVexGalleryCategory Where CategoryID = @CategoryID)" +
                          "SET @CategoryIDB = (SELECT CategoryID FROM " + q + "LanraVexGalleryCategory WHERE CategoryPosition = @ParameterB AND PortalID = (SELECT PortalID FROM " + q + "LanraVexGalleryCategory Where CategoryID = @CategoryID)) " +
                          "UPDATE " + q + "LanraVexGalleryCategory SET CategoryPosition = @ParameterB  WHERE CategoryID = @CategoryID " +
                          "UPDATE " + q + "LanraVexGalleryCategory SET CategoryPosition = @ParameterA  WHERE CategoryID = @CategoryIDB"
                    , conn);

                cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                cmd.Parameters.Add("@CommandType", SqlDbType.Int).Value = ComandType;
                // As in the other swaps, the lookup of @CategoryIDB assumes no two categories in a
                // portal share a CategoryPosition.
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Overwrites the title, subtitle, description and image URL of one item row identified by
        /// PictureID and returns nothing.
        /// </summary>
        public static void UpdateGalleryImageFromPanel(int PictureID, string Title, string Subtitle, string Description, string ImageUrl)
        {
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand(
                    "UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Items SET Title = @Title, Subtitle = @Subtitle, Description = @Description, ImageUrl = @ImageUrl " +
                    "WHERE PictureID = @PictureID",
                    conn);

                // A parameter whose Value is a C# null is treated by SqlClient as not supplied and
                // makes the command fail, so missing Description and Subtitle are sent as empty
                // strings. Title and ImageUrl are passed as given, so callers must supply non-null
                // values for them.
                if (Description == null)
                {
                    Description = "";
                }
                if (Subtitle == null)
                {
                    Subtitle = "";
                }

                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                // With a fixed Size set, SqlClient sends at most that many characters, so longer
                // text is cut to 250 characters here, 2000 for the subtitle and 1500 for the URL.
                cmd.Parameters.Add("@Title", SqlDbType.NVarChar, 250).Value = Title;
                cmd.Parameters.Add("@Subtitle", SqlDbType.NVarChar, 2000).Value = Subtitle;
                // A size of -1 maps to nvarchar(max), so the description is not cut.
                cmd.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = Description;
                cmd.Parameters.Add("@ImageUrl", SqlDbType.NVarChar, 1500).Value = ImageUrl;
                cmd.ExecuteNonQuery();
            }

        }

        /// <summary>
        /// Updates the text fields and embed details of one item and returns the number of rows the
        /// UPDATE changed. The result is 0 when no row has that PictureID.
        /// </summary>
        public static int UpdateEmbedVideoEdit(int PictureID, string Title, string Subtitle, string FileName, string ShortEmbedUrl, string Description)
        {
            int rowsAffected = 0;
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand(
                    "UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Items SET Title = @Title, Subtitle = @Subtitle, FileName = @FileName, ShortEmbedUrl = @ShortEmbedUrl, Description = @Description " +
                    "WHERE PictureID = @PictureID",
                    conn);

                // Only Description is coalesced here, so Title, Subtitle, FileName and
                // ShortEmbedUrl must be non-null or the command fails as an unsupplied parameter.
                if (Description == null)
                {
                    Description = "";
                }

                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                cmd.Parameters.Add("@Title", SqlDbType.NVarChar, 250).Value = Title;
                cmd.Parameters.Add("@Subtitle", SqlDbType.NVarChar, 2000).Value = Subtitle;
                cmd.Parameters.Add("@FileName", SqlDbType.NVarChar, 2500).Value = FileName;
                cmd.Parameters.Add("@ShortEmbedUrl", SqlDbType.NVarChar, 250).Value = ShortEmbedUrl;
                cmd.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = Description;
                // ExecuteNonQuery returns the UPDATE's affected-row count, which becomes the
                // method result.
                rowsAffected = cmd.ExecuteNonQuery();
            }
            return rowsAffected;
        }

        /// <summary>
        /// Same update as UpdateEmbedVideoEdit plus one extra column: the StartupImage argument is
        /// written to the ViewerThumb column.
        /// </summary>
        public static int UpdateVideo(int PictureID, string Title, string Subtitle, string FileName, string ShortEmbedUrl, string Description, string StartupImage)
        {
            int rowsAffected = 0;
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand(
                    "UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Items SET Title = @Title, Subtitle = @Subtitle, FileName = @FileName, ShortEmbedUrl = @ShortEmbedUrl, Description = @Description, ViewerThumb = @StartupImage " +
                    "WHERE PictureID = @PictureID",
                    conn);

                // Only Description gets an empty-string default, and every other string argument
                // must be non-null.
                if (Description == null)
                {
                    Description = "";
                }

                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                cmd.Parameters.Add("@Title", SqlDbType.NVarChar, 250).Value = Title;
                cmd.Parameters.Add("@Subtitle", SqlDbType.NVarChar, 2000).Value = Subtitle;
                cmd.Parameters.Add("@FileName", SqlDbType.NVarChar, 2500).Value = FileName;
                cmd.Parameters.Add("@ShortEmbedUrl", SqlDbType.NVarChar, 250).Value = ShortEmbedUrl;
                cmd.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = Description;
                // StartupImage is limited to 500 characters on send.
                cmd.Parameters.Add("@StartupImage", SqlDbType.NVarChar, 500).Value = StartupImage;
                rowsAffected = cmd.ExecuteNonQuery();
            }
            return rowsAffected;
        }

        /// <summary>
        /// Updates only the title, subtitle and description of one item and returns the
        /// affected-row count.
        /// </summary>
        public static int UpdateAudio(int PictureID, string Title, string Subtitle, string Description)
        {
            int rowsAffected = 0;
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand(
                    "UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Items SET Title = @Title, Subtitle = @Subtitle, Description = @Description " +
                    "WHERE PictureID = @PictureID",
                    conn);

                // A null description becomes an empty string so the parameter is always supplied.
                if (Description == null)
                {
                    Description = "";
                }

                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                cmd.Parameters.Add("@Title", SqlDbType.NVarChar, 250).Value = Title;
                // Subtitle is capped at 250 characters here, while the other update methods allow
                // 2000.
                cmd.Parameters.Add("@Subtitle", SqlDbType.NVarChar, 250).Value = Subtitle;
                cmd.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = Description;
                rowsAffected = cmd.ExecuteNonQuery();
            }
            return rowsAffected;
        }

        /// <summary>
        /// Sets both thumbnail columns of one item and returns the affected-row count, 0 when the
        /// PictureID is not found. Neither URL is coalesced, so both must be non-null.
        /// </summary>
        public static int UpdateThumb(int PictureID, string ThumbUrl, string ViewerThumb)
        {
            int rowsAffected = 0;
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand(
                    "UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Items SET ThumbUrl = @ThumbUrl, ViewerThumb = @ViewerThumb " +
                    "WHERE PictureID = @PictureID",
                    conn);

                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                cmd.Parameters.Add("@ThumbUrl", SqlDbType.NVarChar, 2500).Value = ThumbUrl;
                cmd.Parameters.Add("@ViewerThumb", SqlDbType.NVarChar, 2500).Value = ViewerThumb;
                rowsAffected = cmd.ExecuteNonQuery();
            }
            return rowsAffected;
        }

        /// <summary>
        /// Like UpdateThumb, but it also sets GallerificThumb, which is capped at 250 characters
        /// while the other two URLs allow 2500.
        /// </summary>
        public static int UpdateThumbImage(int PictureID, string ThumbUrl, string ViewerThumb, string GallerificThumb)
        {
            int rowsAffected = 0;
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand(
                    "UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Items SET ThumbUrl = @ThumbUrl, ViewerThumb = @ViewerThumb, GallerificThumb = @GallerificThumb " +
                    "WHERE PictureID = @PictureID",
                    conn);

                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                cmd.Parameters.Add("@ThumbUrl", SqlDbType.NVarChar, 2500).Value = ThumbUrl;
                cmd.Parameters.Add("@ViewerThumb", SqlDbType.NVarChar, 2500).Value = ViewerThumb;
                cmd.Parameters.Add("@GallerificThumb", SqlDbType.NVarChar, 250).Value = GallerificThumb;
                rowsAffected = cmd.ExecuteNonQuery();
            }
            return rowsAffected;
        }

        // SELECT MAX POSITION IN GALLERY
        public static int GetMaxPositionInGallery(int GalleryID)
        {
            // Stays 0 when the gallery has no pictures.
            int returnValue = 0;

            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("SELECT MAX(Position) FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures WHERE (GalleryID = @GalleryID)", conn);
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;

                // MAX over no rows still returns one row holding NULL, which arrives as DBNull and
                // leaves the result at 0. Example: positions 1, 4 and 7 give 7, and an empty
                // gallery gives 0.
                Object maxPosition = cmd.ExecuteScalar();
                if (maxPosition != System.DBNull.Value)
                {
                    returnValue = Convert.ToInt32(maxPosition);
                }
            }
            return returnValue;
        }

        // SELECT POSITION IN GALLERY BY PICTURE ID
        public static int GetPositionInGallery(int PictureID)
        {
            // Stays 0 when no picture matches.
            int returnValue = 0;

            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // The query reads the GalleryID column of the picture's row, so the returned
                // number is that GalleryID value.
                SqlCommand cmd = new SqlCommand("SELECT GalleryID FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures WHERE (PictureID = @PictureID)", conn);
                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;

                // ExecuteScalar returns null, not DBNull, when no row matches; Convert.ToInt32
                // turns a null object into 0, so a missing picture yields 0.
                Object position = cmd.ExecuteScalar();
                if (position != System.DBNull.Value)
                {
                    returnValue = Convert.ToInt32(position);
                }
            }
            return returnValue;
        }

        // SELECT CATEGORY POSITION FOR GALLERY BY the gallery ID
        public static int GetGalleryPosition(int GalleryID)
        {
            int returnValue = 0;

            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // Returns the CategoryID stored for the gallery, or 0 when no row matches.
                SqlCommand cmd = new SqlCommand("SELECT CategoryID FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Gallery WHERE (GalleryID = @GalleryID)", conn);
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;

                Object position = cmd.ExecuteScalar();
                if (position != System.DBNull.Value)
                {
                    returnValue = Convert.ToInt32(position);
                }
            }
            return returnValue;
        }

        // SELECT CATEGORY POSITION BY CATEGORY ID
        public static int GetCategoryPosition(int CategoryID)
        {
            int returnValue = 0;

            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // Returns the PortalID stored for the category, or 0 when no row matches.
                SqlCommand cmd = new SqlCommand("SELECT PortalID FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryCategory WHERE (CategoryID = @CategoryID)", conn);
                cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;

                Object position = cmd.ExecuteScalar();
                if (position != System.DBNull.Value)
                {
                    returnValue = Convert.ToInt32(position);
                }
            }
            return returnValue;
        }

        //SELECT NUMBER OF IMAGES IN GALLERY
        public static int GetNumberOfImagesInGallery(int GalleryID)
        {
            int returnValue = 0;
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // COUNT always yields one row, so the result is never null here and an empty
                // gallery gives 0.
                SqlCommand cmd = new SqlCommand("SELECT COUNT(PictureID) FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures WHERE (GalleryID = @GalleryID)", conn);
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;

                Object maxPosition = cmd.ExecuteScalar();
                if (maxPosition != null)
                {
                    returnValue = Convert.ToInt32(maxPosition);
                }
            }
            return returnValue;
        }

        // SELECT NUMBER OF CATEGORIES IN GALLERY
        public static int GetNumberOfCategoriesInGallery(int PortalID)
        {
            int returnValue = 0;
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // Counts the categories stored for the portal, and 0 when it has none.
                SqlCommand cmd = new SqlCommand("SELECT COUNT(CategoryID) FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryCategory WHERE (PortalID = @PortalID)", conn);
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;

                Object maxPosition = cmd.ExecuteScalar();
                if (maxPosition != null)
                {
                    returnValue = Convert.ToInt32(maxPosition);
                }
            }
            return returnValue;
        }

        // SELECT THE NUMBER OF CATEGORIES BY USER CREATED
        public static int GetNumberOfCategoriesByUser(int PortalID, int UserID, bool byUser)
        {
            string q = ConnectionManager.GetObjectQualifier();
            int returnValue = 0;
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // Each category is joined to its index rows and then to galleries, so only
                // categories with at least one gallery count. DISTINCT keeps a category with many
                // galleries from being counted more than once. When byUser is true, only galleries
                // owned by UserID are considered.
                SqlCommand cmd = new SqlCommand(
                    "SELECT COUNT (DISTINCT(" + q + "LanraVexGalleryCategory.CategoryID)) FROM " + q + "LanraVexGalleryCategory " +
                    "INNER JOIN " + q + "LanraVexGalleryIndex ON (" + q + "LanraVexGalleryCategory.CategoryID = " + q + "LanraVexGalleryIndex.CategoryID) " +
                    "INNER JOIN " + q + "LanraVexGalleries ON (" + q + "LanraVexGalleryIndex.GalleryID = " + q + "LanraVexGalleries.GalleryID) " +
                    "WHERE " + q + "LanraVexGalleryCategory.PortalID = @PortalID " +
                    (byUser ? "AND " + q + "LanraVexGalleries.UserID = @UserID" : ""),
                    conn);
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                // @UserID is always bound even when byUser is false and the SQL text does not use
                // it, which SQL Server accepts.
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                Object maxPosition = cmd.ExecuteScalar();
                if (maxPosition != null)
                {
                    returnValue = Convert.ToInt32(maxPosition);
                }
            }
            return returnValue;
        }

        // SELECT NUMBER OF GALLERIES FOR CATEGORY
        public static int GetNumberOfGalleries(int CategoryID, int userID)
        {
            int returnValue = 0;
            string whereuser = "";
            // A userID of 0 means no owner filter, so all galleries in the category are counted.
            if (userID != 0)
            {
                // The integer is formatted into the SQL text as digits rather than bound as a
                // parameter.
                whereuser = "AND userID = " + userID.ToString();
            }
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {

                // Counts index rows for the category, optionally narrowed by owner. Example:
                // userID 7 appends AND userID = 7 to the WHERE clause.
                SqlCommand cmd = new SqlCommand("SELECT COUNT(CategoryID) FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryIndex WHERE (CategoryID = @CategoryID) " + whereuser, conn);
                cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;

                Object maxPosition = cmd.ExecuteScalar();
                if (maxPosition != null)
                {
                    returnValue = Convert.ToInt32(maxPosition);
                }
            }
            return returnValue;
        }

        // SELECT CATEGORYID BY PORTALID AND GALLERYID
        public static int SelectCategoryId(int PortalID, int GalleryID)
        {
            // The key joins both IDs, for example portal 3 and gallery 17 give
            // SelectCategoryId3-17. PortalID is used only in this key and not in the query.
            string cacheKey = string.Format("SelectCategoryId{0}-{1}", PortalID, GalleryID);
            // The (int?) cast turns a missing cache entry into null, so a cached 0 is still
            // returned as a hit.
            var cached = (int?)DataCache.GetCache(cacheKey);
            if (cached != null)
            {
                return cached.Value;
            }
            int returnValue = 0;
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("SELECT CategoryID FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Gallery WHERE (GalleryID = @GalleryID)", conn);
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;


                // Only a found row is cached. A GalleryID with no row returns 0 without a cache
                // entry, so it is queried again on the next call.
                Object maxPosition = cmd.ExecuteScalar();
                if (maxPosition != null)
                {
                    returnValue = Convert.ToInt32(maxPosition);
                    // The value is stored through CacheController.SetCache under the key that
                    // DataCache.GetCache reads above.
                    CacheController.SetCache(cacheKey, returnValue);
                }
            }
            return returnValue;
        }

        // SELECT THE CATEGORY NAME BY CATEGORY ID
        public static string SelectCatName(int CategoryID)
        {
            // Stays empty when no category matches.
            string returnValue = "";
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("SELECT CategoryName FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryCategory WHERE (CategoryID = @CategoryID)", conn);
                cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;

                Object maxPosition = cmd.ExecuteScalar();
                if (maxPosition != null)
                {
                    // Convert.ToString turns a DBNull column value into an empty string, so a NULL
                    // name also gives "".
                    returnValue = Convert.ToString(maxPosition);
                }
            }
            return returnValue;
        }

        // SELECT THE CATEGORY DESCRIPTION BY CATEGORY ID
        public static string SelectCatDescription(int CategoryID)
        {
            string returnValue = "";
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // Returns the description text, or an empty string for a missing row or a NULL
                // column.
                SqlCommand cmd = new SqlCommand("SELECT CategoryDescription FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryCategory WHERE (CategoryID = @CategoryID)", conn);
                cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;

                Object maxPosition = cmd.ExecuteScalar();
                if (maxPosition != null)
                {
                    returnValue = Convert.ToString(maxPosition);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Reads the ImageUrl column for one picture. It returns "" when the picture is missing or
        /// the value is NULL, since Convert.ToString maps DBNull to an empty string.
        /// </summary>
        public static string SelectImageUrl(int PictureID)
        {
            string returnValue = "";

            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("SELECT ImageUrl FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPictures WHERE (PictureID = @PictureID)", conn);
                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;

                Object maxPosition = cmd.ExecuteScalar();
                if (maxPosition != null)
                {
                    returnValue = Convert.ToString(maxPosition);
                }
            }
            return returnValue;
        }
    }
}
