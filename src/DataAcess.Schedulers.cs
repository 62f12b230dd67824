using System;
using System.Data;
using System.Data.SqlClient;

namespace LanraVex.Modules.LanraVexGallery
{
    public partial class DataAcess
    {
        /// <summary>
        /// The row a video upload wrote through InsertEmbed (portal, module, gallery, category and
        /// the thumbnail it stored), read back by the video service scheduler. The table is named
        /// "Media"; it is empty when the item was deleted meanwhile.
        /// </summary>
        public static DataSet GetVideoServiceMediaItem(int PictureID)
        {
            DataSet dsOut = new DataSet();
            using (SqlConnection objConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand objCmd = new SqlCommand(@"
                    SELECT PictureID, PortalID, ModuleID, UserID, GalleryID, CategoryID, ThumbUrl, ViewerThumb
                    FROM " + ConnectionManager.GetObjectQualifier() + @"LanraVexGallery_Items
                    WHERE PictureID = @PictureID", objConnection);
                objCmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                SqlDataAdapter objDA = new SqlDataAdapter(objCmd);
                objDA.Fill(dsOut, "Media");
            }
            return dsOut;
        }

        /// <summary>
        /// Points a video item at its refreshed thumbnail: the thumbnail path and, as the upload
        /// does, the thumbnail file name in ViewerThumb. Returns the number of rows changed.
        /// </summary>
        public static int UpdateVideoServiceMediaThumb(int PictureID, string ThumbUrl, string ViewerThumb)
        {
            int iOut = 0;
            using (SqlConnection objConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand objCmd = new SqlCommand(@"
                    UPDATE " + ConnectionManager.GetObjectQualifier() + @"LanraVexGallery_Items
                    SET ThumbUrl = @ThumbUrl, ViewerThumb = @ViewerThumb
                    WHERE PictureID = @PictureID", objConnection);
                objCmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                objCmd.Parameters.Add("@ThumbUrl", SqlDbType.NVarChar, 250).Value = ThumbUrl;
                objCmd.Parameters.Add("@ViewerThumb", SqlDbType.NVarChar, 250).Value = ViewerThumb;
                iOut = objCmd.ExecuteNonQuery();
            }
            return iOut;
        }

        /// <summary>
        /// The portal's primary HTTP alias (the first one when none is marked primary), or an
        /// empty string. Jobs run outside a request use it where an upload passes the request's
        /// alias.
        /// </summary>
        public static string GetPortalPrimaryAlias(int PortalID)
        {
            string sOut = string.Empty;
            using (SqlConnection objConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand objCmd = new SqlCommand(@"
                    SELECT TOP 1 HTTPAlias FROM " + ConnectionManager.GetObjectQualifier() + @"PortalAlias
                    WHERE PortalID = @PortalID
                    ORDER BY IsPrimary DESC, PortalAliasID", objConnection);
                objCmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                object o = objCmd.ExecuteScalar();
                if (o != null && o != DBNull.Value)
                {
                    sOut = o.ToString();
                }
                objCmd.Dispose();
            }
            return sOut;
        }
    }
}
