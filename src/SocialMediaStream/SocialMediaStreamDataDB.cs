/*
 * Stores the social media stream module's settings and its chosen Facebook album ids in SQL
 * Server, one plain ADO.NET command per method. Every method gets its connection from
 * ConnectionManager.GetDBConnection and prefixes each table name with the object qualifier, and
 * all values go in as parameters. SaveSettings and LoadSettings are a pair, so how a value is
 * written decides what comes back when it is read. To replace a module's album selection, a caller
 * runs DeleteFacebookAlbum first and then SaveFacebookAlbum once per album, because
 * SaveFacebookAlbum only ever adds. DeleteSettings removes both the settings row and the album
 * rows in one batch.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using LanraVex.Modules.LanraVexGallery.Facebook;

namespace LanraVex.Modules.LanraVexGallery.SocialMediaStream
{
    /// <summary>
    /// Storage of the social media stream module: one settings row per module in
    /// LanraVexGallery_SocialMediaStreamSettings, and the Facebook albums picked for a module in
    /// LanraVexGallery_SocialMediaStreamFacebookAlbums. Table names get the object qualifier.
    /// </summary>
    public class SocialMediaStreamDataDB
    {
        /// <summary>
        /// Upsert of the module's settings row: a bare row is inserted when none exists, then every
        /// column is written.
        /// </summary>
        public static void SaveSettings(SocialMediaStreamSettings sms)
        {
            // The qualifier is joined into the SQL text because a table name cannot be a
            // parameter, while every value below is sent as a parameter.
            string oq = ConnectionManager.GetObjectQualifier();

            // The using block closes and disposes the connection, even when the command throws.
            using (SqlConnection DBconn = ConnectionManager.GetDBConnection())
            {
                // The batch runs in one call. The first save inserts a bare row holding only
                // ModuleId, and the update in the same batch then fills every column. A first save
                // and any later save therefore take the same path, and after a successful run the
                // module's row holds these values.
                SqlCommand DBcomm = new SqlCommand(@"
                if not exists (select * from [" + oq + @"LanraVexGallery_SocialMediaStreamSettings] where ModuleId = @ModuleId)
                    begin
                        insert into [" + oq + @"LanraVexGallery_SocialMediaStreamSettings](ModuleId) values (@ModuleId)
                    end
                update [" + oq + @"LanraVexGallery_SocialMediaStreamSettings]
                set
                [ThemeName] = @ThemeName,
                [ThemeFolder] = @ThemeFolder,
                [ThemeCssFile] = @ThemeCssFile,
                [ThemeCssStlyeClass] = @ThemeCssStlyeClass,
                [GalleryTemplate] = @GalleryTemplate,
                [ItemTemplate] = @ItemTemplate,
                [DetailsTemplate] = @DetailsTemplate,
                [FacebookAccessTokenId] = @FacebookAccessTokenId,
                [FacebookAccessToken] = @FacebookAccessToken,
                [FlickrUsername] = @FlickrUsername,
                [SocialMediaStreamDataSource] = @SocialMediaStreamDataSource,
                [DisplayAllAlbums] = @DisplayAllAlbums,
                [DisplayAlbums] = @DisplayAlbums,
                [DisplayItems] = @DisplayItems,
                [DisplayDetails] = @DisplayDetails,
                [AlbumDisplayTitle] = @AlbumDisplayTitle,
                [AlbumTitleLimit] = @AlbumTitleLimit,
                [AlbumNumberOfItemsPerPage] = @AlbumNumberOfItemsPerPage,
                [AlbumDisplayNumberOfImageItems] = @AlbumDisplayNumberOfImageItems,
                [ItemsDisplayTitle] = @ItemsDisplayTitle,
                [ItemsTitleLimit] = @ItemsTitleLimit,
                [ItemsNumberOfItemsPerPage] = @ItemsNumberOfItemsPerPage,
                [DetailsDisplayTitle] = @DetailsDisplayTitle,
                [StreamSource] = @StreamSource,
                [LightboxType] = @LightboxType,
                [AlbumLevelThumbnailSize] = @AlbumLevelThumbnailSize,
                [ItemLevelThumbnailSize] = @ItemLevelThumbnailSize,
                [AlbumDisplayLinkToOriginalPost] = @AlbumDisplayLinkToOriginalPost,
                [ItemsDisplayLinkToOriginalPost] = @ItemsDisplayLinkToOriginalPost,
                [DetailsDisplayLinkToOriginalPost] = @DetailsDisplayLinkToOriginalPost
                where ModuleId = @ModuleId", DBconn);

                DBcomm.Parameters.Add("@ModuleId", SqlDbType.Int).Value = sms.ModuleId;
                // A null string is stored as NULL. LoadSettings reads strings back with
                // ToString(), and DBNull.ToString() gives an empty string, so a saved null comes
                // back as "". The sizes given here (150, 550, 50 and so on) are the parameter
                // lengths.
                DBcomm.Parameters.Add("@ThemeName", SqlDbType.NVarChar, 150).Value = sms.ThemeName ?? (object)DBNull.Value;
                DBcomm.Parameters.Add("@ThemeFolder", SqlDbType.NVarChar, 550).Value = sms.ThemeFolder ?? (object)DBNull.Value;
                DBcomm.Parameters.Add("@ThemeCssFile", SqlDbType.NVarChar, 150).Value = sms.ThemeCssFile ?? (object)DBNull.Value;
                DBcomm.Parameters.Add("@ThemeCssStlyeClass", SqlDbType.NVarChar, 50).Value = sms.ThemeCssStlyeClass ?? (object)DBNull.Value;
                DBcomm.Parameters.Add("@GalleryTemplate", SqlDbType.NVarChar, 150).Value = sms.GalleryTemplate ?? (object)DBNull.Value;
                DBcomm.Parameters.Add("@ItemTemplate", SqlDbType.NVarChar, 150).Value = sms.ItemTemplate ?? (object)DBNull.Value;
                DBcomm.Parameters.Add("@DetailsTemplate", SqlDbType.NVarChar, 150).Value = sms.DetailsTemplate ?? (object)DBNull.Value;
                // The access token is kept as its two parts, the page or user id and the token.
                DBcomm.Parameters.Add("@FacebookAccessTokenId", SqlDbType.NVarChar, 128).Value = (sms.FacebookAccessToken != null && sms.FacebookAccessToken.Id != null) ? sms.FacebookAccessToken.Id : (object)DBNull.Value;
                // When FacebookAccessToken is null, both parts are stored as NULL. LoadSettings
                // then still builds a token object, with Id and Token both "" rather than null.
                DBcomm.Parameters.Add("@FacebookAccessToken", SqlDbType.NVarChar, 512).Value = (sms.FacebookAccessToken != null && sms.FacebookAccessToken.Token != null) ? sms.FacebookAccessToken.Token : (object)DBNull.Value;
                DBcomm.Parameters.Add("@FlickrUsername", SqlDbType.NVarChar, 128).Value = sms.FlickrUsername ?? (object)DBNull.Value;
                // Enums are stored as their integer values.
                DBcomm.Parameters.Add("@SocialMediaStreamDataSource", SqlDbType.Int).Value = (int)sms.SocialMediaStreamDataSource;
                // Booleans go in as bit, true as 1 and false as 0, and LoadSettings casts them
                // straight back to bool.
                DBcomm.Parameters.Add("@DisplayAllAlbums", SqlDbType.Bit).Value = sms.DisplayAllAlbums;
                DBcomm.Parameters.Add("@DisplayAlbums", SqlDbType.Bit).Value = sms.DisplayAlbums;
                DBcomm.Parameters.Add("@DisplayItems", SqlDbType.Bit).Value = sms.DisplayItems;
                DBcomm.Parameters.Add("@DisplayDetails", SqlDbType.Bit).Value = sms.DisplayDetails;
                DBcomm.Parameters.Add("@AlbumDisplayTitle", SqlDbType.Bit).Value = sms.AlbumDisplayTitle;
                // Integer limits and page sizes are stored as given, with no range check, so 0 or
                // a negative value is saved unchanged.
                DBcomm.Parameters.Add("@AlbumTitleLimit", SqlDbType.Int).Value = sms.AlbumTitleLimit;
                DBcomm.Parameters.Add("@AlbumNumberOfItemsPerPage", SqlDbType.Int).Value = sms.AlbumNumberOfItemsPerPage;
                DBcomm.Parameters.Add("@AlbumDisplayNumberOfImageItems", SqlDbType.Bit).Value = sms.AlbumDisplayNumberOfImageItems;
                DBcomm.Parameters.Add("@ItemsDisplayTitle", SqlDbType.Bit).Value = sms.ItemsDisplayTitle;
                DBcomm.Parameters.Add("@ItemsTitleLimit", SqlDbType.Int).Value = sms.ItemsTitleLimit;
                DBcomm.Parameters.Add("@ItemsNumberOfItemsPerPage", SqlDbType.Int).Value = sms.ItemsNumberOfItemsPerPage;
                DBcomm.Parameters.Add("@DetailsDisplayTitle", SqlDbType.Bit).Value = sms.DetailsDisplayTitle;
                // An enum goes in as its number whether or not it is a named member, and
                // LoadSettings casts that number back to the same enum type.
                DBcomm.Parameters.Add("@StreamSource", SqlDbType.Int).Value = (int)sms.StreamSource;
                DBcomm.Parameters.Add("@LightboxType", SqlDbType.Int).Value = (int)sms.LightboxType;
                DBcomm.Parameters.Add("@AlbumLevelThumbnailSize", SqlDbType.Int).Value = (int)sms.AlbumLevelThumbnailSize;
                DBcomm.Parameters.Add("@ItemLevelThumbnailSize", SqlDbType.Int).Value = (int)sms.ItemLevelThumbnailSize;
                DBcomm.Parameters.Add("@AlbumDisplayLinkToOriginalPost", SqlDbType.Bit).Value = sms.AlbumDisplayLinkToOriginalPost;
                DBcomm.Parameters.Add("@ItemsDisplayLinkToOriginalPost", SqlDbType.Bit).Value = sms.ItemsDisplayLinkToOriginalPost;
                DBcomm.Parameters.Add("@DetailsDisplayLinkToOriginalPost", SqlDbType.Bit).Value = sms.DetailsDisplayLinkToOriginalPost;

                // ExecuteNonQuery needs an open connection, and no Open call appears here, so
                // GetDBConnection has to hand one back already open.
                DBcomm.ExecuteNonQuery();
                DBcomm.Dispose();
            }
        }

        /// <summary>
        /// Returns the module's settings. When the module has no row, the object comes back as
        /// constructed, with ModuleId 0, which callers read as "no settings saved". PortalID is not
        /// stored: a module id belongs to one portal.
        /// </summary>
        public static SocialMediaStreamSettings LoadSettings(int PortalID, int ModuleID)
        {
            string oq = ConnectionManager.GetObjectQualifier();

            // The object is created before the query, so the method returns a non-null object on
            // every path that does not throw.
            SocialMediaStreamSettings s = new SocialMediaStreamSettings();
            using (SqlConnection DBconn = ConnectionManager.GetDBConnection())
            {
                // Every column is read below by name. If a named column is missing from the
                // result, the reader's indexer throws IndexOutOfRangeException.
                SqlCommand DBcomm = new SqlCommand(@"SELECT * from [" + oq + @"LanraVexGallery_SocialMediaStreamSettings] WHERE ModuleId = @ModuleId", DBconn);
                DBcomm.Parameters.Add("@ModuleId", SqlDbType.Int).Value = ModuleID;

                // SingleRow tells the provider that one row is expected, so the loop below copies
                // at most that row into s.
                SqlDataReader DR = DBcomm.ExecuteReader(CommandBehavior.SingleRow);
                // When there is no row, s is returned as it was constructed.
                if (DR.HasRows)
                {
                    while (DR.Read())
                    {
                        // Direct (int) and (bool) casts need non-NULL columns of the matching SQL
                        // type. A NULL value here throws InvalidCastException.
                        s.ModuleId = (int)DR["ModuleId"];
                        // A NULL string column becomes "", so when a row exists none of the loaded
                        // strings is null.
                        s.ThemeName = DR["ThemeName"].ToString();
                        s.ThemeFolder = DR["ThemeFolder"].ToString();
                        s.ThemeCssFile = DR["ThemeCssFile"].ToString();
                        s.ThemeCssStlyeClass = DR["ThemeCssStlyeClass"].ToString();
                        s.GalleryTemplate = DR["GalleryTemplate"].ToString();
                        s.ItemTemplate = DR["ItemTemplate"].ToString();
                        s.DetailsTemplate = DR["DetailsTemplate"].ToString();
                        // The token object is always created, even when both of its columns are
                        // NULL.
                        s.FacebookAccessToken = new FacebookAccessTokenInfo();
                        s.FacebookAccessToken.Id = DR["FacebookAccessTokenId"].ToString();
                        s.FacebookAccessToken.Token = DR["FacebookAccessToken"].ToString();
                        s.FlickrUsername = DR["FlickrUsername"].ToString();
                        // The stored number is cast without checking that it is defined. For
                        // example, a stored 7 gives (SocialMediaStreamDataSource)7 even when no
                        // member has that value.
                        s.SocialMediaStreamDataSource = (SocialMediaStreamDataSource)(int)DR["SocialMediaStreamDataSource"];
                        s.DisplayAllAlbums = (bool)DR["DisplayAllAlbums"];
                        s.DisplayAlbums = (bool)DR["DisplayAlbums"];
                        s.DisplayItems = (bool)DR["DisplayItems"];
                        s.DisplayDetails = (bool)DR["DisplayDetails"];
                        s.AlbumDisplayTitle = (bool)DR["AlbumDisplayTitle"];
                        s.AlbumTitleLimit = (int)DR["AlbumTitleLimit"];
                        s.AlbumNumberOfItemsPerPage = (int)DR["AlbumNumberOfItemsPerPage"];
                        s.AlbumDisplayNumberOfImageItems = (bool)DR["AlbumDisplayNumberOfImageItems"];
                        s.ItemsDisplayTitle = (bool)DR["ItemsDisplayTitle"];
                        s.ItemsTitleLimit = (int)DR["ItemsTitleLimit"];
                        s.ItemsNumberOfItemsPerPage = (int)DR["ItemsNumberOfItemsPerPage"];
                        s.DetailsDisplayTitle = (bool)DR["DetailsDisplayTitle"];
                        s.StreamSource = (SocialMediaStreamService)(int)DR["StreamSource"];
                        s.LightboxType = (LightBoxType)(int)DR["LightboxType"];
                        s.AlbumLevelThumbnailSize = (SocialMediaStreamThumbnailSize)(int)DR["AlbumLevelThumbnailSize"];
                        s.ItemLevelThumbnailSize = (SocialMediaStreamThumbnailSize)(int)DR["ItemLevelThumbnailSize"];
                        s.AlbumDisplayLinkToOriginalPost = (bool)DR["AlbumDisplayLinkToOriginalPost"];
                        s.ItemsDisplayLinkToOriginalPost = (bool)DR["ItemsDisplayLinkToOriginalPost"];
                        s.DetailsDisplayLinkToOriginalPost = (bool)DR["DetailsDisplayLinkToOriginalPost"];
                    }
                }
                // The reader is closed before the command is disposed and before the using block
                // disposes the connection.
                DR.Close();
                DBcomm.Dispose();
            }
            return s;
        }

        /// <summary>
        /// Removes the module's settings row and its album list.
        /// </summary>
        public static void DeleteSettings(int ModuleID)
        {
            string oq = ConnectionManager.GetObjectQualifier();

            using (SqlConnection DBconn = ConnectionManager.GetDBConnection())
            {
                // Both deletes run in one batch, album rows first and then the settings row. A
                // module with no rows just deletes nothing.
                SqlCommand DBcomm = new SqlCommand(@"
                delete from [" + oq + @"LanraVexGallery_SocialMediaStreamFacebookAlbums] where ModuleId = @ModuleId
                delete from [" + oq + @"LanraVexGallery_SocialMediaStreamSettings] where ModuleId = @ModuleId", DBconn);
                DBcomm.Parameters.Add("@ModuleId", SqlDbType.Int).Value = ModuleID;
                DBcomm.ExecuteNonQuery();
                DBcomm.Dispose();
            }
        }

        /// <summary>
        /// Adds one album to the module's list; an album already in the list is not added twice.
        /// </summary>
        public static void SaveFacebookAlbum(int moduleId, string albumId)
        {
            string oq = ConnectionManager.GetObjectQualifier();

            using (SqlConnection DBconn = ConnectionManager.GetDBConnection())
            {
                // The duplicate check matches on the module and album pair. For example, if module
                // 5 already has album "a1", saving (5, "a1") does nothing, while saving (6, "a1")
                // adds a row.
                SqlCommand DBcomm = new SqlCommand(@"
                if not exists (select * from [" + oq + @"LanraVexGallery_SocialMediaStreamFacebookAlbums] where ModuleId = @ModuleId and AlbumId = @AlbumId)
                    begin
                        insert into [" + oq + @"LanraVexGallery_SocialMediaStreamFacebookAlbums](ModuleId, AlbumId) values (@ModuleId, @AlbumId)
                    end", DBconn);
                DBcomm.Parameters.Add("@ModuleId", SqlDbType.Int).Value = moduleId;
                // albumId must not be null. A parameter whose Value is null, unlike DBNull.Value,
                // is not sent, and the command fails.
                DBcomm.Parameters.Add("@AlbumId", SqlDbType.NVarChar, 128).Value = albumId;
                DBcomm.ExecuteNonQuery();
                DBcomm.Dispose();
            }
        }

        /// <summary>
        /// Clears the module's whole album list, as before saving a new selection.
        /// </summary>
        public static void DeleteFacebookAlbum(int moduleId)
        {
            string oq = ConnectionManager.GetObjectQualifier();

            using (SqlConnection DBconn = ConnectionManager.GetDBConnection())
            {
                // All of the module's album rows go. Without this step before re-saving, albums
                // that are no longer picked would stay in the list.
                SqlCommand DBcomm = new SqlCommand(@"delete from [" + oq + @"LanraVexGallery_SocialMediaStreamFacebookAlbums] where ModuleId = @ModuleId", DBconn);
                DBcomm.Parameters.Add("@ModuleId", SqlDbType.Int).Value = moduleId;
                DBcomm.ExecuteNonQuery();
                DBcomm.Dispose();
            }
        }

        /// <summary>
        /// The album ids picked for the module; empty when none were picked.
        /// </summary>
        public static List<string> LoadFacebookAlbumList(int moduleId)
        {
            string oq = ConnectionManager.GetObjectQualifier();

            // The list is created before the query, so a module with no albums gets an empty list,
            // not null.
            List<string> albums = new List<string>();
            using (SqlConnection DBconn = ConnectionManager.GetDBConnection())
            {
                // With no ORDER BY, the ids come back in whatever order the server returns them.
                SqlCommand DBcomm = new SqlCommand(@"select AlbumId from [" + oq + @"LanraVexGallery_SocialMediaStreamFacebookAlbums] where ModuleId = @ModuleId", DBconn);
                DBcomm.Parameters.Add("@ModuleId", SqlDbType.Int).Value = moduleId;
                SqlDataReader DR = DBcomm.ExecuteReader();
                while (DR.Read())
                {
                    albums.Add(DR["AlbumId"].ToString());
                }
                DR.Close();
                DBcomm.Dispose();
            }
            return albums;
        }
    }
}
