/*
 * Static ADO.NET access to the LanraVexGallery_VideoServiceScheduler table, whose name is prefixed
 * with the object qualifier from ConnectionManager. Each method takes its own connection from
 * ConnectionManager.GetDBConnection and never calls Open, so that method must hand back an open
 * connection. Saving adds at most one row per picture, reading returns every row, and deleting
 * removes a picture's rows.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Collections.Generic;

namespace LanraVex.Modules.LanraVexGallery
{
    public class VideoServiceSchedulerDataDB
    {
        #region videoservicescheduler 
        /// <summary>
        /// SaveVideoServiceSchedulerItem
        /// </summary>
        /// <param name="videoServiceSchedulerItem"></param>
        public static void SaveVideoServiceSchedulerItem(VideoServiceSchedulerItem videoServiceSchedulerItem)
        {
            string q = ConnectionManager.GetObjectQualifier();

            using (SqlConnection connection = ConnectionManager.GetDBConnection())
            {
                // The existence check makes a repeat save for the same PictureID a no-op, so its
                // VideoID and service are not updated.
                string sql = "if not exists(select PictureID from " + q + "LanraVexGallery_VideoServiceScheduler where PictureID=@PictureID) " +
                            "insert into " + q + "LanraVexGallery_VideoServiceScheduler(PictureID, VideoID, VideoService)VALUES(@PictureID, @VideoID, @VideoService)";

                SqlCommand cmd = new SqlCommand(sql, connection);

                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = videoServiceSchedulerItem.PictureID;
                // A VideoID longer than 64 characters is cut to the parameter size when sent.
                cmd.Parameters.Add("@VideoID", SqlDbType.NVarChar, 64).Value = videoServiceSchedulerItem.VideoID;
                // The enum is stored as its integer value and cast back on read.
                cmd.Parameters.Add("@VideoService", SqlDbType.Int).Value = (int) videoServiceSchedulerItem.VideoService;

                // The batch returns no result set, so ExecuteScalar yields null here and the
                // return value is dropped.
                cmd.ExecuteScalar();
                cmd.Dispose();
            }

        }

        /// <summary>
        /// GetVideoServiceSchedulerItems
        /// </summary>
        /// <returns></returns>
        public static List<VideoServiceSchedulerItem> GetVideoServiceSchedulerItems()
        {
            string q = ConnectionManager.GetObjectQualifier();

            // Stays empty when the table has no rows.
            List<VideoServiceSchedulerItem> l = new List<VideoServiceSchedulerItem>();

            using (SqlConnection connection = ConnectionManager.GetDBConnection())
            {

                string sql = "select PictureID, VideoId, VideoService, DateUploaded from " + q + "LanraVexGallery_VideoServiceScheduler ";
                SqlCommand cmd = new SqlCommand(sql, connection);


                SqlDataReader dr = cmd.ExecuteReader();

                if (dr.HasRows)
                {
                    while (dr.Read())
                    {

                        VideoServiceSchedulerItem videoServiceSchedulerItem = new VideoServiceSchedulerItem();
                        // Direct casts mean a DBNull in any of the four columns throws
                        // InvalidCastException; DateUploaded is not written by the save method
                        // above.
                        videoServiceSchedulerItem.PictureID = (int)dr["PictureID"];
                        videoServiceSchedulerItem.VideoID = (string)dr["VideoId"];
                        // An integer with no matching VideoServices member is still cast without
                        // error.
                        videoServiceSchedulerItem.VideoService = (VideoServices) (int)dr["VideoService"];
                        videoServiceSchedulerItem.DateUploaded = (DateTime)dr["DateUploaded"];

                        l.Add(videoServiceSchedulerItem);

                    }

                }

                cmd.Dispose();
            }

            return l;
        }

        /// <summary>
        /// DeleteVideoServiceSchedulerItem
        /// </summary>
        /// <param name="PictureID"></param>
        public static void DeleteVideoServiceSchedulerItem(int PictureID)
        {

            string q = ConnectionManager.GetObjectQualifier();

            using (SqlConnection connection = ConnectionManager.GetDBConnection())
            {

                string sql = "delete from " + q + "LanraVexGallery_VideoServiceScheduler where PictureID=@PictureID ";

                SqlCommand cmd = new SqlCommand(sql, connection);

                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;

                // Zero rows when no entry matches the PictureID; no exception is raised.
                int rows = cmd.ExecuteNonQuery();

            }
        }

        #endregion
    }
}
