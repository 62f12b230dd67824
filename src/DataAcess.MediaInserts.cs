/*
 * Adds one row to the LanraVexGallery_Items table for each kind of gallery media: uploaded video
 * or audio files, embedded links with or without imported statistics, and images. Every method
 * gets a connection from ConnectionManager and prefixes the table name with the object qualifier.
 * It then asks GetMaxPositionInGallery for the gallery's highest position and puts the new item
 * ten above it. The INSERT and a SELECT SCOPE_IDENTITY() run in one command, so a single call
 * returns the new row's identity as an int. URLType is fixed by each method, "File" for uploads
 * and "URL" for embeds, so callers cannot choose it.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace LanraVex.Modules.LanraVexGallery
{
    public partial class DataAcess
    {
        /// <summary>
        /// Stores an uploaded video or audio file with the current UTC time as its creation date
        /// and returns the new item ID. Columns left out of the INSERT list, such as ImageUrl or
        /// JournalID, get their column default, or NULL if the column has none.
        /// </summary>
        public static int InsertVideoAudioMediaDataIntoGallery(int PortalID,int ModuleID,int UserID, int GalleryID,int CategoryID,string Title, string Description, string FileName, string ThumbUrl, string MediaType, string ShortEmbedUrl, string ViewerThumb, string Info,string FileExtension,string MediaApproved,string StartupImage,long FileSize,string Subtitle)
        {
            int ReturnValue = 0;
            string URLType = "File";
            DateTime CreatedOnDate = DateTime.UtcNow;
            // The using block disposes the connection whether the insert succeeds or throws.
            using (SqlConnection connection = ConnectionManager.GetDBConnection()) 
            {
                int MaxPosition = GetMaxPositionInGallery(GalleryID);
                // Only the object qualifier is concatenated into the SQL text, because a table
                // name cannot be a parameter; every value goes through a parameter.
                // SCOPE_IDENTITY() returns the identity made by this INSERT in this scope, and
                // ExecuteScalar hands it back as the first column of the first row.
                SqlCommand command = new SqlCommand("INSERT INTO " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Items(PortalID,ModuleID,UserID,GalleryID,CategoryID,Title,[Description],FileName,ThumbUrl,Position,MediaType,ShortEmbedUrl,ViewerThumb,Info,FileExtension,URLType,MediaApproved,CreatedOnDate,StartupImage,FileSize,Subtitle) VALUES (@PortalID,@ModuleID,@UserID,@GalleryID,@CategoryID,@Title,@Description,@FileName,@ThumbUrl,@Position,@MediaType,@ShortEmbedUrl,@ViewerThumb,@Info,@FileExtension,@URLType,@MediaApproved,@CreatedOnDate,@StartupImage,@FileSize,@Subtitle); select SCOPE_IDENTITY();", connection);
                command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                command.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                command.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                command.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                command.Parameters.Add("@Title", SqlDbType.NVarChar, 250).Value = Title;
                // Size -1 maps the parameter to nvarchar(max), so descriptions get no length limit
                // on the client side.
                command.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = Description;
                command.Parameters.Add("@FileName", SqlDbType.NVarChar, 2500).Value = FileName;
                command.Parameters.Add("@ThumbUrl", SqlDbType.NVarChar, 250).Value = ThumbUrl;
                // Positions step by 10: if the gallery's highest position is 30, the new item gets
                // 40.
                command.Parameters.Add("@Position", SqlDbType.Int).Value = MaxPosition+10;
                command.Parameters.Add("@MediaType", SqlDbType.NVarChar, 30).Value = MediaType;
                command.Parameters.Add("@ShortEmbedUrl", SqlDbType.NVarChar, 250).Value = ShortEmbedUrl;
                command.Parameters.Add("@ViewerThumb", SqlDbType.NVarChar, 250).Value = ViewerThumb;
                command.Parameters.Add("@Info", SqlDbType.NVarChar, 250).Value = Info;
                // SqlClient cuts an input string longer than the parameter's Size down to that
                // many characters, so a six-character extension would be sent as its first five.
                command.Parameters.Add("@FileExtension", SqlDbType.NVarChar, 5).Value = FileExtension;
                command.Parameters.Add("@URLType", SqlDbType.NVarChar, 5).Value = URLType;
                command.Parameters.Add("@MediaApproved", SqlDbType.NVarChar, 5).Value = MediaApproved;
                command.Parameters.Add("@CreatedOnDate", SqlDbType.DateTime).Value = CreatedOnDate;
                command.Parameters.Add("@StartupImage", SqlDbType.NVarChar, 500).Value = StartupImage;
                command.Parameters.Add("@FileSize", SqlDbType.BigInt).Value = FileSize;
                command.Parameters.Add("@Subtitle", SqlDbType.NVarChar, 2000).Value = Subtitle;
               // SCOPE_IDENTITY() yields a numeric value that arrives boxed as decimal, so it is
               // converted with Convert.ToInt32; a direct (int) unboxing cast would throw.
               object result = command.ExecuteScalar();
                ReturnValue = Convert.ToInt32(result);
                command.Dispose();
            }
            return ReturnValue;
        }
  
        /// <summary>
        /// Stores an item that points to an external URL, using the current UTC time, and returns
        /// the new item ID. FileExtension, StartupImage and FileSize are not in the column list, so
        /// they take their column defaults. Subtitle here may be up to 4000 characters.
        /// </summary>
        public static int InsertEmbed(int PortalID,int ModuleID, int UserID, int GalleryID, int CategoryID, string Title, string Description, string FileName, string ThumbUrl, string MediaType, string ShortEmbedUrl, string ViewerThumb, string Info, string MediaApproved,
            string Subtitle)
        {
            int ReturnValue = 0;
            string URLType = "URL";
            using (SqlConnection connection = ConnectionManager.GetDBConnection())
            {
                int MaxPosition = GetMaxPositionInGallery(GalleryID);
                SqlCommand command = new SqlCommand("INSERT INTO " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Items(PortalID,ModuleID,UserID,GalleryID,CategoryID,Title,[Description],FileName,ThumbUrl,Position,MediaType,ShortEmbedUrl,ViewerThumb,Info,URLType,MediaApproved,CreatedOnDate,Subtitle) VALUES (@PortalID,@ModuleID,@UserID,@GalleryID,@CategoryID,@Title,@Description,@FileName,@ThumbUrl,@Position,@MediaType,@ShortEmbedUrl,@ViewerThumb,@Info,@URLType,@MediaApproved,@CreatedOnDate,@Subtitle); select SCOPE_IDENTITY();", connection);
                command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                command.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                command.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                command.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                command.Parameters.Add("@Title", SqlDbType.NVarChar, 250).Value = Title;
                command.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = Description;
                command.Parameters.Add("@FileName", SqlDbType.NVarChar, 2500).Value = FileName;
                command.Parameters.Add("@ThumbUrl", SqlDbType.NVarChar, 250).Value = ThumbUrl;
                command.Parameters.Add("@Position", SqlDbType.Int).Value = MaxPosition+10;
                command.Parameters.Add("@MediaType", SqlDbType.NVarChar, 30).Value = MediaType;
                command.Parameters.Add("@ShortEmbedUrl", SqlDbType.NVarChar, 250).Value = ShortEmbedUrl;
                command.Parameters.Add("@ViewerThumb", SqlDbType.NVarChar, 250).Value = ViewerThumb;
                command.Parameters.Add("@Info", SqlDbType.NVarChar, 250).Value = Info;
                command.Parameters.Add("@URLType", SqlDbType.NVarChar, 5).Value = URLType;
                command.Parameters.Add("@MediaApproved", SqlDbType.NVarChar, 5).Value = MediaApproved;
                command.Parameters.Add("@CreatedOnDate", SqlDbType.DateTime).Value = DateTime.UtcNow;
                command.Parameters.Add("@Subtitle", SqlDbType.NVarChar, 4000).Value = Subtitle;
                object result = command.ExecuteScalar();
                ReturnValue = Convert.ToInt32(result);
                command.Dispose();
            }
            return ReturnValue;
        }
        /// <summary>
        /// Like InsertEmbed, but for items whose metadata comes with them. The caller supplies the
        /// creation date, and the statistics columns are filled from nullable arguments. Subtitle
        /// is not written by this method, so that column gets its default.
        /// </summary>
        public static int InsertEmbedWithStats(int PortalID, int ModuleID, int UserID, int GalleryID, int CategoryID, string Title, string Description, string FileName, string ThumbUrl, string MediaType, string ShortEmbedUrl, string ViewerThumb, string Info, string MediaApproved, DateTime DateUploaded,
        int? VideoDuration, int? NumberOfViews,int? NumberOfLikes,decimal? RatingValue, int? RatingCount)
        {
            int ReturnValue = 0;
            string URLType = "URL";
            using (SqlConnection connection = ConnectionManager.GetDBConnection())
            {
                int MaxPosition = GetMaxPositionInGallery(GalleryID);
                SqlCommand command = new SqlCommand("INSERT INTO " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Items(PortalID,ModuleID,UserID,GalleryID,CategoryID,Title,[Description],FileName,ThumbUrl,Position,MediaType,ShortEmbedUrl,ViewerThumb,Info,URLType,MediaApproved,CreatedOnDate,VideoDuration,NumberOfViews,NumberOfLikes,RatingCount,RatingValue) VALUES (@PortalID,@ModuleID,@UserID,@GalleryID,@CategoryID,@Title,@Description,@FileName,@ThumbUrl,@Position,@MediaType,@ShortEmbedUrl,@ViewerThumb,@Info,@URLType,@MediaApproved,@CreatedOnDate,@VideoDuration,@NumberOfViews,@NumberOfLikes,@RatingCount,@RatingValue); select SCOPE_IDENTITY();", connection);
                command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                command.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                command.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                command.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                command.Parameters.Add("@Title", SqlDbType.NVarChar, 250).Value = Title;
                command.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = Description;
                command.Parameters.Add("@FileName", SqlDbType.NVarChar, 2500).Value = FileName;
                command.Parameters.Add("@ThumbUrl", SqlDbType.NVarChar, 250).Value = ThumbUrl;
                command.Parameters.Add("@Position", SqlDbType.Int).Value = MaxPosition + 10;
                command.Parameters.Add("@MediaType", SqlDbType.NVarChar, 30).Value = MediaType;
                command.Parameters.Add("@ShortEmbedUrl", SqlDbType.NVarChar, 250).Value = ShortEmbedUrl;
                command.Parameters.Add("@ViewerThumb", SqlDbType.NVarChar, 250).Value = ViewerThumb;
                command.Parameters.Add("@Info", SqlDbType.NVarChar, 250).Value = Info;
                command.Parameters.Add("@URLType", SqlDbType.NVarChar, 5).Value = URLType;
                command.Parameters.Add("@MediaApproved", SqlDbType.NVarChar, 5).Value = MediaApproved;
                // DateUploaded goes into CreatedOnDate unchanged, so the caller decides whether it
                // is UTC. The other inserts always use DateTime.UtcNow.
                command.Parameters.Add("@CreatedOnDate", SqlDbType.DateTime).Value = DateUploaded;
                // A missing duration is stored as NULL, while missing views, likes, rating count
                // and rating value below are stored as 0. An unknown duration therefore stays
                // separate from a zero one, but an unknown count looks the same as a real zero.
                if (VideoDuration == null)
                {
                    // DBNull.Value, not a C# null, is what SqlClient sends as SQL NULL.
                    command.Parameters.Add("@VideoDuration", SqlDbType.Int).Value = DBNull.Value;
                }
                else 
                {
                    command.Parameters.Add("@VideoDuration", SqlDbType.Int).Value = VideoDuration;
                }
                if (NumberOfViews == null)
                {
                    command.Parameters.Add("@NumberOfViews", SqlDbType.Int).Value = 0;
                }
                else 
                {
                    command.Parameters.Add("@NumberOfViews", SqlDbType.Int).Value = NumberOfViews;
                }
                if (NumberOfLikes == null)
                {
                    command.Parameters.Add("@NumberOfLikes", SqlDbType.Int).Value = 0;
                }
                else
                {
                    command.Parameters.Add("@NumberOfLikes", SqlDbType.Int).Value = NumberOfLikes;
                }
                if (RatingCount == null)
                {
                    command.Parameters.Add("@RatingCount", SqlDbType.Int).Value = 0;
                }
                else
                {
                    command.Parameters.Add("@RatingCount", SqlDbType.Int).Value = RatingCount;
                }
                if (RatingValue == null)
                {
                    // The boxed int 0 is sent as a decimal because the parameter's SqlDbType is
                    // Decimal.
                    command.Parameters.Add("@RatingValue", SqlDbType.Decimal).Value = 0;
                }
                else
                {
                    command.Parameters.Add("@RatingValue", SqlDbType.Decimal).Value = RatingValue;
                }
                object result = command.ExecuteScalar();
                ReturnValue = Convert.ToInt32(result);
                command.Dispose();
            }
            return ReturnValue;
        }

        /// <summary>
        /// Carries the same preconditions as the overload it calls, including non-null ViewerThumb
        /// and ExifData.
        /// </summary>
        public static int InsertImage(int PortalID,int ModuleID,int UserID, int GalleryID,int CategoryID,string Title,string Description, string FileName, string ThumbUrl, string MediaType, string ViewerThumb,string ShortEmbedUrl, string Info,string FileExtension,string ImageUrl,string MediaApproved,string GallerificThumb,string HiResVersion,int? JournalID,long FileSize,string ExifData, float GPSLatitude, float GPSLongitude,string Subtitle)
        {
            return InsertImage(PortalID, ModuleID, UserID, GalleryID, CategoryID, Title, Description, FileName, ThumbUrl, MediaType, ViewerThumb, ShortEmbedUrl, Info, FileExtension, ImageUrl, MediaApproved, GallerificThumb, HiResVersion, JournalID, FileSize, ExifData, GPSLatitude, GPSLongitude, Subtitle,DateTime.UtcNow);
        }

        /// <summary>
        /// Stores an uploaded image with the caller's publishDate as CreatedOnDate, an optional
        /// journal link, and EXIF and GPS data, then returns the new item ID. ExifData is read
        /// through its Length, so like ViewerThumb it must not be null.
        /// </summary>
        public static int InsertImage(int PortalID,int ModuleID,int UserID, int GalleryID,int CategoryID,string Title,string Description, string FileName, string ThumbUrl, 
            string MediaType, string ViewerThumb,string ShortEmbedUrl, string Info,string FileExtension,string ImageUrl,string MediaApproved,string GallerificThumb,string HiResVersion,
            int? JournalID,long FileSize,string ExifData, float GPSLatitude, float GPSLongitude,string Subtitle, DateTime publishDate)
        {          
            int ReturnValue = 0;
            string URLType = "File";
            // ViewerThumb must not be null. The text before the first "/Portals/" occurrence is
            // dropped.
            if (ViewerThumb.Contains("/Portals/"))
            {
                // For "abc/Portals/0/t.jpg", IndexOf gives 3, and the stored value becomes
                // "/Portals/0/t.jpg". Any text from the first match onward is kept, including a
                // later "/Portals/".
                ViewerThumb = ViewerThumb.Substring(ViewerThumb.IndexOf("/Portals/"));
            }
            using (SqlConnection connection = ConnectionManager.GetDBConnection()) 
            {
                int MaxPosition = GetMaxPositionInGallery(GalleryID);
                SqlCommand command = new SqlCommand("INSERT INTO " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Items(PortalID,ModuleID,UserID,GalleryID,CategoryID,Title,[Description],FileName,ThumbUrl,Position,MediaType,ViewerThumb,ShortEmbedUrl,Info,FileExtension,ImageUrl,URLType,MediaApproved,CreatedOnDate,GallerificThumb,HiResVersion,JournalID,FileSize,ExifData, GPSLatitude, GPSLongitude, Subtitle) VALUES (@PortalID,@ModuleID,@UserID,@GalleryID,@CategoryID,@Title,@Description,@FileName,@ThumbUrl,@Position,@MediaType,@ViewerThumb,@ShortEmbedUrl,@Info,@FileExtension,@ImageUrl,@URLType,@MediaApproved,@CreatedOnDate,@GallerificThumb,@HiResVersion,@JournalID,@FileSize,@ExifData, @GPSLatitude, @GPSLongitude,@Subtitle); select SCOPE_IDENTITY();", connection);
                command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                command.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                command.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                command.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                command.Parameters.Add("@Title", SqlDbType.NVarChar, 250).Value = Title;
                command.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = Description;
                command.Parameters.Add("@FileName", SqlDbType.NVarChar, 2500).Value = FileName;
                command.Parameters.Add("@ThumbUrl", SqlDbType.NVarChar, 250).Value = ThumbUrl;
                command.Parameters.Add("@Position", SqlDbType.Int).Value = MaxPosition+10;
                command.Parameters.Add("@MediaType", SqlDbType.NVarChar, 30).Value = MediaType;
                command.Parameters.Add("@ViewerThumb", SqlDbType.NVarChar, 250).Value = ViewerThumb;
                command.Parameters.Add("@ShortEmbedUrl", SqlDbType.NVarChar, 250).Value = ShortEmbedUrl;
                command.Parameters.Add("@Info", SqlDbType.NVarChar, 250).Value = Info;
                command.Parameters.Add("@FileExtension", SqlDbType.NVarChar, 5).Value = FileExtension;
                command.Parameters.Add("@ImageUrl", SqlDbType.NVarChar, 1500).Value = ImageUrl;
                command.Parameters.Add("@URLType", SqlDbType.NVarChar, 5).Value = URLType;
                command.Parameters.Add("@MediaApproved", SqlDbType.NVarChar, 5).Value = MediaApproved;
                command.Parameters.Add("@CreatedOnDate", SqlDbType.DateTime).Value = publishDate;
                command.Parameters.Add("@GallerificThumb", SqlDbType.NVarChar, 250).Value = GallerificThumb;
                command.Parameters.Add("@HiResVersion", SqlDbType.NVarChar, 2500).Value = HiResVersion;
                // A null JournalID becomes SQL NULL; otherwise its int value is stored.
                if (JournalID == null)
                {
                    command.Parameters.Add("@JournalID", SqlDbType.Int).Value = DBNull.Value;
                }
                else 
                {
                    command.Parameters.Add("@JournalID", SqlDbType.Int).Value = JournalID;
                }
                command.Parameters.Add("@FileSize", SqlDbType.BigInt).Value = FileSize;

                // No size is given, so SqlClient sizes the parameter from the value when the
                // command runs, and EXIF text of any length is sent whole.
                var param = command.Parameters.Add("@ExifData", SqlDbType.NVarChar);
                // EXIF text of 10 characters or fewer counts as absent and is stored as NULL: ""
                // or "{}" gives NULL, while an 11-character string is kept. The (object) cast lets
                // both branches of the conditional have one type.
                param.Value = ExifData.Length > 10 ? (object)ExifData : DBNull.Value;

                // A coordinate is stored only when it is finite and not zero; 0, NaN and either
                // infinity become NULL. So 48.5f is kept, but an exact 0f latitude is stored as
                // NULL just like a missing one. SqlDbType.Float is the 64-bit SQL float, so the
                // float value widens without loss.
                command.Parameters.Add("@GPSLatitude", SqlDbType.Float).Value = GPSLatitude != 0f && !float.IsNaN(GPSLatitude) && !float.IsNegativeInfinity(GPSLatitude) && !float.IsPositiveInfinity(GPSLatitude) ? (object)GPSLatitude : DBNull.Value;
                // Longitude uses the same rule as latitude: 0f, NaN or an infinity becomes NULL,
                // and any other value is stored.
                command.Parameters.Add("@GPSLongitude", SqlDbType.Float).Value = GPSLongitude != 0f && !float.IsNaN(GPSLongitude) && !float.IsNegativeInfinity(GPSLongitude) && !float.IsPositiveInfinity(GPSLongitude) ? (object)GPSLongitude : DBNull.Value;
                // Subtitle is limited to 250 characters for images, against 2000 for video and
                // audio and 4000 for embeds.
                command.Parameters.Add("@Subtitle", SqlDbType.NVarChar, 250).Value = Subtitle;

                object result = command.ExecuteScalar();
                // The new identity comes back as a decimal and is converted here, as in the other
                // inserts, to the int ID returned to the caller.
                ReturnValue = Convert.ToInt32(result);
                command.Dispose();
            }
            return ReturnValue;
        }
    }
}
