/*
 * Stores and reads the gallery's per-portal settings in the sggal_PortalSettings table, one row
 * per PortalId. SaveSettings writes every field of a GalleryPortalSettings in one SQL batch that
 * creates the row if needed. LoadSettings fills a new GalleryPortalSettings from that row. Both
 * methods put the object qualifier from ConnectionManager in front of the table name and open
 * their own connection, so they share no state and can be called in any order.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;

namespace LanraVex.Modules.LanraVexGallery
{
    public class PortalSettingsDataDB
    {

        /// <summary>
        /// Upserts the row for gps.PortalID. The batch first inserts a row holding only PortalId
        /// when none exists, then updates every setting column, so the same call serves both a
        /// first save and later edits.
        /// </summary>
        public static void SaveSettings(GalleryPortalSettings gps)
        {
            // The qualifier goes inside the brackets before the table name, so a qualifier of
            // "dnn_" targets [dnn_sggal_PortalSettings].
            string oq = ConnectionManager.GetObjectQualifier();

            using (SqlConnection DBconn = ConnectionManager.GetDBConnection())
            {
                SqlCommand DBcomm = new SqlCommand(@"
                if not exists (select * from [" + oq + @"sggal_PortalSettings] where PortalId = @PortalId)
                    begin
                        insert into [" + oq + @"sggal_PortalSettings](PortalId) values (@PortalId)
                    end
                update [" + oq + @"sggal_PortalSettings]
                set
                [GoogleAPIKey] = @GoogleAPIKey,
                [WistiaAPIKey] = @WistiaAPIKey, 
                [AddThisProfileID] = @AddThisProfileID, 
                [FlowplayerKey] = @FlowplayerKey, 
                [FlowplayerLogoUrl] = @FlowplayerLogoUrl, 
                [VimeoAPIToken] = @VimeoAPIToken, 
                [PreferedVideoService] = @PreferedVideoService, 
                [GoogleReCaptchaSiteKey] = @GoogleReCaptchaSiteKey, 
                [GoogleReCaptchaSecretKey] = @GoogleReCaptchaSecretKey,
                [FacebookAppID] = @FacebookAppID, 
                [FacebookAppSecret] = @FacebookAppSecret, 
                [FlickrApiKey] = @FlickrApiKey, 

                [EnableAutoResize] = @EnableAutoResize,
                [ResizeWidth] = @ResizeWidth,
                [ResizeHeight] = @ResizeHeight,
                [UseOriginalImageAsDownloadversion] = @UseOriginalImageAsDownloadversion, 
                [DisableApplicationCookies] = @DisableApplicationCookies, 
                [DisableSharingButtons] = @DisableSharingButtons, 
                [EnableWaterMark] = @EnableWaterMark, 
                [WaterMarkSize] = @WaterMarkSize, 
                [WaterMarkPosition] = @WaterMarkPosition, 
                [WaterMarkTransparency] = @WaterMarkTransparency
                where PortalId = @PortalId", DBconn);
                DBcomm.Parameters.Add("PortalId", SqlDbType.Int).Value = gps.PortalID;
                // Each string setting goes through ?? (object)DBNull.Value, so a C# null property
                // is stored as SQL NULL. LoadSettings later reads such a NULL back as an empty
                // string.
                DBcomm.Parameters.Add("GoogleAPIKey", SqlDbType.NVarChar, 300).Value = gps.GoogleAPIKey ?? (object)DBNull.Value;
                DBcomm.Parameters.Add("WistiaAPIKey", SqlDbType.NVarChar, 128).Value = gps.WistiaAPIKey ?? (object)DBNull.Value;
                DBcomm.Parameters.Add("AddThisProfileID", SqlDbType.NVarChar, 64).Value = gps.AddThisProfileID ?? (object)DBNull.Value;
                DBcomm.Parameters.Add("FlowplayerKey", SqlDbType.NVarChar, 64).Value = gps.FlowplayerKey ?? (object)DBNull.Value;
                DBcomm.Parameters.Add("FlowplayerLogoUrl", SqlDbType.NVarChar, 500).Value = gps.FlowplayerLogoUrl ?? (object)DBNull.Value;
                DBcomm.Parameters.Add("VimeoAPIToken", SqlDbType.NVarChar, 64).Value = gps.VimeoAPIToken ?? (object)DBNull.Value;
                // Enum settings are stored as their int values, and LoadSettings casts the ints
                // back. Renumbering members of VideoServices, WaterMarkSize or WaterMarkPosition
                // would therefore change the meaning of rows already stored.
                DBcomm.Parameters.Add("PreferedVideoService", SqlDbType.Int).Value = (int)gps.PreferedVideoService;
                DBcomm.Parameters.Add("GoogleReCaptchaSiteKey", SqlDbType.NVarChar, 128).Value = gps.GoogleReCaptchaSiteKey ?? (object)DBNull.Value;
                DBcomm.Parameters.Add("GoogleReCaptchaSecretKey", SqlDbType.NVarChar, 128).Value = gps.GoogleReCaptchaSecretKey ?? (object)DBNull.Value;
                DBcomm.Parameters.Add("FacebookAppID", SqlDbType.NVarChar, 128).Value = gps.FacebookAppID ?? (object)DBNull.Value;
                DBcomm.Parameters.Add("FacebookAppSecret", SqlDbType.NVarChar, 512).Value = gps.FacebookAppSecret ?? (object)DBNull.Value;
                DBcomm.Parameters.Add("FlickrApiKey", SqlDbType.NVarChar, 128).Value = gps.FlickrApiKey ?? (object)DBNull.Value;
                // Bools bind to Bit columns and ints to Int columns directly. None of these values
                // can be null, so after a save these columns are never NULL, and the unchecked
                // casts in LoadSettings depend on that.
                DBcomm.Parameters.Add("EnableAutoResize", SqlDbType.Bit).Value = gps.EnableAutoResize;
                DBcomm.Parameters.Add("ResizeWidth", SqlDbType.Int).Value = gps.ResizeWidth;
                DBcomm.Parameters.Add("ResizeHeight", SqlDbType.Int).Value = gps.ResizeHeight;
                DBcomm.Parameters.Add("UseOriginalImageAsDownloadversion", SqlDbType.Bit).Value = gps.UseOriginalImageAsDownloadversion;
                DBcomm.Parameters.Add("DisableApplicationCookies", SqlDbType.Bit).Value = gps.DisableApplicationCookies;
                DBcomm.Parameters.Add("DisableSharingButtons", SqlDbType.Bit).Value = gps.DisableSharingButtons;
                DBcomm.Parameters.Add("EnableWaterMark", SqlDbType.Bit).Value = gps.EnableWaterMark;
                DBcomm.Parameters.Add("WaterMarkSize", SqlDbType.Int).Value = (int)gps.WaterMarkSize;
                DBcomm.Parameters.Add("WaterMarkPosition", SqlDbType.Int).Value = (int)gps.WaterMarkPosition;
                DBcomm.Parameters.Add("WaterMarkTransparency", SqlDbType.Int).Value = gps.WaterMarkTransparency;
                // ExecuteScalar runs the whole insert-and-update batch. Its return value is
                // ignored because the batch selects nothing.
                DBcomm.ExecuteScalar();
                DBcomm.Dispose();
            }
        }

        /// <summary>
        /// Always returns a new GalleryPortalSettings, even when no row exists for PortalID. In
        /// that case the object keeps its default property values, so the result is not null when
        /// the query succeeds.
        /// </summary>
        public static GalleryPortalSettings LoadSettings(int PortalID)
        {
            string oq = ConnectionManager.GetObjectQualifier();

            GalleryPortalSettings g = new GalleryPortalSettings();
            using (SqlConnection DBconn = ConnectionManager.GetDBConnection())
            {
                SqlCommand DBcomm = new SqlCommand(@"  SELECT * from [" + oq + @"sggal_PortalSettings] WHERE PortalID = @PortalID", DBconn);
                DBcomm.Parameters.Add("PortalID", SqlDbType.Int).Value = PortalID;
                // CommandBehavior.SingleRow tells the provider that only the first row is wanted.
                SqlDataReader DR = DBcomm.ExecuteReader(CommandBehavior.SingleRow);
                if (DR.HasRows)
                {
                    while (DR.Read())
                    {
                        g.PortalID = (int)DR["PortalID"];
                        // String columns are read with ToString, which turns DBNull into an empty
                        // string. A FlickrApiKey saved as null, for example, comes back as "".
                        g.GoogleAPIKey = DR["GoogleAPIKey"].ToString();
                        g.WistiaAPIKey = DR["WistiaAPIKey"].ToString();
                        g.AddThisProfileID = DR["AddThisProfileID"].ToString();
                        g.FlowplayerKey = DR["FlowplayerKey"].ToString();
                        g.FlowplayerLogoUrl = DR["FlowplayerLogoUrl"].ToString();
                        g.VimeoAPIToken = DR["VimeoAPIToken"].ToString();
                        // PreferedVideoService is the only non-string column checked for DBNull,
                        // and it keeps its default when NULL. The bool, int and enum columns below
                        // are cast directly, so they must hold non-NULL values in the row.
                        if (DR["PreferedVideoService"] != DBNull.Value)
                        {
                            g.PreferedVideoService = (VideoServices)(int)DR["PreferedVideoService"];
                        }
                        g.GoogleReCaptchaSiteKey = DR["GoogleReCaptchaSiteKey"].ToString();
                        g.GoogleReCaptchaSecretKey = DR["GoogleReCaptchaSecretKey"].ToString();
                        g.FacebookAppID = DR["FacebookAppID"].ToString();
                        g.FacebookAppSecret = DR["FacebookAppSecret"].ToString();
                        g.FlickrApiKey = DR["FlickrApiKey"].ToString();
                        g.EnableAutoResize = (bool)DR["EnableAutoResize"];
                        g.ResizeWidth = (int)DR["ResizeWidth"];
                        g.ResizeHeight = (int)DR["ResizeHeight"];
                        g.UseOriginalImageAsDownloadversion = (bool)DR["UseOriginalImageAsDownloadversion"];
                        g.DisableApplicationCookies = (bool)DR["DisableApplicationCookies"];
                        g.DisableSharingButtons = (bool)DR["DisableSharingButtons"];
                        g.EnableWaterMark = (bool)DR["EnableWaterMark"];
                        // Stored ints are cast to the enums without a range check, so an unknown
                        // number becomes an enum value that has no named member.
                        g.WaterMarkSize = (WaterMarkSize)(int)DR["WaterMarkSize"];
                        g.WaterMarkPosition = (WaterMarkPosition)(int)DR["WaterMarkPosition"];
                        g.WaterMarkTransparency = (int)DR["WaterMarkTransparency"];
                    }
                }
                DBcomm.Dispose();
            }
            return g;
        }





    }




}
