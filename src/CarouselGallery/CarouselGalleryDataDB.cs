/*
 * Stores and reads per-module carousel settings and module-to-gallery links in SQL Server, and
 * loads the media a carousel module shows. Each static method gets its own connection from
 * ConnectionManager and builds table and procedure names by prefixing the object qualifier. The
 * methods share no state; they meet only through the tables, so media loading depends on link rows
 * written by SaveModuleGallery, and ordering depends on the sorting fields kept by SaveSettings
 * and LoadSettings. Nothing here opens a connection, so each connection is used as
 * ConnectionManager returns it and closed by its using block.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using LanraVex.Modules.LanraVexGallery.CarouselGallery.Models;
using System.Collections.Generic;

namespace LanraVex.Modules.LanraVexGallery.CarouselGallery
{
    public partial class CarouselGalleryDataDB : System.Web.SessionState.IRequiresSessionState
    {
        // Save CarouselGallery Module Settings
        public static void SaveSettings(CarouselGallerySettings cgs)
        {
            //context params
            string Qualifier = ConnectionManager.GetObjectQualifier();

            // The using block closes the connection even if the procedure throws; the command
            // itself is disposed only when ExecuteScalar returns normally.
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                //init Command object
                SqlCommand cmd = new SqlCommand("EXEC " + Qualifier + "LanraVexGallery_CarouselGallerySettingUpdate @PortalID,@ModuleID,@ThemeName,@ThemeFolder,@ThemeCssFile, @ThemeCssStlyeClass, @ItemTemplate, @ThumbnailHeight, @ThumbnailWidth, @DisplayAllGalleries, @ItemsSorting, @ItemsSortingDirection, @LightboxType, @IsPaginationEnabled, @PaginationType, @IsNavigationEnabled, @Autoplay, @AutoplayDelay, @DisplayTitle, @DisplayDescription, @TransitionSpeed, @ResiznigMethod, @UID, @UseCache, @SlidesPerView, @SpaceBetweenSlides, @AutoSlidesPerView, @ItemTitleLimit, @ItemDescriptionLimit, @SlidesPerColumn, @DisplaySubtitle, @ItemSubtitleLimit, @EnableWebpImages, @WebpImageQuality", conn);

                //specify params
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = cgs.PortalID;
                // EXEC passes its arguments by position, so the order of names inside the command
                // text must match the procedure's parameter list, while these Add calls bind by
                // name and may come in any order.
                cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = cgs.ModuleID;
                // With a size set, SqlClient cuts a longer string to that size when sending it, so
                // a ThemeFolder of 600 characters reaches the procedure as its first 550; a null
                // string property leaves Value null, which SqlClient does not send as DBNull.
                cmd.Parameters.Add("@ThemeName", SqlDbType.NVarChar, 150).Value = cgs.ThemeName;
                cmd.Parameters.Add("@ThemeFolder", SqlDbType.NVarChar, 550).Value = cgs.ThemeFolder;
                cmd.Parameters.Add("@ThemeCssFile", SqlDbType.NVarChar, 150).Value = cgs.ThemeCssFile;
                cmd.Parameters.Add("@ThemeCssStlyeClass", SqlDbType.NVarChar, 150).Value = cgs.ThemeCssStlyeClass;
                cmd.Parameters.Add("@ItemTemplate", SqlDbType.NVarChar, 150).Value = cgs.ItemTemplate;
                cmd.Parameters.Add("@ThumbnailHeight", SqlDbType.Int).Value = cgs.ThumbnailHeight;
                cmd.Parameters.Add("@ThumbnailWidth", SqlDbType.Int).Value = cgs.ThumbnailWidth;
                cmd.Parameters.Add("@DisplayAllGalleries", SqlDbType.Bit).Value = cgs.DisplayAllGalleries;
                // Enum settings travel as their underlying int, and LoadSettings unboxes the int
                // column straight back into the same enum type, so reordering or renumbering enum
                // members changes what stored rows mean.
                cmd.Parameters.Add("@ItemsSorting", SqlDbType.Int).Value = (int)cgs.ItemsSorting;
                cmd.Parameters.Add("@ItemsSortingDirection", SqlDbType.Int).Value = (int)cgs.ItemsSortingDirection;
                cmd.Parameters.Add("@LightboxType", SqlDbType.Int).Value = (int)cgs.LightboxType;
                cmd.Parameters.Add("@IsPaginationEnabled", SqlDbType.Bit).Value = cgs.IsPaginationEnabled;
                cmd.Parameters.Add("@PaginationType", SqlDbType.Int).Value = (int)cgs.PaginationType;
                cmd.Parameters.Add("@IsNavigationEnabled", SqlDbType.Bit).Value = cgs.IsNavigationEnabled;
                cmd.Parameters.Add("@Autoplay", SqlDbType.Bit).Value = cgs.Autoplay;
                cmd.Parameters.Add("@AutoplayDelay", SqlDbType.Int).Value = cgs.AutoplayDelay;
                cmd.Parameters.Add("@DisplayTitle", SqlDbType.Bit).Value = cgs.DisplayTitle;
                cmd.Parameters.Add("@DisplayDescription", SqlDbType.Bit).Value = cgs.DisplayDescription;
                cmd.Parameters.Add("@TransitionSpeed", SqlDbType.Int).Value = cgs.TransitionSpeed;
                // ResiznigMethod is spelled this way in the property, the parameter and the column
                // read back in LoadSettings, so all three must change together.
                cmd.Parameters.Add("@ResiznigMethod", SqlDbType.Int).Value = (int)cgs.ResiznigMethod;
                cmd.Parameters.Add("@UID", SqlDbType.Int).Value = cgs.UID;
                cmd.Parameters.Add("@UseCache", SqlDbType.Bit).Value = cgs.UseCache;
                cmd.Parameters.Add("@SlidesPerView", SqlDbType.Int).Value = cgs.SlidesPerView;
                cmd.Parameters.Add("@SpaceBetweenSlides", SqlDbType.Int).Value = cgs.SpaceBetweenSlides;
                // Bit parameters receive C# bools, and LoadSettings reads these columns back with
                // direct bool casts.
                cmd.Parameters.Add("@AutoSlidesPerView", SqlDbType.Bit).Value = cgs.AutoSlidesPerView;
                cmd.Parameters.Add("@ItemTitleLimit", SqlDbType.Int).Value = cgs.ItemTitleLimit;
                cmd.Parameters.Add("@ItemDescriptionLimit", SqlDbType.Int).Value = cgs.ItemDescriptionLimit;
                cmd.Parameters.Add("@SlidesPerColumn", SqlDbType.Int).Value = cgs.SlidesPerColumn;
                cmd.Parameters.Add("@DisplaySubtitle", SqlDbType.Bit).Value = cgs.DisplaySubtitle;
                cmd.Parameters.Add("@ItemSubtitleLimit", SqlDbType.Int).Value = cgs.ItemSubtitleLimit;
                cmd.Parameters.Add("@EnableWebpImages", SqlDbType.Bit).Value = cgs.EnableWebpImages;
                // The last two parameters line up with the last two names in the EXEC text; adding
                // a setting means extending the text, these Add calls and the reads in
                // LoadSettings.
                cmd.Parameters.Add("@WebpImageQuality", SqlDbType.Int).Value = cgs.WebpImageQuality;
                //execute the command
                cmd.ExecuteScalar();
                // ExecuteScalar is used only to run the procedure; any value it returns is
                // discarded.
                cmd.Dispose();

            }
        }

        // Load CarouselGallery Module Settings
        public static CarouselGallerySettings LoadSettings( int ModuleID)
        {
            //context params
            string Qualifier = ConnectionManager.GetObjectQualifier();
            // When no row exists for the module, this fresh object is returned unchanged, so
            // callers get the type's default values rather than null.
            CarouselGallerySettings cgs = new CarouselGallerySettings();
            // SingleRow tells the reader to expect one row, so even if several rows share a
            // ModuleID only the first is copied into cgs.
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                //init Command object
                SqlCommand cmd = new SqlCommand("SELECT * FROM " + Qualifier + "LanraVexGallery_CarouselGallerySetting WHERE ModuleID = @ModuleID", conn);
                
                //specify params
                cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                //execute command and load datareader
                SqlDataReader CarouselGallerySettingReader = cmd.ExecuteReader(CommandBehavior.SingleRow);

                //determine if we got any rows
                if (CarouselGallerySettingReader.HasRows)
                {
                    //loop datareader and fill the CarouselGallerySettings object
                    while (CarouselGallerySettingReader.Read())
                    {
                        // Direct casts need non-null columns of exactly the cast type; a DBNull
                        // or, for example, a bigint column throws InvalidCastException and the
                        // whole load fails.
                        cgs.Id = (int)CarouselGallerySettingReader["Id"];
                        cgs.PortalID = (int)CarouselGallerySettingReader["PortalID"];
                        cgs.ModuleID = (int)CarouselGallerySettingReader["ModuleID"];
                        // Convert.ToString turns a DBNull column into an empty string, so text
                        // settings never come back null from a stored row.
                        cgs.ThemeName = Convert.ToString(CarouselGallerySettingReader["ThemeName"]);
                        cgs.ThemeFolder = Convert.ToString(CarouselGallerySettingReader["ThemeFolder"]);
                        cgs.ThemeCssFile = Convert.ToString(CarouselGallerySettingReader["ThemeCssFile"]);
                        cgs.ThemeCssStlyeClass = Convert.ToString(CarouselGallerySettingReader["ThemeCssStlyeClass"]);
                        cgs.ItemTemplate = Convert.ToString(CarouselGallerySettingReader["ItemTemplate"]);
                        cgs.ThumbnailHeight = (int)CarouselGallerySettingReader["ThumbnailHeight"];
                        cgs.ThumbnailWidth = (int)CarouselGallerySettingReader["ThumbnailWidth"];
                        cgs.DisplayAllGalleries = (bool)CarouselGallerySettingReader["DisplayAllGalleries"];
                        // Unboxing a stored int into the enum succeeds for any number, so a column
                        // holding 2 yields the member whose value is 2, and an undefined number
                        // still passes through as an unnamed enum value.
                        cgs.ItemsSorting = (ListItemsSortingTypes)CarouselGallerySettingReader["ItemsSorting"];
                        cgs.ItemsSortingDirection = (SortingDirectionTypes)CarouselGallerySettingReader["ItemsSortingDirection"];
                        cgs.LightboxType = (LightBoxType)CarouselGallerySettingReader["LightboxType"];
                        cgs.IsPaginationEnabled = (bool)CarouselGallerySettingReader["IsPaginationEnabled"];
                        cgs.PaginationType = (CarouselPaginationType)CarouselGallerySettingReader["PaginationType"];
                        cgs.IsNavigationEnabled = (bool)CarouselGallerySettingReader["IsNavigationEnabled"];
                        cgs.Autoplay = (bool)CarouselGallerySettingReader["Autoplay"];
                        cgs.AutoplayDelay = (int)CarouselGallerySettingReader["AutoplayDelay"];
                        cgs.DisplayTitle = (bool)CarouselGallerySettingReader["DisplayTitle"];
                        cgs.DisplayDescription = (bool)CarouselGallerySettingReader["DisplayDescription"];
                        cgs.TransitionSpeed = (int)CarouselGallerySettingReader["TransitionSpeed"];
                        cgs.ResiznigMethod = (ResizeMethods)CarouselGallerySettingReader["ResiznigMethod"];
                        cgs.UID = (int)CarouselGallerySettingReader["UID"];
                        cgs.UseCache = (bool)CarouselGallerySettingReader["UseCache"];
                        cgs.SlidesPerView = (int)CarouselGallerySettingReader["SlidesPerView"];
                        cgs.SpaceBetweenSlides = (int)CarouselGallerySettingReader["SpaceBetweenSlides"];
                        cgs.AutoSlidesPerView = (bool)CarouselGallerySettingReader["AutoSlidesPerView"];
                        cgs.ItemTitleLimit = (int)CarouselGallerySettingReader["ItemTitleLimit"];
                        cgs.ItemDescriptionLimit = (int)CarouselGallerySettingReader["ItemDescriptionLimit"];
                        cgs.SlidesPerColumn = (int)CarouselGallerySettingReader["SlidesPerColumn"];
                        // Columns are read by name, so the order here differing from the save
                        // order has no effect.
                        cgs.ItemSubtitleLimit = (int)CarouselGallerySettingReader["ItemSubtitleLimit"];
                        cgs.DisplaySubtitle = (bool)CarouselGallerySettingReader["DisplaySubtitle"];
                        cgs.WebpImageQuality = (int)CarouselGallerySettingReader["WebpImageQuality"];
                        cgs.EnableWebpImages = (bool)CarouselGallerySettingReader["EnableWebpImages"];
                    }
                }
                // Only the command is disposed here; the connection is closed when the using block
                // ends.
                cmd.Dispose();

            }

            // Returns the filled object, or the defaults when HasRows was false.
            return cgs;
        }

        // Delete CarouselGallery Module Settings
        public static void DeleteSettings(int ModuleID)
        {
            //context params
            string Qualifier = ConnectionManager.GetObjectQualifier();

            // Removes every settings row for the module; a module with no row simply deletes
            // nothing.
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                //init Command object
                SqlCommand cmd = new SqlCommand("DELETE FROM " + Qualifier + "LanraVexGallery_CarouselGallerySetting WHERE ModuleID = @ModuleID", conn);

                //specify params
                cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                //execute command
                cmd.ExecuteNonQuery();

            }
        }

        // Add Gallery to a Module
        public static void SaveModuleGallery(int ModuleID, int GalleryID)
        {
            //context params
            string Qualifier = ConnectionManager.GetObjectQualifier();

            // Each call inserts one link row, and nothing here checks for an existing pair, so
            // calling it twice with the same IDs adds a second row unless the table rejects it.
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                //init Command object
                SqlCommand cmd = new SqlCommand("INSERT INTO " + Qualifier + "LanraVexGallery_CarouselGalleryModuleGallery (ModuleID, GalleryID) VALUES (@ModuleID, @GalleryID)", conn);

                //specify params
                cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                // LoadMediaByModuleAndGalleryID filters these link rows on GalleryID being -1 or
                // the requested gallery, so a stored GalleryID of -1 takes part in that test.
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                //execute command
                cmd.ExecuteNonQuery();
            }
        }

        // Delete Galleries from a Module
        public static void DeleteModuleGalleries(int ModuleID)
        {
            //context params
            string Qualifier = ConnectionManager.GetObjectQualifier();

            // SaveModuleGallery only inserts, so this is the only shown way to remove links, and
            // it removes all of a module's links at once.
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                //init Command object
                SqlCommand cmd = new SqlCommand("DELETE FROM " + Qualifier + "LanraVexGallery_CarouselGalleryModuleGallery WHERE ModuleID = @ModuleID", conn);

                //specify params
                cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                //execute command
                cmd.ExecuteNonQuery();
            }
        }

        // Load Media by ModuleID and Gallery ID
        public static List<GalleryMedia> LoadMediaByModuleAndGalleryID(int PortalID, int ModuleID, int UserID, int GalleryID, CarouselGallerySettings carouselGallerySettings, string localCode, int NumberOfComments, bool checkNews, int userDNNID, bool isAdmin)
        {
            //context params
            string Qualifier = ConnectionManager.GetObjectQualifier();
            List<GalleryMedia> mlist = new List<GalleryMedia>();
            var paramStr = string.Empty;
          
            // The query joins media to this module's link rows; for non-admins both the rows and
            // ChildrenCount keep only media with ModerationStatus 1, or status 0 owned by
            // @UserDNNID; checkNews adds EventEndDate <= @PublishDate.
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                //init Command object
                SqlCommand cmd = new SqlCommand("SELECT GalleryMedia.*, " +
                                                            $"(SELECT COUNT(Id) FROM {Qualifier}LanraVexGallery_GalleryMedia WHERE Id = GalleryMedia.ParentMediaID {(isAdmin ? "" : "AND (ModerationStatus = 1 OR (ModerationStatus = 0 AND OwnerID = @UserDNNID))")}) As ChildrenCount, " +
                                                            $"ArtistName, ArtistUrl, ArtistIsBandLeader, ArtistBandName, ArtistEmail, GalleryName " +

                                                $"FROM {Qualifier}LanraVexGallery_GalleryMedia AS GalleryMedia " +
                                                            $"LEFT OUTER JOIN {Qualifier}LanraVexGallery_GalleryMediaAdditionalData GMAD ON GalleryMedia.Id = GMAD.MediaID AND GMAD.CultureCode = @LocaleCode " +
                                                            $"JOIN {Qualifier}LanraVexGallery_CarouselGalleryModuleGallery ON GalleryMedia.GalleryID = {Qualifier}LanraVexGallery_CarouselGalleryModuleGallery.GalleryID " +
                                                            $"LEFT OUTER JOIN {Qualifier}LanraVexGallery_Gallery Gallery ON GalleryMedia.GalleryID = Gallery.Id " +

                                                            //artist fields
                                                            $"LEFT OUTER JOIN {Qualifier}LanraVexGallery_Artist Artist ON Artist.id = GalleryMedia.ArtistID " +
                                                            $"WHERE  {Qualifier}LanraVexGallery_CarouselGalleryModuleGallery.ModuleID=@ModuleID AND ({Qualifier}LanraVexGallery_CarouselGalleryModuleGallery.GalleryID=-1 OR {Qualifier}LanraVexGallery_CarouselGalleryModuleGallery.GalleryID=@GalleryID) {(isAdmin ? "" : "AND (GalleryMedia.ModerationStatus = 1 OR (GalleryMedia.ModerationStatus = 0 AND GalleryMedia.OwnerID = @UserDNNID))")} {(checkNews ? $" AND GalleryMedia.EventEndDate <= @PublishDate " : "")} " +
                                                            $"ORDER BY GalleryMedia.HomePageFeatured DESC, {(carouselGallerySettings.ItemsSorting == ListItemsSortingTypes.PositionGroupByGallery ? System.Enum.GetName(typeof(ListItemsSortingTypes), ListItemsSortingTypes.Position) : System.Enum.GetName(typeof(ListItemsSortingTypes), carouselGallerySettings.ItemsSorting))} {System.Enum.GetName(typeof(SortingDirectionTypes), carouselGallerySettings.ItemsSortingDirection)}, GalleryMedia.DateAdded DESC ",   conn);

                //specify params
                cmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localCode;
                // All parameters are sent on every call; SQL Server accepts those the built text
                // does not mention, such as @PublishDate when checkNews is false.
                cmd.Parameters.Add("@OwnerID", SqlDbType.Int).Value = UserID;
                // @UserDNNID feeds both moderation filters, so a non-admin sees pending media only
                // when they own it.
                cmd.Parameters.Add("@UserDNNID", SqlDbType.Int).Value = userDNNID;
                cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                // EventEndDate is compared with the current UTC time, so stored end dates must be
                // in UTC for the news filter to cut off at the intended moment.
                cmd.Parameters.Add("@PublishDate", SqlDbType.DateTime).Value = DateTime.UtcNow;

                //execute command
                DataTable dt = new DataTable();
                // All rows are buffered into the DataTable before conversion, so the whole result
                // is in memory before any GalleryMedia object is built.
                dt.Load(cmd.ExecuteReader());
 
                cmd.Dispose();

                // Turning rows into GalleryMedia objects is left to GalleryMedia, which receives
                // both user IDs and the portal.
                mlist = GalleryMedia.MediaListFromDataTable(dt, UserID,userDNNID, PortalID, false);
            }
        
            // Returns the list built by MediaListFromDataTable, which replaces the empty list
            // created at the start.
            return mlist;
        }
    }

}
